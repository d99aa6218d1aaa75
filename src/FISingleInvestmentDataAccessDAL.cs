using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;
using Bralerio.Shared.CommonLibrary.Exceptions;


namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    /// <summary>
    /// Reads rates and deposit rows for fixed-income single investments, and saves or deletes their
    /// transactions. When asked, it also updates the matching ECS status.
    /// </summary>
    internal class FISingleInvestmentDataAccessDAL
    {
        /// <summary>
        /// Lib object holds DataLib class to perform database operations
        /// </summary>
        private DataLib dataLibrary = null;

        internal FISingleInvestmentDataAccessDAL(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Method to get Fixed income rates as per the scheme code and investment date
        /// </summary>
        internal DataRow GetFISingleInvestmentRate(int scheCode, DateTime investmentDate)
        {
            string strSqlCommand = "spFixedIncomeScheRateGet";
            DataTable tmpDataTable = null;
            DataRow tmpDataRow = null;
            try
            {
                // The date is formatted as an Access #date# literal with a three-letter month
                // name, such as #05/Mar/2024#, in the invariant culture. This avoids day/month
                // swapping. Returns null when there is no rate row.
                tmpDataTable = dataLibrary.GetDataTable("EXECUTE "
                    + strSqlCommand
                    + " #" + investmentDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#, "
                    + scheCode.ToString());

                if (tmpDataTable.Rows.Count > 0)
                {
                    tmpDataRow = tmpDataTable.Rows[0];
                }
                return tmpDataRow;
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
            }
        }

        /// <summary>
        /// Method to get Fixed income rates as per the scheme code and maturity period
        /// </summary>
        internal DataRow GetFISinglePreMatuWithAmt(int scheCode, DateTime investmentDate, DateTime withdrawalDate)
        {
            string strSqlCommand = "spFixedIncomeSchePreMatuAmtGet";
            DataTable tmpDataTable = null;
            DataRow tmpDataRow = null;
            IDbDataParameter[] dataParameter = null;
            int dateDiff = 0;
            object tmpScalar = 0;
            try
            {
                // The month difference between the two dates is read from spDateDiffGet with unit
                // "M". These three parameters are positional, so their order must match the
                // procedure.
                dataParameter = new OleDbParameter[3];
                dataParameter[0] = new OleDbParameter("@unit", "M");
                dataParameter[1] = new OleDbParameter("@firstDate", investmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                dataParameter[2] = new OleDbParameter("@secondDate", withdrawalDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                tmpScalar = dataLibrary.ExecuteScalar(CommandType.StoredProcedure, "spDateDiffGet", dataParameter);
                if (tmpScalar != System.DBNull.Value)
                {
                    // A DBNull result leaves dateDiff at 0, so no rate lookup is done.
                    // Convert.ToInt16 overflows above 32767 months.
                    dateDiff = Convert.ToInt16(tmpScalar);
                }

                // Only a positive month gap is looked up. A withdrawal in the same month or
                // earlier returns null.
                if (dateDiff > 0)
                {
                    // This literal uses the dd/MMM/yyyy form, as the rate lookup above does.
                    // For example, an investment on 5 March with a 14-month gap sends
                    // #05/Mar/yyyy#, 14 and the scheme code.
                    tmpDataTable = dataLibrary.GetDataTable("EXECUTE "
                        + strSqlCommand
                        + " #" + investmentDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#, "
                        + dateDiff.ToString() + ", "
                        + scheCode.ToString());

                    if (tmpDataTable.Rows.Count > 0)
                    {
                        tmpDataRow = tmpDataTable.Rows[0];
                    }
                }
                return tmpDataRow;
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
            }
        }

        /// <summary>
        /// Method to get Fixed Income Transaction 
        /// </summary>
        internal DataRow GetFixedIncomeTransactionRow(object inveTranID)
        {
            DataTable tmpDataTable = null;
            try
            {
                // A null, DBNull or zero id means a new deposit. The query is run with id 0 only
                // to get the table schema, and an empty, detached row is returned for the caller
                // to fill.
                if (inveTranID == null || inveTranID == DBNull.Value || Convert.ToInt32(inveTranID) == 0)
                {
                    tmpDataTable = dataLibrary.GetDataTable("EXECUTE spFixedIncomeDepositsGet 0", CommandType.Text);
                    return tmpDataTable.NewRow();
                }

                tmpDataTable = dataLibrary.GetDataTable("EXECUTE spFixedIncomeDepositsGet " + inveTranID, CommandType.Text);
                // For an existing id, this assumes at least one row comes back. An id with no row
                // throws IndexOutOfRangeException.
                return tmpDataTable.Rows[0];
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
        /// Method to save the Single investment data
        /// </summary>
        internal bool SaveFixedIncomeTransaction(DataRow deposite, int inveID, IDbTransaction transaction, SITranType siTranType, int modiBy, bool isUpdateECSStatus)
        {
            // To Identify that the particular transaction has done by Sip or SingleInv
            IDbDataParameter[] dataParameter = null;
            // To Update or Insert the Single Investment transaction
            bool isInsertData = false;
            // To Store Fixed income Schedule Transaction ID
            int inveTranID = 0;
            // To Get ECS ECSID to perform further process
            int ecsID = 0;
            // To store the Stored procedure name
            string strStoredProcedure = "";
            // Create object for the Common lib DAL
            WMCommonFunctionsAccessDAL wmCommonFunctionsAccessDAL = null;
            // tp find the transaction status in case of exception
            bool transactionSave = true;
            // Sent to SaveTableDataDeleteLog as its deletedBy argument; the log looks up the table
            // id from the table name.
            const int SI_TRAN_TABLEID = 1;

            try
            {
                wmCommonFunctionsAccessDAL = new WMCommonFunctionsAccessDAL(this.dataLibrary);
                // RowStatus decides between delete and save. Delete needs only InveTranID, and
                // each deletion is logged on the same transaction, if any, as the delete itself.
                if (Convert.ToByte(deposite["RowStatus"]) == (byte)RowStatus.Delete)
                {
                    // If the transaction is deleted then execute the delete stored procedure
                    strStoredProcedure = "spFixedIncomeScheTranDelete";
                    dataParameter = new OleDbParameter[1];
                    dataParameter[0] = new OleDbParameter("@inveTranID", deposite["InveTranID"]);
                    if (transaction == null)
                    {
                        dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, strStoredProcedure, dataParameter);
                        // Call the method to entry in dilogs table to trac deletion
                        wmCommonFunctionsAccessDAL.SaveTableDataDeleteLog("UWFIScheTranDeta", Convert.ToInt32(deposite["InveTranID"])
                            , SI_TRAN_TABLEID, null);

                    }
                    else
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, strStoredProcedure, dataParameter);
                        // Call the method to entry in dilogs table to trac deletion
                        wmCommonFunctionsAccessDAL.SaveTableDataDeleteLog("UWFIScheTranDeta", Convert.ToInt32(deposite["InveTranID"])
                             , SI_TRAN_TABLEID, transaction);
                    }
                }
                else
                {
                    // If the transaction is inserted or updated then execute the save stored procedure
                    dataParameter = new OleDbParameter[11];
                    // OleDb binds parameters by position, not by name. Indexes 0 to 7 must stay in
                    // this order for both the save and the update procedures.
                    dataParameter[0] = new OleDbParameter("@tranType", deposite["TranType"]);
                    dataParameter[1] = new OleDbParameter("@tranDate", deposite["TranDate"]);
                    dataParameter[2] = new OleDbParameter("@amount", deposite["Amount"]);
                    // The transaction mode applies only to payments and the receipt type only to
                    // withdrawals. The other kind sends DBNull in that slot.
                    if (siTranType == SITranType.Payment)
                    {
                        dataParameter[3] = new OleDbParameter("@tranMode", deposite["TranModeID"]);
                    }
                    else
                    {
                        dataParameter[3] = new OleDbParameter("@tranMode", System.DBNull.Value);

                    }
                    dataParameter[4] = new OleDbParameter("@tranRefeNumb", deposite["TranRefeNumb"]);
                    dataParameter[5] = new OleDbParameter("@bankAccoID", deposite["BankAccoID"]);
                    if (siTranType == SITranType.Withdrawal)
                    {
                        dataParameter[6] = new OleDbParameter("@receType", deposite["ReceTypeID"]);

                    }
                    else
                    {
                        dataParameter[6] = new OleDbParameter("@receType", System.DBNull.Value);
                    }
                    dataParameter[7] = new OleDbParameter("@shorRema", deposite["ShorRema"]);

                    // Both DBNull and 0 mean a new row, so the save procedure gets inveID and the
                    // update procedure gets the existing id last.
                    if (deposite["InveTranID"] == DBNull.Value)
                    {
                        // If the transaction id is null the it is new transaction, so insert the record
                        isInsertData = true;
                    }
                    else
                    {
                        inveTranID = Convert.ToInt32(deposite["InveTranID"]);
                        if (inveTranID == 0)
                        {
                            // If the transaction id is zero, it is the new transaction, so insert the record
                            isInsertData = true;
                        }
                    }

                    if (isInsertData)
                    {
                        // Insert passes inveID, modiBy, SSInveTranID at 8 to 10. Update passes
                        // modiBy, SSInveTranID, then inveTranID. Each order matches its procedure,
                        // so the two must not be swapped.
                        dataParameter[8] = new OleDbParameter("@inveID", inveID);
                        dataParameter[9] = new OleDbParameter("@modiBy", modiBy);
                        dataParameter[10] = new OleDbParameter("@ssInveTranID", deposite["SSInveTranID"]);
                        strStoredProcedure = "spFixedIncomeScheTranSave";
                    }
                    else
                    {
                        dataParameter[8] = new OleDbParameter("@modiBy", modiBy);
                        dataParameter[9] = new OleDbParameter("@ssInveTranID", deposite["SSInveTranID"]);
                        dataParameter[10] = new OleDbParameter("@inveTranID", inveTranID);
                        strStoredProcedure = "spFixedIncomeScheTranUpdate";
                    }
                    if (transaction == null)
                    {
                        dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, strStoredProcedure, dataParameter);
                    }
                    else
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, strStoredProcedure
                            , dataParameter);
                    }
                    // An ECS id is looked up only for a newly inserted payment. In every other
                    // case ecsID stays 0 and no status change is made.
                    if (isUpdateECSStatus)
                    {
                        // Check it is New transaction Accepted (Receipt) or Withdrawal (Payment) & get the received ECS id
                        if (isInsertData && siTranType == SITranType.Payment)
                        {
                            ecsID = wmCommonFunctionsAccessDAL.GetECSID(Category.FixedIncome, inveID, transaction);
                        }
                        // If it is NEFT or RTGS then update for Pending status
                        if (ecsID > 0)
                        {
                            // The ECS transaction is marked 'S', dated with the row's TranDate.
                            // This runs inside the caller's transaction when one is given.
                            wmCommonFunctionsAccessDAL.UpdateECSTransactionStatus(ecsID, Convert.ToDateTime(deposite["TranDate"])
                                , 'S', transaction);
                        }
                    }
                    isInsertData = false;
                }

                return true;
            }
            catch (OleDbException)
            {
                transactionSave = false;
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                transactionSave = false;
                throw;
            }
            finally
            {
                // Clean all the object
                wmCommonFunctionsAccessDAL = null;
            }
        }
    }
}
