/*
 * Exposes IMFCommonLibDAL by forwarding every public method to one MFCommonLibDataAccessDAL
 * object, which the constructor builds over the DataLib it receives. Most operations come in
 * pairs: one overload takes an IDbTransaction and the shorter one passes null in its place. The
 * SaveTransaction overloads also pass false when updateProceedingTransactions is omitted. No
 * method adds logic of its own, so results and exceptions come straight from the helper, and the
 * constructor must have run before any call.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.VMGold.WM.CommonLibrary;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	//***********************************************************************************/
	//	File NAME		: MFCommonLibAccessDAL.cs
	//	DATE CREATED	: Dec 28 2004
	//	PURPOSE			: To access the DB
	//*************************************************************************************/

	public class MFCommonLibAccessDAL : IMFCommonLibDAL
	{
		/// <summary>
		/// DataLib given by the caller; the helper is built over this same object, so both layers
		/// use one data library.
		/// </summary>
		private DataLib dataLibrary = null;

		/// <summary>
		/// The one helper every public method forwards to; set in the constructor and not
		/// reassigned afterwards.
		/// </summary>
		private MFCommonLibDataAccessDAL mfCommonLibDataAccessDAL = null;

		public MFCommonLibAccessDAL(DataLib dataLib)
		{
			// Must be assigned before the helper is created, because the helper is built from this
			// field.
			dataLibrary = dataLib;
			
			// The field initializer has already set the helper to null when this check runs, so
			// each new MFCommonLibAccessDAL always builds its own MFCommonLibDataAccessDAL over
			// the dataLib just stored.
			if(mfCommonLibDataAccessDAL == null)
				mfCommonLibDataAccessDAL = new MFCommonLibDataAccessDAL(dataLibrary); 
		}
		
		/// <summary>
		/// Takes no transaction, so the helper call carries no transaction argument at all rather
		/// than a null one.
		/// </summary>
		public DataTable GetSIPDue()
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetSIPDue();
			}
			catch
			{
				// A bare throw rethrows the caught exception unchanged with its original stack
				// trace, as in every catch block below, so callers see exactly what the helper
				// raised.
				throw;
			}
		}

		/// <summary>
		/// The four SaveTransaction overloads all end in the three-argument helper call; a missing
		/// flag becomes false and a missing transaction null, e.g. SaveTransaction(row) runs
		/// helper.SaveTransaction(row, false, null).
		/// </summary>
		public bool SaveTransaction(DataRow transactionRow)
		{
			try
			{
				return mfCommonLibDataAccessDAL.SaveTransaction(transactionRow, false, null);
			}
			catch
			{
				throw;
			}
		}

		public bool SaveTransaction(DataRow transactionRow, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.SaveTransaction(transactionRow, false, transaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Here only the transaction is missing, e.g. SaveTransaction(row, true) runs
		/// helper.SaveTransaction(row, true, null).
		/// </summary>
		public bool SaveTransaction(DataRow transactionRow, bool updateProceedingTransactions)
		{
			try
			{
				return mfCommonLibDataAccessDAL.SaveTransaction(transactionRow, updateProceedingTransactions, null);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The full overload passes all three arguments through untouched.
		/// </summary>
		public bool SaveTransaction(DataRow transactionRow, bool updateProceedingTransactions, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.SaveTransaction(transactionRow, updateProceedingTransactions, transaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// GetConsiderNAVOf(fundID) becomes helper.GetConsiderNAVOf(fundID, null).
		/// </summary>
		public int GetConsiderNAVOf(int fundID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetConsiderNAVOf(fundID, null);
			}
			catch
			{
				throw;
			}
		}

		public int GetConsiderNAVOf(int fundID, IDbTransaction idbTransaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetConsiderNAVOf(fundID, idbTransaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// CheckSIPTransactionUnique forwards the row as given; the shorter overload supplies null
		/// for the transaction.
		/// </summary>
		public bool CheckSIPTransactionUnique(DataRow transactionRow)
		{
			try
			{
				return mfCommonLibDataAccessDAL.CheckSIPTransactionUnique(transactionRow, null);
			}
			catch
			{
				throw;
			}
		}

		public bool CheckSIPTransactionUnique(DataRow transactionRow, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.CheckSIPTransactionUnique(transactionRow, transaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// GetNAV(fundID, date) becomes helper.GetNAV(fundID, date, null).
		/// </summary>
		public double GetNAV(int fundID, DateTime date)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetNAV(fundID, date, null);
			}
			catch
			{
				throw;
			}
		}

		public double GetNAV(int fundID, DateTime date, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetNAV(fundID, date, transaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The overload that takes a transaction comes first here, but the argument order sent to
		/// the helper stays folioID, transactionDate, transaction in both.
		/// </summary>
		public double GetPreviousCBUnits(int folioID, DateTime transactionDate, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetPreviousCBUnits(folioID, transactionDate, transaction);
			}
			catch
			{
				throw;
			}
		}

		public double GetPreviousCBUnits(int folioID, DateTime transactionDate)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetPreviousCBUnits(folioID, transactionDate, null);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Only the path and fund ID go to the helper; this layer offers no transaction overload
		/// for either transfer method.
		/// </summary>
		public bool TransferNAVToWMagicDB(string mdbFilePath, int fundID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.TransferNAVToWMagicDB(mdbFilePath, fundID);
			}
			catch
			{
				throw;
			}
		}

		public bool TransferDIVIToWMagicDB(string mdbFilePath, int fundID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.TransferDIVIToWMagicDB(mdbFilePath, fundID);
			}
			catch
			{
				throw;
			}
		}

		public DataRow GetSIPPlan(int sipID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetSIPPlan(sipID, null);
			}
			catch
			{
				throw;
			}
		}
		
		public DataRow GetSIPPlan(int sipID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetSIPPlan(sipID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public bool UpdateSIPBankAccount(int sipID, int bankAccoID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.UpdateSIPBankAccount(sipID, bankAccoID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetNAVsOfFund(int fundID, DateTime fromDate, DateTime toDate, IDbTransaction idbTransaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetNAVsOfFund(fundID, fromDate, toDate, idbTransaction);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetNAVsOfFund(int fundID, DateTime fromDate, DateTime toDate)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetNAVsOfFund(fundID, fromDate, toDate, null);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetTransactionsUpto(int folioID, DateTime transactionsUptoDate, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetTransactionsUpto(folioID, transactionsUptoDate, transaction);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetTransactionsUpto(int folioID, DateTime transactionsUptoDate)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetTransactionsUpto(folioID, transactionsUptoDate, null);
			}
			catch
			{
				throw;
			}

		}

		/// <summary>
		/// The two GetSIPTransactions overloads are not a null-defaulting pair: this one takes a
		/// DataView and a date range with no transaction, the other a single DataRow and a
		/// transaction.
		/// </summary>
		public DataTable GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetSIPTransactions(accountsView, fromDate, toDate);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetSIPTransactions(DataRow sipRow, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetSIPTransactions(sipRow, transaction);
			}
			catch
			{
				throw;
			}
		}
		
		/// <summary>
		/// The array of rows is handed over as is, with the caller's transaction, in one helper
		/// call.
		/// </summary>
		public bool SaveSIPTransactions(DataRow[] transactionRows, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.SaveSIPTransactions(transactionRows, transaction);
			}
			catch
			{
				throw;
			}
		}

		public int GetDateConsiderationFlag(int fundID, IDbTransaction idbTransaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetDateConsiderationFlag(fundID, idbTransaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Unlike most methods here, the transaction is the first argument of CheckDate, and the
		/// helper receives it in that position.
		/// </summary>
		public DateTime CheckDate(IDbTransaction idbTransaction, DateTime sipNextDate, int fundID, DataTable holidayDateTable)
		{
			try
			{
				return mfCommonLibDataAccessDAL.CheckDate(idbTransaction, sipNextDate, fundID, holidayDateTable);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Supplies null in the first position, e.g. CheckDate(d, 5, holidays) runs
		/// helper.CheckDate(null, d, 5, holidays).
		/// </summary>
		public DateTime CheckDate(DateTime sipNextDate, int fundID, DataTable holidayDateTable)
		{
			try
			{
				return mfCommonLibDataAccessDAL.CheckDate(null, sipNextDate, fundID, holidayDateTable);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The date, fund ID and transaction go to the helper in the same order they arrive.
		/// </summary>
		public DataRow GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetNAVDataRow(equalToOrGreaterThanDate, fundID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public DataRow GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetNAVDataRow(equalToOrGreaterThanDate, fundID, null);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetDistinctFolios(int fundID, DateTime tillDate, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetDistinctFolios(fundID, tillDate, transaction);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetDistinctFolios(int fundID, DateTime tillDate)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetDistinctFolios(fundID, tillDate, null);
			}
			catch
			{
				throw;
			}
		}

		public DataRow GetMFTransactionRow(object primaryKey)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetMFTransactionRow(primaryKey, null);
			}
			catch
			{
				throw;
			}
		}

		public DataRow GetMFTransactionRow(object primaryKey, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetMFTransactionRow(primaryKey, transaction);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// CheckMFTransactionUnique passes folio, type and date unchanged; the shorter overload
		/// below adds a null transaction.
		/// </summary>
		public bool CheckMFTransactionUnique(int folioID, byte tranTypeID, DateTime tranDate, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.CheckMFTransactionUnique(folioID, tranTypeID, tranDate, transaction);
			}
			catch
			{
				throw;
			}
		}

		public bool CheckMFTransactionUnique(int folioID, byte tranTypeID, DateTime tranDate)
		{
			try
			{
				return mfCommonLibDataAccessDAL.CheckMFTransactionUnique(folioID, tranTypeID, tranDate, null);
			}
			catch
			{
				throw;
			}
		}

		public int GetFolioBankAccountID(int folioID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetFolioBankAccountID(folioID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public int GetFolioBankAccountID(int folioID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetFolioBankAccountID(folioID, null);
			}
			catch
			{
				throw;
			}
		}

		public bool DeleteMFFolio(int folioID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.DeleteMFFolio(folioID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public bool DeleteMFFolio(int folioID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.DeleteMFFolio(folioID, null);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// userID is forwarded along with the account and fund IDs; the transaction defaults to
		/// null.
		/// </summary>
		public bool DeleteMFAccountFundFolios(int accountID, int fundID, int userID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.DeleteMFAccountFundFolios(accountID, fundID, userID, null);
			}
			catch
			{
				throw;
			}
		}

		public bool DeleteMFAccountFundFolios(int accountID, int fundID, int userID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.DeleteMFAccountFundFolios(accountID, fundID, userID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public bool DeleteSIPPlan(int sipID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.DeleteSIPPlan(sipID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public bool DeleteSIPPlan(int sipID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.DeleteSIPPlan(sipID, null);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetFoliosOfAccount(int accountID, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetFoliosOfAccount(accountID, transaction);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetFoliosOfAccount(int accountID)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetFoliosOfAccount(accountID, null);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetAllTransactionsOfFolio(int folioId, IDbTransaction transaction)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetAllTransactionsOfFolio(folioId, transaction);
			}
			catch
			{
				throw;
			}
		}

		public DataTable GetAllTransactionsOfFolio(int folioId)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetAllTransactionsOfFolio(folioId, null);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Has no return value; the helper is called as a statement, and only an exception reaches
		/// the caller.
		/// </summary>
		public void UpdateCBUnitOfTransaction(int tranId, double cbUnits, IDbTransaction transaction)
		{
			try
			{
				mfCommonLibDataAccessDAL.UpdateCBUnitOfTransaction(tranId, cbUnits, transaction);
			}
			catch
			{
				throw;
			}
		}

		public void UpdateCBUnitOfTransaction(int tranId, double cbUnits)
		{
			try
			{
				mfCommonLibDataAccessDAL.UpdateCBUnitOfTransaction(tranId, cbUnits, null);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Works on dates and a frequency character alone, so neither a transaction nor a data
		/// library value is part of this call.
		/// </summary>
		public DateTime GetSIPStartDate(DateTime planStartDate, int sipDay, char frequency)
		{
			try
			{
				return mfCommonLibDataAccessDAL.GetSIPStartDate(planStartDate, sipDay, frequency);
			}
			catch
			{
				throw;
			}
		}
	}
}
