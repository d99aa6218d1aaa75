/*
 * Declares nine data-access contracts with no code of their own, covering accounts, shared
 * functions, deletes, fixed income, mutual funds, policies, schemes, stocks, and plan-wide ECS and
 * alert work. Many calls come in pairs that differ only by an IDbTransaction. A caller can use
 * that form to run several calls in one transaction begun on a connection from
 * DataLib.GetConnection, and use the other form otherwise. Results come back as DataTable,
 * DataRow, scalars or bool. The enums of Bralerio.Shared.VMGold.WM carry categories, alert types,
 * document types and editions.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.WM
{
	/// <summary>
	/// Account counts, the account limit, portfolio checks and group heads.
	/// </summary>
	public interface IAccountsCommonLibDAL
	{
		bool IsPortFolioExists(int accoID);
		bool IsReachMaxCount();
		int GetAccountsCount();
		int GetTotalAccountsAllowed();
		/// <summary>
		/// The example reads AccoName and CustIdenNumb from each row of the returned table.
		/// </summary>
		DataTable GetAllAccountsHavingCustIdenNumb();
		/// <summary>
		/// headMembID is object, so a caller may hand over a boxed number or DBNull.Value. The
		/// overload below takes the same values plus the caller's transaction.
		/// </summary>
		void UpdateHeadMembID(object headMembID, int groupID);
		void UpdateHeadMembID(object headMembID, int groupID, IDbTransaction transaction);
	}

	/// <summary>
	/// Date differences, temp tables, settings, DB versions, holidays, theme colours, add-ons.
	/// </summary>
	public interface ICommonFunctionsDAL
	{
		/// <summary>
		/// DateDiffType's own comment gives its units as D, M and YYYY. The DateDiff registered in
		/// JetFunctions counts boundaries crossed for these, so with M, 31 Jan to 1 Feb gives 12*0
		/// + 2 - 1 = 1, not 0.
		/// </summary>
		int DateDiff(DateDiffType dateDiffType, DateTime firstDate, DateTime secondDate);
		/// <summary>
		/// The DataTable and DataView overloads name the column to take and return a string. The
		/// overload with a comma-separated column list returns nothing.
		/// </summary>
		string CreateTemp(IDbConnection conn, string tableName);
		string CreateTempTable(IDbConnection conn, string tableName, DataTable tblID, string columnName);
		string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string columnName);
		/// <summary>
		/// Creating and dropping each have a connection form and a transaction form, so a temp
		/// table can be made and dropped on the same connection or transaction that uses it.
		/// </summary>
		void CreateTempTable(IDbConnection conn, string tableName, string commaSeperatedColumnsWithItsType);
		void CreateTempTable(IDbTransaction transaction, string tableName, string commaSeperatedColumnsWithItsType);
		void DropTempTable(IDbConnection conn, string tableName);
		void DropTempTable(IDbTransaction transaction, string tableName);
		DataRow GetApplicationSetting(int settID);
		/// <summary>
		/// count is passed by ref, so C# requires it to be assigned before the call. The unit here
		/// is a plain string, unlike DateDiff's enum.
		/// </summary>
		void GetDateDiffrence(string diffrenceType, DateTime startDate, DateTime endDate, ref int count);
		DataTable GetCurrentDBVersion();
		/// <summary>
		/// Each version part is a byte, so it ranges from 0 to 255. An unchecked cast of a larger
		/// number wraps (256 becomes 0), so such a value must be rejected before the call.
		/// </summary>
		DataTable GetMinDBVersion(byte applMajorVer, byte applMinorVer, byte applBuildVersion);
		/// <summary>
		/// IMFCommonLibDAL.CheckDate takes the holiday table as a parameter, so a caller checking
		/// many dates can read it once here and pass it to each call.
		/// </summary>
		DataTable GetHolidays(IDbTransaction trans);
		DataTable GetHolidays();
		DataTable GetReportThemeColors(string reportName);
		/// <summary>
		/// Unlike the CreateTempTable overloads, this takes no connection or transaction.
		/// </summary>
		void PopulateTempTable(string tempTableName, string columnName, DataTable dataTable);
		/// <summary>
		/// AddonLicenseType names no members, so a caller passes a cast number such as
		/// (AddonLicenseType)1.
		/// </summary>
		DataRow GetAddonLicenseInfo(AddonLicenseType addonType);
	}

	/// <summary>
	/// Deletes of accounts, documents, ECS details, notes and import mappings.
	/// </summary>
	public interface IDeleteFunctionsDAL
	{
		/// <summary>
		/// Each delete takes the caller's transaction and returns bool. A customer's account, bank,
		/// demat and credit-card deletes can therefore run together and be rolled back as one.
		/// </summary>
		bool DeleteCustomerAccount(int accoID, IDbTransaction transaction);
		bool DeleteBankAccountByCustomer(int accoID, IDbTransaction transaction);
		bool DeleteDeMatAccountByCustomer(int accoID, IDbTransaction transaction);
		bool DeleteCreditCardByCustomer(int accoID, IDbTransaction transaction);
		/// <summary>
		/// WMDocumentsType names no members, so docType is always a cast number.
		/// </summary>
		bool DeleteDocument(int RecordID, WMDocumentsType docType, IDbTransaction transaction);
		bool DeleteECSDetails(int investorID, int ecsCategoryID, IDbTransaction transaction);
		bool DeleteNotes(int noteID, IDbTransaction transaction);
		bool DeleteAMCFromImpoDataMapp(int amcId, IDbTransaction transaction);
		bool DeleteFundFromImpoDataMapp(int fundId, IDbTransaction transaction);
		bool DeleteBrokerFromImpoDataMapp(int brokerId, IDbTransaction transaction);
		bool DeleteAccountFromImpoDataMapp(int accountId, IDbTransaction transaction);
	}

	/// <summary>
	/// Fixed-income single investments: rates, premature withdrawals and transactions.
	/// </summary>
	public interface IFISingleInvestment
	{
		DataRow GetFISingleInvestmentRate(int scheCode, DateTime investmentDate);
		DataRow GetFISinglePreMatuWithAmt(int scheCode, DateTime investmentDate, DateTime withdrawalDate);
		DataRow GetFixedIncomeTransactionRow(object inveTranID);
		/// <summary>
		/// SITranType numbers Payment 0 and Withdrawal 1 by its order.
		/// </summary>
		bool SaveFixedIncomeTransaction(DataRow fixedIncomeRow, int investmentID, IDbTransaction transaction, SITranType siTranType, int modiBy, bool isUpdateECSStatus);
		void CreateFISingleInvestmentDataAccessDAL();
	}

	/// <summary>
	/// Mutual funds: transactions, NAVs, SIPs and folios.
	/// </summary>
	public interface IMFCommonLibDAL
	{
		/// <summary>
		/// Four overloads cover both options. SaveTransaction(row, null) binds to the transaction
		/// overload, because null cannot convert to bool.
		/// </summary>
		DataTable GetSIPDue();
		bool SaveTransaction(DataRow transactionRow);
		bool SaveTransaction(DataRow transactionRow, IDbTransaction transaction);
		bool SaveTransaction(DataRow transactionRow, bool updateProceedingTransactions);
		bool SaveTransaction(DataRow transactionRow, bool updateProceedingTransactions, IDbTransaction transaction);
		int GetConsiderNAVOf(int fundID);
		int GetConsiderNAVOf(int fundID, IDbTransaction idbTransaction);
		bool CheckSIPTransactionUnique(DataRow transactionRow);
		bool CheckSIPTransactionUnique(DataRow transactionRow, IDbTransaction transaction);
		double GetNAV(int fundID, DateTime date);
		double GetNAV(int fundID, DateTime date, IDbTransaction transaction);
		double GetPreviousCBUnits(int folioID, DateTime transactionDate, IDbTransaction transaction);
		double GetPreviousCBUnits(int folioID, DateTime transactionDate);
		bool TransferNAVToWMagicDB(string mdbFilePath, int fundID);
		bool TransferDIVIToWMagicDB(string mdbFilePath, int fundID);
		DataRow GetSIPPlan(int sipID);
		DataRow GetSIPPlan(int sipID, IDbTransaction transaction);
		bool UpdateSIPBankAccount(int sipID, int bankAccoID, IDbTransaction transaction);
		DataTable GetNAVsOfFund(int fundID, DateTime fromDate, DateTime toDate, IDbTransaction idbTransaction);
		DataTable GetNAVsOfFund(int fundID, DateTime fromDate, DateTime toDate);
		DataTable GetTransactionsUpto(int folioID, DateTime transactionsUptoDate, IDbTransaction transaction);
		DataTable GetTransactionsUpto(int folioID, DateTime transactionsUptoDate);
		DataTable GetSIPTransactions(DataView accountsView, DateTime fromDate, DateTime toDate);
		DataTable GetSIPTransactions(DataRow sipRow, IDbTransaction transaction);
		bool SaveSIPTransactions(DataRow[] transactionRows, IDbTransaction transaction);
		int GetDateConsiderationFlag(int fundID, IDbTransaction idbTransaction);
		/// <summary>
		/// Here the transaction comes first, not last as in every other overload of this interface.
		/// The holidays come from the caller.
		/// </summary>
		DateTime CheckDate(IDbTransaction idbTransaction, DateTime sipNextDate, int fundID, DataTable holidayDateTable);
		DateTime CheckDate(DateTime sipNextDate, int fundID, DataTable holidayDateTable);
		DataRow GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID, IDbTransaction transaction);
		DataRow GetNAVDataRow(DateTime equalToOrGreaterThanDate, int fundID);
		DataTable GetDistinctFolios(int fundID, DateTime tillDate, IDbTransaction transaction);
		DataTable GetDistinctFolios(int fundID, DateTime tillDate);
		DataRow GetMFTransactionRow(object primaryKey);
		DataRow GetMFTransactionRow(object primaryKey, IDbTransaction transaction);
		/// <summary>
		/// tranTypeID is a byte, so a larger value can only be passed through a wrapping cast.
		/// </summary>
		bool CheckMFTransactionUnique(int folioID, byte tranTypeID, DateTime tranDate, IDbTransaction transaction);
		bool CheckMFTransactionUnique(int folioID, byte tranTypeID, DateTime tranDate);
		int GetFolioBankAccountID(int folioID, IDbTransaction transaction);
		int GetFolioBankAccountID(int folioID);
		bool DeleteMFFolio(int folioID, IDbTransaction transaction);
		bool DeleteMFFolio(int folioID);
		/// <summary>
		/// Unlike DeleteMFFolio, these overloads also take a userID.
		/// </summary>
		bool DeleteMFAccountFundFolios(int accountID, int fundID, int userID);
		bool DeleteMFAccountFundFolios(int accountID, int fundID, int userID, IDbTransaction transaction);
		bool DeleteSIPPlan(int sipID, IDbTransaction transaction);
		bool DeleteSIPPlan(int sipID);
		DataTable GetFoliosOfAccount(int accountID, IDbTransaction transaction);
		DataTable GetFoliosOfAccount(int accountID);
		DataTable GetAllTransactionsOfFolio(int folioId, IDbTransaction transaction);
		DataTable GetAllTransactionsOfFolio(int folioId);
		void UpdateCBUnitOfTransaction(int tranId, double cbUnits, IDbTransaction transaction);
		void UpdateCBUnitOfTransaction(int tranId, double cbUnits);
		/// <summary>
		/// frequency is a char, while WMCommonMethods.GetInvestmentMonthString takes its frequency
		/// as a string, so a value moving between them needs ToString().
		/// </summary>
		DateTime GetSIPStartDate(DateTime planStartDate, int sipDay, char frequency);
	}

	/// <summary>
	/// Life policies: cash-flow rules, premium dates, fund values, fund NAVs and master data.
	/// </summary>
	public interface IPolicyCommonLibDAL
	{
		/// <summary>
		/// DBParameters is read by name or by position, and Item(name) throws ArgumentException
		/// when no parameter has that name.
		/// </summary>
		DataTable GetProductCashFlowRules(DBParameters parameters);
		bool IsPremDepoOrRecordUpdated(int poliKey);
		/// <summary>
		/// Both dates are object, so a caller can pass a DateTime or DBNull.Value. The overload
		/// with trans runs on the caller's transaction.
		/// </summary>
		void SaveNextPremiumDate(object fupDate, object dueDate, int policyKey, IDbTransaction trans);
		void SaveNextPremiumDate(object fupDate, object dueDate, int policyKey);
		/// <summary>
		/// A string argument binds to the whereClause overload below. A key held as a string must
		/// be cast, as in GetPolicyFundValues((object)key), to reach this one.
		/// </summary>
		DataTable GetPolicyFundValues(object policyKey);
		DataTable GetPolicyFundValues(string whereClause);
		bool TransferLIFundNAVToWMagicDB(string mdbFilePath, int fundID, IDbTransaction transaction);
		DataSet LifePolicyMasterDataGet(object parameters);
		DataTable GetAllPolicies();
	}

	/// <summary>
	/// Scheme data and the account identification row.
	/// </summary>
	public interface ISchemeDAL
	{
		/// <summary>
		/// A string argument picks the otheInfo overload and an int picks the schemeId one.
		/// </summary>
		DataRow GetSchemeData(string otheInfo);
		DataRow GetSchemeData(int schemeId);
		void SaveSchemeData(String scheInfo, String otheInfo);
		/// <summary>
		/// WMEditionType names only EzyRiches (1). Any other edition is a cast number, such as
		/// default(WMEditionType), which is 0.
		/// </summary>
		void SaveSchemeData(String scheInfo, String otheInfo, WMEditionType wmEditionType);
		DataRow GetMasterRow(object primaryKey);
		bool SaveMaster(DataRow masterRow);
	}

	/// <summary>
	/// Stocks: price transfer, prices and an account's scrip transactions.
	/// </summary>
	public interface IStocksCommonLibDAL
	{
		/// <summary>
		/// exchange is an int here but a byte in GetScripPrice. ExchangeType gives BSE 1 and NSE 2,
		/// so (byte)ExchangeType.NSE passes 2 there.
		/// </summary>
		bool TransferStockPricesToWMagicDB(string mdbFilePath, int scriID, int exchange, IDbTransaction idbTransaction);
		bool TransferStockPricesToWMagicDB(string mdbFilePath, int scriID, int exchange);
		DataTable GetBhavOfScrip(int scripID, DateTime fromDate, DateTime toDate, IDbTransaction idbTransaction);
		DataTable GetBhavOfScrip(int scripID, DateTime fromDate, DateTime toDate);
		/// <summary>
		/// Returns bool, with an optional transaction so the delete can join a caller's larger
		/// change.
		/// </summary>
		bool DeleteStocksAccountScripTransactions(int accountID, int scripID, IDbTransaction idbTransaction);
		bool DeleteStocksAccountScripTransactions(int accountID, int scripID);
		double GetScripPrice(int scripID, byte exchangeID, DateTime date);
	}

	/// <summary>
	/// ECS plans and debits, alerts, groups, brokers, agent info and the deletion log.
	/// </summary>
	public interface IWMCommonFunctionsDAL
	{
		DataTable GetProductCategory(int productId);
		DataRow GetGroupOne();
		int GetGroupAccountsCount(int groupID);
		DataTable GetGroupAccounts(int groupID);
		DataTable GetAccountsHavingCustIdenNumbForGroup(int groupID);
		/// <summary>
		/// debitDay is a byte here but an object in the transactional overload below, so a call
		/// moving between them must convert the value.
		/// </summary>
		int SaveECSPlan(object ecsID, string ecsDescription, int bankAccoID, char ecsType, double amount, char ecsFreq, DateTime ecsStartDate, DateTime ecsExpiryDate, object ecsCeaseDate, DateTime planDueDateFirstECS, byte debitDay, int ecsCategory, object investmentID, bool autoPost, int modiBy);
		int SaveECSPlan(object ecsID, string ecsDescription, int bankAccoID, char ecsType, double amount, char ecsFreq, DateTime ecsStartDate, DateTime ecsExpiryDate, object ecsCeaseDate, DateTime planDueDateFirstECS, object debitDay, int ecsCategory, object investmentID, bool autoPost, int modiBy, IDbTransaction transaction);
		/// <summary>
		/// These two overloads address one debit by its id. The pair at
		/// UpdateECSTransactionStatus(ecsID, proposedDate, status) addresses a plan's debit by ECS
		/// id and proposed date, and overload resolution tells them apart by the DateTime.
		/// </summary>
		void UpdateECSTransactionStatus(int ecsDebitTransactionID, char status);
		void UpdateECSTransactionStatus(int ecsDebitTransactionID, char status, IDbTransaction transaction);
		void UpdatePlanECS(byte planCategory, int planID, object ecsID, IDbTransaction transaction);
		DataRow GetPlanDetails(int ecsID, int ecsCategory);
		/// <summary>
		/// Category numbers MutualFund 0, Insurance 1, FixedIncome 2 and SingleInvestment 3 by its
		/// order.
		/// </summary>
		int GetTransactionCountIn(Category category, int investmentID);
		int GetECSTransactionsCount(int ecsID, DateTime fromDate);
		int GetECSTransactionsCount(int ecsID, DateTime fromDate, IDbTransaction transaction);
		bool DeleteECS(int ecsID, IDbTransaction transaction);
		bool DeleteECS(int ecsID);
		bool DeleteECSDebitTransaction(int ecsID, DateTime dateFrom, IDbTransaction transaction);
		DataRow GetLastECSTransactionDetails(int ecsID, IDbTransaction transaction);
		bool UpdateECSCeaseDate(int ecsID, DateTime ceaseDate, IDbTransaction transaction);
		void UpdateECSTransactionStatus(int ecsID, DateTime proposedDate, char status);
		void UpdateECSTransactionStatus(int ecsID, DateTime proposedDate, char status, IDbTransaction transaction);
		int GetECSID(Category category, int investmentID, IDbTransaction transaction);
		DataTable GetECSListForPlan(int ecsCategory, int investmentID, IDbTransaction transaction);
		/// <summary>
		/// WMAlertTypes numbers SIPAlert 0 and ValuationAlertSIP 1 by its order.
		/// </summary>
		int GetAlertSetting(WMAlertTypes alertTypeID, IDbTransaction transaction);
		void AlertDelete(WMAlertTypes alertTypeID, int alertTypeMasterID, IDbTransaction transaction);
		/// <summary>
		/// WMAlertStatus names no members, so status is always a cast number.
		/// </summary>
		void UpdateAlertStatus(WMAlertTypes alertTypeID, int AlertTypeMasterID, DateTime dueDate, WMAlertStatus status, IDbTransaction transaction);
		int AlertPreviousDaysGet(WMAlertTypes alertTypeID);
		DataTable PremiumScheduleTableGet(int poliKey, IDbTransaction trans);
		/// <summary>
		/// Takes its dates as strings, unlike the DateTime parameters elsewhere in this interface.
		/// </summary>
		DataTable AlertTableSchemaGet(string fromDate, string toDate);
		DataRow GetECSLastDebitRow(int ecsID, IDbTransaction transaction);
		DataRow GetECSLastDebitRow(int ecsID);
		bool GenerateAlerts(WMAlertTypes wmAlertType);
		DataTable GetBrokers(IDbTransaction transaction);
		DataTable GetBrokers();
		/// <summary>
		/// The DataRow forms return an int, as the field-by-field SaveECSPlan overloads do.
		/// </summary>
		int SaveECSPlan(DataRow ecsMasterRow, IDbTransaction transaction);
		int SaveECSPlan(DataRow ecsMasterRow);
		DataRow GetECSMasterRow(object ecsID, IDbTransaction transaction);
		DataRow GetECSMasterRow(object ecsID);
		bool SaveECSDebitEntries(int ecsID, DataRow[] ecsDebitRows, IDbTransaction transaction);
		void AlertsUpdateToNull();
		bool CheckIfTranExistsUnderBank(int bankAccoId);
		bool CheckIfTranExistsUnderCreditCard(int creditCardId);
		bool CheckIfTranExistsUnderDematAccount(int dematAccountId);
		DataRow GetAgentInfo();
		/// <summary>
		/// primaryKeyValue is an int, so only tables with an integer key can be logged through this
		/// call.
		/// </summary>
		bool SaveTableDataDeleteLog(string tableName, int primaryKeyValue, int deletedBy, IDbTransaction transaction);
	}
}
