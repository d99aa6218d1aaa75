/*
 * Reads and writes scheme information in the UWScheme table, and account ID details through stored
 * procedures, all through the shared DataLib without transactions. Text values go into SQL
 * literals through EscapeSqlText, while ids are appended as integers. Outside the EzyRiches
 * edition, saves target the row with ScheID 1, while EzyRiches keys scheme rows by their ScheInfo
 * text. Every method rethrows any exception unchanged.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;
using System.Data.SqlClient;
using Bralerio.Shared.CommonLibrary.Exceptions;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    /// <summary>
    /// Implements ISchemeDAL over the DataLib it is given and holds no other state.
    /// </summary>
    public class SchemeDAL : ISchemeDAL
    {
        /// <summary>
        /// Lib object holds DataLib class to perform database operations
        /// </summary>
        private DataLib dataLibrary = null;

        public SchemeDAL(DataLib datalib)
        {
            // Stores the DataLib without checking it; a null here fails only at the first query.
            this.dataLibrary = datalib;
        }

        /// <summary>
        /// Doubles single quotes so the value can be used inside a SQL string literal
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Example: O'Brien becomes O''Brien, so the quote stays part of the value inside the
            // quotes. A null stays null, and when concatenated into a query it adds no characters,
            // giving ''.
            return value == null ? null : value.Replace("'", "''");
        }

        #region Scheme

        public DataRow GetSchemeData(string otheInfo)
        {
            string strSqlQueryText = "";
            DataTable tmpDataTable = null;
            DataRow tmpDataRow = null;
            System.Int32 schemeId = 0;
            try
            {
                if (schemeId != 0) strSqlQueryText = "SELECT  *  FROM  UWScheme WHERE ScheID =" + schemeId;
                else
                {
                    // Matches the argument against the ScheInfo column; for x'y the text ends in
                    // WHERE ScheInfo = 'x''y'.
                    strSqlQueryText = "SELECT  *  FROM  UWScheme WHERE ScheInfo = '" + EscapeSqlText(otheInfo) + "'";
                }
                tmpDataTable = dataLibrary.GetDataTable(strSqlQueryText);
                // Returns the first row the query gives back, or null when none match; any further
                // matches are ignored.
                if (tmpDataTable.Rows.Count > 0)
                {
                    tmpDataRow = tmpDataTable.Rows[0];
                }
            }
            catch (SqlException)
            {
                // Each typed catch, like the general one, rethrows unchanged, so callers see the
                // original SqlException, OleDbException or other exception.
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                throw;
            }
            return tmpDataRow;
        }

        /// <summary>
        /// Method to get records from the master table and put them in data 
        /// table
        /// </summary>
        public DataRow GetSchemeData(int schemeId)
        {
            // To store the sql query
            string strSqlQueryText = "";
            // Data table to hold the schema info
            DataTable tmpDataTable = null;
            // Data row to hold the schema info
            DataRow tmpDataRow = null;

            try
            {
                // Sql query to get the data
                strSqlQueryText = "SELECT  *  FROM  UWScheme WHERE ScheID =" + schemeId;
                // Create and fill the data table
                tmpDataTable = dataLibrary.GetDataTable(strSqlQueryText);
                // Null when no row has that ScheID; the id is appended as an integer, so 5 gives
                // WHERE ScheID =5.
                if (tmpDataTable.Rows.Count > 0)
                {
                    tmpDataRow = tmpDataTable.Rows[0];
                }
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                throw;
            }
            return tmpDataRow;
        }

        /// <summary>
        /// Always targets the row with ScheID 1 and never inserts; if that row is missing, the
        /// UPDATE changes no rows.
        /// </summary>
        public void SaveSchemeData(String scheInfo, String otheInfo)
        {
            string strSqlQueryText = "";
            try
            {
                // An empty otheInfo leaves the stored OtheInfo as it is. A null is not empty, so
                // it writes OtheInfo = '' because the escaped null adds no text.
                if (otheInfo != "")
                    strSqlQueryText = "UPDATE  UWScheme set Scheinfo = '" + EscapeSqlText(scheInfo) + "' , OtheInfo = '" + EscapeSqlText(otheInfo) + "'"
                        + "  WHERE ScheID = 1";
                else
                    strSqlQueryText = "UPDATE  UWScheme set Scheinfo = '" + EscapeSqlText(scheInfo) + "' WHERE ScheID = 1";

                dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlQueryText);

            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Method to save the Scheme data
        /// </summary>
        public void SaveSchemeData(String scheInfo, String otheInfo, WMEditionType wmEditionType)
        {
            string strSqlQueryText = null;
            object tmpScalar = null;
            try
            {

                // EzyRiches keys rows by ScheInfo: a new ScheInfo value inserts a row, while an
                // existing one only has its OtheInfo replaced.
                if (wmEditionType == WMEditionType.EzyRiches)
                {
                    strSqlQueryText = " SELECT COUNT(ScheID) FROM UWScheme WHERE ScheInfo = '" + EscapeSqlText(scheInfo) + "' ";
                    tmpScalar = dataLibrary.ExecuteScalar(CommandType.Text, strSqlQueryText);
                    strSqlQueryText = "";

                    if (tmpScalar == null || Convert.ToInt32(tmpScalar) == 0)
                    {
                        strSqlQueryText = " INSERT INTO UWScheme(ScheInfo,OtheInfo) VALUES ('"
                                + EscapeSqlText(scheInfo) + "', '" + EscapeSqlText(otheInfo) + "') ";
                    }
                    else
                    {
                        // With an empty otheInfo the query text stays empty and the check below
                        // skips execution, so an existing scheme row is left unchanged.
                        if (otheInfo != "")
                        {
                            strSqlQueryText = " UPDATE UWScheme SET OtheInfo = '" + EscapeSqlText(otheInfo)
                                + "' WHERE ScheInfo = '" + EscapeSqlText(scheInfo) + "' ";
                        }
                    }
                }
                else
                {
                    // Other editions work on the single row with ScheID 1, inserting when the
                    // count is zero and updating it otherwise.
                    strSqlQueryText = " SELECT COUNT(ScheID) FROM UWScheme WHERE ScheID = 1";
                    tmpScalar = dataLibrary.ExecuteScalar(CommandType.Text, strSqlQueryText);
                    strSqlQueryText = "";

                    if (tmpScalar == null || Convert.ToInt32(tmpScalar) == 0)
                    {
                        strSqlQueryText = " INSERT INTO UWScheme(ScheInfo,OtheInfo) VALUES ('"
                                + EscapeSqlText(scheInfo) + "', '" + EscapeSqlText(otheInfo) + "') ";
                    }
                    else
                    {
                        // An empty otheInfo updates ScheInfo alone and keeps the stored OtheInfo.
                        if (otheInfo != "")
                        {
                            strSqlQueryText = " UPDATE UWScheme SET ScheInfo = '" + EscapeSqlText(scheInfo)
                                + "', OtheInfo = '" + EscapeSqlText(otheInfo) + "' WHERE ScheID = 1";
                        }
                        else
                        {
                            strSqlQueryText = " UPDATE UWScheme SET ScheInfo = '" + EscapeSqlText(scheInfo)
                                + "' WHERE ScheID = 1";

                        }
                    }
                }
                // Empty text means nothing to run, which happens only in the EzyRiches branch with
                // an existing ScheInfo and an empty otheInfo.
                if (strSqlQueryText != "")
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlQueryText);
                }
            }
            catch (OleDbException)
            {
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                throw;
            }
            finally
            {
                tmpScalar = null;
            }

        }

        #endregion

        #region Account ID

        public DataRow GetMasterRow(object primaryKey)
        {
            // To hold the account ID details
            DataTable ToHoldDataTable = null;
            DataRow ToHoldDataRow = null;

            // Runs spAccountIDDetailsGet without arguments and returns its first row.
            try
            {
                // To run procedure name
                ToHoldDataTable = dataLibrary.GetDataTable("EXECUTE spAccountIDDetailsGet");

                // With no rows, NewRow gives a row with the result's columns that is not added to
                // the table, so callers get a row to fill instead of null.
                if (ToHoldDataTable.Rows.Count == 0)
                {
                    return ToHoldDataTable.NewRow();
                }

                ToHoldDataRow = ToHoldDataTable.Rows[0];
            }
            catch
            {
                throw;

            }
            return ToHoldDataRow;
        }

        public bool SaveMaster(DataRow masterRow)
        {
            // Data parameter to hold the data to save the data
            IDbDataParameter[] dataParameter = null;
            string strStoredProName = "spAccountIDDetailsSave";
            try
            {
                // Fill all the parameters 
                dataParameter = new OleDbParameter[2];
                // OleDb binds parameters by position, so this order must match
                // spAccountIDDetailsSave. A missing column in masterRow throws ArgumentException
                // from the DataRow indexer before anything runs.
                dataParameter[0] = new OleDbParameter("@CustIdenNumb", masterRow["CustIdenNumb"]);
                dataParameter[1] = new OleDbParameter("@ChecSum", masterRow["ChecSum"]);
                // Execute the query
                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, strStoredProName, dataParameter);

                // Returns true or throws; it never returns false.
                return true;
            }
            // If any exception occurs, but throw the same exception
            catch (OleDbException)
            {
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                throw;
            }
            finally
            {
                dataParameter = null;
            }
        }


        #endregion
    }
}
