/*
 * Reads and writes ECS plans, the dated debit rows scheduled under them, the links from
 * investments to plans, alerts and several lookups, all through the DataLib given at construction.
 * Saving a plan runs either in the caller's transaction or in one it opens itself, which it
 * commits on success and rolls back on failure. The save inserts or updates the master row, points
 * a mutual fund SIP at the plan's bank account, then builds or adjusts the debit schedule. The
 * schedule steps a due date and a proposed date together, one frequency period at a time, from a
 * first date that may be shifted onto a debit day, up to an end date. Edits compare the new expiry
 * date, cease date and frequency with the stored ones, and a shorter end is refused while
 * transactions exist from it. Deleting a plan unlinks it from its investment before removing its
 * debit rows and its master row.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.Common;
using Bralerio.Shared.VMGold.WM;
using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    /// <summary>
    /// Many methods that take an IDbTransaction run inside it when it is not null and call the
    /// library without one otherwise. SaveECSPlan and DeleteECS instead open a transaction of their
    /// own when given null.
    /// </summary>
    internal class WMCommonFunctionsDataAccessDAL
    {
        #region Declarations

        const byte MUTUAL_FUND = 2;
        const byte PREMIUM_POSTING = 1;
        const byte FIXED_INCOME = 4;

        //For Agent Security
        private const string KEY = "<AGENT_SECURITY_KEY>";

        /// <summary>
        /// Set only by the constructor and used by every query, scalar and non-query call in the
        /// class. SaveECSPlan and DeleteECS also begin their own transactions on its connection.
        /// </summary>
        private DataLib dataLibrary = null;

        #endregion

        #region CtorDtor

        internal WMCommonFunctionsDataAccessDAL(DataLib dataLib)
        {
            // The library is stored as given; a null here shows up as a NullReferenceException on
            // the first data call.
            this.dataLibrary = dataLib;
        }

        #endregion

        #region GetData

        internal DataTable GetProductCategory(int productId)
        {
            string query = "";

            try
            {
                // The product ID is an int, so it is appended as digits; the join returns every
                // group mapped to the product, which may be several rows or none.
                query = "SELECT G.ProdGrouID, G.ProdGrouName " +
                        "FROM SWLIProdGrouMapp M INNER JOIN SWLIProdGrouMast G ON M.ProdGrouID = G.ProdGrouID " +
                        "WHERE M.ProdID = " + productId;

                return this.dataLibrary.GetDataTable(query);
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
        /// Returns the first row from spGroupOneGet, or null when the table is null or empty, so
        /// callers must check for null rather than catch an exception.
        /// </summary>
        internal DataRow GetGroupOne()
        {
            DataTable GroupOneDataTable = null;

            try
            {
                GroupOneDataTable = this.dataLibrary.GetDataTable("EXECUTE spGroupOneGet ");

                if (GroupOneDataTable == null || GroupOneDataTable.Rows.Count == 0)
                    return null;

                return GroupOneDataTable.Rows[0];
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

        internal int GetGroupAccountsCount(int groupID)
        {
            DataTable dtbl = null;

            try
            {
                // Runs the same procedure as GetGroupAccounts and only counts the rows; a null
                // table counts as 0.
                dtbl = dataLibrary.GetDataTable(" EXECUTE spGroupAccountsGet " + groupID, CommandType.Text);
                if (dtbl == null)
                    return 0;
                else
                    return dtbl.Rows.Count;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                dtbl = null;
            }
        }
               
        internal DataTable GetGroupAccounts(int groupID)
        {
            try
            {
                return dataLibrary.GetDataTable(" EXECUTE spGroupAccountsGet " + groupID, CommandType.Text);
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

        internal DataTable GetAccountsHavingCustIdenNumbForGroup(int groupID)
        {
            DataTable dtblGroupAccounts = null;

            try
            {
                // The table is returned as the library gives it, null included; any failure is
                // rethrown unchanged.
                dtblGroupAccounts = dataLibrary.GetDataTable("EXECUTE spAccountsHavingCustIdenNumbOfGroupGet " + groupID, CommandType.Text);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            { 
                throw; 
            }

            return dtblGroupAccounts;
        }

        #endregion

        #region Save/Update Operations
             
        /// <summary>
        /// Inserts a plan when ecsID is null, DBNull or 0 and updates it otherwise, then builds
        /// (insert) or adjusts (update) its debit schedule and returns the plan's ID. With a null
        /// transaction it owns a new one: it commits on success, and in finally it rolls back after
        /// any exception if the connection is still open, and disposes the transaction either way.
        /// With a caller's transaction it never commits or rolls back, leaving both to the caller.
        /// </summary>
        internal int SaveECSPlan(object ecsID, string ecsDescription, int bankAccoID, char ecsType, double amount, char ecsFreq, DateTime ecsStartDate, DateTime ecsExpiryDate, object ecsCeaseDate, DateTime planDueDateFirstECS, object debitDay, int ecsCategory, object investmentID, bool autoPost, int modiBy, IDbTransaction transaction)
        {
            IDbDataParameter[] parameters = null;
            string spName = "";
            string debitMonth = "";
            bool requiresInsert = false;
            bool hasErrorOccured = false;
            bool isOwnTransaction = false;
            bool isFrequencyChanged = false;

            //As the ecs insert will have NULL as ecscease date check if its greater than specified value since date doesnt accept NULL
            DateTime prevEcsExpiryDate = new DateTime(1900, 1, 1);
            object prevEcsCeaseDate = null;
            DataRow ecsMasterRow = null;
            MFCommonLibDataAccessDAL objMFCommonLibDataAccessDAL = null;
            ErrorCollection errColl = null;

            #region Method Body

            try
            {
                #region Validations

                // Debit days above 28 are refused before any transaction opens. This keeps
                // GetStartDate's new DateTime(year, month, debitDay) valid in every month,
                // February included; 0 and null pass. Convert.ToByte throws OverflowException for
                // values outside 0 to 255.
                if (debitDay != null && debitDay != System.DBNull.Value && Convert.ToByte(debitDay) > 28)
                {
                    errColl = new ErrorCollection();
                    errColl.Add(new Error(ErrorTypes.InvalidData, SeverityTypes.Application, 0, "InvalidECSDay", "Select valid ECS Debit Day."));
                    throw new Exception.Exception(errColl);
                }

                #endregion

                #region Transaction Initiation

                if (transaction == null)
                {
                    transaction = this.dataLibrary.GetConnection().BeginTransaction();
                    isOwnTransaction = true;
                }

                #endregion

                #region ECS Plan Save

                // The same null/DBNull/0 test as GetECSMasterRow decides between insert and
                // update; the insert array has 17 slots and the update array adds an 18th for
                // @ecsID.
                if (ecsID == System.DBNull.Value || ecsID == null || Convert.ToInt32(ecsID) == 0)
                {
                    spName = "spECSPlanSave";
                    parameters = new OleDbParameter[17];
                    requiresInsert = true;
                }
                else
                {
                    spName = "spECSPlanUpdate";
                    parameters = new OleDbParameter[18];

                    // The previous expiry date, cease date and stored frequency are read before
                    // spECSPlanUpdate runs, because the update overwrites them. SaveECSInEditMode
                    // needs the old values to decide whether to extend, trim or rebuild the
                    // schedule.
                    prevEcsExpiryDate = (DateTime)this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spECSExpiryDateGet " + ecsID);
                    prevEcsCeaseDate = this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spECSCeaseDateGet " + ecsID);

                    ecsMasterRow = this.GetECSMasterRow(ecsID, transaction);
                    // A different frequency char, e.g. 'M' stored and 'Q' sent, sets
                    // isFrequencyChanged, which later makes the edit path replace the debit rows
                    // after the last transaction.
                    if (ecsFreq != Convert.ToChar(ecsMasterRow["ECSFreq"]))
                        isFrequencyChanged = true;
                }

                // Slots 0 to 16 are filled in the same order for both procedures. OleDb matches
                // parameters by position, not by name, so keep this order when adding or moving
                // slots.
                parameters[0] = new OleDbParameter("@ecsDesc", ecsDescription);
                parameters[1] = new OleDbParameter("@bankAccoID", bankAccoID);
                parameters[2] = new OleDbParameter("@ecsType", ecsType);
                parameters[3] = new OleDbParameter("@amount", amount);
                parameters[4] = new OleDbParameter("@ecsFreq", ecsFreq);
                // Dates go to the procedure as day/abbreviated-month/year text, for example
                // 05/Mar/2024, in the invariant culture's month names.
                parameters[5] = new OleDbParameter("@ecsStarDate", ecsStartDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture));
                parameters[6] = new OleDbParameter("@ecsExpiDate", ecsExpiryDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture));

                // A null or DBNull cease date is passed unchanged; any other value goes through
                // Convert.ToDateTime and is formatted like the other dates.
                if (ecsCeaseDate == System.DBNull.Value || ecsCeaseDate == null)
                    parameters[7] = new OleDbParameter("@ecsCeasDate", ecsCeaseDate);
                else
                    parameters[7] = new OleDbParameter("@ecsCeasDate", Convert.ToDateTime(ecsCeaseDate).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture));

                parameters[8] = new OleDbParameter("@debiDay", debitDay);

                // The debit month text comes from a shared helper that is given the start date and
                // the frequency as a one-character string.
                debitMonth = WMCommonMethods.GetInvestmentMonthString(ecsStartDate, ecsFreq.ToString());
                parameters[9] = new OleDbParameter("@debiMont", debitMonth);

                parameters[10] = new OleDbParameter("@ecsCate", ecsCategory);
                parameters[11] = new OleDbParameter("@inveID", investmentID);
                parameters[12] = new OleDbParameter("@autoPost", autoPost);
                parameters[13] = new OleDbParameter("@modiBy", modiBy);

                // All three plan-specific IDs start as DBNull. The switch below copies
                // investmentID into at most one of them, and a category other than 1, 2 or 4
                // leaves all three null.
                parameters[14] = new OleDbParameter("@sipID", System.DBNull.Value);
                parameters[15] = new OleDbParameter("@poliKey", System.DBNull.Value);
                parameters[16] = new OleDbParameter("@fIInveID", System.DBNull.Value);
                
                switch (ecsCategory)
                {
                    case MUTUAL_FUND:
                        parameters[14].Value = investmentID;
                        break;
                    case PREMIUM_POSTING:
                        parameters[15].Value = investmentID;
                        break;
                    case FIXED_INCOME:
                        parameters[16].Value = investmentID;
                        break;
                }

                // Only the update procedure takes @ecsID, as the 18th and last parameter.
                if (!requiresInsert)
                    parameters[17] = new OleDbParameter("@ecsID", ecsID);

                this.dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName, parameters);
                
                #endregion

                #region Updating SIP Bank Account

                // For mutual fund plans the SIP's bank account is set to bankAccoID inside the
                // same transaction, so rolling back that transaction undoes it together with the
                // plan.
                if (ecsCategory == MUTUAL_FUND)
                {
                    objMFCommonLibDataAccessDAL = new MFCommonLibDataAccessDAL(this.dataLibrary);

                    objMFCommonLibDataAccessDAL.UpdateSIPBankAccount(Convert.ToInt32(investmentID), bankAccoID, transaction);
                }

                #endregion

                #region ECS Detail Management

                if (requiresInsert)
                {
                    // The new ID is read with @@Identity over the same transaction, and the full
                    // schedule for the new plan is generated from it. For an existing plan the
                    // else branch instead passes the old and new dates and the frequency-change
                    // flag to SaveECSInEditMode.
                    ecsID = this.GetLastIdentityValue(transaction);
                    this.SaveECSDetail(ecsStartDate, ecsExpiryDate, ecsCeaseDate, planDueDateFirstECS, ecsFreq, debitDay, Convert.ToInt32(ecsID), transaction);
                }
                else
                    this.SaveECSInEditMode(ecsExpiryDate, prevEcsExpiryDate, ecsCeaseDate, prevEcsCeaseDate, Convert.ToInt32(ecsID), ecsFreq, isFrequencyChanged, ecsStartDate, planDueDateFirstECS, transaction);
                                
                #endregion

                #region Transaction Commit

                if (isOwnTransaction)
                    transaction.Commit();

                #endregion
                              
                hasErrorOccured = false;
                // For an update this is the ID that was passed in; for an insert it is the
                // identity value read above.
                return Convert.ToInt32(ecsID);
            }
            catch (OleDbException)
            {
                hasErrorOccured = true;
                throw;
            }
            catch
            {
                hasErrorOccured = true;
                throw;
            }
            finally
            {
                #region Transaction Dispose Block

                // Cleanup touches only a transaction this call opened; the Open-state check keeps
                // Rollback from running on a connection that has already closed.
                if (transaction != null && isOwnTransaction)
                {
                    if (hasErrorOccured && transaction.Connection.State == ConnectionState.Open)
                        transaction.Rollback();

                    transaction.Dispose();
                    transaction = null;
                }

                #endregion Transaction Dispose Block

                parameters = null;
                objMFCommonLibDataAccessDAL = null;
            }

            #endregion
        }

        /// <summary>
        /// Saves a plan whose values come from a DataRow with the columns ECSID, ECSDesc,
        /// BankAccoID, EcsType, Amount, ECSFreq, ECSStarDate, ECSExpiDate, ECSCeasDate, DebiDay,
        /// ECSCate, InveID, AutoPost and ModiBy. It repeats the other overload's validation,
        /// insert/update choice, parameters, SIP update and transaction handling. It creates or
        /// changes no debit rows, and on insert it writes the new ID back into the row.
        /// </summary>
        internal int SaveECSPlan(DataRow ecsMasterRow, IDbTransaction transaction)
        {
            IDbDataParameter[] parameters = null;
            string spName = "";
            string debitMonth = "";
            bool requiresInsert = false;
            bool hasErrorOccured = false;
            bool isOwnTransaction = false;
            MFCommonLibDataAccessDAL objMFCommonLibDataAccessDAL = null;
            ErrorCollection errColl = null;

            #region Method Body

            try
            {
                #region Validations

                if (ecsMasterRow["DebiDay"] != null && ecsMasterRow["DebiDay"] != System.DBNull.Value && Convert.ToByte(ecsMasterRow["DebiDay"]) > 28)
                {
                    errColl = new ErrorCollection();
                    errColl.Add(new Error(ErrorTypes.InvalidData, SeverityTypes.Application, 0, "InvalidECSDay", "Select valid ECS Debit Day."));
                    throw new Exception.Exception(errColl);
                }

                #endregion

                #region Transaction Initiation

                if (transaction == null)
                {
                    transaction = this.dataLibrary.GetConnection().BeginTransaction();
                    isOwnTransaction = true;
                }

                #endregion

                #region ECS Plan Save

                if (ecsMasterRow["ECSID"] == System.DBNull.Value || ecsMasterRow["ECSID"] == null || Convert.ToInt32(ecsMasterRow["ECSID"]) == 0)
                {
                    spName = "spECSPlanSave";
                    parameters = new OleDbParameter[17];
                    requiresInsert = true;
                }
                else
                {
                    spName = "spECSPlanUpdate";
                    parameters = new OleDbParameter[18];
                }

                parameters[0] = new OleDbParameter("@ecsDesc", ecsMasterRow["ECSDesc"]);
                parameters[1] = new OleDbParameter("@bankAccoID", ecsMasterRow["BankAccoID"]);
                parameters[2] = new OleDbParameter("@ecsType", ecsMasterRow["EcsType"]);
                parameters[3] = new OleDbParameter("@amount", ecsMasterRow["Amount"]);
                parameters[4] = new OleDbParameter("@ecsFreq", ecsMasterRow["ECSFreq"]);
                // Unlike the other overload, the start and expiry dates are passed as the row's
                // own values, not as formatted text.
                parameters[5] = new OleDbParameter("@ecsStarDate", ecsMasterRow["ECSStarDate"]);
                parameters[6] = new OleDbParameter("@ecsExpiDate", ecsMasterRow["ECSExpiDate"]);

                if (ecsMasterRow["ECSCeasDate"] == System.DBNull.Value || ecsMasterRow["ECSCeasDate"] == null)
                    parameters[7] = new OleDbParameter("@ecsCeasDate", System.DBNull.Value);
                else
                    parameters[7] = new OleDbParameter("@ecsCeasDate", ecsMasterRow["ECSCeasDate"]);

                parameters[8] = new OleDbParameter("@debiDay", ecsMasterRow["DebiDay"]);

                // Only the date part of the start date is used for the debit month, and the
                // frequency is read from the column as a string.
                debitMonth = WMCommonMethods.GetInvestmentMonthString(Convert.ToDateTime(ecsMasterRow["ECSStarDate"]).Date, Convert.ToString(ecsMasterRow["ECSFreq"]));
                parameters[9] = new OleDbParameter("@debiMont", debitMonth);

                parameters[10] = new OleDbParameter("@ecsCate", ecsMasterRow["ECSCate"]);
                parameters[11] = new OleDbParameter("@inveID", ecsMasterRow["InveID"]);
                parameters[12] = new OleDbParameter("@autoPost", ecsMasterRow["AutoPost"]);
                parameters[13] = new OleDbParameter("@modiBy", ecsMasterRow["ModiBy"]);

                parameters[14] = new OleDbParameter("@sipID", System.DBNull.Value);
                parameters[15] = new OleDbParameter("@poliKey", System.DBNull.Value);
                parameters[16] = new OleDbParameter("@fIInveID", System.DBNull.Value);

                // ECSCate is converted to int before it is matched against the byte constants, so
                // the column must hold a number; a DBNull value makes Convert.ToInt32 throw.
                switch (Convert.ToInt32(ecsMasterRow["ECSCate"]))
                {
                    case MUTUAL_FUND:
                        parameters[14].Value = ecsMasterRow["InveID"];
                        break;
                    case PREMIUM_POSTING:
                        parameters[15].Value = ecsMasterRow["InveID"];
                        break;
                    case FIXED_INCOME:
                        parameters[16].Value = ecsMasterRow["InveID"];
                        break;
                }

                if (!requiresInsert)
                    parameters[17] = new OleDbParameter("@ecsID", ecsMasterRow["ECSID"]);

                this.dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName, parameters);

                #endregion

                #region Update SIP Bank Account

                if (Convert.ToInt32(ecsMasterRow["ECSCate"]) == MUTUAL_FUND)
                {
                    objMFCommonLibDataAccessDAL = new MFCommonLibDataAccessDAL(this.dataLibrary);

                    objMFCommonLibDataAccessDAL.UpdateSIPBankAccount(Convert.ToInt32(ecsMasterRow["InveID"]), Convert.ToInt32(ecsMasterRow["BankAccoID"]), transaction);
                }

                #endregion

                // On insert the identity is written into the row's ECSID column before the commit,
                // and the return value is then read back from that column.
                if (requiresInsert)
                    ecsMasterRow["ECSID"] = this.GetLastIdentityValue(transaction);

                #region Transaction Commit

                if (isOwnTransaction)
                    transaction.Commit();

                #endregion

                hasErrorOccured = false;
                return Convert.ToInt32(ecsMasterRow["ECSID"]);
            }
            catch (OleDbException)
            {
                hasErrorOccured = true;
                throw;
            }
            catch
            {
                hasErrorOccured = true;
                throw;
            }
            finally
            {
                #region Transaction Dispose Block

                if (transaction != null && isOwnTransaction)
                {
                    if (hasErrorOccured && transaction.Connection.State == ConnectionState.Open)
                        transaction.Rollback();

                    transaction.Dispose();
                    transaction = null;
                }

                #endregion Transaction Dispose Block

                parameters = null;
                objMFCommonLibDataAccessDAL = null;
            }

            #endregion
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adjusts the debit schedule of an existing plan. A frequency change rebuilds the schedule
        /// after the last transaction. Otherwise only the end matters: with no cease date the new
        /// expiry is compared with the old one, and with a cease date the new cease date is
        /// compared with the old one, where a first cease date counts as earlier. An earlier end
        /// deletes later rows unless transactions exist from it, which throws; a later end appends
        /// rows after the last debit; an equal end changes nothing.
        /// </summary>
        private void SaveECSInEditMode(DateTime ecsExpiryDate, DateTime previousECSExpiryDate, object ecsCeaseDate, object previousECSCeaseDate, int ecsID, char ecsFreq, bool isECSFrequencyChanged, DateTime ecsStartDate, DateTime planDueDateFirstECS, IDbTransaction transaction)
        {
            DataRow objLastDebitDetailRow = null;
            DataRow objLastExpiryDebitDetailRow = null;
            DateTime nextDueDate = new DateTime(1900, 1, 1);
            DateTime nextProposedDate = new DateTime(1900, 1, 1);

            object transactionsCount = null;
            ErrorCollection errColl = null;

            #region Method Body

            try
            {
                if (isECSFrequencyChanged)
                {
                    // The last transaction row supplies DueDate and PropDate; when there is none,
                    // the plan is treated as never debited.
                    objLastDebitDetailRow = this.GetLastECSTransactionDetails(ecsID, transaction);

                    if (objLastDebitDetailRow == null)
                    {
                        //Delete all ECS Detail transactions
                        this.DeleteECSDebitTransaction(ecsID, new DateTime(1900, 1, 1), transaction);

                        // With no transaction yet, the new schedule restarts from the plan start
                        // date and the first plan due date, without the debit-day shift that
                        // SaveECSDetail applies on insert.
                        nextDueDate = ecsStartDate;
                        nextProposedDate = planDueDateFirstECS;
                    }
                    else
                    {
                        //Delete all ECS Detail transactions greater than last transactionDate
                        this.DeleteECSDebitTransaction(ecsID, Convert.ToDateTime(objLastDebitDetailRow["DueDate"]), transaction);

                        // The next dates fall one new-frequency period after the last transacted
                        // dates; e.g. a last DueDate of 10 Apr with the new frequency 'Q' gives 10
                        // Jul.
                        nextDueDate = this.GetRequiredDate(Convert.ToDateTime(objLastDebitDetailRow["DueDate"]), ecsFreq);
                        nextProposedDate = this.GetRequiredDate(Convert.ToDateTime(objLastDebitDetailRow["PropDate"]), ecsFreq);
                    }

                    // After a frequency change the rebuilt schedule runs up to the expiry date,
                    // whether or not a cease date is set.
                    this.SaveECSDebitDetails(nextDueDate, ecsExpiryDate, nextProposedDate, ecsID, ecsFreq, transaction);
                }
                else
                {
                    if (ecsCeaseDate == System.DBNull.Value || ecsCeaseDate == null)
                    {
                        // Only the date parts are compared, so a change in the time of day alone
                        // leaves the schedule as it is.
                        if (ecsExpiryDate.Date < previousECSExpiryDate.Date)
                        {
                            // Counts transactions from the new expiry date. Zero, null or DBNull
                            // allows the trim; any other count raises the ECSTransaction error,
                            // which also rolls back the plan update when SaveECSPlan owns the
                            // transaction.
                            transactionsCount = this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spECSTransactionsCountGet " + ecsID + ", '" + ecsExpiryDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");

                            if (transactionsCount == null || transactionsCount == System.DBNull.Value || Convert.ToInt32(transactionsCount) == 0)
                            {
                                //Delete all ECS Detail transactions greater than previous expired date
                                this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDebitDetailsDelete " + ecsID + ", '" + ecsExpiryDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                            }
                            else
                            {
                                errColl = new ErrorCollection();
                                errColl.Add(new Error(ErrorTypes.InvalidData, SeverityTypes.Application, 0, "ECSTransaction", "Enter valid ECS Expiry Date.\n\nECS Transaction(s) exists after this date."));
                                throw new Exception.Exception(errColl);
                            }
                        }
                        else if (ecsExpiryDate.Date > previousECSExpiryDate.Date)
                        {
                            // The extension continues from the last existing debit row, one period
                            // after its DueDate and PropDate, e.g. a last due date of 5 Jun,
                            // monthly, gives 5 Jul, and runs up to the new expiry. If the plan has
                            // no debit row, nothing is added.
                            objLastExpiryDebitDetailRow = this.GetECSLastDebitRow(ecsID, transaction);

                            if (objLastExpiryDebitDetailRow != null)
                            {
                                nextDueDate = this.GetRequiredDate(Convert.ToDateTime(objLastExpiryDebitDetailRow["DueDate"]).Date, ecsFreq);
                                nextProposedDate = this.GetRequiredDate(Convert.ToDateTime(objLastExpiryDebitDetailRow["PropDate"]).Date, ecsFreq);

                                this.SaveECSDebitDetails(nextDueDate, ecsExpiryDate, nextProposedDate, ecsID, ecsFreq, transaction);
                            }
                        }
                    }
                    else
                    {
                        // Setting a cease date for the first time counts as shortening the plan,
                        // so it goes through the same transaction check and delete as moving a
                        // cease date earlier.
                        if (previousECSCeaseDate == null || previousECSCeaseDate == System.DBNull.Value || Convert.ToDateTime(ecsCeaseDate).Date < Convert.ToDateTime(previousECSCeaseDate).Date)
                        {
                            transactionsCount = this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spECSTransactionsCountGet " + ecsID + ", '" + Convert.ToDateTime(ecsCeaseDate).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");

                            if (transactionsCount == null || transactionsCount == System.DBNull.Value || Convert.ToInt32(transactionsCount) == 0)
                            {
                                //Delete all ECS Detail transactions greater than cease date
                                this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDebitDetailsDelete " + ecsID + ", '" + Convert.ToDateTime(ecsCeaseDate).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                            }
                            else
                            {
                                errColl = new ErrorCollection();
                                errColl.Add(new Error(ErrorTypes.InvalidData, SeverityTypes.Application, 0, "ECSCease", "Enter valid ECS Cease Date.\n\nECS Transaction(s) exists after this date."));
                                throw new Exception.Exception(errColl);
                            }
                        }
                        else if (Convert.ToDateTime(ecsCeaseDate).Date > Convert.ToDateTime(previousECSCeaseDate).Date)
                        {
                            // A later cease date extends the schedule up to the new cease date,
                            // again starting one period after the last debit row.
                            objLastExpiryDebitDetailRow = this.GetECSLastDebitRow(ecsID, transaction);

                            if (objLastExpiryDebitDetailRow != null)
                            {
                                nextDueDate = this.GetRequiredDate(Convert.ToDateTime(objLastExpiryDebitDetailRow["DueDate"]).Date, ecsFreq);
                                nextProposedDate = this.GetRequiredDate(Convert.ToDateTime(objLastExpiryDebitDetailRow["PropDate"]).Date, ecsFreq);

                                this.SaveECSDebitDetails(nextDueDate, Convert.ToDateTime(ecsCeaseDate).Date, nextProposedDate, ecsID, ecsFreq, transaction);
                            }
                        }
                    }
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

            #endregion
        }

        /// <summary>
        /// Builds the full schedule of a newly inserted plan. The first due date is the start date,
        /// moved by GetStartDate only when a debit day is given and differs from the start date's
        /// day. For example, monthly from 5 Mar with debit day 10 gives a first due date of 10 Apr,
        /// while debit day 5 keeps 5 Mar.
        /// </summary>
        private void SaveECSDetail(DateTime ecsStartDate, DateTime ecsExpiryDate, object ecsCeaseDate, DateTime planDueDateFirstECS, char ecsFreq, object debitDay, int ecsID, IDbTransaction transaction)
        {
            DateTime endDate;
            DateTime debitDate = new DateTime(1900, 1, 1);

             #region Method Body

            try
            {
                debitDate = ecsStartDate;

                if (debitDay != System.DBNull.Value && debitDay != null)
                {
                    if (Convert.ToByte(debitDay) != ecsStartDate.Day)
                        debitDate = this.GetStartDate(ecsStartDate, Convert.ToByte(debitDay), ecsFreq);
                }

                // The cease date becomes the end only when it falls before expiry; a cease date on
                // or after expiry leaves the expiry date as the end.
                if (ecsCeaseDate != System.DBNull.Value && ecsCeaseDate != null && Convert.ToDateTime(ecsCeaseDate) < ecsExpiryDate)
                    endDate = Convert.ToDateTime(ecsCeaseDate);
                else
                    endDate = ecsExpiryDate;

                //Call to method to save the dues for the ECS
                this.SaveECSDebitDetails(debitDate, endDate, planDueDateFirstECS, ecsID, ecsFreq, transaction);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Inserts one detail row with status 'P' per period, both ends inclusive, stepping the due
        /// date and the proposed date by the same frequency. Example: start 5 Mar, end 5 Jun,
        /// proposed 7 Mar, monthly, gives (5 Mar, 7 Mar), (5 Apr, 7 Apr), (5 May, 7 May), (5 Jun, 7
        /// Jun). A start after the end inserts nothing.
        /// </summary>
        private void SaveECSDebitDetails(DateTime startDate, DateTime endDate, DateTime planDueDateFirstECS, int ecsID, char ecsFreq, IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                DateTime debitDate = startDate;
                DateTime propDate = planDueDateFirstECS;
                
                // Only the due date is tested against the end, so the proposed date of the last
                // row may lie past it.
                while (debitDate <= endDate)
                {
                    this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDetailSave " + ecsID + ", '" + debitDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', '" + propDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'P'");

                    debitDate = this.GetRequiredDate(debitDate, ecsFreq);
                    propDate = this.GetRequiredDate(propDate, ecsFreq);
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

            #endregion
        }

        /// <summary>
        /// Finds the first debit date on the given day of the month. It always moves at least one
        /// period past the plan start; for example, monthly from 20 Jan with day 5 gives 20 Feb,
        /// which is past the 5th, so 20 Mar, then 5 Mar.
        /// </summary>
        private DateTime GetStartDate(DateTime planStartDate, int debitDay, char frequency)
        {
            #region Method Body
            
            // The 1900-01-01 starting value is replaced before either return.
            DateTime startDate = new DateTime(1900, 1, 1);

            try
            {
                startDate = this.GetRequiredDate(planStartDate, frequency);

                // Daily, fortnightly and weekly plans ignore the debit day and take the date one
                // period after the plan start; a debit day of 0 does the same for every frequency.
                if (frequency == 'D' || frequency == 'F' || frequency == 'W' || debitDay == 0)
                    return startDate;

                // When the day of month has already passed the debit day, one more period is
                // added; e.g. quarterly from 20 Jan with day 5 gives 20 Apr, then 20 Jul, and
                // finally 5 Jul.
                if (startDate.Day > debitDay)
                    startDate = this.GetRequiredDate(startDate, frequency);

                // The debit day replaces the day of month, and this is valid in every month
                // because SaveECSPlan refuses days above 28.
                return new DateTime(startDate.Year, startDate.Month, debitDay);
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Advances a date by one period of the frequency code: D one day, W seven days, F fourteen
        /// days, M one month, Q three months, H six months and Y twelve months; any other code
        /// returns the date unchanged. AddMonths clamps to the month's last day, so 31 Jan with 'M'
        /// gives 28 Feb in a non-leap year, and the next step from there gives 28 Mar.
        /// </summary>
        private DateTime GetRequiredDate(DateTime date, char frequency)
        {
            #region Method Body

            try
            {
                switch (frequency)
                {
                    case 'D':
                        return date.AddDays(1);
                    case 'M':
                        return date.AddMonths(1);
                    case 'F':
                        return date.AddDays(14);
                    case 'H':
                        return date.AddMonths(6);
                    case 'Q':
                        return date.AddMonths(3);
                    case 'Y':
                        return date.AddMonths(12);
                    case 'W':
                        return date.AddDays(7);
                    default:
                        return date;
                }
            }
            catch
            {
                throw;
            }

            #endregion
        }

        private int GetLastIdentityValue(IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                return Convert.ToInt32(this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "SELECT @@Identity"));
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        #endregion Private Methods

        #region Other Methods

        /// <summary>
        /// Sets the status of one debit detail row found by its own row ID; the status char is sent
        /// as a quoted one-character string.
        /// </summary>
        internal void UpdateECSTransactionStatus(int ecsDebitTransactionID, char status, IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                if (transaction == null)
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE spECSDetailStatusUpdate '" + status + "', " + ecsDebitTransactionID);
                else
                    this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDetailStatusUpdate '" + status + "', " + ecsDebitTransactionID);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Finds the debit row by plan ID and proposed date instead of by row ID, and sets the
        /// given status on it.
        /// </summary>
        internal void UpdateECSTransactionStatus(int ecsID, DateTime proposedDate, char status, IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                if (transaction == null)
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE spECSDebitTranStatusUpdate '" + status + "', " + ecsID + ", '" + proposedDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                else
                    this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDebitTranStatusUpdate '" + status + "', " + ecsID + ", '" + proposedDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Links an investment of the given category to an ECS plan, or unlinks it when ecsID is
        /// null, DBNull or 0. Unlinking a mutual fund SIP also clears its bank and payment mode,
        /// and unlinking a policy also clears its first premium ECS date. These extra statements
        /// run after the link update, and inside the transaction when one is given.
        /// </summary>
        internal void UpdatePlanECS(int planCategory, object planID, object ecsID, IDbTransaction transaction)
        {
            string query = "";
            string bankAndPaymentModeUpdateQuery = "";
            string firstPremECSDateUpdateQuery = "";

            #region Method Body

            try
            {
                // Replacing the ID with the text NULL makes the built statement pass SQL NULL, and
                // the ToString() == "NULL" checks below rely on this replacement.
                if (ecsID == null || ecsID == System.DBNull.Value || Convert.ToInt32(ecsID) == 0)
                    ecsID = "NULL";

                switch (planCategory)
                {
                    case MUTUAL_FUND:
                        query = "EXECUTE spMFSipECSUpdate " + ecsID + ", " + planID;
                        bankAndPaymentModeUpdateQuery = (ecsID.ToString() == "NULL") ? "EXECUTE spMFSIPBankAndPaymModeUpdate NULL, NULL, " + planID : "";
                        break;
                    case PREMIUM_POSTING:
                        query = "EXECUTE spPolicyECSUpdate " + ecsID + ", " + planID;
                        firstPremECSDateUpdateQuery = (ecsID.ToString() == "NULL") ? "EXECUTE spPolicyFirstPremECSDateUpdate NULL, " + planID : "";
                        break;
                    case FIXED_INCOME:
                        query = "EXECUTE spFixedIncomeECSUpdate " + ecsID + ", " + planID;
                        break;
                }
                
                // A category other than 1, 2 or 4 leaves every query empty, so nothing runs and no
                // error is raised.
                if (query.Trim() != "")
                {
                    if (transaction == null)
                    {
                        this.dataLibrary.ExecuteNonQuery(CommandType.Text, query);
                        if (bankAndPaymentModeUpdateQuery != "")
                            this.dataLibrary.ExecuteNonQuery(CommandType.Text, bankAndPaymentModeUpdateQuery);
                        if (firstPremECSDateUpdateQuery != "")
                            this.dataLibrary.ExecuteNonQuery(CommandType.Text, firstPremECSDateUpdateQuery);
                    }
                    else
                    {
                        this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, query);
                        if (bankAndPaymentModeUpdateQuery != "")
                            this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, bankAndPaymentModeUpdateQuery);
                        if (firstPremECSDateUpdateQuery != "")
                            this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, firstPremECSDateUpdateQuery);
                    }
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

            #endregion
        }

        /// <summary>
        /// Picks the detail procedure by category code and returns its first row, or null when the
        /// category is unknown or no row comes back.
        /// </summary>
        internal DataRow GetPlanDetails(int ecsID, int ecsCategory)
        {
            DataTable dtblPlanDetails = null;

            #region Method Body

            try
            {
                switch (ecsCategory)
                {
                    case MUTUAL_FUND:    //Mutual Fund
                        dtblPlanDetails = this.dataLibrary.GetDataTable("EXECUTE spECSSIPDetailsGet " + ecsID, CommandType.Text);
                        break;
                    case PREMIUM_POSTING:    //LifeInsurance
                        dtblPlanDetails = this.dataLibrary.GetDataTable("EXECUTE spECSPolicyDetailsGet " + ecsID, CommandType.Text);
                        break;
                    case FIXED_INCOME:    //Fixed Income
                        dtblPlanDetails = this.dataLibrary.GetDataTable("EXECUTE spECSFixedIncomeDetailsGet " + ecsID, CommandType.Text);
                        break;
                }

                if (dtblPlanDetails == null || dtblPlanDetails.Rows.Count == 0)
                    return null;
                else
                    return dtblPlanDetails.Rows[0];
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Takes the Category enum rather than the byte codes; an unmatched category, a null result
        /// or a DBNull result gives 0.
        /// </summary>
        internal int GetTransactionCountIn(Category category, int investmentID)
        {
            object count = null;

            #region Method Body

            try
            {
                switch (category)
                {
                    case Category.MutualFund: //Mutual Fund
                        count = this.dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spMFSIPTransactionsCountGet " + investmentID);
                        break;
                    case Category.Insurance: //Insurance
                        count = this.dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spPolicyPremDepositCountGet " + investmentID);
                        break;
                    case Category.FixedIncome: //Fixed Income
                        count = this.dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spFixedIncomeTransactionsCountGet " + investmentID);
                        break;
                }
                
                if (count == null || count == System.DBNull.Value)
                    return 0;
                else
                    return Convert.ToInt32(count);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Counts a plan's ECS transactions from fromDate with the same procedure that
        /// SaveECSInEditMode uses to block trimming; null and DBNull give 0.
        /// </summary>
        internal int GetECSTransactionsCount(int ecsID, DateTime fromDate, IDbTransaction transaction)
        {
            object count = null;

            #region Method Body

            try
            {
                if (transaction == null)
                    count = this.dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spECSTransactionsCountGet " + ecsID + ", '" + fromDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                else
                    count = this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spECSTransactionsCountGet " + ecsID + ", '" + fromDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");

                if (count == null || count == System.DBNull.Value)
                    return 0;
                else
                    return Convert.ToInt32(count);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Removes a plan in three ordered steps inside one transaction: unlink it from its
        /// investment, delete its debit rows, then delete the master row. Unlinking comes first
        /// because it reads the master row to learn the category and investment. Returns true on
        /// success; on failure it rolls back a transaction it opened and rethrows.
        /// </summary>
        internal bool DeleteECS(int ecsID, IDbTransaction transaction)
        {
            DateTime dateGreaterThan = new DateTime(1900, 1, 1);
            bool isOwnTransaction = false;
            bool errOccurred = false;

            #region Method Body

            try
            {
                if (transaction == null)
                {
                    transaction = this.dataLibrary.GetConnection().BeginTransaction();
                    isOwnTransaction = true;
                }

                //Setting ECSID to NULL in the plan 
                this.UpdateECSIDToNULL(ecsID, transaction);
                
                // The 1900-01-01 lower date is the same one SaveECSInEditMode passes when it
                // deletes all detail rows of a plan.
                this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDebitDetailsDelete " + ecsID + ", '" + dateGreaterThan.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");

                this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSPlanDelete " + ecsID);

                if (isOwnTransaction)
                    transaction.Commit();

                errOccurred = false;
                return true;
            }
            catch (OleDbException)
            {
                errOccurred = true;
                throw;
            }
            catch
            {
                errOccurred = true;
                throw;
            }
            finally
            {
                if (transaction != null && isOwnTransaction)
                {
                    if (errOccurred && transaction.Connection.State == ConnectionState.Open)
                        transaction.Rollback();

                    transaction.Dispose();
                    transaction = null;
                }
            }

            #endregion
        }

        /// <summary>
        /// Reads the plan's category and investment ID and calls UpdatePlanECS with DBNull, which
        /// becomes the NULL text, so the investment no longer points at this plan.
        /// </summary>
        private void UpdateECSIDToNULL(int ecsID, IDbTransaction transaction)
        {
            DataRow ecsRow = null;

            #region Method Body

            try
            {
                ecsRow = this.GetECSMasterRow(ecsID, transaction);

                if (ecsRow != null)
                    this.UpdatePlanECS(Convert.ToInt32(ecsRow["ECSCate"]), ecsRow["InveID"], System.DBNull.Value, transaction);
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Runs spECSDebitDetailsDelete for the plan and date. Callers pass the last transacted due
        /// date, a new end date, or 1900-01-01 to remove all rows. Returns true whenever no
        /// exception is thrown.
        /// </summary>
        internal bool DeleteECSDebitTransaction(int ecsID, DateTime dateGreaterThan, IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                if (transaction == null)
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE spECSDebitDetailsDelete " + ecsID + ", '" + dateGreaterThan.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                else
                    this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSDebitDetailsDelete " + ecsID + ", '" + dateGreaterThan.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");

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

            #endregion
        }

        /// <summary>
        /// Returns the first row of the last-transaction procedure, or null; SaveECSInEditMode
        /// reads its DueDate and PropDate columns.
        /// </summary>
        internal DataRow GetLastECSTransactionDetails(int ecsID, IDbTransaction transaction)
        {
            DataTable dtblTransactions = null;

            #region Method Body

            try
            {
                if (transaction == null)
                    dtblTransactions = this.dataLibrary.GetDataTable("EXECUTE spECSLastTransactionDetailsGet " + ecsID, CommandType.Text);
                else
                    dtblTransactions = this.dataLibrary.GetDataTable(transaction, "EXECUTE spECSLastTransactionDetailsGet " + ecsID, CommandType.Text);

                if (dtblTransactions == null || dtblTransactions.Rows.Count == 0)
                    return null;
                else
                    return dtblTransactions.Rows[0];
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Runs only spECSCeaseDateUpdate; the check-and-trim logic of SaveECSPlan's edit path does
        /// not run here.
        /// </summary>
        internal bool UpdateECSCeaseDate(int ecsID, DateTime ceaseDate, IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                if (transaction == null)
                    this.dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE spECSCeaseDateUpdate '" + ceaseDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', " + ecsID);
                else
                    this.dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spECSCeaseDateUpdate '" + ceaseDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', " + ecsID);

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

            #endregion
        }

        /// <summary>
        /// Any category other than mutual fund, insurance and fixed income leaves the category at
        /// 0; the query then matches ECSCate = 0.
        /// </summary>
        internal int GetECSID(Category category, int investmentID, IDbTransaction transaction)
        {
            object ecsID = null;
            byte ecsCategory = 0;

            #region Method Body

            try
            {
                switch (category)
                {
                    case Category.MutualFund:
                        ecsCategory = MUTUAL_FUND;
                        break;
                    case Category.Insurance:
                        ecsCategory = PREMIUM_POSTING;
                        break;
                    case Category.FixedIncome:
                        ecsCategory = FIXED_INCOME;
                        break;
                }
                // TOP 1 picks a single plan when several share the category and investment; no
                // match gives 0.
                if (transaction == null)
                    ecsID = this.dataLibrary.ExecuteScalar(CommandType.Text, "SELECT TOP 1 ECSID FROM UWECSMast WHERE ECSCate = " + ecsCategory + " AND InveID = " + investmentID);
                else
                    ecsID = this.dataLibrary.ExecuteScalar(transaction, CommandType.Text, "SELECT TOP 1 ECSID FROM UWECSMast WHERE ECSCate = " + ecsCategory + " AND InveID = " + investmentID);

                if (ecsID == null || ecsID == System.DBNull.Value)
                    return 0;
                else
                    return Convert.ToInt32(ecsID);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// For a null, DBNull or 0 ID it runs spECSPlanGet 0 only to get the column layout, and
        /// returns a new detached row from that table. For any other ID it returns the first row
        /// found, and Rows[0] throws IndexOutOfRangeException when none is found.
        /// </summary>
        internal DataRow GetECSMasterRow(object ecsID, IDbTransaction transaction)
        {
            DataTable dtblECS = null;

            #region Method Body

            try
            {
                if (ecsID == System.DBNull.Value || ecsID == null || Convert.ToInt32(ecsID) == 0)
                {
                    if(transaction == null)
                        dtblECS = this.dataLibrary.GetDataTable("EXECUTE spECSPlanGet 0");
                    else
                        dtblECS = this.dataLibrary.GetDataTable(transaction, "EXECUTE spECSPlanGet 0");

                    return dtblECS.NewRow();
                }

                if (transaction == null)
                    dtblECS = this.dataLibrary.GetDataTable("EXECUTE spECSPlanGet " + ecsID);
                else
                    dtblECS = this.dataLibrary.GetDataTable(transaction, "EXECUTE spECSPlanGet " + ecsID);

                return dtblECS.Rows[0];
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Returns every ECS plan for a category code and investment, whereas GetECSID returns only
        /// one ID.
        /// </summary>
        internal DataTable GetECSListForPlan(int ecsCategory, int investmentID, IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                if (transaction == null)
                    return this.dataLibrary.GetDataTable("EXECUTE spECSListForPlanGet " + ecsCategory + ", " + investmentID, CommandType.Text);
                else
                    return this.dataLibrary.GetDataTable(transaction, "EXECUTE spECSListForPlanGet " + ecsCategory + ", " + investmentID, CommandType.Text);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        #region Alerts

        /// <summary>
        /// Deletes the alerts for an alert type and the ID of the record they belong to, using two
        /// positional OleDb parameters; the enum goes in as it is, while UpdateAlertStatus converts
        /// it to a byte.
        /// </summary>
        internal void AlertDelete(WMAlertTypes alertTypeID, int alertTypeMasterID, IDbTransaction transaction)
        {
            IDbDataParameter[] parameters = null;
            const string spName = "spAlertsDelete";
            
            #region Method Body

            try
            {
                parameters = new OleDbParameter[2];
                parameters[0] = new OleDbParameter("@AlerTypeID", alertTypeID);
                parameters[1] = new OleDbParameter("@AlertTypeMasterID", alertTypeMasterID);

                if (transaction == null)
                    dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, spName, parameters);
                else
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName, parameters);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Sets the status of an alert for one due date; the status and type are sent as bytes and
        /// the due date as formatted text.
        /// </summary>
        internal void UpdateAlertStatus(WMAlertTypes alertTypeID, Int32 AlertTypeMasterID, DateTime dueDate, WMAlertStatus status, IDbTransaction transaction)
        {
            const string spName = "spAlertUpdateStatus";
            IDbDataParameter[] parameters = null;

            #region Method Body

            try
            {
                parameters = new OleDbParameter[4];
                parameters[0] = new OleDbParameter("@StatusID", Convert.ToByte(status));
                parameters[1] = new OleDbParameter("@AlerTypeID", Convert.ToByte(alertTypeID));
                parameters[2] = new OleDbParameter("@AlertTypeMasterID", AlertTypeMasterID);
                parameters[3] = new OleDbParameter("@DueDate", dueDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture));

                if (transaction == null)
                    dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, spName, parameters);
                else
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName, parameters);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// The alert type is written into the query text as its byte value.
        /// </summary>
        internal int GetAlertSetting(WMAlertTypes alertTypeID, IDbTransaction transaction)
        {
            object objAlertSetting = null;

            #region Method Body

            try
            {
                if (transaction == null)
                  objAlertSetting = dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spAlertSettingsValueGet " + Convert.ToByte(alertTypeID));
                else
                    objAlertSetting = dataLibrary.ExecuteScalar(transaction,
                                                       CommandType.Text,
                                                       "EXECUTE spAlertSettingsValueGet " + Convert.ToByte(alertTypeID));

                // A missing setting gives 0, and so does a DBNull result.
                if (objAlertSetting == null || objAlertSetting == DBNull.Value)
                    return 0;
                else
                    return Convert.ToInt32(objAlertSetting);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Reads PrevDays for the alert type directly from UWAlerSett. A DBNull result keeps 0, and
        /// a null result (no row) also gives 0 because Convert.ToInt16 maps null to 0; the stored
        /// value must fit in a 16-bit integer.
        /// </summary>
        internal int AlertPreviousDaysGet(WMAlertTypes alertTypeID)
        {
            string strSQL = "";
            int intAlertPreviousDays = 0;
            object objAlertPreviousDays = null;

            #region Method Body

            try
            {
                strSQL = "SELECT Top 1 PrevDays FROM  UWAlerSett WHERE AlerTypeID = " + Convert.ToByte(alertTypeID);
                objAlertPreviousDays = dataLibrary.ExecuteScalar(CommandType.Text, strSQL);

                if (objAlertPreviousDays != System.DBNull.Value)
                    intAlertPreviousDays = Convert.ToInt16(objAlertPreviousDays);

                return intAlertPreviousDays;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Returns the premium schedule for a policy key, running inside the transaction when one
        /// is given.
        /// </summary>
        internal DataTable PremiumScheduleTableGet(Int32 poliKey, IDbTransaction trans)
        {
            #region Method Body

            try
            {
                if (trans == null)
                    return dataLibrary.GetDataTable("EXECUTE spLifePremiumScheduleGet " + poliKey.ToString());
                else
                    return dataLibrary.GetDataTable(trans, "EXECUTE spLifePremiumScheduleGet " + poliKey.ToString());
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Both bounds arrive as text, are parsed by Convert.ToDateTime in the current culture, and
        /// are rewritten in the same dd/MMM/yyyy form as the other dates, each wrapped in #
        /// delimiters. Text that does not parse throws FormatException before any query runs.
        /// </summary>
        internal DataTable AlertTableSchemaGet(String fromDate, String toDate)
        {
            DataTable dtbl = null;
            String strSql = "";

            #region Method Body

            try
            {
                fromDate = "#" + Convert.ToDateTime(fromDate).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#";
                toDate = "#" + Convert.ToDateTime(toDate).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "#";

                strSql = "EXECUTE spAlertsGet " + fromDate + "," + toDate;

                //Call the select command method for getting the transaction table information
                dtbl = dataLibrary.GetDataTable(strSql);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return dtbl;

            #endregion
        }

        /// <summary>
        /// Returns the first row from spECSLastDebitGet, or null. The edit path extends a schedule
        /// from its DueDate and PropDate and adds nothing when this returns null.
        /// </summary>
        internal DataRow GetECSLastDebitRow(int ecsID, IDbTransaction transaction)
        {
            DataTable dtblDebit = null;

            #region Method Body

            try
            {
                if (transaction == null)
                    dtblDebit = this.dataLibrary.GetDataTable("EXECUTE spECSLastDebitGet " + ecsID);
                else
                    dtblDebit = this.dataLibrary.GetDataTable(transaction, "EXECUTE spECSLastDebitGet " + ecsID);

                if (dtblDebit == null || dtblDebit.Rows.Count == 0)
                    return null;
                else
                    return dtblDebit.Rows[0];
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// The procedure's scalar goes through Convert.ToBoolean, so a non-zero number gives true
        /// and a null result gives false.
        /// </summary>
        internal bool GenerateAlerts(WMAlertTypes wmAlertType)
        {
            bool boolAlertGenerated = false;

            #region Method Body

            try
            {
                boolAlertGenerated = Convert.ToBoolean(this.dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spAlertGenerate " + Convert.ToByte(wmAlertType)));
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return boolAlertGenerated;

            #endregion
        }
        #endregion Alerts
        #region MF Common Methods

        internal DataTable GetBrokers(IDbTransaction transaction)
        {
            #region Method Body

            try
            {
                if (transaction != null)
                    return this.dataLibrary.GetDataTable(transaction, "EXECUTE spBrokersAllGet ", CommandType.Text);
                else
                    return this.dataLibrary.GetDataTable("EXECUTE spBrokersAllGet ", CommandType.Text);
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Inserts one pending ('P') debit row per DataRow, in array order, from its ECSDueDate and
        /// ECSPropDate columns, always through the given transaction. An empty array inserts
        /// nothing and still returns true. Unlike SaveECSDebitDetails it takes ready-made dates
        /// instead of stepping by frequency.
        /// </summary>
        internal bool SaveECSDebitEntries(Int32 ecsID, DataRow[] ecsDebitRows, IDbTransaction transaction)
        {
            string query = "";

            #region Method Body

            try
            {
                foreach(DataRow ecsDebitRow in ecsDebitRows)
                {
                    query = "EXECUTE spECSDetailSave " + ecsID + ", '" + Convert.ToDateTime(ecsDebitRow["ECSDueDate"]).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', '" + Convert.ToDateTime(ecsDebitRow["ECSPropDate"]).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'P'";

                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, query);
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

            #endregion
        }


        #endregion

        #region Common UI Methods

        /// <summary>
        /// Runs spAlertsUpdateToNull with no parameters and outside any transaction.
        /// </summary>
        internal void AlertsUpdateToNull()
        {
            try
            {
                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, "spAlertsUpdateToNull");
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
        /// Returns true when the count finds at least one matching row for the account. Bank
        /// entries are matched on TranMode 1, 4, 5, 6 or 7 for payment type 1 and on 3 for type 2;
        /// type 3 counts transactions on the demat account.
        /// </summary>
        internal bool CheckIfTranExistsUnderThisPaymentTypeAccount(int paymentType, int accoId)
        {
            string strSql = "";
            int count = 0;
            bool bExists = false;

            try
            {
                //BankEntry -> 1
                //DematEntry ->3
                //Sip -> 2    
                if (paymentType == 1)
                {
                    strSql = "SELECT COUNT(*) FROM vwBankEntry WHERE BankAccoId = " + accoId + " AND TranMode IN (1,4,5,6,7)";
                }
                else if (paymentType == 2)
                {
                    strSql = "SELECT COUNT(*) FROM vwBankEntry WHERE BankAccoId = " + accoId + " AND TranMode IN (3)";
                }
                else if (paymentType == 3)
                {
                    strSql = "SELECT COUNT(*) FROM UWSTTransaction WHERE DemaAccoId = " + accoId;
                }

                object obj = dataLibrary.ExecuteScalar(CommandType.Text, strSql);

                // A DBNull count counts as no rows; a null result also ends as false, because
                // Convert.ToInt32(null) returns 0.
                if (obj != System.DBNull.Value)
                {
                    count = Convert.ToInt32(obj);
                    if (count > 0)
                    {
                        bExists = true;
                    }
                }
                return bExists;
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
        /// Returns the first agent info row with AgenLiceKey and RepoHead replaced in place by
        /// their decrypted values, using Decrypt256 with the class's KEY constant; null or blank
        /// values are left as they are. An empty result throws a plain System.Exception instead of
        /// returning null.
        /// </summary>
        internal DataRow GetAgentInfo()
        {
            DataTable dtbl = null;
            DataRow myDataRow = null;
            Security objSecurity = null;

            try
            {
                dtbl = this.dataLibrary.GetDataTable("EXECUTE spAgentInfoGet ", System.Data.CommandType.Text);

                if (dtbl.Rows.Count > 0)
                {
                    myDataRow = dtbl.Rows[0];

                    objSecurity = new Security();

                    if (myDataRow["AgenLiceKey"] != null && myDataRow["AgenLiceKey"] != System.DBNull.Value && myDataRow["AgenLiceKey"].ToString().Trim() != "")
                    {
                        // The decrypted text is written back into the same row, so both the
                        // returned row and its table hold the decrypted values from here on.
                        myDataRow["AgenLiceKey"] = objSecurity.Decrypt256(KEY, myDataRow["AgenLiceKey"].ToString());
                    }

                    if (myDataRow["RepoHead"] != null && myDataRow["RepoHead"] != System.DBNull.Value && myDataRow["RepoHead"].ToString().Trim() != "")
                    {
                        myDataRow["RepoHead"] = objSecurity.Decrypt256(KEY, myDataRow["RepoHead"].ToString());
                    }
                }
                else
                {
                    throw new System.Exception("Agent Info not available in database.");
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
            finally
            {
                objSecurity = null;
            }

            return myDataRow;
        }

        /// <summary>
        /// Logs the deletion of one record. It first looks up the table's ID by name, doubling
        /// single quotes so the name stays one literal, then saves the table ID, the primary key
        /// value and the deleting user. Returns false without logging for a blank name or an
        /// unknown table, and true after the save.
        /// </summary>
        internal bool SaveTableDataDeleteLog(string tableName, int primaryKeyValue, int deletedBy, IDbTransaction transaction)
        {
            string spName = "";
            DataTable dtblTableID = null;
            IDbDataParameter[] parameters = new OleDbParameter[3];

            #region Method Body

            try
            {
                if (tableName.Trim() == "")
                    return false;

                if (transaction == null)
                    dtblTableID = this.dataLibrary.GetDataTable("EXECUTE spTableIDGet '" + tableName.Replace("'", "''") + "'");
                else
                    dtblTableID = this.dataLibrary.GetDataTable(transaction, "EXECUTE spTableIDGet '" + tableName.Replace("'", "''") + "'");

                if (dtblTableID.Rows.Count == 0)
                    return false;

                parameters[0] = new OleDbParameter("@TablID", dtblTableID.Rows[0]["TablID"]);
                parameters[1] = new OleDbParameter("@PrimKeyValue", primaryKeyValue);
                parameters[2] = new OleDbParameter("@DeleBy", deletedBy);

                spName = "spTableDataDeleteLogSave";

                if (transaction == null)
                    this.dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, spName, parameters);
                else
                    this.dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName, parameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                dtblTableID = null;
                parameters = null;
            }
            #endregion

            return true;
        }
        #endregion

    }
}
