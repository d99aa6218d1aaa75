/*
 * Public accounts data-access layer: each method builds a fresh AccountsCommonLibDataAccessDAL on
 * the shared DataLib, forwards its arguments and hands back the result. Exceptions from the inner
 * class are rethrown unchanged, so callers see the original database errors. Apart from the
 * DataLib reference nothing is kept between calls, so the class holds no connection or transaction
 * of its own. To run a head-member change inside a transaction the caller already opened, use the
 * UpdateHeadMembID overload that takes an IDbTransaction.
 */
using System.Data;
using System.Resources;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Summary description for AccountsCommonLibAccessDAL
	/// </summary>
	public class AccountsCommonLibAccessDAL : IAccountsCommonLibDAL
	{
		#region "Member Variables"
		/// <summary>
		/// Shared connection helper handed to every inner object. It is only assigned in the
		/// constructor, so if it is null every call fails once the inner class uses it.
		/// </summary>
		private DataLib dataLibrary=null;
		#endregion

		#region "Public Methods"
		public AccountsCommonLibAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		/// <summary>
		/// True when the portfolio check for accoID yields any scalar that is neither null nor
		/// DBNull.
		/// </summary>
		public bool IsPortFolioExists(int accoID)
		{
			bool portFolioExists = false;
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
				portFolioExists = accountsCommonLibDataAccessDAL.IsPortFolioExists(accoID);
			}

			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}

			return portFolioExists;
		}

		/// <summary>
		/// True only when a non-zero account limit is set and the current account count meets or
		/// exceeds it.
		/// </summary>
		public bool IsReachMaxCount()
		{
			bool reachedMaxCount = false;
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
				reachedMaxCount = accountsCommonLibDataAccessDAL.IsReachMaxCount();
			}
			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}

			return reachedMaxCount;
		}

		public int GetAccountsCount()
		{
			int accountsCount = 0;
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
				accountsCount = accountsCommonLibDataAccessDAL.GetAccountsCount();
			}
			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}

			return accountsCount;
		}

		/// <summary>
		/// A result of 0 means no limit was found, and IsReachMaxCount treats that as unlimited.
		/// </summary>
		public int GetTotalAccountsAllowed()
		{
			int totalAccountsAllowed=0;
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
				totalAccountsAllowed = accountsCommonLibDataAccessDAL.GetTotalAccountsAllowed();
			}
			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}

			return totalAccountsAllowed;
		}

		public DataTable GetAllAccountsHavingCustIdenNumb()
		{
			DataTable custIdenDataTable=null;
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
				custIdenDataTable = accountsCommonLibDataAccessDAL.GetAllAccountsHavingCustIdenNumb();
			}
			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}

			return custIdenDataTable;
		}

		/// <summary>
		/// Runs the head-member update outside any caller transaction by passing a null
		/// transaction. A null headMembID is sent as DBNull.
		/// </summary>
		public void UpdateHeadMembID(object headMembID,int groupID)
		{
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
					accountsCommonLibDataAccessDAL.UpdateHeadMembID(headMembID, groupID, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}
		}

		
		/// <summary>
		/// When a transaction is given, the update joins it and commits or rolls back with the
		/// caller's other work. A null transaction behaves like the two-argument overload.
		/// </summary>
		public void UpdateHeadMembID(object headMembID,int groupID, IDbTransaction  transaction)
		{
			AccountsCommonLibDataAccessDAL accountsCommonLibDataAccessDAL = null;

			try
			{
				accountsCommonLibDataAccessDAL = new AccountsCommonLibDataAccessDAL(dataLibrary);
					accountsCommonLibDataAccessDAL.UpdateHeadMembID(headMembID, groupID, transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				accountsCommonLibDataAccessDAL = null;
			}
		}
		#endregion

	}
}
