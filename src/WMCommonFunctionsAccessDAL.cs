/*
 * Passes ECS plan, alert, group, broker, agent and transaction-check requests through to
 * WMCommonFunctionsDataAccessDAL, built over the DataLib given to the constructor. Every method
 * creates a fresh data-access object, makes one call on it with its own arguments, returns that
 * call's result as is, and rethrows any exception unchanged. Where a method comes in a pair of
 * overloads, the one without an IDbTransaction forwards null in that position, so callers choose
 * between joining an open transaction and passing none. The stored DataLib is the only state
 * shared between calls, and this class imposes no order of calls.
 */
using System;
using System.Data;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.WM;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Implements IWMCommonFunctionsDAL purely by delegation, so any member added to that interface
	/// needs a matching wrapper here.
	/// </summary>
	public class WMCommonFunctionsAccessDAL :IWMCommonFunctionsDAL
	{
		/// <summary>
		/// Set once by the constructor and read by every method; each method builds its own
		/// data-access object over it, so no data-access object outlives a single call.
		/// </summary>
		private DataLib dataLibrary = null;

		/// <summary>
		/// Stores the DataLib as given, with no null check, for later use by every method.
		/// </summary>
		public WMCommonFunctionsAccessDAL(DataLib dataLib)
		{
			dataLibrary= dataLib;
		}

        // get product category
        public DataTable GetProductCategory(int productId)
        {
            // Declared before the try so that the finally block can reach it.
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

            // The catch holds only a bare throw, which rethrows the same exception with its
            // original stack trace; it adds no handling, so failures in construction or in the
            // call reach the caller unchanged.
            try
            {
                // A new data-access object per call means nothing from an earlier call is reused.
                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                return wmCommonFunctionsDataAccessDAL.GetProductCategory(productId);
            }
            catch
            {
                throw;
            }
            finally
            {
                // The return value was already evaluated before this runs, so clearing the local
                // does not change what the caller receives.
                wmCommonFunctionsDataAccessDAL = null;
            }
        }

        // get group one
        public DataRow GetGroupOne()
        {
            // Returns a single DataRow exactly as the data layer gives it, with no check for a
            // missing row here.
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

            try
            {
                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                return wmCommonFunctionsDataAccessDAL.GetGroupOne();
            }
            catch
            {
                throw;
            }
            finally
            {
                wmCommonFunctionsDataAccessDAL = null;
            }
        }

        // get group account count
        public int GetGroupAccountsCount(int groupID)
        {
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

            try
            {
                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                // The count is returned as the data layer computes it; this wrapper applies no
                // default or range check.
                return wmCommonFunctionsDataAccessDAL.GetGroupAccountsCount(groupID);
            }
            catch
            {
                throw;
            }
            finally
            {
                wmCommonFunctionsDataAccessDAL = null;
            }
        }

        // get group account
        public DataTable GetGroupAccounts(int groupID)
        {
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

            try
            {
                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                return wmCommonFunctionsDataAccessDAL.GetGroupAccounts(groupID);
            }
            catch
            {
                throw;
            }
            finally
            {
                wmCommonFunctionsDataAccessDAL = null;
            }
        }

        public DataTable GetAccountsHavingCustIdenNumbForGroup(int groupID)
        {
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

            try
            {
                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                // groupID is forwarded without validation, so zero or negative ids reach the data
                // layer as they are.
                return wmCommonFunctionsDataAccessDAL.GetAccountsHavingCustIdenNumbForGroup(groupID);
            }
            catch
            {
                throw;
            }
            finally
            {
                wmCommonFunctionsDataAccessDAL = null;
            }
        }

		/// <summary>
		/// Takes debitDay as a byte and has no transaction parameter; it forwards null as the last
		/// argument.
		/// </summary>
		public int SaveECSPlan(object ecsID
			, string ecsDescription
			, int bankAccoID
			, char ecsType
			, double amount
			, char ecsFreq
			, DateTime ecsStartDate
			, DateTime ecsExpiryDate
			, object ecsCeaseDate
			, DateTime planDueDateFirstECS
			, byte debitDay
			, int ecsCategory
			, object investmentID
			, bool autoPost
			, int modiBy)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL= new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// The call is positional: ecsStartDate, ecsExpiryDate and planDueDateFirstECS are
				// all DateTime, and bankAccoID, ecsCategory and modiBy are all int, so reordering
				// parameters here or in the data layer without matching the other side would swap
				// values without a compile error.
				return wmCommonFunctionsDataAccessDAL.SaveECSPlan(ecsID, ecsDescription, bankAccoID, ecsType, amount, ecsFreq, ecsStartDate ,ecsExpiryDate, ecsCeaseDate, planDueDateFirstECS, debitDay, ecsCategory, investmentID, autoPost, modiBy,null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL= null;
			}
		}

		/// <summary>
		/// Differs from the overload above in taking debitDay as object and an explicit
		/// transaction; a call with a byte debitDay and no transaction binds to the overload above
		/// instead.
		/// </summary>
		public int SaveECSPlan(object ecsID
			, string ecsDescription
			, int bankAccoID
			, char ecsType
			, double amount
			, char ecsFreq
			, DateTime ecsStartDate
			, DateTime ecsExpiryDate
			, object ecsCeaseDate
			, DateTime planDueDateFirstECS
			, object debitDay
			, int ecsCategory
			, object investmentID
			, bool autoPost
			, int modiBy
			, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL= new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// Same argument order as the overload above, with the caller's transaction in the
				// final position.
				return wmCommonFunctionsDataAccessDAL.SaveECSPlan(ecsID, ecsDescription, bankAccoID, ecsType, amount, ecsFreq, ecsStartDate ,ecsExpiryDate, ecsCeaseDate, planDueDateFirstECS, debitDay, ecsCategory, investmentID, autoPost, modiBy, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL= null;
			}
		}

		// update ecs transaction status
		public void UpdateECSTransactionStatus(int ecsDebitTransactionID
			, char status)
		{			
			// Keys the update on ecsDebitTransactionID, a different key from the overloads further
			// down that take ecsID with proposedDate; this one forwards null for the transaction.
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				wmCommonFunctionsDataAccessDAL.UpdateECSTransactionStatus(ecsDebitTransactionID, status, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		// update ecs transaction status
		public void UpdateECSTransactionStatus(int ecsDebitTransactionID
			, char status
			, IDbTransaction transaction)
		{			
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// Same update as the overload above, made with the caller's transaction.
				wmCommonFunctionsDataAccessDAL.UpdateECSTransactionStatus(ecsDebitTransactionID, status, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		// update the link of plan with ecsID
		public void UpdatePlanECS(byte planCategory
			, int planID
			, object ecsID
			, IDbTransaction transaction)
		{
			// ecsID is an object and is forwarded without conversion; there is no overload without
			// a transaction for this update.
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				wmCommonFunctionsDataAccessDAL.UpdatePlanECS(planCategory, planID, ecsID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// No transaction parameter, so this read never passes one to the data layer.
		/// </summary>
		public DataRow GetPlanDetails(int ecsID
			, int ecsCategory)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetPlanDetails(ecsID, ecsCategory);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Takes the Category enum, while GetECSListForPlan takes the category as a plain int; each
		/// is forwarded as typed.
		/// </summary>
		public int GetTransactionCountIn(Category category
			, int investmentID)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetTransactionCountIn(category, investmentID);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public int GetECSTransactionsCount(int ecsID
			, DateTime fromDate)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// Forwards null for the transaction; the overload below passes the caller's.
				return	wmCommonFunctionsDataAccessDAL.GetECSTransactionsCount(ecsID, fromDate, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public int GetECSTransactionsCount(int ecsID
			, DateTime fromDate
			, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return	wmCommonFunctionsDataAccessDAL.GetECSTransactionsCount(ecsID, fromDate, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Returns the data layer's bool result as is; the overload below forwards null for the
		/// transaction.
		/// </summary>
		public bool DeleteECS(int ecsID
			, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.DeleteECS(ecsID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public bool DeleteECS(int ecsID)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.DeleteECS(ecsID, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Only a transactional form exists; dateFrom is passed on unchanged, with no adjustment of
		/// its time part.
		/// </summary>
		public bool DeleteECSDebitTransaction(int ecsID, DateTime dateFrom, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.DeleteECSDebitTransaction(ecsID, dateFrom, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// A transaction argument is always required here, though the caller may pass null.
		/// </summary>
		public DataRow GetLastECSTransactionDetails(int ecsID, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetLastECSTransactionDetails(ecsID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// ceaseDate is a DateTime here, whereas SaveECSPlan takes ecsCeaseDate as object.
		/// </summary>
		public bool UpdateECSCeaseDate(int ecsID
			, DateTime ceaseDate, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.UpdateECSCeaseDate(ecsID, ceaseDate, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Picked over the ecsDebitTransactionID overload by argument count: three arguments with a
		/// DateTime in the middle bind here; null is forwarded for the transaction.
		/// </summary>
		public void UpdateECSTransactionStatus(int ecsID
			, DateTime proposedDate
			, char status)
		{			
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				wmCommonFunctionsDataAccessDAL.UpdateECSTransactionStatus(ecsID, proposedDate, status, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public void UpdateECSTransactionStatus(int ecsID
			, DateTime proposedDate
			, char status
			, IDbTransaction transaction)
		{			
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// Same update as the overload above, made with the caller's transaction.
				wmCommonFunctionsDataAccessDAL.UpdateECSTransactionStatus(ecsID, proposedDate, status, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Takes the same Category and investmentID pair as GetTransactionCountIn, plus the
		/// caller's transaction, and returns the int result unchanged.
		/// </summary>
		public int GetECSID(Category category, int investmentID, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL= new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetECSID(category, investmentID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL= null;
			}
		}

		public DataTable GetECSListForPlan(int ecsCategory // 1=Policy 2=Investment 3=Asset
			, int investmentID//policykey, assetkey etc
			, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL= new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetECSListForPlan(ecsCategory, investmentID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// The alert type is passed as the WMAlertTypes enum; the int result is returned unchanged.
		/// </summary>
		public int GetAlertSetting(WMAlertTypes alertTypeID, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL= new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetAlertSetting(alertTypeID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public void AlertDelete(WMAlertTypes alertTypeID, int alertTypeMasterID, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL= new WMCommonFunctionsDataAccessDAL(dataLibrary);
				wmCommonFunctionsDataAccessDAL.AlertDelete(alertTypeID, alertTypeMasterID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Forwards all five values in declared order, including the status as a WMAlertStatus enum
		/// and dueDate unchanged.
		/// </summary>
		public void UpdateAlertStatus(WMAlertTypes alertTypeID
			, int AlertTypeMasterID
			, DateTime dueDate
			, WMAlertStatus status
			, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				wmCommonFunctionsDataAccessDAL.UpdateAlertStatus(alertTypeID, AlertTypeMasterID, dueDate, status, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// No transaction parameter; the int result is returned as the data layer gives it.
		/// </summary>
		public int AlertPreviousDaysGet(WMAlertTypes alertTypeID)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.AlertPreviousDaysGet(alertTypeID);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public DataTable PremiumScheduleTableGet(int poliKey, IDbTransaction trans)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.PremiumScheduleTableGet(poliKey, trans);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// The dates arrive as strings and this wrapper neither parses nor validates them before
		/// forwarding.
		/// </summary>
		public DataTable AlertTableSchemaGet(string fromDate, string toDate)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.AlertTableSchemaGet(fromDate, toDate);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public DataRow GetECSLastDebitRow(int ecsID, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetECSLastDebitRow(ecsID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Same lookup as the overload above, with null forwarded for the transaction.
		/// </summary>
		public DataRow GetECSLastDebitRow(int ecsID)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetECSLastDebitRow(ecsID, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}
		
		//------------ for generating alerts start --------------------------------
		public bool GenerateAlerts(WMAlertTypes wmAlertType)
		{
			// Returns the bool from the data layer unchanged; one call covers one alert type.
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GenerateAlerts(wmAlertType);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}
		//------------ for generating alerts end ----------------------------------
		public DataTable GetBrokers(IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetBrokers(transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Same lookup as the overload above, with null forwarded for the transaction.
		/// </summary>
		public DataTable GetBrokers()
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetBrokers(null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// DataRow is a reference type, so any change the data layer makes to ecsMasterRow is
		/// visible to the caller after the call.
		/// </summary>
		public int SaveECSPlan(DataRow ecsMasterRow, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.SaveECSPlan(ecsMasterRow, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Same save as the overload above, with null forwarded for the transaction.
		/// </summary>
		public int SaveECSPlan(DataRow ecsMasterRow)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.SaveECSPlan(ecsMasterRow, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// ecsID is an object and is forwarded without conversion to int.
		/// </summary>
		public DataRow GetECSMasterRow(object ecsID, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetECSMasterRow(ecsID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Same lookup as the overload above, with null forwarded for the transaction.
		/// </summary>
		public DataRow GetECSMasterRow(object ecsID)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.GetECSMasterRow(ecsID, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// The array is forwarded as is; a null or empty ecsDebitRows is not checked here.
		/// </summary>
		public bool SaveECSDebitEntries(int ecsID, DataRow[] ecsDebitRows, IDbTransaction transaction)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.SaveECSDebitEntries(ecsID, ecsDebitRows, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Takes no arguments and no transaction.
		/// </summary>
		public void AlertsUpdateToNull()
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				wmCommonFunctionsDataAccessDAL.AlertsUpdateToNull();
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Check If trasaction exists with this bank account id
		/// </summary>
		/// <param name="bankAccoId"></param>
		/// <returns>true if exists</returns>
		public bool CheckIfTranExistsUnderBank (int bankAccoId)
		{
            // Returns the bool from the shared data-layer check, passing 1 as the first argument.
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
             
            try
            {
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// The three CheckIfTranExists methods make the same data-layer call and differ
				// only in the first argument (1 here, 2 for credit card, 3 for demat account), so
				// these values must stay distinct per method.
				return wmCommonFunctionsDataAccessDAL.CheckIfTranExistsUnderThisPaymentTypeAccount(1, bankAccoId);
            }
            catch
            {
                throw;
            }
            finally
            {
                wmCommonFunctionsDataAccessDAL = null;
            }
		}

		/// <summary>
		/// Check If trasaction exists with this credit card id
		/// </summary>
		/// <param name="creditCardId"></param>
		/// <returns>true if exists</returns>
		public bool CheckIfTranExistsUnderCreditCard (int creditCardId)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
             
			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// Same check as CheckIfTranExistsUnderBank, with 2 as the first argument.
				return wmCommonFunctionsDataAccessDAL.CheckIfTranExistsUnderThisPaymentTypeAccount(2, creditCardId);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Check If trasaction exists with this demat Account id
		/// </summary>
		/// <param name="dematAccountId"></param>
		/// <returns>true if exists</returns>
		public bool CheckIfTranExistsUnderDematAccount (int dematAccountId)
		{
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
             
			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				// Same check as CheckIfTranExistsUnderBank, with 3 as the first argument.
				return wmCommonFunctionsDataAccessDAL.CheckIfTranExistsUnderThisPaymentTypeAccount(3, dematAccountId);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}

		public DataRow GetAgentInfo()
		{
			// This local is named dataLib but holds a WMCommonFunctionsDataAccessDAL, not a
			// DataLib; the field passed in is dataLibrary.
			WMCommonFunctionsDataAccessDAL dataLib = null;

			try
			{
				dataLib = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return dataLib.GetAgentInfo();
			}
			catch
			{
				throw;
			}
			finally
			{
				dataLib = null;
			}
		}

		/// <param name="transaction">Null if no transaction</param>
		public bool SaveTableDataDeleteLog(string tableName, int primaryKeyValue, int deletedBy, IDbTransaction transaction)
		{
			// primaryKeyValue is an int, so only tables with a single int key value can be logged
			// through this method; tableName is forwarded as given.
			WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;

			try
			{
				wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
				return wmCommonFunctionsDataAccessDAL.SaveTableDataDeleteLog(tableName, primaryKeyValue, deletedBy, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				wmCommonFunctionsDataAccessDAL = null;
			}
		}
	}
}
