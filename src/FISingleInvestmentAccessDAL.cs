/*
 * Public fixed-income single-investment data layer. It forwards rate lookups, premature-withdrawal
 * amounts, transaction-row reads and saves to one FISingleInvestmentDataAccessDAL built on the
 * shared DataLib. The inner object is created lazily on first use and cached for the life of this
 * instance, so each public method calls CreateFISingleInvestmentDataAccessDAL before touching the
 * field. Results and exceptions pass through unchanged.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Resources;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Summary description for FISingleInvestmentAccessDAL.
	/// </summary>
	public class FISingleInvestmentAccessDAL : IFISingleInvestment
	{
		#region "Member Variables"

		private DataLib dataLibrary=null;

		/// <summary>
		/// Stays null until the first call to CreateFISingleInvestmentDataAccessDAL, and the same
		/// instance is reused after that.
		/// </summary>
		private FISingleInvestmentDataAccessDAL fiSingleInvestmentDataAccessDAL = null;

		#endregion
	
		#region "Public Methods"

		public FISingleInvestmentAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		public DataRow GetFISingleInvestmentRate(int scheCode, DateTime investmentDate)
		{
			CreateFISingleInvestmentDataAccessDAL();
			return fiSingleInvestmentDataAccessDAL.GetFISingleInvestmentRate(scheCode, investmentDate);
		}

		public DataRow GetFISinglePreMatuWithAmt(int scheCode, DateTime investmentDate, DateTime withdrawalDate)
		{
			CreateFISingleInvestmentDataAccessDAL();
			return fiSingleInvestmentDataAccessDAL.GetFISinglePreMatuWithAmt(scheCode, investmentDate, withdrawalDate);
		}

		public DataRow GetFixedIncomeTransactionRow(object inveTranID)
		{
			try
			{
				CreateFISingleInvestmentDataAccessDAL();
				return fiSingleInvestmentDataAccessDAL.GetFixedIncomeTransactionRow(inveTranID);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The transaction, tran type, modifier and ECS flag are forwarded as given, and the return
		/// value is whatever the inner save reports.
		/// </summary>
		public bool SaveFixedIncomeTransaction(DataRow fixedIncomeRow, int investmentID, IDbTransaction transaction, SITranType siTranType, int modiBy, bool isUpdateECSStatus)
		{
			try
			{
				CreateFISingleInvestmentDataAccessDAL();
				return fiSingleInvestmentDataAccessDAL.SaveFixedIncomeTransaction(fixedIncomeRow, investmentID, transaction, siTranType, modiBy, isUpdateECSStatus);
			}
			catch
			{
				throw;
			}
		}
		#endregion

		#region "Private Methods"
		public void CreateFISingleInvestmentDataAccessDAL()
		{
			if(fiSingleInvestmentDataAccessDAL == null)
				fiSingleInvestmentDataAccessDAL = new FISingleInvestmentDataAccessDAL(dataLibrary);
		}
		#endregion
	}
}
