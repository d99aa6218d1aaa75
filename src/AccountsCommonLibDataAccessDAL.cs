/*
 * Runs the account queries and updates against the OLE DB database through DataLib, mostly as text
 * EXEC statements or plain SELECTs that return a scalar. IsReachMaxCount combines a direct row
 * count of UWAccoMast with GetTotalAccountsAllowed, while GetAccountsCount asks a stored procedure
 * for its count instead. The head-member update uses typed OleDb parameters and runs either alone
 * or inside a caller-supplied transaction. Database and conversion errors propagate unchanged from
 * every method.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Resources;
using Bralerio.Shared.DataAccess;
namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Summary description for AccountsCommonLibDataAccessDAL
	/// </summary>
	internal class  AccountsCommonLibDataAccessDAL
	{
		#region "Member Variables"
		private DataLib dataLibrary=null;
		#endregion

		#region "Public Methods"
		internal AccountsCommonLibDataAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		public bool IsPortFolioExists(int accoID)
		{
			bool portFolioExists = false;
			string sqlQuery = "";

			object resVal = null;

			try
			{
				sqlQuery = "EXEC spCheckIfPortFolioExists " + accoID.ToString();
				resVal = dataLibrary.ExecuteScalar(CommandType.Text, sqlQuery);

				// Any real value counts as an existing portfolio. For example, a first column of 0
				// or an empty string still returns true, and only null or DBNull returns false.
				if(resVal != System.DBNull.Value && resVal != null)
				{
					portFolioExists = true;
				}
			}
				
			catch(System.Data.OleDb.OleDbException e)
			{
				throw;
			}
				
			catch
			{
				throw;
			}
			finally
			{
				resVal = null;
			}

			return portFolioExists;
		}		
		#endregion

		#region "Private Methods"
		/// <summary>
		/// Treats the query's scalar as a count. DBNull gives false, null converts to 0 and gives
		/// false, and 3 gives true. Convert.ToInt16 throws OverflowException for values above
		/// 32767, and that exception is rethrown.
		/// </summary>
		private bool IsRecordExists(string sqlQuery)
		{
			bool recordExists = false;
			object objResult = null;
			int result = 0;

			try
			{
				//executing this query
				objResult = dataLibrary.ExecuteScalar(CommandType.Text, sqlQuery);
			
				//check for return value from query execution
				if(objResult != System.DBNull.Value)
				{
					result = Convert.ToInt16(objResult);
					if(result > 0)
					{						
						recordExists = true;
					}
				}
				else
				{				
					recordExists = false;
				}
			}

			catch(System.Data.OleDb.OleDbException e)
			{
				throw;
			}

			catch
			{
				throw;
			}
			return recordExists;
		}
		#endregion

		public bool IsReachMaxCount()
		{
			bool reachedMaxCount = false;
			string sqlQuery = "";
			object resVal = null;
			int totalAccountsCount = 0;

			try
			{
				sqlQuery = "SELECT Count(*) FROM UWAccoMast";
				resVal = dataLibrary.ExecuteScalar(CommandType.Text, sqlQuery);

				if(resVal != System.DBNull.Value && resVal != null)
				{
					// The limit is fetched only after a usable count comes back. For example, 120
					// accounts with a limit of 120 gives true and 119 gives false. A limit of 0
					// always gives false.
					totalAccountsCount = this.GetTotalAccountsAllowed();

					if(totalAccountsCount != 0 && Convert.ToInt32(resVal) >= totalAccountsCount)
					{
						reachedMaxCount = true;
					}
				}
			}
				
			catch(System.Data.OleDb.OleDbException e)
			{
				throw;
			}
				
			catch
			{
				throw;
			}
			finally
			{
				resVal = null;
			}

			return reachedMaxCount;
		}

		/// <summary>
		/// To derive accounts count
		/// </summary>
		/// <returns></returns>
		internal int GetAccountsCount()
		{
			int accountsCount = 0;

			try
			{
				// Convert.ToInt32 turns a null scalar into 0 but throws InvalidCastException on
				// DBNull. So an empty procedure result and a NULL column behave differently.
				accountsCount = Convert.ToInt32(dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spAccountsCountGet"));
			}
			catch(System.Data.OleDb.OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}

			return accountsCount;
		}

		/// <summary>
		/// To derive total Accounts allowed
		/// </summary>
		/// <returns></returns>
		internal int GetTotalAccountsAllowed()
		{
			object resultObj= 0;

			try
			{
				// Null and DBNull both map to 0, which IsReachMaxCount reads as no account limit.
				resultObj= dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spTotalAccountsAllowed");

				if(resultObj == null || resultObj == DBNull.Value)
					return 0;

				return Convert.ToInt32(resultObj);
			}
			catch(System.Data.OleDb.OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}
		}
	
		/// <summary>
		/// To get all the accounts having customer identity no
		/// </summary>
		/// <returns></returns>
		internal DataTable GetAllAccountsHavingCustIdenNumb()
		{
			DataTable accountsDataTable = null;
			try
			{
				accountsDataTable = dataLibrary.GetDataTable("EXECUTE spAllAccountsHavingCustIdenNumbGet", CommandType.Text);
			}
			catch(System.Data.OleDb.OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}
			
			return accountsDataTable;
		}

		/// <summary>
        /// To call spGroupHeadMemberUpdate 
		/// </summary>
		/// <param name="headMembID"></param>
		/// <param name="groupID"></param>
		/// <param name="transaction"></param>
		internal void UpdateHeadMembID(object headMembID, int groupID, IDbTransaction  transaction)
		{
			IDbDataParameter[] parameters = null;
			
			try
            {
				// OleDb binds parameters by position, not by name. The order head member, then
				// group, must therefore match the parameter order of spGroupHeadMemberUpdate.
				parameters = new IDbDataParameter[2];
				parameters[0] = new OleDbParameter("@HeadMembID", OleDbType.Integer);
				// A null headMembID is sent as SQL NULL. Any other object is passed through as
				// given and must convert to an integer.
				parameters[0].Value = headMembID == null ? DBNull.Value : headMembID;
				parameters[1] = new OleDbParameter("@GrouID", OleDbType.Integer);
				parameters[1].Value = groupID;
				
				// Without a transaction the update runs on its own. With one, it joins the
				// caller's transaction.
				if (transaction == null)
				{
					dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, "spGroupHeadMemberUpdate", parameters);
				}
				else
				{
					dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, "spGroupHeadMemberUpdate", parameters);	
				}
			}
			catch(OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				parameters = null;
			}
		}
	}
}
