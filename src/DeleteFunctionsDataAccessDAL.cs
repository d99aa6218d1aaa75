/*
 * Removes customer accounts and their related records by building EXEC command text from integer
 * ids and running it through the shared DataLib. DeleteCustomerAccount drives the cascade. It
 * calls the per-account deletes for ECS plans, notes, asset and stock transactions and import
 * mappings, then deletes the master row, all on one transaction. The other methods run on the
 * transaction they are given, or without one when it is null. Every method either returns true or
 * rethrows the original exception, so a caller learns of failure only through the exception.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;
using Bralerio.Shared.CommonLibrary.Exceptions;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    /// <summary>
    /// Holds no state beyond the DataLib passed in, so one instance can serve calls on different
    /// transactions; each call brings its own transaction.
    /// </summary>
    internal class DeleteFunctionsDataAccessDAL
    {
        /// <summary>
        /// Lib object holds DataLib class to perform database operations
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Stores the DataLib without checking it; a null here fails only later, at the first
        /// database call.
        /// </summary>
        internal DeleteFunctionsDataAccessDAL(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Method to Delete the customer account
        /// </summary>
        internal bool DeleteCustomerAccount(int accoID, IDbTransaction transaction)
        {
            string strSqlCommand = "spCustomerAccountsDelete";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            // Records whether this call began the transaction itself; only then does it commit,
            // roll back and dispose it, leaving a caller's transaction for the caller to finish.
            bool transactionFlag = false;
            try
            {
                // With no caller transaction, a connection is taken from DataLib and a transaction
                // begun on it, so the child deletes and the master delete commit or fail together.
                if (transaction == null)
                {
                    transactionFlag = true;
                    IDbConnection connection = dataLibrary.GetConnection();
                    transaction = connection.BeginTransaction();
                }

                // Delete the records which exists in the child table
                DeleteECSPlanByAccount(accoID, transaction);
                // Each child delete rethrows on failure, so a failing step skips the remaining
                // steps and the master delete, and the catch below handles the rollback.
                DeleteNotesByAccount(accoID, transaction);
                DeleteAssetTranByAccount(accoID, transaction);
                DeleteStockTranByAccount(accoID, transaction);
                // Delete the details from import mapping table
                DeleteAccountFromImpoDataMapp(accoID, transaction);

                // Delete the records which exists in the master table
                strSqlCommandString = "EXEC " + strSqlCommand + " " + accoID.ToString();

                if (transaction != null)
                {
                    // For accoID 1234 this runs the text EXEC spCustomerAccountsDelete 1234 on the
                    // transaction, after every child delete has succeeded.
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                // Commit happens only for a transaction begun here; on a caller's transaction
                // nothing is committed yet, and the caller decides.
                if (transactionFlag)
                {
                    transaction.Commit();
                }
                // Reached only when every step succeeded, so the method returns true or throws; it
                // never returns false.
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                // Rolls back only a transaction this call began, undoing the child deletes that
                // already ran; a caller's transaction is left for the caller to roll back.
                if (transactionFlag && transaction != null)
                {
                    transaction.Rollback();
                }
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
            finally
            {
                // Disposal runs on success and on failure alike, after the commit or rollback, and
                // again only for a transaction begun here.
                if (transactionFlag)
                {
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        // Clearing the parameter changes only this method's copy; a caller that
                        // passed null still holds null.
                        transaction = null;
                    }
                }
            }

            return wasDeleteSuccess;
        }

        #region Account & Investor delete cascaded methods

        /// <summary>
        /// Method to DeleteNotes By account
        /// </summary>
        internal bool DeleteNotesByAccount(int accoID, IDbTransaction transaction)
        {
            string strSqlCommand = "spNotesDeleteByAccount";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                // For accoID 1234 the text is EXEC spNotesDeleteByAccount 1234, which removes
                // every note of that account, unlike DeleteNotes, which removes one note by its
                // id.
                strSqlCommandString = "EXEC " + strSqlCommand + " " + accoID.ToString();

                // A null transaction runs the command without one through DataLib, so this method
                // also works when called outside the account cascade.
                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }

            return wasDeleteSuccess;
        }

        /// <summary>
        /// Method to Delete ECS plan By account
        /// </summary>
        internal bool DeleteECSPlanByAccount(int accoID, IDbTransaction transaction)
        {
            string strSqlCommand = "spECSPlanDeleteByAccount";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                // Runs first in the cascade; for accoID 1234 the text is EXEC
                // spECSPlanDeleteByAccount 1234.
                strSqlCommandString = "EXEC " + strSqlCommand + " " + accoID.ToString();

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }

            return wasDeleteSuccess;
        }

        /// <summary>
        /// Method to DeleteAssetTran By account
        /// </summary>
        internal bool DeleteAssetTranByAccount(int accoID, IDbTransaction transaction)
        {
            string strSqlCommand = "spAssetTranDeleteByAccount";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                // Follows the same pattern as the other per-account deletes, with only the
                // procedure name differing.
                strSqlCommandString = "EXEC " + strSqlCommand + " " + accoID.ToString();

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }

            return wasDeleteSuccess;
        }

        /// <summary>
        /// Method to DeleteStockTransaction By account
        /// </summary>
        internal bool DeleteStockTranByAccount(int accoID, IDbTransaction transaction)
        {
            // Removes the account's stock transactions and is the last transaction delete before
            // the import mapping rows in the cascade.
            string strSqlCommand = "spSTTransactionDeleteByAccount";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                strSqlCommandString = "EXEC " + strSqlCommand + " " + accoID.ToString();

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }

            return wasDeleteSuccess;
        }


        #endregion

        #region Document delete methods

        /// <summary>
        /// Method to Delete Original Document
        /// </summary>
        internal bool DeleteDocument(int RecordID, WMDocumentsType docType, IDbTransaction transaction)
        {
            string strSqlCommand = "spDocumentsDelete";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                // Convert.ToByte turns the enum into its numeric value and throws
                // OverflowException if that is outside 0 to 255; for RecordID 42 and a type valued
                // 3 the text is EXEC spDocumentsDelete 42 , 3.
                strSqlCommandString = "EXEC " + strSqlCommand +
                    " " + RecordID.ToString() + " , "
                        + Convert.ToByte(docType);

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }

            return wasDeleteSuccess;
        }
        #endregion

        /// <summary>
        /// Method to Delete ECS Details
        /// </summary>
        internal bool DeleteECSDetails(int investorID, int ecsCategoryID, IDbTransaction transaction)
        {
            string strSqlCommand = "spECSDelete";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                // Both ids are appended as plain integers: investorID 10 with ecsCategoryID 2
                // gives EXEC spECSDelete 10 , 2.
                strSqlCommandString = "EXEC " + strSqlCommand +
                    " " + investorID.ToString() + " , "
                        + ecsCategoryID;

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }

            return wasDeleteSuccess;
        }

        /// <summary>
        /// Method to Delete the notes
        /// </summary>
        internal bool DeleteNotes(int noteID, IDbTransaction transaction)
        {
            string strSqlCommand = "spNotesDelete";
            string strSqlCommandString = "";
            bool wasDeleteSuccess = false;
            try
            {
                // Deletes a single note by its own id; for noteID 55 the text is EXEC
                // spNotesDelete 55.
                strSqlCommandString = "EXEC " + strSqlCommand +
                    " " + noteID.ToString();

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlCommandString);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlCommandString);
                }
                wasDeleteSuccess = true;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }
            return wasDeleteSuccess;
        }

        /// <summary>
        /// Method to Delete data from import data as per the impo data ID
        /// </summary>
        internal bool DeleteFromImpoDataMapp(int wmDataId, byte type, IDbTransaction transaction)
        {
            string strSqlQuery = null;
            bool wasDeleteSuccess = false;
            try
            {
                // The type says what kind of record wmDataId refers to; wmDataId 7 with type 1
                // gives EXECUTE spMFImpoDataMappDelete 7, 1.
                strSqlQuery = "EXECUTE spMFImpoDataMappDelete " + wmDataId + ", " + type;

                if (transaction != null)
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strSqlQuery);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSqlQuery);
                }
                wasDeleteSuccess = true;
            }
            catch (OleDbException)
            {
                // This catch and the general one below both rethrow unchanged, so callers see the
                // OleDbException itself.
                wasDeleteSuccess = false;
                throw;
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                wasDeleteSuccess = false;
                throw;
            }
            return wasDeleteSuccess;
        }

        /// <summary>
        /// Method to Delete the impor data provider mapping details for account
        /// </summary>
        internal bool DeleteAccountFromImpoDataMapp(int accountId, IDbTransaction transaction)
        {
            try
            {
                // Fixes the type to the account import type cast to byte; DeleteCustomerAccount
                // calls this to clear an account's mappings before the master delete.
                return this.DeleteFromImpoDataMapp(accountId, (byte)ImportType.Account, transaction);
            }
            // If any exception occurs, but throw the same exception
            catch
            {
                throw;
            }
        }
    }
}
