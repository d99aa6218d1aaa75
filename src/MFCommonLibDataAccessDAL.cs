/*
 * Reads and writes mutual-fund folios, transactions, NAVs, dividend masters and SIP plans through
 * one shared DataLib, mostly by building EXECUTE text for stored procedures. Most methods take an
 * optional IDbTransaction. Null runs the command on the library's own connection, and a non-null
 * value joins the caller's transaction. GetSIPTransactions builds pending SIP instalment rows: it
 * steps each plan's due dates by frequency, moves them with CheckDate, prices them with GetNAV and
 * drops rows already saved, using CheckSIPTransactionUnique. SaveSIPTransactions then sets
 * CBUnits, saves each row through SaveTransaction and marks its ECS entry. The delete methods
 * remove folios, SIPs, ECS entries and alerts together inside one transaction.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.VMGold.Common;
using Bralerio.Shared.CommonLibrary;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    ///<summary>
    ///Common for Master/Transaction related to Mutual Fund.
    ///</summary>
    internal class MFCommonLibDataAccessDAL
    {
        /// <summary>
        /// Frequency codes that step by whole days (1, 7 and 14 in GetRequiredDate). For these
        /// codes the day-of-month rules in GetSIPStartDate and GetTransactionDate are skipped. The
        /// month-based codes 'M', 'Q', 'H' and 'Y' appear only as literals in GetRequiredDate.
        /// </summary>
        private const char FREQUENCYTYPE_DAILY = 'D';
        private const char FREQUENCYTYPE_WEEKLY = 'W';
        private const char FREQUENCYTYPE_FORTHWEEKLY = 'F';
        /// <summary>
        /// Written into TranTypeID of each generated SIP row, so CheckSIPTransactionUnique's
        /// TranTypeID test matches other rows of this type.
        /// </summary>
        private const byte SIP = 3;
        /// <summary>
        /// Plan-type code passed to GetECSListForPlan when a SIP's ECS entries are deleted.
        /// </summary>
        private const byte MUTUAL_FUND = 2;

        /// <summary>
        /// Every query in this class runs through this instance. Helper DAL objects created inside
        /// methods are built with this same instance.
        /// </summary>
        DataLib dataLibrary = null;


        #region Constructor

        /// <summary>
        /// Stores the caller's DataLib without checking it; nothing is queried until a method runs.
        /// </summary>
        internal MFCommonLibDataAccessDAL(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        #endregion Constructor

        #region GetSIPDue

        /// <summary>
        /// Runs spSIPDueGet with no parameters and returns its table. This method takes no
        /// transaction argument.
        /// </summary>
        internal DataTable GetSIPDue()
        {
            try
            {
                return dataLibrary.GetDataTable("EXECUTE spSIPDueGet");
            }
            catch (OleDbException)
            {
                // Each catch block in this class rethrows with a bare throw, which keeps the
                // original stack trace and adds no handling.
                throw;
            }
            catch
            {
                throw;
            }
        }

        #endregion GetSIPDue
        #region SaveTransaction


        internal bool SaveTransaction(DataRow transactionRow, bool updateProceedingTransactions, IDbTransaction transaction)
        {
            IDbDataParameter[] parameters = null;
            bool newTransaction = false;
            string sqlQuery = "";
            int bankAccountID = 0;

            try
            {
                // Only outward rows (IsInward present, not null and false) take the folio's bank
                // account. The Columns.Contains test lets tables without IsInward pass, and those
                // keep their own BankAccoID.
                if (transactionRow.Table.Columns.Contains("IsInward") && transactionRow["IsInward"] != DBNull.Value
                    && !Convert.ToBoolean(transactionRow["IsInward"]))
                {
                    bankAccountID = GetFolioBankAccountID(Convert.ToInt32(transactionRow["FoliID"]), transaction);
                    transactionRow["BankAccoID"] = bankAccountID;
                    // GetFolioBankAccountID reports a missing account as 0, so 0 is turned back
                    // into DBNull and no account ID of 0 is stored.
                    if (bankAccountID == 0)
                    {
                        transactionRow["BankAccoID"] = DBNull.Value;
                    }
                }

                // A row counts as new when TranID is DBNull or 0; both cases go to the save
                // procedure.
                if (transactionRow["TranID"] == DBNull.Value || Convert.ToInt32(transactionRow["TranID"]) == 0)
                {
                    sqlQuery = " spMFTransactionSave ";
                    // The array length has to match the procedure: 25 slots for save and 26 for
                    // update. Slot 25 is filled only on the update path.
                    parameters = new OleDbParameter[25];
                    newTransaction = true;
                }
                else
                {
                    sqlQuery = " spMFTransactionUpdate ";
                    parameters = new OleDbParameter[26];
                }

                // OleDb passes these values by their place in the array, so the order here has to
                // follow the procedure's parameter list. Keep the shared 25 identical on both
                // paths.
                parameters[0] = new OleDbParameter("@foliID", transactionRow["FoliID"]);
                parameters[1] = new OleDbParameter("@tranDate", transactionRow["TranDate"]);
                parameters[2] = new OleDbParameter("@tranTypeID", transactionRow["TranTypeID"]);
                parameters[3] = new OleDbParameter("@amount", transactionRow["Amount"]);
                parameters[4] = new OleDbParameter("@units", transactionRow["Units"]);
                parameters[5] = new OleDbParameter("@cBUnits", transactionRow["CBUnits"]);
                parameters[6] = new OleDbParameter("@nettNAV", transactionRow["NettNAV"]);
                parameters[7] = new OleDbParameter("@sTT", transactionRow["STT"]);
                parameters[8] = new OleDbParameter("@diviOpti", transactionRow["DiviOpti"]);
                parameters[9] = new OleDbParameter("@applNumb", transactionRow["ApplNumb"]);
                parameters[10] = new OleDbParameter("@lockInPeri", transactionRow["LockInPeri"]);
                parameters[11] = new OleDbParameter("@lockInUnit", transactionRow["LockInUnit"]);
                parameters[12] = new OleDbParameter("@withAvaiDate", transactionRow["WithAvaiDate"]);
                parameters[13] = new OleDbParameter("@tranMode", transactionRow["TranMode"]);
                parameters[14] = new OleDbParameter("@tranRefeNumb", transactionRow["TranRefeNumb"]);
                parameters[15] = new OleDbParameter("@entrMode", transactionRow["EntrMode"]);
                parameters[16] = new OleDbParameter("@systematicID", transactionRow["SystematicID"]);
                parameters[17] = new OleDbParameter("@bankAccoID", transactionRow["BankAccoID"]);
                parameters[18] = new OleDbParameter("@brokID", transactionRow["BrokID"]);
                parameters[19] = new OleDbParameter("@propDate", transactionRow["PropDate"]);
                parameters[20] = new OleDbParameter("@shorRema", transactionRow["ShorRema"]);
                parameters[21] = new OleDbParameter("@modiBy", transactionRow["ModiBy"]);
                parameters[22] = new OleDbParameter("@fmTranID", transactionRow["FMTranID"]);
                parameters[23] = new OleDbParameter("@AgentFMTranID", transactionRow["AgentFMTranID"]);
                parameters[24] = new OleDbParameter("@agentId", transactionRow["AgentId"]);

                // Only the update path adds @tranID, and it goes after all shared values.
                if (!newTransaction)
                {
                    parameters[25] = new OleDbParameter("@tranID", transactionRow["TranID"]);
                }

                // Without a transaction the command runs on the library's own connection. With
                // one, a later rollback of that transaction also undoes this save.
                if (transaction == null)
                {
                    dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, sqlQuery, parameters);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, sqlQuery, parameters);
                }

                // The CBUnits adjustment uses the same transaction argument. Inside a caller's
                // transaction, the save and the adjustment therefore commit or roll back together.
                if (updateProceedingTransactions)
                {
                    UpdateProceedingTransactions(transactionRow, transaction);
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
            finally
            {
                parameters = null;
            }
        }


        /// <summary>
        /// Adds the saved row's Units to the CBUnits of each row that spMFProceedingTranCBUnitsGet
        /// returns for the row's folio and TranDate. Each row is written through
        /// UpdateCBUnitOfTransaction, with CommonLibrary.ScaleUpto3 applied to both terms before
        /// they are added. A null or empty result changes nothing and still returns true.
        /// </summary>
        private bool UpdateProceedingTransactions(DataRow transactionRow, IDbTransaction transaction)
        {
            DataTable dataTable = null;
            double previousCBUnits = 0.0;
            string sqlQuery = "";

            try
            {
                // The date is embedded as dd/MMM/yyyy text, with the invariant culture's month
                // name.
                sqlQuery = "EXECUTE spMFProceedingTranCBUnitsGet "
                    + Convert.ToInt32(transactionRow["FoliID"]) + ", '"
                    + Convert.ToDateTime(transactionRow["TranDate"]).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'";

                if (transaction == null)
                {
                    dataTable = dataLibrary.GetDataTable(sqlQuery);
                }
                else
                {
                    dataTable = dataLibrary.GetDataTable(transaction, sqlQuery);
                }

                // Nothing to adjust when the procedure returns no table or no rows.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    return true;
                }
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // Each returned row's own CBUnits is the base, so every row moves by the same
                    // Units amount. previousCBUnits holds only the current row's new value, and
                    // nothing carries between iterations.
                    previousCBUnits = CommonLibrary.ScaleUpto3(dataRow["CBUnits"])
                    + CommonLibrary.ScaleUpto3(transactionRow["Units"]);
                    UpdateCBUnitOfTransaction(Convert.ToInt32(dataRow["TranID"]), previousCBUnits, transaction);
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


        #endregion SaveTransaction


        /// <summary>
        /// Returns spConsiderNAVOfGet's scalar for the fund as an int. Convert.ToInt32 turns a null
        /// scalar into 0, while a DBNull result throws InvalidCastException.
        /// </summary>
        internal int GetConsiderNAVOf(int fundID, IDbTransaction idbTransaction)
        {
            try
            {
                if (idbTransaction != null)
                {
                    return Convert.ToInt32(dataLibrary.ExecuteScalar(idbTransaction, CommandType.Text,
                        "EXECUTE spConsiderNAVOfGet " + fundID));
                }
                return Convert.ToInt32(dataLibrary.ExecuteScalar(CommandType.Text,
                    "EXECUTE spConsiderNAVOfGet " + fundID));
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
        /// Fetches the NAV that spNAVGet returns for the fund and date. The date is sent as
        /// dd/MMM/yyyy text in the invariant culture: two-digit day, English month abbreviation and
        /// four-digit year. A null or DBNull result comes back as 0; GetInwardTransactionRow then
        /// sets Units to 0 and marks the row with an error.
        /// </summary>
        internal double GetNAV(int fundID, DateTime date, IDbTransaction transaction)
        {
            object nav = null;

            try
            {
                if (transaction == null)
                {
                    nav = dataLibrary.ExecuteScalar(CommandType.Text,
                    "EXECUTE spNAVGet " + fundID + ", '" + date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }
                else
                {
                    nav = dataLibrary.ExecuteScalar(transaction, CommandType.Text,
                "EXECUTE spNAVGet " + fundID + ", '" + date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }

                if (nav == null || nav == DBNull.Value)
                {
                    nav = 0;
                }

                return Convert.ToDouble(nav);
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

        #region CheckSIPTransactionUnique


        /// <summary>
        /// Reports whether no other UWMFTransaction row has the same folio, transaction type,
        /// amount, TranDate and SystematicID, and also the same PropDate when the row has one. Rows
        /// with no SystematicID, or with 0, are not checked and count as unique. The TranID
        /// &lt;&gt; condition leaves the row itself out. For a new row TranID is DBNull, so 0 goes
        /// into the query.
        /// </summary>
        internal bool CheckSIPTransactionUnique(DataRow transactionRow, IDbTransaction transaction)
        {
            object isUnique = null;
            // Held as object so each value can be joined straight into the SQL text. tranID stays
            // 0 when the row's TranID is DBNull.
            object folioID = 0;
            object tranTypeID = 0;
            object amount = 0;
            object systematicID = 0;
            object tranID = 0;
            DateTime tranDate;
            object propDate = DBNull.Value;

            string sqlQuery = "";
            bool checkUnique = true;

            try
            {
                folioID = Convert.ToInt32(transactionRow["FoliID"]);
                tranTypeID = Convert.ToInt32(transactionRow["TranTypeID"]);
                amount = Convert.ToDouble(transactionRow["Amount"]);
                systematicID = transactionRow["SystematicID"];
                if (transactionRow["TranID"] != DBNull.Value)
                {
                    tranID = Convert.ToInt32(transactionRow["TranID"]);
                }
                tranDate = Convert.ToDateTime(transactionRow["TranDate"]);
                propDate = transactionRow["PropDate"];

                // Entries without a systematic plan skip the duplicate test entirely.
                if (systematicID == null || systematicID == DBNull.Value || Convert.ToInt32(systematicID) == 0)
                {
                    return true;
                }
                systematicID = Convert.ToInt32(systematicID);


                // Without PropDate, rows match on TranDate alone; with it, both dates must match.
                // Daily plans save several rows with one TranDate but different PropDates, and the
                // extra condition lets later checks tell those rows apart.
                if (propDate == null || propDate == DBNull.Value)
                {
                    // Amount is written with the invariant culture so its decimal separator is a
                    // point. Dates sit between # signs, the Access/Jet date-literal form, as
                    // dd/MMM/yyyy text.
                    sqlQuery = @"SELECT COUNT(TranID) 
                            FROM UWMFTransaction
                            WHERE TranID <> " + tranID + @" AND FoliID= " + folioID + @" AND TranTypeID= " + tranTypeID +
                                    @" AND Amount= " + Convert.ToString(amount, CultureInfo.InvariantCulture) + @" AND TranDate = #" + tranDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) +
                                    @"# AND SystematicID = " + systematicID + "";
                }
                else
                {
                    sqlQuery = @"SELECT COUNT(TranID) 
                            FROM UWMFTransaction
                            WHERE TranID <> " + tranID + @" AND FoliID= " + folioID + @" AND TranTypeID= " + tranTypeID +
                                    @" AND Amount= " + Convert.ToString(amount, CultureInfo.InvariantCulture) + @" AND PropDate = #" + Convert.ToDateTime(propDate).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) +
                                    @"# AND TranDate = #" + tranDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) +
                                    @"# AND SystematicID = " + systematicID + "";
                }

                if (transaction == null)
                {
                    isUnique = dataLibrary.ExecuteScalar(CommandType.Text, sqlQuery);
                }
                else
                {
                    isUnique = dataLibrary.ExecuteScalar(transaction, CommandType.Text, sqlQuery);
                }

                // A null, DBNull or zero count means no match, so the row is unique. Any positive
                // count marks it as a duplicate.
                if (isUnique == null || isUnique == DBNull.Value || Convert.ToByte(isUnique) == 0)
                {
                    checkUnique = true;
                }
                else
                {
                    checkUnique = false;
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
            return checkUnique;
        }


        #endregion CheckSIPTransactionUnique


        /// <summary>
        /// Returns spMFPreviousCBUnitsGet's scalar for the folio and date as a double. A null or
        /// DBNull result becomes 0, so a folio with no result starts from zero units.
        /// </summary>
        internal double GetPreviousCBUnits(int folioID, DateTime transactionDate, IDbTransaction transaction)
        {
            object cbUnits = null;

            try
            {
                if (transaction == null)
                {
                    cbUnits = dataLibrary.ExecuteScalar(CommandType.Text,
                    "EXECUTE spMFPreviousCBUnitsGet " + folioID + ", '" +
                    transactionDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }
                else
                {
                    cbUnits = dataLibrary.ExecuteScalar(transaction, CommandType.Text,
                "EXECUTE spMFPreviousCBUnitsGet " + folioID + ", '" +
                transactionDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }

                if (cbUnits == null || cbUnits == DBNull.Value)
                {
                    cbUnits = 0;
                }

                return Convert.ToDouble(cbUnits);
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
        /// Copies NAV rows from the SWMFNAV table of another .mdb file into the local SWMFNAV in
        /// two steps. It first inserts rows whose FundID and NAVDate are missing locally, then
        /// overwrites local rows that match on both. A fundID above 0 limits both steps to that
        /// fund; 0 or less transfers every fund. The path is checked first. The two statements run
        /// without a transaction argument.
        /// </summary>
        internal bool TransferNAVToWMagicDB(string mdbFilePath, int fundID)
        {
            bool transferStatus = false;

            try
            {
                CheckMdbFilePath(mdbFilePath);
                InsertNAVInWMagicDB(mdbFilePath, fundID);
                UpdateNAVInWMagicDB(mdbFilePath, fundID);
                transferStatus = true;
            }
            catch
            {
                throw;
            }
            return transferStatus;
        }


        /// <summary>
        /// Same two-step transfer, insert then update, for UWMFDIVIMast rows keyed by FundID and
        /// RecoDate.
        /// </summary>
        internal bool TransferDIVIToWMagicDB(string mdbFilePath, int fundID)
        {
            bool transferStatus = false;

            try
            {
                CheckMdbFilePath(mdbFilePath);
                InsertDIVIInWMagicDB(mdbFilePath, fundID);
                UpdateDIVIInWMagicDB(mdbFilePath, fundID);
                transferStatus = true;
            }
            catch
            {
                throw;
            }
            return transferStatus;
        }

        /// <summary>
        /// The path is placed between square brackets in the SQL text, so a ']' would close that
        /// bracketed name early and change the statement. Such paths, and null, are refused with
        /// ArgumentException before any statement runs.
        /// </summary>
        private static void CheckMdbFilePath(string mdbFilePath)
        {
            if (mdbFilePath == null || mdbFilePath.IndexOf(']') >= 0)
            {
                throw new ArgumentException("Invalid database file path.", "mdbFilePath");
            }
        }


        /// <summary>
        /// The inner join on vwMFInvestedFunds keeps only funds in that view. The left join with
        /// the IS NULL test keeps only source rows that have no local row with the same FundID and
        /// NAVDate, so running it again inserts no duplicates.
        /// </summary>
        private bool InsertNAVInWMagicDB(string mdbFilePath, int fundID)
        {
            bool transferStatus = false;

            // [path].Table is the Jet SQL form for reading a table from another database file.
            string sqlQuery = "INSERT INTO SWMFNAV ( FUNDID, NAVDATE, NAV, SaleNAV, RepuNAV, UpdaActi, ActiDateTime )" +
               "SELECT A.FUNDID, A.NAVDATE, A.NAV, A.SaleNAV, A.RepuNAV, A.UpdaActi, A.ActiDateTime" +
               " FROM ([" + mdbFilePath + "].SWMFNAV AS A" +
               " INNER JOIN vwMFInvestedFunds C ON A.FundID = C.FundID)" +
               " LEFT JOIN SWMFNAV AS B ON (A.FundID=B.FundID) AND (A.NAVDate=B.NAVDate) " +
               "WHERE B.FundID IS NULL AND B.NAVDate IS NULL";

            try
            {
                // The fund filter is appended to the WHERE clause, so it narrows the source rows
                // A.
                if (fundID > 0)
                {
                    sqlQuery += " AND A.FundID = " + fundID.ToString();
                }

                dataLibrary.ExecuteNonQuery(CommandType.Text, sqlQuery);

                transferStatus = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return transferStatus;
        }

        /// <summary>
        /// A multi-table UPDATE in Access syntax. Every local row with the same FundID and NAVDate
        /// as a source row takes all of that source row's values. The fund filter applies to source
        /// B. Rows that InsertNAVInWMagicDB has just added also match and are rewritten with
        /// identical values.
        /// </summary>
        private bool UpdateNAVInWMagicDB(string mdbFilePath, int fundID)
        {
            bool transferStatus = false;

            string sqlQuery = "UPDATE SWMFNAV AS A, [" + mdbFilePath + "].SWMFNAV AS B" +
                " SET A.FUNDID = B.FUNDID, A.NAVDATE = B.NAVDATE, A.NAV = B.NAV, A.SaleNAV = B.SaleNAV, A.RepuNAV = B.RepuNAV, A.UpdaActi = B.UpdaActi, A.ActiDateTime = B.ActiDateTime" +
                " WHERE A.FundID=B.FundID AND A.NAVDate=B.NAVDate";

            try
            {
                if (fundID > 0)
                {
                    sqlQuery += " AND B.FundID = " + fundID.ToString();
                }

                dataLibrary.ExecuteNonQuery(CommandType.Text, sqlQuery);

                transferStatus = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return transferStatus;
        }

        /// <summary>
        /// Copies dividend master rows for invested funds whose FundID and RecoDate are not yet
        /// present locally. DIVIID is copied from the source rather than generated.
        /// </summary>
        private bool InsertDIVIInWMagicDB(string mdbFilePath, int fundID)
        {
            bool transferStatus = false;

            string sqlQuery = "INSERT INTO UWMFDIVIMast ( DIVIID, FUNDID, RECODATE, DIVIRATE," +
                " CORPDIVIRATE, DIVIAMOU,  CORPDIVIAMOU, ENTRMODE, CREAON, MODION, MODIBY,UPDAACTI, ACTIDATETIME )" +
                "SELECT A.DIVIID, A.FUNDID, A.RECODATE, A.DIVIRATE, A.CORPDIVIRATE, A.DIVIAMOU, A.CORPDIVIAMOU, A.ENTRMODE, A.CREAON," +
                "A.MODION, A.MODIBY, A.UPDAACTI, A.ACTIDATETIME" +
               " FROM ([" + mdbFilePath + "].UWMFDIVIMast AS A" +
               " INNER JOIN vwMFInvestedFunds C ON A.FundID = C.FundID)" +
               " LEFT JOIN UWMFDIVIMast AS B ON " +
                "(A.FundID=B.FundID) AND (A.RecoDate=B.RecoDate)" +
               " WHERE B.FundID IS NULL AND B.RecoDate IS NULL";

            try
            {
                if (fundID > 0)
                {
                    sqlQuery += " AND A.FundID = " + fundID.ToString();
                }

                dataLibrary.ExecuteNonQuery(CommandType.Text, sqlQuery);

                transferStatus = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return transferStatus;
        }

        /// <summary>
        /// Overwrites local dividend rows that match the source on FundID and RecoDate. DIVIID is
        /// not in the SET list, so each local row keeps its own ID.
        /// </summary>
        private bool UpdateDIVIInWMagicDB(string mdbFilePath, int fundID)
        {
            bool transferStatus = false;

            string sqlQuery = "UPDATE UWMFDIVIMast AS A, [" + mdbFilePath + "].UWMFDIVIMast AS B" +
                " SET A.FUNDID = B.FUNDID, A.RECODATE = B.RECODATE, A.DIVIRATE = B.DIVIRATE," +
                " A.CORPDIVIRATE = B.CORPDIVIRATE, A.DIVIAMOU = B.DIVIAMOU," +
                " A.CORPDIVIAMOU = B.CORPDIVIAMOU, A.ENTRMODE = B.ENTRMODE, A.CREAON = B.CREAON, A.MODION = B.MODION, A.MODIBY = B.MODIBY," +
                " A.UPDAACTI = B.UPDAACTI, A.ACTIDATETIME = B.ACTIDATETIME" +
                " WHERE A.FundID=B.FundID AND" +
                " A.RecoDate=B.RecoDate";

            try
            {
                if (fundID > 0)
                {
                    sqlQuery += " AND B.FundID = " + fundID.ToString();
                }

                dataLibrary.ExecuteNonQuery(CommandType.Text, sqlQuery);

                transferStatus = true;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return transferStatus;
        }

        /// <summary>
        /// Returns the first row spMFSIPGet yields for the plan, or null when there is none. The
        /// row stays attached to its DataTable, which the single-plan GetSIPTransactions needs
        /// because it clones sipRow.Table.
        /// </summary>
        internal DataRow GetSIPPlan(int sipID, IDbTransaction transaction)
        {
            DataTable dataTable = null;

            try
            {
                if (transaction == null)
                {
                    dataTable = dataLibrary.GetDataTable("EXECUTE spMFSIPGet " + sipID,
                    CommandType.Text);
                }
                else
                {
                    dataTable = dataLibrary.GetDataTable(transaction, "EXECUTE spMFSIPGet " + sipID,
                    CommandType.Text);
                }
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    return null;
                }
                return dataTable.Rows[0];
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
        /// The EXECUTE text passes the bank account first and the SIP ID second. Returns true
        /// unless the command throws.
        /// </summary>
        internal bool UpdateSIPBankAccount(int sipID, int bankAccoID, IDbTransaction transaction)
        {
            try
            {
                if (transaction == null)
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text,
                    "EXECUTE spMFSIPBankAccountUpdate " + bankAccoID + ", " + sipID);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text,
               "EXECUTE spMFSIPBankAccountUpdate " + bankAccoID + ", " + sipID);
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


        #region NAV's Of Fund


        /// <summary>
        /// Returns spMFNAVsOfFundGet's table for the fund between two dates, both sent as invariant
        /// dd/MMM/yyyy text. The two branches differ only in whether the caller's transaction is
        /// used.
        /// </summary>
        internal DataTable GetNAVsOfFund(int fundID, DateTime fromDate, DateTime toDate, IDbTransaction idbTransaction)
        {
            try
            {
                if (idbTransaction == null)
                {
                    return dataLibrary.GetDataTable("EXECUTE spMFNAVsOfFundGet " + fundID
                        + ", '" + fromDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', '"
                        + toDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'", CommandType.Text);
                }
                return dataLibrary.GetDataTable(idbTransaction, "EXECUTE spMFNAVsOfFundGet " + fundID
                        + ", '" + fromDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', '"
                        + toDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'", CommandType.Text);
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


        #endregion NAV's Of Fund


        /// <summary>
        /// Returns the folio's transactions that spMFTransactionsUptoGet lists for the given date,
        /// which is sent as invariant dd/MMM/yyyy text.
        /// </summary>
        internal DataTable GetTransactionsUpto(int folioID, DateTime transactionsUptoDate, IDbTransaction transaction)
        {
            try
            {
                if (transaction == null)
                {
                    return dataLibrary.GetDataTable("EXECUTE spMFTransactionsUptoGet " + folioID
                        + ", '" + transactionsUptoDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }
                return dataLibrary.GetDataTable(transaction, "EXECUTE spMFTransactionsUptoGet " + folioID
                        + ", '" + transactionsUptoDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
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


        #region Account's SIPs


        /// <summary>
        /// Runs spAccountSIPsGet once for each AccoID in the view and merges every result into one
        /// table. ImportRow copies each row with its values and row state. An empty view returns
        /// null; the caller in GetSIPTransactions checks the count before calling.
        /// </summary>
        private DataTable GetAccountsSIPs(DataView accountsView, IDbTransaction transaction)
        {

            int count = 0;
            DataTable sips = null;
            DataTable dataTable = null;
            try
            {

                count = accountsView.Count;

                for (int i = 0; i < count; i++)
                {
                    if (transaction == null)
                    {
                        dataTable = dataLibrary.GetDataTable("EXECUTE spAccountSIPsGet " + Convert.ToInt32(accountsView[i]["AccoID"]));
                    }
                    else
                    {

                        dataTable = dataLibrary.GetDataTable(transaction, "EXECUTE spAccountSIPsGet " + Convert.ToInt32(accountsView[i]["AccoID"]));
                    }

                    if (sips == null)
                    {
                        // The first account's result supplies the merged table's schema, so all
                        // accounts are assumed to return the same columns.
                        sips = dataTable.Clone();
                    }

                    foreach (DataRow row in dataTable.Rows)
                    {
                        sips.ImportRow(row);
                    }
                }
                return sips;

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
                dataTable = null;
            }
        }


        #endregion Account's SIPs


        /// <summary>
        /// Builds the pending instalments of one plan. The private overload overwrites both
        /// 1900-01-01 arguments with the plan's StarDate and DateTime.Today, and no account view is
        /// needed.
        /// </summary>
        internal DataTable GetSIPTransactions(DataRow sipRow, IDbTransaction transaction)
        {
            try
            {
                return GetSIPTransactions(null, new DateTime(1900, 1, 1), new DateTime(1900, 1, 1), sipRow, transaction);
            }
            catch
            {
                throw;
            }
        }

        #region GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate)

        /// <summary>
        /// Builds instalments for every SIP of the listed accounts, with due dates from fromDate up
        /// to toDate, and fills the display columns. No transaction is used.
        /// </summary>
        internal DataTable GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate)
        {
            try
            {
                return GetSIPTransactions(accountsView, fromDate, toDate, null, null);
            }
            catch
            {
                throw;
            }
        }

        #endregion GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate)


        #region AddRow(DataRow dataRow, DataTable dataTable)

        /// <summary>
        /// Copies a row into another table column by column, using the source row's column names,
        /// so the target must contain each of them. The only call here passes a clone of the source
        /// table, where the names match.
        /// </summary>
        private void AddRow(DataRow dataRow, DataTable dataTable)
        {
            DataRow newRow = null;
            try
            {
                newRow = dataTable.NewRow();
                foreach (DataColumn dataColumn in dataRow.Table.Columns)
                {
                    newRow[dataColumn.ColumnName] = dataRow[dataColumn.ColumnName];
                }
                dataTable.Rows.Add(newRow);
            }
            catch
            {
                throw;
            }
        }

        #endregion AddRow(DataRow dataRow, DataTable dataTable)


        #region GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate, DataRow sipRow, IDbTransaction transaction)

        /// <summary>
        /// Builds an in-memory table of SIP instalment rows that have no matching saved
        /// transaction; nothing is written. With sipRow null it covers all SIPs of the accounts in
        /// accountsView from fromDate to toDate and fills the display columns. With sipRow it
        /// covers that plan from its StarDate to today. Each plan's dates are stepped by frequency,
        /// moved by CheckDate and priced with GetNAV. Each row is then checked against
        /// UWMFTransaction.
        /// </summary>
        private DataTable GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate,
            DataRow sipRow, IDbTransaction transaction)
        {
            DataTable sips = null;
            DataTable inwardTransactions = null;
            DataTable holidays = null;
            DateTime sipStartDate = new DateTime(1900, 1, 1);
            DateTime planStartDate = new DateTime(1900, 1, 1);
            DateTime planEndDate = new DateTime(1900, 1, 1);
            DateTime actualEndDate;
            DateTime rangeEndDate;
            DateTime ceaseDate;
            DateTime modifiedTransactionDate;
            DateTime propDate;
            int transactionCount = 0;
            int transactionDays = 0;
            int transactionsPerDay = 1;
            int fundId = 0;
            char frequency = ' ';
            double nav = 0;
            bool validTransaction = true, transactionUnique = true;
            TimeSpan timeSpan;
            DataRow addedTransaction = null;
            bool refreshSIPsInView = false;

            CommonFunctionsAccessDAL commonFunctionsAccessDAL = null;

            try
            {
                if (sipRow == null)
                {
                    refreshSIPsInView = true;
                    if (accountsView == null || accountsView.Count == 0)
                    {
                        // With no accounts it returns an empty table that has the full schema,
                        // rather than null.
                        return CreateInwardTransactionTable(transaction);
                    }
                    sips = GetAccountsSIPs(accountsView, transaction);
                }
                else
                {
                    refreshSIPsInView = false;
                    sips = sipRow.Table.Clone();
                    AddRow(sipRow, sips);
                    // For a single plan the incoming range is replaced: from the plan's StarDate
                    // up to today.
                    fromDate = Convert.ToDateTime(sipRow["StarDate"]);
                    toDate = DateTime.Today;
                }

                inwardTransactions = CreateInwardTransactionTable(transaction);

                commonFunctionsAccessDAL = new CommonFunctionsAccessDAL(dataLibrary);
                // Holidays are loaded once and reused by every CheckDate call in the loop below.
                holidays = commonFunctionsAccessDAL.GetHolidays(transaction);

                foreach (DataRow sipDataRow in sips.Rows)
                {
                    planStartDate = Convert.ToDateTime(sipDataRow["StarDate"]);
                    planEndDate = Convert.ToDateTime(sipDataRow["EndDate"]);
                    frequency = Convert.ToChar(sipDataRow["Frequency"]);
                    fundId = Convert.ToInt32(sipDataRow["FundID"]);
                    // CeasDate may be DBNull. 1900-01-01 is passed as the fallback, and the code
                    // below reads that value as "not ceased".
                    ceaseDate = Convert.ToDateTime(DBLibrary.IsNull(sipDataRow["CeasDate"], typeof(DateTime), new DateTime(1900, 1, 1)));

                    sipStartDate = planStartDate;

                    // When the plan has a SIPDay that differs from its start day, GetSIPStartDate
                    // picks the first due date, which always falls at least one period after
                    // StarDate. A missing or matching SIPDay keeps StarDate as the first due date.
                    if (sipDataRow["SIPDay"] != DBNull.Value)
                    {
                        if (Convert.ToInt32(sipDataRow["SIPDay"]) != planStartDate.Day)
                        {
                            sipStartDate = GetSIPStartDate(planStartDate, Convert.ToInt32(sipDataRow["SIPDay"]), frequency);
                        }
                    }

                    // The effective end is the cease date when it is set and earlier than toDate;
                    // otherwise it is the plan's EndDate. Example: EndDate at the end of next
                    // year, cease on 10 June, toDate 30 September gives actualEndDate 10 June.
                    // rangeEndDate, the earlier of toDate and that end, is also 10 June.
                    if (ceaseDate != new DateTime(1900, 1, 1) && ceaseDate < toDate)
                    {
                        actualEndDate = ceaseDate;
                    }
                    else
                    {
                        actualEndDate = planEndDate;
                    }

                    if (toDate > actualEndDate)
                    {
                        rangeEndDate = actualEndDate;
                    }
                    else
                    {
                        rangeEndDate = toDate;
                    }

                    validTransaction = true;

                    // Skips due dates before fromDate one period at a time. If stepping passes the
                    // effective end, the plan yields nothing for this range. Example: a monthly
                    // plan first due 10 January with fromDate 1 March steps to 10 February, then
                    // 10 March.
                    while (sipStartDate < fromDate)
                    {
                        sipStartDate = GetRequiredDate(sipStartDate, frequency);

                        if (sipStartDate > actualEndDate)
                        {
                            validTransaction = false;
                            break;
                        }
                    }

                    if (validTransaction)
                    {
                        // rangeEndDate is toDate, capped at the plan's effective end. Instalments
                        // are produced from the first due date up to and including it.
                        while (sipStartDate <= rangeEndDate)
                        {
                            // transactionCount is the number of calendar days from this due date
                            // to the effective end, counting both. It caps how many daily rows one
                            // moved date may produce. Example: due on a Saturday with the end on
                            // the following Monday gives 3.
                            timeSpan = actualEndDate.Subtract(sipStartDate);
                            transactionCount = timeSpan.Days + 1;

                            modifiedTransactionDate = sipStartDate;

                            // modifiedTransactionDate keeps the scheduled due date, and
                            // sipStartDate becomes the posting date after CheckDate.
                            // transactionDays is how many days the date moved forward; a move
                            // backward counts as 0.
                            sipStartDate = CheckDate(transaction, sipStartDate, fundId, holidays);
                            timeSpan = sipStartDate.Subtract(modifiedTransactionDate);

                            transactionDays = timeSpan.Days;
                            if (transactionDays < 0)
                            {
                                transactionDays = 0;
                            }

                            // The NAV is read for the posting date, not the scheduled one.
                            nav = GetNAV(fundId, sipStartDate, transaction);
                            // For a daily plan, a date pushed forward by n days stands for n + 1
                            // instalments: the skipped days plus the posting day, all posted on
                            // one date. The count never exceeds transactionCount. Example: a
                            // Saturday moved to Monday gives 3 rows, with PropDates Saturday,
                            // Sunday and Monday.
                            if (frequency == FREQUENCYTYPE_DAILY)
                            {
                                transactionsPerDay = transactionDays + 1;

                                if (transactionCount < transactionsPerDay)
                                {
                                    transactionsPerDay = transactionCount;
                                }
                            }

                            // The first row takes the posting date as TranDate. On the accounts
                            // path it also gets the scheduled date as DueDate.
                            addedTransaction = GetInwardTransactionRow(inwardTransactions, sipDataRow, sipStartDate, nav);
                            if (refreshSIPsInView)
                            {
                                FillAdditionalColumns(addedTransaction, sipDataRow, modifiedTransactionDate);
                            }
                            propDate = sipStartDate;

                            // When the date moved, PropDate holds the scheduled date. An unmoved
                            // row keeps PropDate equal to TranDate, as GetInwardTransactionRow set
                            // it.
                            if (sipStartDate != modifiedTransactionDate)
                            {
                                propDate = modifiedTransactionDate;
                                addedTransaction["PropDate"] = propDate;
                            }

                            // Each pass checks and adds the current row. For daily plans it then
                            // prepares the next row: same TranDate and NAV, with PropDate and
                            // DueDate one day later. The check queries UWMFTransaction, not this
                            // table, and AcceptChanges marks each added row Unchanged at once.
                            for (int i = 1; i <= transactionsPerDay; i++)
                            {

                                transactionUnique = CheckSIPTransactionUnique(addedTransaction, transaction);
                                if (transactionUnique)
                                {
                                    inwardTransactions.Rows.Add(addedTransaction);
                                    inwardTransactions.AcceptChanges();
                                }

                                if (frequency == FREQUENCYTYPE_DAILY)
                                {
                                    propDate = propDate.AddDays(1.0);

                                    addedTransaction = GetInwardTransactionRow(inwardTransactions, sipDataRow, sipStartDate, nav);
                                    addedTransaction["PropDate"] = propDate;

                                    DateTime tranDate = modifiedTransactionDate;
                                    tranDate = tranDate.AddDays(i);
                                    if (refreshSIPsInView)
                                    {
                                        FillAdditionalColumns(addedTransaction, sipDataRow, tranDate);
                                    }
                                }
                            }

                            // Reset, so the next due date again produces one row unless it moves.
                            transactionsPerDay = 1;
                            transactionDays = 0;

                            // Picks the next due date. For daily plans moved back, it continues
                            // the day after the scheduled date. For daily plans moved forward or
                            // unmoved, it continues the day after the posting date, because the
                            // extra rows already covered the days between. Other frequencies step
                            // from the scheduled date, so a holiday move never carries into later
                            // periods.
                            if (frequency == FREQUENCYTYPE_DAILY)
                            {
                                if (sipStartDate < modifiedTransactionDate)
                                {
                                    sipStartDate = GetRequiredDate(modifiedTransactionDate, frequency);
                                }
                                else
                                {
                                    sipStartDate = GetRequiredDate(sipStartDate, frequency);
                                }
                            }
                            else
                            {
                                sipStartDate = GetRequiredDate(modifiedTransactionDate, frequency);
                            }

                            // For codes other than D, W and F, the day of month is reset to the
                            // scheduled date's day, capped at the month's length. Example:
                            // scheduled 31 January steps to 29 February in a leap year, and
                            // GetTransactionDate keeps 29 because February has only 29 days.
                            if (!(frequency == FREQUENCYTYPE_DAILY || frequency == FREQUENCYTYPE_WEEKLY
                                || frequency == FREQUENCYTYPE_FORTHWEEKLY))
                            {
                                sipStartDate = GetTransactionDate(sipStartDate, modifiedTransactionDate);
                            }
                        }
                    }
                }
                return inwardTransactions;
            }
            catch
            {
                throw;
            }
            finally
            {
                sips = null;
                commonFunctionsAccessDAL = null;
                holidays = null;
            }
        }

        #endregion GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate, DataRow sipRow, IDbTransaction transaction)



        #region CreateInwardTransactionTable(IDbTransaction transaction)

        /// <summary>
        /// Builds an empty table with the schema of spMFTransactionGet 0, taken from the blank row
        /// that GetMFTransactionRow returns. It adds the selection and display columns that the SIP
        /// posting rows need; columns already in the schema are not added twice.
        /// </summary>
        private DataTable CreateInwardTransactionTable(IDbTransaction transaction)
        {
            DataTable inwardTransactions = null;
            try
            {
                inwardTransactions = GetMFTransactionRow(0, transaction).Table.Clone();

                AddColumns(inwardTransactions, "Select", typeof(bool));
                AddColumns(inwardTransactions, "AccoName", typeof(string));
                AddColumns(inwardTransactions, "AMCShorName", typeof(string));
                AddColumns(inwardTransactions, "FundShorName", typeof(string));
                AddColumns(inwardTransactions, "FoliNumb", typeof(string));
                AddColumns(inwardTransactions, "DueDate", typeof(DateTime));
                AddColumns(inwardTransactions, "ECSID", typeof(int));

                // Reorders the columns for display: Select goes first, DueDate takes TranDate's
                // place and pushes TranDate one step right, and NettNAV takes Amount's place.
                // SetOrdinal moves one column and shifts the columns between.
                inwardTransactions.Columns["Select"].SetOrdinal(0);
                inwardTransactions.Columns["DueDate"].SetOrdinal(inwardTransactions.Columns["TranDate"].Ordinal);
                inwardTransactions.Columns["NettNAV"].SetOrdinal(inwardTransactions.Columns["Amount"].Ordinal);
            }
            catch
            {
                throw;
            }
            return inwardTransactions;
        }

        #endregion CreateInwardTransactionTable(IDbTransaction transaction)


        #region AddColumns(DataTable inwardTranTable, string columnName, Type type)

        /// <summary>
        /// Adds the column only when its name is missing, so an existing column keeps its own type.
        /// </summary>
        private void AddColumns(DataTable inwardTranTable, string columnName, Type type)
        {
            try
            {
                if (!inwardTranTable.Columns.Contains(columnName))
                {
                    inwardTranTable.Columns.Add(columnName, type);
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion AddColumns(DataTable inwardTranTable, string columnName, Type type)


        #region FillAdditionalColumns(DataRow inwardTransactionRow, DataRow sipDataRow, DateTime dueDate)

        /// <summary>
        /// Copies the account, AMC and folio labels from the SIP row and sets DueDate. FundShorName
        /// is built as AMC short name, then " - ", then fund short name. It is called only when
        /// refreshSIPsInView is true, which happens only on the accounts path, and there the SIP
        /// rows must carry these columns.
        /// </summary>
        private void FillAdditionalColumns(DataRow inwardTransactionRow, DataRow sipDataRow, DateTime dueDate)
        {
            try
            {
                inwardTransactionRow["AccoName"] = sipDataRow["AccoName"];
                inwardTransactionRow["AMCShorName"] = sipDataRow["AMCShorName"];
                inwardTransactionRow["FundShorName"] = sipDataRow["AMCShorName"] + " - " + sipDataRow["FundShorName"];
                inwardTransactionRow["FoliNumb"] = sipDataRow["FoliNumb"];
                inwardTransactionRow["DueDate"] = dueDate;
            }
            catch
            {
                throw;
            }
        }

        #endregion FillAdditionalColumns(DataRow inwardTransactionRow, DataRow sipDataRow, DateTime dueDate)


        #region GetRequiredDate(DateTime date, char frequency)

        /// <summary>
        /// Steps a date forward by one period: M one month, Q three months, H six months, Y twelve
        /// months, D one day, W seven days, F fourteen days. Any other code returns the date
        /// unchanged. AddMonths caps the day at the month's end, so 31 January plus one month gives
        /// the last day of February.
        /// </summary>
        private DateTime GetRequiredDate(DateTime date, char frequency)
        {
            try
            {
                switch (frequency)
                {
                    case 'M':
                        return date.AddMonths(1);
                    case 'H':
                        return date.AddMonths(6);
                    case 'Q':
                        return date.AddMonths(3);
                    case 'Y':
                        return date.AddMonths(12);
                    case 'D':
                        return date.AddDays(1.0);
                    case 'W':
                        return date.AddDays(7.0);
                    case 'F':
                        return date.AddDays(14.0);
                }
                return date;
            }
            catch
            {
                throw;
            }
        }

        #endregion GetRequiredDate(DateTime date, char frequency)


        #region GetSIPStartDate(DateTime planStartDate, int sipDay, char frequency)

        /// <summary>
        /// Finds a due date on sipDay after planStartDate. It always moves one period past the
        /// start first; day-based codes and sipDay 0 return that date as is. For other codes, if
        /// that date's day is already past sipDay it moves one more period, then sets the day to
        /// sipDay, capped at the month's length. Example, monthly, start 20 January: sipDay 25
        /// gives 25 February, sipDay 5 gives 5 March, and sipDay 31 gives the last day of February.
        /// </summary>
        internal DateTime GetSIPStartDate(DateTime planStartDate, int sipDay, char frequency)
        {
            DateTime sipStartDate = new DateTime(1900, 1, 1);
            try
            {
                sipStartDate = GetRequiredDate(planStartDate, frequency);

                if (frequency == FREQUENCYTYPE_DAILY || frequency == FREQUENCYTYPE_WEEKLY || frequency == FREQUENCYTYPE_FORTHWEEKLY
                    || sipDay == 0)
                {
                    return sipStartDate;
                }

                if (sipStartDate.Day > sipDay)
                {
                    sipStartDate = GetRequiredDate(sipStartDate, frequency);
                }
                return new DateTime(sipStartDate.Year, sipStartDate.Month,
                    Math.Min(sipDay, DateTime.DaysInMonth(sipStartDate.Year, sipStartDate.Month)));
            }
            catch
            {
                throw;
            }
        }

        #endregion GetSIPStartDate(DateTime planStartDate, int sipDay, char frequency)


        #region GetInwardTransactionRow(DataTable inwardTransactionTable, DataRow sipDataRow, DateTime transactionDate, double nav)

        /// <summary>
        /// Creates a row with NewRow, which does not add it to the table, and fills it from the SIP
        /// plan for one posting date. TranTypeID is SIP and EntrMode is 3. CBUnits is left DBNull
        /// for SaveSIPTransactions to compute, and SystematicID carries the plan's SIPID.
        /// </summary>
        private DataRow GetInwardTransactionRow(DataTable inwardTransactionTable, DataRow sipDataRow, DateTime transactionDate, double nav)
        {
            DataRow inwardTransaction = null;

            try
            {
                inwardTransaction = inwardTransactionTable.NewRow();

                inwardTransaction["Select"] = false;
                inwardTransaction["TranDate"] = transactionDate;
                inwardTransaction["ShorRema"] = "Automatically created by SIP transaction posting.";
                inwardTransaction["ModiBy"] = sipDataRow["ModiBy"];
                inwardTransaction["EntrMode"] = 3;
                inwardTransaction["FoliID"] = sipDataRow["FoliID"];
                inwardTransaction["TranTypeID"] = SIP;
                inwardTransaction["Amount"] = sipDataRow["Amount"];
                inwardTransaction["NettNAV"] = GetNettNAV(sipDataRow, nav);
                inwardTransaction["CBUnits"] = DBNull.Value;
                // Units are Amount divided by the raw NAV, not NettNAV, and the result goes
                // through ScaleUpto3. Example: 5000 / 25 gives a quotient of 200. A zero NAV gives
                // 0 units instead of an infinite quotient.
                inwardTransaction["Units"] = nav == 0 ? 0 : CommonLibrary.ScaleUpto3(Convert.ToDouble(sipDataRow["Amount"]) / nav);

                inwardTransaction["BankAccoID"] = sipDataRow["BankAccoID"];
                inwardTransaction["TranRefeNumb"] = DBNull.Value;
                inwardTransaction["DiviOpti"] = sipDataRow["DiviOpti"];
                inwardTransaction["ApplNumb"] = DBNull.Value;
                inwardTransaction["LockInPeri"] = DBNull.Value;
                inwardTransaction["LockInUnit"] = DBNull.Value;
                inwardTransaction["WithAvaiDate"] = DBNull.Value;
                inwardTransaction["STT"] = DBNull.Value;
                inwardTransaction["BrokID"] = sipDataRow["BrokID"];
                inwardTransaction["SystematicID"] = sipDataRow["SIPID"];
                inwardTransaction["PropDate"] = transactionDate;
                inwardTransaction["ECSID"] = sipDataRow["ECSID"];

                // A zero NAV marks the row with a RowError. The row is still returned and may
                // still be added to the table.
                if (nav == 0)
                {
                    inwardTransaction.RowError = "Nav is 0, cannot post.";
                }
            }
            catch
            {
                throw;
            }
            return inwardTransaction;
        }

        #endregion GetInwardTransactionRow(DataTable inwardTransactionTable, DataRow sipDataRow, DateTime transactionDate, double nav)


        #region GetNettNAV(DataRow sipDataRow, double nav)

        /// <summary>
        /// Raises the NAV by the plan's EntrLoad percentage; a null or DBNull load returns the NAV
        /// unchanged. Example: NAV 20 with EntrLoad 2.5 gives 20 * 1.025 = 20.5.
        /// </summary>
        private double GetNettNAV(DataRow sipDataRow, double nav)
        {
            try
            {
                if (sipDataRow["EntrLoad"] == null || sipDataRow["EntrLoad"] == DBNull.Value)
                {
                    return nav;
                }

                return (nav * (1 + (Convert.ToDouble(sipDataRow["EntrLoad"]) / 100)));
            }
            catch
            {
                throw;
            }
        }

        #endregion GetNettNAV(DataRow sipDataRow, double nav)


        #region GetTransactionDate(DateTime tranDate, DateTime planDate)

        /// <summary>
        /// Takes the year and month from tranDate and the day from planDate, capped at the month's
        /// length. Example: tranDate in April with a planDate on the 31st gives 30 April; tranDate
        /// in May with a planDate on the 15th gives 15 May.
        /// </summary>
        private DateTime GetTransactionDate(DateTime tranDate, DateTime planDate)
        {
            int day = 0;
            int month = 0;
            int year = 0;
            int daysInMonth = 0;

            try
            {
                day = planDate.Day;
                month = tranDate.Month;
                year = tranDate.Year;
                daysInMonth = DateTime.DaysInMonth(year, month);

                if (day > daysInMonth)
                {
                    day = daysInMonth;
                }

                return new DateTime(year, month, day);
            }
            catch
            {
                throw;
            }
        }

        #endregion GetTransactionDate(DateTime tranDate, DateTime planDate)


        /// <summary>
        /// Saves generated SIP rows in array order. For each row it reads the folio's CBUnits for
        /// the row's TranDate and adds the row's Units to set CBUnits. It saves the row with the
        /// CBUnits adjustment turned on, then gives the row's ECS entry status 'S', dated PropDate
        /// or TranDate when PropDate is DBNull.
        /// </summary>
        internal bool SaveSIPTransactions(DataRow[] transactionRows, IDbTransaction transaction)
        {
            double previousCBUnits = 0.0;
            WMCommonFunctionsAccessDAL wmCommonFunctionsAccessDAL = null;
            DateTime dateReceived = new DateTime(1900, 1, 1);
            bool rollback = false;
            bool isTransactionNew = false;
            try
            {
                wmCommonFunctionsAccessDAL = new WMCommonFunctionsAccessDAL(dataLibrary);

                foreach (DataRow tranRow in transactionRows)
                {
                    // Without a caller's transaction, each row gets its own transaction, committed
                    // at the end of its iteration. Rows already processed stay saved if a later
                    // row fails, and only the failing row is rolled back. With a caller's
                    // transaction, nothing is committed or rolled back here.
                    if (transaction == null)
                    {
                        transaction = dataLibrary.GetConnection().BeginTransaction();
                        isTransactionNew = true;
                    }

                    // Array order matters: each row's base CBUnits is read inside the current
                    // transaction, so it reflects rows saved earlier in this call. ScaleUpto3 is
                    // applied to both terms before they are added.
                    previousCBUnits = GetPreviousCBUnits(Convert.ToInt32(tranRow["FoliID"]), (DateTime)tranRow["TranDate"], transaction);
                    tranRow["CBUnits"] = CommonLibrary.ScaleUpto3(previousCBUnits)
                    + CommonLibrary.ScaleUpto3(tranRow["Units"]);
                    SaveTransaction(tranRow, true, transaction);

                    // Rows with an ECSID update that entry's status; rows without one skip this
                    // step.
                    if (tranRow["ECSID"] != DBNull.Value)
                    {
                        if (tranRow["PropDate"] == DBNull.Value)
                        {
                            dateReceived = Convert.ToDateTime(tranRow["TranDate"]);
                        }
                        else
                        {
                            dateReceived = Convert.ToDateTime(tranRow["PropDate"]);
                        }

                        wmCommonFunctionsAccessDAL.UpdateECSTransactionStatus(Convert.ToInt32(tranRow["ECSID"]),
                            dateReceived, 'S', transaction);
                    }
                    // Committing and clearing the transaction makes the next iteration open a
                    // fresh one; isTransactionNew stays true for the rest of the loop.
                    if (isTransactionNew)
                    {
                        transaction.Commit();
                        transaction.Dispose();
                        transaction = null;
                    }
                }
                rollback = false;
                return true;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;
                throw;
            }
            finally
            {
                // Cleans up only a transaction opened here: it is rolled back after a failure if
                // the connection is still open, then disposed. A caller's transaction is left to
                // the caller.
                if (transaction != null)
                {
                    if (rollback && transaction.Connection.State == ConnectionState.Open && isTransactionNew)
                    {
                        transaction.Rollback();
                    }
                    if (isTransactionNew)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                }
                wmCommonFunctionsAccessDAL = null;
            }
        }


        /// <summary>
        /// Reads the fund's flag for CheckDate. Convert.ToInt32 turns a null scalar into 0, and 0
        /// means the date is not moved.
        /// </summary>
        internal int GetDateConsiderationFlag(int fundID, IDbTransaction idbTransaction)
        {
            int considerFlag = 0;
            try
            {
                if (idbTransaction != null)
                {
                    considerFlag = Convert.ToInt32(dataLibrary.ExecuteScalar(idbTransaction, CommandType.Text,
                        "EXECUTE spMFDateConsiderationGet " + fundID));
                }
                else
                {
                    considerFlag = Convert.ToInt32(dataLibrary.ExecuteScalar(CommandType.Text,
                    "EXECUTE spMFDateConsiderationGet " + fundID));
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
            return considerFlag;
        }

        #region CheckDate(IDbTransaction idbTransaction, DateTime date, int fundID)

        /// <summary>
        /// Moves a date off holidays and weekends according to the fund's date-consideration flag.
        /// 0 leaves the date as is, 1 steps forward over holidays and 2 steps backward. Weekends
        /// always move forward to Monday, then the whole check runs again, because Monday may
        /// itself be a holiday; with flag 2, a holiday on that Monday moves it back to Friday.
        /// </summary>
        internal DateTime CheckDate(IDbTransaction idbTransaction, DateTime date, int fundID,
            DataTable holidayDateTable)
        {
            int considerFlag = 0;
            DataView holidayDateView = null;
            string filterExpression = "";
            bool isChecked = false;
            try
            {
                holidayDateView = holidayDateTable.DefaultView;
                // The flag is read from the database on every call, including each recursive call
                // after a weekend move.
                considerFlag = GetDateConsiderationFlag(fundID, idbTransaction);

                if (considerFlag == 0)
                {
                    return date;
                }

                // Repeats until the date is not found in the holiday table, moving one day per
                // pass in the flag's direction. Each pass sets a new RowFilter on the table's
                // DefaultView.
                do
                {
                    filterExpression = "HoliDate = '" + date.ToString("dd-MMM-yyyy") + "'";
                    holidayDateView.RowFilter = filterExpression;

                    if (holidayDateView.Count > 0)
                    {
                        if (considerFlag == 1)
                        {
                            date = date.AddDays(1.00);
                        }
                        else if (considerFlag == 2)
                        {
                            date = date.AddDays(-1.00);
                        }
                    }
                }
                while (holidayDateView.Count > 0);

                // The weekend test runs after the holiday loop. Example with flag 1: a Friday
                // holiday moves to Saturday, then to Monday, and the recursive call checks Monday
                // against the holidays.
                DayOfWeek day = date.DayOfWeek;

                if (day == DayOfWeek.Saturday)
                {
                    date = date.AddDays(2.00);
                    isChecked = true;
                }
                else if (day == DayOfWeek.Sunday)
                {
                    date = date.AddDays(1.00);
                    isChecked = true;
                }
                // With flag 2, a Monday holiday steps back over the weekend to Friday; going
                // forward to it again would never end.
                if (isChecked && considerFlag == 2)
                {
                    holidayDateView.RowFilter = "HoliDate = '" + date.ToString("dd-MMM-yyyy") + "'";
                    if (holidayDateView.Count > 0)
                        date = date.AddDays(-3.00);
                }
                if (isChecked)
                {
                    // Under flag 2 the recursive call also checks the Friday reached by the
                    // three-day step back, and moves further back if that Friday is a holiday.
                    date = CheckDate(idbTransaction, date, fundID, holidayDateTable);
                }
            }
            catch
            {
                throw;
            }
            return date;
        }


        #endregion CheckDate(IDbTransaction idbTransaction, DateTime date, int fundID)


        #region GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID,IDbTransaction transaction)


        /// <summary>
        /// Returns the first row that spNAVEqualToOrGreaterThanDateGet yields for the fund and
        /// date, or null when it yields none. Which row comes first depends on the procedure's
        /// ordering.
        /// </summary>
        internal DataRow GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID, IDbTransaction transaction)
        {
            DataTable dataTable = null;

            try
            {
                if (transaction == null)
                {
                    dataTable = dataLibrary.GetDataTable("EXECUTE spNAVEqualToOrGreaterThanDateGet " + fundID
                        + ", '" + equalToOrGreaterThanDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }
                else
                {
                    dataTable = dataLibrary.GetDataTable(transaction, "EXECUTE spNAVEqualToOrGreaterThanDateGet " + fundID
                        + ", '" + equalToOrGreaterThanDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }

                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    return null;
                }
                return dataTable.Rows[0];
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


        #endregion GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID,IDbTransaction transaction)






        /// <summary>
        /// Returns spMFDistinctFoliosGet's folios for the fund up to tillDate, with the date sent
        /// as invariant dd/MMM/yyyy text.
        /// </summary>
        internal DataTable GetDistinctFolios(int fundID, DateTime tillDate, IDbTransaction transaction)
        {
            try
            {
                if (transaction == null)
                {
                    return dataLibrary.GetDataTable("EXECUTE spMFDistinctFoliosGet " + fundID
                        + ", '" + tillDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'", CommandType.Text);
                }
                return dataLibrary.GetDataTable(transaction, "EXECUTE spMFDistinctFoliosGet " + fundID
                        + ", '" + tillDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'", CommandType.Text);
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

        #region GetMFTransactionRow(object primaryKey, IDbTransaction transaction)

        /// <summary>
        /// With a null or 0 key, returns a new row from spMFTransactionGet 0's table, used as a
        /// blank template. Otherwise returns the first row for that TranID, and a key with no row
        /// makes Rows[0] throw IndexOutOfRangeException.
        /// </summary>
        internal DataRow GetMFTransactionRow(object primaryKey, IDbTransaction transaction)
        {
            DataTable dataTable = null;

            try
            {
                if (primaryKey == null || Convert.ToInt32(primaryKey) == 0)
                {
                    if (transaction == null)
                    {
                        dataTable = dataLibrary.GetDataTable("EXECUTE spMFTransactionGet 0");
                    }
                    else
                    {
                        dataTable = dataLibrary.GetDataTable(transaction, "EXECUTE spMFTransactionGet 0");
                    }
                    // NewRow gives a row that is not added to the table.
                    // CreateInwardTransactionTable uses only its Table, to clone the schema.
                    return dataTable.NewRow();
                }

                if (transaction == null)
                {
                    dataTable = dataLibrary.GetDataTable("EXECUTE spMFTransactionGet " + Convert.ToInt32(primaryKey));
                }
                else
                {
                    dataTable = dataLibrary.GetDataTable(transaction, "EXECUTE spMFTransactionGet " + Convert.ToInt32(primaryKey));
                }
                return dataTable.Rows[0];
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

        #endregion GetMFTransactionRow(object primaryKey, IDbTransaction transaction)


        /// <summary>
        /// Returns true when spMFTransactionUniqueCheck gives null, DBNull or 0 for the folio, type
        /// and date. Any non-zero result means a matching transaction exists.
        /// </summary>
        internal bool CheckMFTransactionUnique(int folioID, byte tranTypeID, DateTime tranDate, IDbTransaction transaction)
        {
            object isUnique = 0;
            try
            {
                if (transaction == null)
                {
                    isUnique = dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spMFTransactionUniqueCheck " + folioID
                        + ", " + tranTypeID + ", '" + tranDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }
                else
                {
                    isUnique = dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spMFTransactionUniqueCheck " + folioID
                        + ", " + tranTypeID + ", '" + tranDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");
                }

                if (isUnique == null || isUnique == DBNull.Value || Convert.ToInt32(isUnique) == 0)
                {
                    return true;
                }
                return false;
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
        /// Returns the folio's bank account ID from spMFFolioBankAccountGet, turning null or DBNull
        /// into 0. SaveTransaction maps that 0 back to DBNull.
        /// </summary>
        internal int GetFolioBankAccountID(int folioID, IDbTransaction transaction)
        {
            object bankAccountID = null;
            try
            {
                if (transaction == null)
                {
                    bankAccountID = dataLibrary.ExecuteScalar(CommandType.Text, "EXECUTE spMFFolioBankAccountGet " + folioID);
                }
                else
                {
                    bankAccountID = dataLibrary.ExecuteScalar(transaction, CommandType.Text, "EXECUTE spMFFolioBankAccountGet " + folioID);
                }

                if (bankAccountID == null || bankAccountID == DBNull.Value)
                {
                    bankAccountID = 0;
                }

                return Convert.ToInt32(bankAccountID);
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

        #region GetMFFolioECS(int folioID, IDbTransaction transaction)

        /// <summary>
        /// Returns the folio's ECS rows; DeleteFolioECS reads their ECSID column.
        /// </summary>
        private DataTable GetMFFolioECS(int folioID, IDbTransaction transaction)
        {
            try
            {
                if (transaction == null)
                {
                    return dataLibrary.GetDataTable("EXECUTE spMFFolioECSGet " + folioID, CommandType.Text);
                }
                return dataLibrary.GetDataTable(transaction, "EXECUTE spMFFolioECSGet " + folioID, CommandType.Text);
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

        #endregion GetMFFolioECS(int folioID, IDbTransaction transaction)


        #region DeleteMFFolio(int folioID, IDbTransaction transaction)

        /// <summary>
        /// Deletes a folio through spMFFolioDelete, with the ECS plans of its SIPs, read before the
        /// folio goes. When no transaction is passed it runs in its own transaction, which is
        /// rolled back on failure.
        /// </summary>
        internal bool DeleteMFFolio(int folioID, IDbTransaction transaction)
        {
            DataTable ecsIDTable = null;
            bool isItNewTransaction = false, rollback = false;

            try
            {
                if (transaction == null)
                {
                    transaction = dataLibrary.GetConnection().BeginTransaction();
                    isItNewTransaction = true;

                    // The ECS IDs are read before spMFFolioDelete runs, then each ECS entry is
                    // deleted afterwards. All three steps share one transaction.
                    ecsIDTable = GetMFFolioECS(folioID, transaction);
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spMFFolioDelete " + folioID);
                    DeleteFolioECS(ecsIDTable, transaction);

                    transaction.Commit();
                    rollback = false;
                }
                else
                {
                    // With a caller's transaction the same three steps run, and commit and
                    // rollback are left to the caller.
                    ecsIDTable = GetMFFolioECS(folioID, transaction);
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spMFFolioDelete " + folioID);
                    DeleteFolioECS(ecsIDTable, transaction);
                }
                return true;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;
                throw;
            }
            finally
            {
                // Only a transaction opened here is rolled back, if the connection is still open,
                // and then disposed.
                if (isItNewTransaction && transaction != null)
                {
                    if (rollback && transaction.Connection.State == ConnectionState.Open)
                    {
                        transaction.Rollback();
                    }
                    transaction.Dispose();
                    transaction = null;
                }
                ecsIDTable = null;
            }
        }


        /// <summary>
        /// Deletes each ECSID in the table through DeleteECS. A null table is skipped, and an empty
        /// one deletes nothing.
        /// </summary>
        private void DeleteFolioECS(DataTable ecsIDTable, IDbTransaction transaction)
        {
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
            try
            {
                if (ecsIDTable != null)
                {
                    wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                    foreach (DataRow row in ecsIDTable.Rows)
                    {
                        wmCommonFunctionsDataAccessDAL.DeleteECS(Convert.ToInt32(row["ECSID"]), transaction);
                    }
                }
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


        #endregion DeleteMFFolio(int folioID, IDbTransaction transaction)


        /// <summary>
        /// Removes every folio that spMFAccountFundFoliosGet returns for the account and fund, in
        /// one transaction. For each folio it deletes the SIP alerts, then the folio with its ECS
        /// entries, then writes a delete-log entry under UWMFFolio for userID. When the transaction
        /// was opened here, any failure rolls back the whole set.
        /// </summary>
        internal bool DeleteMFAccountFundFolios(int accountID, int fundID, int userID, IDbTransaction transaction)
        {
            bool beginTransaction = false, rollback = false;
            DataTable dataTable = null;
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
            try
            {
                if (transaction == null)
                {
                    transaction = dataLibrary.GetConnection().BeginTransaction();
                    beginTransaction = true;
                }
                dataTable = dataLibrary.GetDataTable(transaction,
                    "EXECUTE spMFAccountFundFoliosGet " + accountID + ", " + fundID, CommandType.Text);

                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // Alerts are found through the folio's UWMFSIP rows, and this step runs
                        // before spMFFolioDelete. The helper is passed by ref, so it is created at
                        // most once and reused for later folios and for the log call.
                        DeleteAlertsForFolio(Convert.ToInt32(row["FoliID"]), transaction, ref wmCommonFunctionsDataAccessDAL);
                        // The shared transaction is passed in, so DeleteMFFolio neither commits
                        // nor rolls back on its own.
                        DeleteMFFolio(Convert.ToInt32(row["FoliID"]), transaction);
                        if (wmCommonFunctionsDataAccessDAL == null)
                        {
                            wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                        }
                        wmCommonFunctionsDataAccessDAL.SaveTableDataDeleteLog("UWMFFolio",
                            Convert.ToInt32(row["FoliID"]), userID, transaction);
                    }
                }
                if (beginTransaction)
                {
                    transaction.Commit();
                }
                rollback = false;
                return true;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;
                throw;
            }
            finally
            {
                if (beginTransaction && transaction != null)
                {
                    if (rollback && transaction.Connection.State == ConnectionState.Open)
                    {
                        transaction.Rollback();
                    }
                    transaction.Dispose();
                    transaction = null;
                }
                dataTable = null;
                wmCommonFunctionsDataAccessDAL = null;
            }
        }


        /// <summary>
        /// Reads the folio's SIP IDs from UWMFSIP and deletes both alert types for each one. The
        /// helper is created only when at least one SIP row exists.
        /// </summary>
        private void DeleteAlertsForFolio(int foliID, IDbTransaction transaction, ref WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL)
        {
            DataTable dataTable = null;
            try
            {
                // The column is selected as SipID and read below as SIPID. DataRow lookup by
                // column name ignores case here, so both names reach the same column.
                dataTable = dataLibrary.GetDataTable(transaction, "SELECT SipID FROM UWMFSIP WHERE FoliID = " + foliID);
                foreach (DataRow row in dataTable.Rows)
                {
                    if (wmCommonFunctionsDataAccessDAL == null)
                    {
                        wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                    }
                    DeleteAlerts(Convert.ToInt32(row["SIPID"]), transaction, wmCommonFunctionsDataAccessDAL);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                dataTable = null;
            }
        }

        #region DeleteMFSIPPlan(int sipID, IDbTransaction transaction)

        /// <summary>
        /// Deletes one SIP plan in a single transaction, in this order: spMFSystematicIDNULLUpdate,
        /// then spMFSIPDelete, then the plan's ECS entries, then its two alert types. When the
        /// caller passes a transaction, commit and rollback are left to the caller.
        /// </summary>
        internal bool DeleteSIPPlan(int sipID, IDbTransaction transaction)
        {
            bool beginTransaction = false, rollback = false;
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
            try
            {
                if (transaction == null)
                {
                    transaction = dataLibrary.GetConnection().BeginTransaction();
                    beginTransaction = true;
                }
                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spMFSystematicIDNULLUpdate " + sipID);
                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE spMFSIPDelete " + sipID);
                DeleteSIPECS(sipID, transaction);

                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);
                DeleteAlerts(sipID, transaction, wmCommonFunctionsDataAccessDAL);

                if (beginTransaction)
                {
                    transaction.Commit();
                }
                rollback = false;
                return true;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;
                throw;
            }
            finally
            {
                if (beginTransaction && transaction != null)
                {
                    if (rollback && transaction.Connection.State == ConnectionState.Open)
                    {
                        transaction.Rollback();
                    }
                    transaction.Dispose();
                    transaction = null;
                }
                wmCommonFunctionsDataAccessDAL = null;
            }
        }


        /// <summary>
        /// Removes the SIPAlert and ValuationAlertSIP alerts keyed by the SIP ID on the given
        /// transaction. Returns true unless a call throws.
        /// </summary>
        private bool DeleteAlerts(int sipID, IDbTransaction transaction, WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL)
        {
            try
            {
                wmCommonFunctionsDataAccessDAL.AlertDelete(WMAlertTypes.SIPAlert, sipID, transaction);
                wmCommonFunctionsDataAccessDAL.AlertDelete(WMAlertTypes.ValuationAlertSIP, sipID, transaction);
                return true;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Lists the plan's ECS entries under plan type MUTUAL_FUND and deletes each one by ECSID.
        /// A null list deletes nothing.
        /// </summary>
        private void DeleteSIPECS(int sipID, IDbTransaction transaction)
        {
            WMCommonFunctionsDataAccessDAL wmCommonFunctionsDataAccessDAL = null;
            DataTable dataTable = null;
            try
            {
                wmCommonFunctionsDataAccessDAL = new WMCommonFunctionsDataAccessDAL(dataLibrary);

                dataTable = wmCommonFunctionsDataAccessDAL.GetECSListForPlan(MUTUAL_FUND, sipID, transaction);

                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        wmCommonFunctionsDataAccessDAL.DeleteECS(Convert.ToInt32(row["ECSID"]), transaction);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                wmCommonFunctionsDataAccessDAL = null;
                dataTable = null;
            }
        }

        #endregion DeleteMFSIPPlan(int sipID, IDbTransaction transaction)


        /// <summary>
        /// Returns spMFAccountFoliosGet's folios for the account.
        /// </summary>
        internal DataTable GetFoliosOfAccount(int accountID, IDbTransaction transaction)
        {
            try
            {
                if (transaction == null)
                {
                    return dataLibrary.GetDataTable("EXECUTE spMFAccountFoliosGet " + accountID, CommandType.Text);
                }
                return dataLibrary.GetDataTable(transaction, "EXECUTE spMFAccountFoliosGet " + accountID, CommandType.Text);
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
        /// Returns every row spAllTransactionsOfFolioGet lists for the folio.
        /// </summary>
        internal DataTable GetAllTransactionsOfFolio(int folioId, IDbTransaction transaction)
        {
            string query = null;
            try
            {
                query = "EXECUTE spAllTransactionsOfFolioGet " + folioId;
                if (transaction == null)
                {
                    return dataLibrary.GetDataTable(query, CommandType.Text);
                }
                return dataLibrary.GetDataTable(transaction, query, CommandType.Text);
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
        /// cbUnits is formatted with the invariant culture inside the SQL text, so the decimal
        /// separator is always a point.
        /// </summary>
        internal void UpdateCBUnitOfTransaction(int tranId, double cbUnits, IDbTransaction transaction)
        {
            string query = null;
            try
            {
                // The values go in the order CBUnits first, then TranID.
                query = "EXECUTE spMFCBUnitsUpdate " + cbUnits.ToString(CultureInfo.InvariantCulture) + ", " + tranId;
                if (transaction == null)
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text, query);
                }
                else
                {
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, query);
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

    }
}
