/*
 * Reads the database's current version row and moves stock closing prices ("Bhav") from an
 * external Access file into the local SWSTBhav table. It also reads prices back and deletes an
 * account's transactions for one scrip. Both classes wrap the DataLib handed to their constructor
 * and send text SQL or EXECUTE calls through it. Most methods take an optional IDbTransaction and
 * use the transactional overload when it is not null. Every catch block rethrows unchanged.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.CommonLibrary;
using Bralerio.Shared.VMGold.Common;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.VMGold.WM.CommonLibrary;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM.CommonLib;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    class VersionAccessDataDAL
    {
        /// <summary>
        /// Supplied by the constructor and used for every query; it is not checked for null here.
        /// </summary>
        private DataLib dataLibrary = null;

        #region Constructor
        internal VersionAccessDataDAL(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        #endregion

        /// <summary>
        /// Returns only the first row of spCurrDBVersionGet's result; any further rows are ignored.
        /// </summary>
        internal DataRow GetWMCurrentDBVersion()
        {
            DataTable dtblDBVersion = null;
            DataRow drowVersion = null;

            try
            {
                dtblDBVersion = dataLibrary.GetDataTable("EXECUTE spCurrDBVersionGet", CommandType.Text);
                if (dtblDBVersion != null && dtblDBVersion.Rows.Count > 0)
                {
                    drowVersion = dtblDBVersion.Rows[0];
                }
                else
                {
                    // A null or empty result is raised as an error, so callers get a row or an
                    // exception and never null.
                    throw new System.Exception("DB version not found in database.");
                }
            }
            catch (OleDbException)
            {
                // The bare throw keeps the original stack trace; neither handler changes the
                // exception.
                throw;
            }
            catch
            {
                throw;
            }

            return drowVersion;
        }
    }
   
    class StocksCommonLibDataAccessDAL
    {
        private DataLib dataLibrary = null;
        internal StocksCommonLibDataAccessDAL(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
     
        /// <summary>
        /// When scriID &gt; 0 it first asks spSTCheckPriceExists whether that scrip already has
        /// prices on that exchange and, if so, returns true without copying. When scriID &lt;= 0
        /// the check is skipped and the copy covers every invested stock. On every path that does
        /// not throw, the method returns true.
        /// </summary>
        internal bool TransferStockPricesToWMagicDB(string mdbFilePath,int scriID,int exchange,IDbTransaction idbTransaction)
        {
            bool blRetVal = false;
            object objReturn = null;

            try
            {
                if (scriID > 0)
                {
                    // With a transaction, the existence check runs inside the caller's
                    // transaction, like the insert and update that follow.
                    if (idbTransaction == null)
                    {
                        objReturn = this.dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spSTCheckPriceExists " + scriID + "," + exchange);
                    }
                    else
                    {
                        objReturn = this.dataLibrary.ExecuteScalar(idbTransaction, CommandType.Text, "EXECUTE spSTCheckPriceExists " + scriID + "," + exchange);
                    }

                    // Null or DBNull counts as "no prices". For example, a scalar of 3 returns at
                    // once, while 0 falls through to the copy.
                    if (objReturn != null && objReturn != DBNull.Value && Convert.ToInt16(objReturn) > 0)
                    {
                        return true;
                    }
                }

                // Insert runs before update. The insert adds rows missing locally, then the update
                // overwrites Bhav on every matching row, including the rows just inserted.
                this.InsertStockPricesInWMagicDB(mdbFilePath, scriID, exchange, idbTransaction);
                this.UpdateStockPricesInWMagicDB(mdbFilePath, scriID, exchange, idbTransaction);

                blRetVal = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return blRetVal;
        }

        /// <summary>
        /// The [path].SWSTBhav syntax makes Access read the table straight from the external file.
        /// The inner join with vwSTInvestedStocks limits rows to invested stocks, matching ExchType
        /// to ExchID. The left join plus the IS NULL tests keep only rows whose (ScriID, BhavDate,
        /// ExchType) is not already local, so a rerun adds no duplicates.
        /// </summary>
        private bool InsertStockPricesInWMagicDB(string mdbFilePath, int scriID, int exchange, IDbTransaction idbTransaction)
        {
            bool blRetVal = false;
            string strQuery = @"INSERT INTO SWSTBhav (ScriID, ExchType, BhavDate, Bhav) SELECT A.ScriID, A.ExchType, A.BhavDate, A.Bhav FROM ([" + mdbFilePath + @"].SWSTBhav AS A INNER JOIN vwSTInvestedStocks B ON A.ScriID = B.ScriID AND A.ExchType = B.ExchID) LEFT JOIN SWSTBhav AS C ON (A.ScriID = C.ScriID) AND (A.BhavDate =  C.BhavDate) AND (A.ExchType = C.ExchType) WHERE C.ScriID IS NULL AND C.BhavDate IS NULL AND C.ExchType IS NULL";

            try
            {
                if (scriID > 0)
                {
                    // For example, scriID 42 and exchange 2 append " AND A.ScriID = 42 AND
                    // A.ExchType = 2"; without a positive scriID all invested stocks are copied.
                    strQuery += " AND A.ScriID = " + scriID + " AND A.ExchType = " + exchange;
                }
                
                if (idbTransaction == null)
                {
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, strQuery);
                }
                else
                {
                    this.dataLibrary.ExecuteNonQuery(idbTransaction, CommandType.Text, strQuery);
                }

                blRetVal = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return blRetVal;
        }

        /// <summary>
        /// Uses Access's multi-table UPDATE to copy Bhav from the file into local rows matching on
        /// ScriID, BhavDate and ExchType. Rows present only in the file are untouched here. Unlike
        /// the insert, this is not limited to vwSTInvestedStocks.
        /// </summary>
        private bool UpdateStockPricesInWMagicDB(string mdbFilePath, int scriID, int exchange, IDbTransaction idbTransaction)
        {
            bool blRetVal = false;
            string strQuery = @"UPDATE SWSTBhav AS A, [" + mdbFilePath + @"].SWSTBhav AS B SET A.Bhav = B.Bhav WHERE A.ScriID=B.ScriID AND A.BhavDate=B.BhavDate AND A.ExchType = B.ExchType";

            try
            {
                if (scriID > 0)
                {
                    // The filter is on the file side B; the join's equality tests make it select
                    // the same local rows as filtering on A.
                    strQuery += " AND B.ScriID = " + scriID + " AND B.ExchType = " + exchange;
                }

                if (idbTransaction == null)
                {
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, strQuery);
                }
                else
                {
                    this.dataLibrary.ExecuteNonQuery(idbTransaction, CommandType.Text, strQuery);
                }

                blRetVal = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return blRetVal;
        }

        /// <summary>
        /// Returns spSTBhavOfScripGet's rows for the scrip between the two dates, inside the given
        /// transaction when there is one.
        /// </summary>
        internal DataTable GetBhavOfScrip(int scripID, DateTime fromDate, DateTime toDate, IDbTransaction idbTransaction) 
        {
            try
            {
                if (idbTransaction == null)
                {
                    // Dates go in as "dd/MMM/yyyy", so 5 March 2024 becomes '05/Mar/2024'; the
                    // month name is written out, in the invariant culture, so day and month
                    // cannot be swapped.
                    return this.dataLibrary.GetDataTable("EXECUTE spSTBhavOfScripGet " + scripID
                        + ", '" + fromDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture)
                        + "', '" + toDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'", CommandType.Text);
                }
                else
                {
                    return this.dataLibrary.GetDataTable(idbTransaction, "EXECUTE spSTBhavOfScripGet " + scripID
                        + ", '" + fromDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture)
                        + "', '" + toDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'", CommandType.Text);
                }
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Collects the TranIDs of UWSTTransaction rows for this scrip in any demat account that
        /// UWDemaAccoMast links to accountID. It logs each one through SaveTableDataDeleteLog, then
        /// deletes them with spSTAccountScripTransactionsDelete. The logging has to come first
        /// because the rows are gone after the procedure runs.
        /// </summary>
        internal bool DeleteStocksAccountScripTransactions(int accountID, int scripID, IDbTransaction idbTransaction)
        {
            WMCommonFunctionsAccessDAL wmCommonFuncAccessDAL = new WMCommonFunctionsAccessDAL(this.dataLibrary);
            DataTable dtblTransactions = null;
            // Every log entry written here records 1 as the deleter.
            int deletedBy = 1;
            string sqlSelect="";

            try
            {
                sqlSelect = "SELECT TranID FROM UWSTTransaction " +
                        " WHERE ScriID = " + scripID + " AND DemaAccoID IN (SELECT DemaAccoID FROM UWDemaAccoMast WHERE AccoID = " + accountID + ")";

                if (idbTransaction == null)
                {
                    dtblTransactions = this.dataLibrary.GetDataTable(sqlSelect);
                    foreach (DataRow drowTransaction in dtblTransactions.Rows)
                    {
                        //Save the data as log before deleting
                        wmCommonFuncAccessDAL.SaveTableDataDeleteLog("UWSTTransaction", Convert.ToInt32(drowTransaction["TranID"]), deletedBy, null);
                    }
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE spSTAccountScripTransactionsDelete " + accountID + ", " + scripID);
                }
                else
                {
                    // The same transaction is passed to the select, each log call and the delete,
                    // so all of them run in one transaction.
                    dtblTransactions = this.dataLibrary.GetDataTable(idbTransaction, sqlSelect);
                    foreach (DataRow drowTransaction in dtblTransactions.Rows)
                    {
                        //Save the data as log before deleting
                        wmCommonFuncAccessDAL.SaveTableDataDeleteLog("UWSTTransaction", Convert.ToInt32(drowTransaction["TranID"]), deletedBy, idbTransaction);
                    }
                    this.dataLibrary.ExecuteNonQuery(idbTransaction, CommandType.Text, "EXECUTE spSTAccountScripTransactionsDelete " + accountID + ", " + scripID);
                }

                return true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The byte is cast to ExchangeType: BSE reads ExchType 1 and NSE reads ExchType 2. Any
        /// other value runs no query and yields 0. The date is written as an Access literal, e.g. 5
        /// March 2024 becomes #05/Mar/2024#. This method takes no transaction, so it always runs
        /// outside one.
        /// </summary>
        internal double GetScripPrice(int scripID, byte exchangeID, DateTime date)
        {
            object objPrice = null;

            try
            {
                switch ((ExchangeType)exchangeID)
                {
                    case ExchangeType.BSE:

                        objPrice = this.dataLibrary.ExecuteScalar(CommandType.Text, @"SELECT TOP 1 Bhav 
                                    FROM SWSTBhav 
                                    WHERE ScriID = " + scripID + @" AND ExchType = 1 AND BhavDate = #" + date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#");
                        break;
                    case ExchangeType.NSE:

                        objPrice = this.dataLibrary.ExecuteScalar(CommandType.Text, @"SELECT TOP 1 Bhav 
                                    FROM SWSTBhav 
                                    WHERE ScriID = " + scripID + @" AND ExchType = 2 AND BhavDate = #" + date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#");
                        break;
                }

                // A missing row, DBNull, or an unmatched exchange all come back as 0, the same as
                // a stored price of zero.
                if (objPrice == null || objPrice == DBNull.Value)
                {
                    objPrice = 0;
                }
                return Convert.ToDouble(objPrice);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }
    }
}
