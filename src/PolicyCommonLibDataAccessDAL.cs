/*
 * Runs policy reads and writes against the Access database through DataLib. These cover cash-flow
 * rules, premium-deposit checks and dates, fund valuations, master lookup lists, and copying fund
 * NAV history from an external .mdb file. Most queries are Jet SQL built as text, using IIf,
 * parenthesised nested joins and the [file path].Table syntax for reading another database.
 * TransferLIFundNAVToWMagicDB drives the NAV copy by calling the insert step and then the update
 * step with the same transaction.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Resources;
using System.Text;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared;
using Bralerio.Shared.CommonLibrary;
using Bralerio.Shared.VMGold.WM.CommonLibrary;
using Bralerio.Shared.VMGold.Common;


namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Summary description for PolicyCommonLibDataAccessDAL.
	/// </summary>
	internal class PolicyCommonLibDataAccessDAL
	{
		#region "Member Variables"
		private DataLib dataLibrary=null;
		#endregion

		#region "Public Methods"
		/// <summary>
		/// constructor
		/// </summary>
		internal PolicyCommonLibDataAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		/// <summary>
		/// Method to get product cash flow rules for given product and term.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		internal DataTable GetProductCashFlowRules(DBParameters parameters)
		{
			try
			{
				// ProdID and Term are placed directly into the EXECUTE text, in that order and
				// separated by a comma.
				return dataLibrary.GetDataTable("EXECUTE spProductCashFlowRulesGet " + 
					parameters.Item("ProdID").Value + ", " + parameters.Item("Term").Value);
			}
			catch(OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}

		}
		/// <summary>
		/// Example: a policy with one deposit row that was edited after creation gives true, two
		/// rows give true, and no rows give false.
		/// </summary>
		internal bool IsPremDepoOrRecordUpdated(int poliKey)
		{
			bool value=false;
			int count=0;
			count = Convert.ToInt32(dataLibrary.ExecuteScalar(CommandType.Text,"SELECT COUNT(PremDepoKey) FROM UWLIPremDepo WHERE PoliKey="+poliKey));
			if(count > 1) // if more than one record is found in UWLIPremDepo for the given policy
			{
				value = true;
			}
			else if(count == 1) // if only one record is found in UWLIPremDepo , then compare CreaOn and ModiOn dates
			{
				value = Convert.ToBoolean(dataLibrary.ExecuteScalar(CommandType.Text,"SELECT IIf(ModiOn>CreaOn,true,false) FROM UWLIPremDepo WHERE PoliKey="+poliKey));
			}
			else if(count < 1) // if no record is found in UWLIPremDepo
			{
				value = false;
			}
			return value;
		}

		internal void SaveNextPremiumDate(object fupDate, object dueDate, int policyKey, IDbTransaction trans)
		{
			IDbDataParameter[] parameters=null;
			try
			{

				// OleDb binds these by position, so FUPDate, DueDate, PoliKey must stay in the
				// order the stored procedure expects. The date objects are passed as given, so a
				// DBNull date is sent as NULL.
				parameters = new IDbDataParameter[3];
				parameters[0] = new OleDbParameter("@FUPDate",OleDbType.DBDate);
				parameters[0].Value = fupDate;
				parameters[1] = new OleDbParameter("@DueDate",OleDbType.DBDate);
				parameters[1].Value = dueDate;
				parameters[2] = new OleDbParameter("@PoliKey",OleDbType.Integer);
				parameters[2].Value = policyKey;
				
				if(trans == null)
				{
					dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure,"spPremiumDepositsPolicyUpdate",parameters);
				}
				else
				{
					dataLibrary.ExecuteNonQuery(trans,CommandType.StoredProcedure,"spPremiumDepositsPolicyUpdate",parameters);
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

		// Get policy fund values
		internal DataTable GetPolicyFundValues(object policyKey)
		{
			StringBuilder sbCommand;
			string policyAdd="";
			
			try
			{
				// Only the first item of the DBParameters is read; its text is converted to an
				// integer, and Convert.ToInt32 throws FormatException if it is not numeric.
				DBParameters sqlParams=(DBParameters) policyKey;
				sbCommand = new StringBuilder();
				// When policyKey is null no WHERE is appended, so fund rows for all policies are
				// returned.
				if(policyKey!=null)
					policyAdd=" WHERE P.PoliKey=" + Convert.ToInt32(sqlParams.Item(0).Value.ToString());
				
				sbCommand.Length = 0;

				// FundValue is NAV times held units; for example, a NAV of 12.5 and 200 units
				// gives 2500. The inner joins drop fund balances that have no latest NAV or no
				// fund master row.
				sbCommand.Append(" Select P.PoliNumb , P.AccoID ,X.FundName,  N.NAV ,  N.AsOnDate , F.CBUnits AS [UnitsHeld] , N.NAV *F.CBUnits" +
					"  AS [FundValue]  ");
				sbCommand.Append(" FROM (( UWLIPolicy AS P INNER JOIN  UWLIPoliFundBala AS F ON P.PoliKey = F.PoliKey ) ");
				sbCommand.Append(" INNER JOIN vwLILatestNavs AS N  On F.FundID =N.FundID) ");
				sbCommand.Append(" INNER JOIN SWLIFundMast AS X On F.FundID = X.FundID ");
				sbCommand.Append(policyAdd);
				return dataLibrary.GetDataTable(sbCommand.ToString(),"FundValuationData");

			}
			catch             
			{
				throw;
			}
		}
		
		internal DataTable GetPolicyFundValues(string whereClause)
		{
			StringBuilder sbCommand;
			try
			{
				sbCommand = new StringBuilder();

				// An empty clause means no filter. Otherwise the caller's condition may use the
				// aliases P, F, N, X, S and A defined below.
				if (whereClause!="")
				{
					whereClause = " WHERE "+whereClause;
				}

				sbCommand.Length = 0;

				sbCommand.Append(" Select P.PoliNumb , P.AccoID ,X.FundName,  N.NAV ,  N.AsOnDate , F.CBUnits AS [UnitsHeld] , ");
				// A null NAV or null units count as 0, and the product is rounded to a whole
				// number. For example, a NAV of 10.2 and 5.5 units gives 56.1, stored as 56.
				sbCommand.Append(" Round(  IIF( ISNULL(N.NAV ) ,0,N.NAV)  * IIF( ISNULL( F.CBUnits ) ,0, F.CBUnits)  )  AS [FundValue] , A.GrouID  ");
				sbCommand.Append(" FROM (((( UWLIPolicy AS P INNER JOIN  UWLIPoliFundBala AS F ON P.PoliKey = F.PoliKey ) ");
				sbCommand.Append(" INNER JOIN vwLILatestNavs AS N  On F.FundID =N.FundID) ");
				sbCommand.Append(" INNER JOIN SWLIFundMast AS X On F.FundID = X.FundID ) ");
				// These joins exclude policies without a matching status or account row, and they
				// supply A.GrouID.
				sbCommand.Append(" INNER JOIN vwPolicyStatus AS S ON P.PoliStatCode=S.PoliStatID) ");
				sbCommand.Append(" INNER JOIN UWAccoMast AS A ON A.AccoID=P.AccoID "); 
				sbCommand.Append(whereClause);
				return dataLibrary.GetDataTable(sbCommand.ToString(),"FundValuationData");
			}
			catch
			{
				throw;
			}
		}
		
		/// <summary>
		/// Inserts missing NAV rows first, then overwrites matching ones using the same
		/// transaction. It returns true only when both statements complete; any failure arrives as
		/// an exception, never as false.
		/// </summary>
		internal bool TransferLIFundNAVToWMagicDB(string mdbFilePath, int fundID, IDbTransaction transaction)
		{
			bool isCompleted = false;

			try
			{
				this.InsertNAVInWMagicDB(mdbFilePath, fundID, transaction);
				this.UpdateNAVInWMagicDB(mdbFilePath, fundID, transaction);
				isCompleted = true;	
			}
			catch
			{
				throw;
			}

			return isCompleted;
			
		}

		private bool InsertNAVInWMagicDB(string mdbFilePath, int fundID, IDbTransaction transaction)
		{
			bool isCompleted = false;
			// The LEFT JOIN with the IS NULL test keeps only external rows whose FundID and
			// NAVDate pair is absent locally. The inner join limits them to funds in
			// vwLIInvestedFunds.
			string sqlQuery = "INSERT INTO SWLINAVHist ( FUNDID, NAVDATE, NAV, UpdaActi, ActiDateTime )" +
							  "SELECT A.FUNDID , A.NAVDATE , A.NAV, A.UpdaActi , A.ActiDateTime " + 
							  " FROM ([" + mdbFilePath + "].SWLINAVHist AS A " +
							  "INNER JOIN vwLIInvestedFunds C ON A.FundID = C.FundID) "+
							  "LEFT JOIN SWLINAVHist AS B ON (A.FundID=B.FundID) AND (A.NAVDate=B.NAVDate) " + 
							  "WHERE B.FundID IS NULL AND B.NAVDate IS NULL";

			try
			{
				// The AND extends the trailing WHERE. A fundID of 0 or less copies every invested
				// fund, while 7 appends A.FundID = 7.
				if(fundID > 0)	//if only a single fund
					sqlQuery = sqlQuery + " AND A.FundID = " + fundID.ToString();

				if(transaction != null)
				{
					dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery);
				}
				else
				{
					dataLibrary.ExecuteNonQuery(CommandType.Text, sqlQuery);
				}
				isCompleted = true;
			}
			catch(OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}

			return isCompleted;
		}
		
		private bool UpdateNAVInWMagicDB(string mdbFilePath, int fundID, IDbTransaction transaction)
		{
			bool isCompleted = false;
			// Jet's multi-table UPDATE pairs local and external rows on FundID and NAVDate and
			// copies each column from the external file. Unlike the insert, it is not limited to
			// vwLIInvestedFunds.
			string sqlQuery = "UPDATE SWLINAVHist AS A, [" + mdbFilePath + "].SWLINAVHist AS B SET A.FUNDID = B.FUNDID, " +
							"A.NAVDATE = B.NAVDATE, A.NAV = B.NAV, A.UpdaActi = B.UpdaActi, A.ActiDateTime = B.ActiDateTime " +
							"WHERE A.FundID=B.FundID AND A.NAVDate=B.NAVDate";
			
			try
			{
				if(fundID > 0)	//if only a single fund
					sqlQuery = sqlQuery + " AND B.FundID = " + fundID.ToString();

				if(transaction != null)
				{
					dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery);
				}
				else
				{
					dataLibrary.ExecuteNonQuery(CommandType.Text, sqlQuery);
				}
				
				isCompleted = true;
			}
			catch(OleDbException e)
			{
				throw;
			}
			catch
			{
				throw;
			}

			return isCompleted;
		}

		/// <summary>
		/// Method to get the insurers, products, funds and riders data.
		/// </summary>
		/// <returns></returns>
		internal DataSet LifePolicyMasterDataGet(object parameters)
		{
			DataSet resultsDataSet = null;
			
			DataTable dtInsurers = null;
			DataTable dtFunds = null;
			DataTable dtProducts = null;
			DataTable dtRiders = null;
			string strSQL="";
			
			try
			{
				strSQL = "SELECT InsuID , InsuShorName FROM  vwLIInsurers ";
				dtInsurers = dataLibrary.GetDataTable(strSQL);
				dtInsurers.TableName = "Insurers";
				
				strSQL = "SELECT ProdID ,ProdCode ,ProdShorName FROM  vwLIProducts ";
				dtProducts = dataLibrary.GetDataTable(strSQL);
				dtProducts.TableName = "Products";
				
				strSQL = "SELECT FundID ,VMProFundID ,FundShorName FROM  vwProductFunds ";
				dtFunds = dataLibrary.GetDataTable(strSQL);
				dtFunds.TableName = "Funds";
				
				strSQL = "SELECT  RideID , VMProRideID , RideShorName FROM SWLIRideMast ";
				dtRiders = dataLibrary.GetDataTable(strSQL);
				dtRiders.TableName = "Riders";

				// Tables are named before they are added so callers can fetch them by name.
				// AcceptChanges leaves the set with no pending changes.
				resultsDataSet = new DataSet();
				resultsDataSet.Tables.Add(dtInsurers);
				resultsDataSet.Tables.Add(dtProducts);
				resultsDataSet.Tables.Add(dtFunds);
				resultsDataSet.Tables.Add(dtRiders);

				resultsDataSet.AcceptChanges();
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}

			return resultsDataSet;
		}
		internal DataTable GetAllPolicies()
		{
			DataTable allPolicies=null;
			try
			{
				// spAllPoliciesGet is a stored procedure
				allPolicies = dataLibrary.GetDataTable("EXECUTE spAllPoliciesGet");
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}

			return allPolicies;
		}
		#endregion
	}
}
