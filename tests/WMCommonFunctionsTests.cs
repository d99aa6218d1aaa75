/*
 * Tests WMCommonFunctionsAccessDAL against a new TestDatabase per test: each test fills the tables
 * it needs with parameterised inserts, calls one or more DAL methods and reads the outcome back,
 * either from the returned rows or with its own SELECT. Rows and Values cut down the insert and
 * read-back boilerplate, and Plans seeds one plan of each kind linked to the same ECS plan. No
 * state is shared between tests, since every test disposes its database.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.VMGold.WM;
using Xunit;
using static BackEnd.Tests.ECSPlanTests;

namespace BackEnd.Tests
{
	/// <summary>
	/// The other jobs of WMCommonFunctionsAccessDAL: the plans an ECS plan pays for, alerts,
	/// groups, brokers, agent info and the deletion log. ECS plans are in ECSPlanTests.
	/// </summary>
	public class WMCommonFunctionsTests
	{
		/// <summary>Puts in one row for each run of values, as many as the statement has placeholders.</summary>
		private static void Rows(TestDatabase db, string sql, params object[] values)
		{
			// The number of '?' marks sets how many values make up one row; for example, three
			// placeholders and twelve values give four inserts.
			int width = sql.Count(c => c == '?');
			for (int i = 0; i < values.Length; i += width)
				db.Execute(sql, values.Skip(i).Take(width).ToArray());
		}

		private static object[] Values(TestDatabase db, string sql, params object[] values)
		{
			// Only the first column of each result row is kept, in the query's order.
			return db.Table(sql, values).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
		}

		/// <summary>SIP 1 (bank 3, payment mode 2) in folio 1, policy 1, fixed income 1, all linked to ECS plan 9.</summary>
		private static void Plans(TestDatabase db)
		{
			db.Execute("INSERT INTO UWMFFolio (AccoID, FundID, FoliNumb) VALUES (?, ?, ?)", 1, 10, "F1");
			db.Execute("INSERT INTO UWMFSIP (FoliID, BankAccoID, PaymMode, Amount, ECSID) VALUES (?, ?, ?, ?, ?)", 1, 3, 2, 500, 9);
			db.Execute("INSERT INTO UWLIPolicy (PoliNumb, ECSID, FirsPremECSDate) VALUES (?, ?, ?)", "P1", 9, D(2024, 1, 1));
			db.Execute("INSERT INTO UWFIInveMast (AccoID, ScheCode, ECSID) VALUES (?, ?, ?)", 1, 77, 9);
		}

		[Theory]
		[InlineData(2, "SELECT ECSID, BankAccoID, PaymMode FROM UWMFSIP", 3)]
		[InlineData(1, "SELECT ECSID, FirsPremECSDate FROM UWLIPolicy", 2)]
		[InlineData(4, "SELECT ECSID FROM UWFIInveMast", 1)]
		public void UpdatePlanECS_LinksAndUnlinksPlan(byte category, string select, int cleared)
		{
			using (TestDatabase db = new TestDatabase())
			{
				Plans(db);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				// Links plan 1 of the category to ECS plan 12, then unlinking with 0 must null the
				// link columns: three for a SIP, two for a policy and one for a fixed income, as
				// the select lists.
				dal.UpdatePlanECS(category, 1, 12, null);
				Assert.Equal(12, db.Table(select).Rows[0]["ECSID"]);

				dal.UpdatePlanECS(category, 1, 0, null);
				Assert.Equal(cleared, db.Table(select).Rows[0].ItemArray.Count(v => v == DBNull.Value));
				// The other kinds of plan keep their link.
				Assert.Equal(2, new[] { "UWMFSIP", "UWLIPolicy", "UWFIInveMast" }.Count(t => db.Scalar("SELECT ECSID FROM " + t).Equals(9)));
			}
		}

		[Theory]
		[InlineData(2, "SIPID", 1)]
		[InlineData(1, "PoliNumb", "P1")]
		[InlineData(4, "ScheCode", 77)]
		public void GetPlanDetails_GivesLinkedPlanOfCategory(int category, string column, object expected)
		{
			using (TestDatabase db = new TestDatabase())
			{
				Plans(db);
				// The id the saved ECS plan gets is the one looked up; id + 1 names no plan, so
				// the DAL must give null rather than a row.
				int id = ECSPlanTests.Save(db, null, 'M', D(2024, 1, 1), D(2024, 2, 1), null, null, category, 1);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				Assert.Equal(expected, dal.GetPlanDetails(id, category)[column]);
				Assert.Null(dal.GetPlanDetails(id + 1, category));
			}
		}

		[Theory]
		// The insert takes the investment ID first, then the row's other values.
		[InlineData(Category.MutualFund, "INSERT INTO UWMFTransaction (SystematicID, FoliID) VALUES (?, ?)", 1)]
		[InlineData(Category.Insurance, "INSERT INTO UWLIPremDepo (PoliKey) VALUES (?)")]
		[InlineData(Category.FixedIncome, "INSERT INTO UWFIScheTranDeta (InveID) VALUES (?)")]
		public void GetTransactionCountIn_CountsTransactionsOfInvestment(Category category, string insert, params object[] others)
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Two transactions of investment 3 and one of investment 4 are put in, so a count
				// of 2 shows that only the asked investment is counted.
				db.Execute(insert, new object[] { 3 }.Concat(others).ToArray());
				db.Execute(insert, new object[] { 3 }.Concat(others).ToArray());
				db.Execute(insert, new object[] { 4 }.Concat(others).ToArray());

				Assert.Equal(2, new WMCommonFunctionsAccessDAL(db.DataLib).GetTransactionCountIn(category, 3));
			}
		}

		[Fact]
		public void PremiumScheduleTableGet_GivesPolicyScheduleByDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Policy 1's rows go in out of date order and policy 2 has a row too, so the
				// result must filter by policy and sort by DueDate ascending.
				db.Execute("INSERT INTO UWLIPremSche (PoliKey, DueDate, Amount) VALUES (?, ?, ?)", 1, D(2024, 6, 1), 100);
				db.Execute("INSERT INTO UWLIPremSche (PoliKey, DueDate, Amount) VALUES (?, ?, ?)", 1, D(2024, 1, 1), 200);
				db.Execute("INSERT INTO UWLIPremSche (PoliKey, DueDate, Amount) VALUES (?, ?, ?)", 2, D(2024, 3, 1), 300);

				DataTable schedule = new WMCommonFunctionsAccessDAL(db.DataLib).PremiumScheduleTableGet(1, null);

				Assert.Equal(new object[] { D(2024, 1, 1), D(2024, 6, 1) }, schedule.Rows.Cast<DataRow>().Select(r => r["DueDate"]));
			}
		}

		#region Alerts

		[Fact]
		public void GetAlertSettingAndAlertPreviousDaysGet_ReadTypeSettings()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Type 1 gets 15 and 4, and type 0 gets nulls; the asserts expect
				// ValuationAlertSIP to read type 1, SIPAlert to turn the nulls into 0, and type 5,
				// which has no row, to give 0.
				Rows(db, "INSERT INTO UWAlerSett (AlerTypeID, SettValue, PrevDays) VALUES (?, ?, ?)", 1, 15, 4, 0, null, null);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				Assert.Equal(15, dal.GetAlertSetting(WMAlertTypes.ValuationAlertSIP, null));
				Assert.Equal(4, dal.AlertPreviousDaysGet(WMAlertTypes.ValuationAlertSIP));
				Assert.Equal(0, dal.GetAlertSetting(WMAlertTypes.SIPAlert, null));
				Assert.Equal(0, dal.AlertPreviousDaysGet(WMAlertTypes.SIPAlert));
				Assert.Equal(0, dal.GetAlertSetting((WMAlertTypes)5, null));
			}
		}

		/// <summary>
		/// With no status given, null is sent as DBNull, so the alert starts with a NULL StatusID.
		/// </summary>
		private static void Alert(TestDatabase db, int type, int masterID, DateTime due, object status = null)
		{
			db.Execute("INSERT INTO UWAlerts (AlerTypeID, AlertTypeMasterID, DueDate, StatusID) VALUES (?, ?, ?, ?)", type, masterID, due, status);
		}

		[Fact]
		public void AlertDelete_DeletesAlertsOfTypeAndMaster()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Only the first two alerts match type 0 and master 5; the ones differing in type
				// or master alone must survive.
				Alert(db, 0, 5, D(2024, 1, 1));
				Alert(db, 0, 5, D(2024, 2, 1));
				Alert(db, 1, 5, D(2024, 1, 1));
				Alert(db, 0, 6, D(2024, 1, 1));

				new WMCommonFunctionsAccessDAL(db.DataLib).AlertDelete(WMAlertTypes.SIPAlert, 5, null);

				// In Access SQL, & joins values as text, and the separator is passed as a
				// parameter, so each row reads as "type-master".
				Assert.Equal(new object[] { "1-5", "0-6" }, Values(db, "SELECT AlerTypeID & ? & AlertTypeMasterID FROM UWAlerts ORDER BY AlerID", "-"));
			}
		}

		[Fact]
		public void UpdateAlertStatus_SetsStatusOfAlertDue()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Alert(db, 1, 5, D(2024, 1, 1));
				Alert(db, 1, 5, D(2024, 2, 1));

				// The time is nine hours past the second alert's due date, and only that alert
				// must get status 2, which reads back as a byte, while the other stays NULL.
				new WMCommonFunctionsAccessDAL(db.DataLib).UpdateAlertStatus(WMAlertTypes.ValuationAlertSIP, 5, D(2024, 2, 1).AddHours(9), (WMAlertStatus)2, null);

				Assert.Equal(new object[] { DBNull.Value, (byte)2 }, Values(db, "SELECT StatusID FROM UWAlerts ORDER BY DueDate"));
			}
		}

		[Fact]
		public void AlertTableSchemaGet_GivesAlertsBetweenDates()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Alert(db, 0, 1, D(2024, 1, 31));
				Alert(db, 0, 2, D(2024, 3, 1));
				Alert(db, 0, 3, D(2024, 2, 10));
				Alert(db, 0, 4, D(2024, 3, 2));

				// Both bounds count: Feb 10 and Mar 1 are returned and Jan 31 and Mar 2 are not,
				// and the order 3 then 2 expects sorting by due date.
				DataTable alerts = new WMCommonFunctionsAccessDAL(db.DataLib).AlertTableSchemaGet("2024-02-01", "2024-03-01");

				Assert.Equal(new object[] { 3, 2 }, alerts.Rows.Cast<DataRow>().Select(r => r["AlertTypeMasterID"]));
			}
		}

		/// <summary>
		/// With PrevDays 5, an alert due in 3 days with no status gives true, one due in 6 days
		/// falls outside the window, and one due yesterday that already has a status gives false.
		/// </summary>
		[Theory]
		[InlineData(3, null, true)]
		[InlineData(6, null, false)]
		[InlineData(-1, 1, false)]
		public void GenerateAlerts_TellsWhetherAlertOfTypeIsDueWithinPreviousDays(int dueInDays, object status, bool expected)
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWAlerSett (AlerTypeID, SettValue, PrevDays) VALUES (?, ?, ?)", 0, 1, 5);
				Alert(db, 0, 1, DateTime.Today.AddDays(dueInDays), status);
				// This type 1 alert is due today, so the false cases show that alerts of other
				// types are not counted.
				Alert(db, 1, 1, DateTime.Today);

				Assert.Equal(expected, new WMCommonFunctionsAccessDAL(db.DataLib).GenerateAlerts(WMAlertTypes.SIPAlert));
			}
		}

		[Fact]
		public void AlertsUpdateToNull_ClearsEveryStatus()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Alert(db, 0, 1, D(2024, 1, 1), 2);
				Alert(db, 1, 2, D(2024, 1, 1), 1);

				new WMCommonFunctionsAccessDAL(db.DataLib).AlertsUpdateToNull();

				// Count(StatusID) skips NULLs, so 0 means every status was cleared, while Count(*)
				// of 2 shows no row was deleted.
				Assert.Equal(0, db.Scalar("SELECT Count(StatusID) FROM UWAlerts"));
				Assert.Equal(2, db.Scalar("SELECT Count(*) FROM UWAlerts"));
			}
		}

		#endregion

		#region Groups, products, brokers

		[Fact]
		public void GetProductCategory_GivesGroupsOfProduct()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Rows(db, "INSERT INTO SWLIProdGrouMast (ProdGrouID, ProdGrouName) VALUES (?, ?)", 1, "Endowment", 2, "Term", 3, "ULIP");
				// Product 8 maps to groups 1 and 3 and product 9 to group 2, so Endowment and ULIP
				// are expected, sorted here because the method's order is not asserted.
				Rows(db, "INSERT INTO SWLIProdGrouMapp (ProdID, ProdGrouID) VALUES (?, ?)", 8, 1, 8, 3, 9, 2);

				DataTable groups = new WMCommonFunctionsAccessDAL(db.DataLib).GetProductCategory(8);

				Assert.Equal(new[] { "Endowment", "ULIP" }, groups.Rows.Cast<DataRow>().Select(r => (string)r["ProdGrouName"]).OrderBy(n => n));
			}
		}

		[Fact]
		public void Groups_FirstGroupAndItsAccounts()
		{
			using (TestDatabase db = new TestDatabase())
			{
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				// With no group rows the DAL must give null.
				Assert.Null(dal.GetGroupOne());
				Rows(db, "INSERT INTO UWGrouMast (GrouName) VALUES (?)", "Family", "Office");
				// Three accounts are in group 1 and Sita is in group 2; of the three, only Ravi's
				// CustIdenNumb is neither null nor empty, and the accounts are expected sorted by
				// name.
				Rows(db, "INSERT INTO UWAccoMast (AccoName, CustIdenNumb, GrouID) VALUES (?, ?, ?)", "Ravi", "C1", 1, "Anil", null, 1, "Mala", "", 1, "Sita", "C4", 2);

				Assert.Equal("Family", dal.GetGroupOne()["GrouName"]);
				Assert.Equal(3, dal.GetGroupAccountsCount(1));
				Assert.Equal(new[] { "Anil", "Mala", "Ravi" }, dal.GetGroupAccounts(1).Rows.Cast<DataRow>().Select(r => (string)r["AccoName"]));
				Assert.Equal(new[] { "Ravi" }, dal.GetAccountsHavingCustIdenNumbForGroup(1).Rows.Cast<DataRow>().Select(r => (string)r["AccoName"]));
			}
		}

		[Fact]
		public void GetBrokers_GivesAllBrokersByName()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Rows(db, "INSERT INTO UWBrokMast (BrokName) VALUES (?)", "Zen", "Alpha");

				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				Assert.Equal(new[] { "Alpha", "Zen" }, dal.GetBrokers().Rows.Cast<DataRow>().Select(r => (string)r["BrokName"]));
				// Passing null must still give every broker.
				Assert.Equal(2, dal.GetBrokers(null).Rows.Count);
			}
		}

		#endregion

		[Fact]
		public void CheckIfTranExists_UnderBankCardAndDematAccount()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// The asserts expect the mutual-fund row with TranMode 5 to count under bank 1,
				// the one with TranMode 3 to count under credit card 2 but not bank 2, and the
				// fixed-income row with TranModeID 1 to count under bank 3.
				Rows(db, "INSERT INTO UWMFTransaction (FoliID, BankAccoID, TranMode) VALUES (?, ?, ?)", 1, 1, 5, 1, 2, 3);
				db.Execute("INSERT INTO UWFIScheTranDeta (InveID, BankAccoID, TranModeID) VALUES (?, ?, ?)", 1, 3, 1);
				db.Execute("INSERT INTO UWSTTransaction (DemaAccoID) VALUES (?)", 4);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				Assert.Equal(new[] { true, false, true, false }, new[] { 1, 2, 3, 4 }.Select(dal.CheckIfTranExistsUnderBank));
				Assert.Equal(new[] { false, true, false }, new[] { 1, 2, 3 }.Select(dal.CheckIfTranExistsUnderCreditCard));
				Assert.Equal(new[] { false, true }, new[] { 1, 4 }.Select(dal.CheckIfTranExistsUnderDematAccount));
			}
		}

		[Fact]
		public void GetAgentInfo_KeepsBlankKeyAndHeaderAndThrowsWithoutAgent()
		{
			using (TestDatabase db = new TestDatabase())
			{
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				// Assert.Throws matches the exact type, so with no agent row the DAL must throw a
				// plain Exception.
				Assert.Throws<Exception>(() => dal.GetAgentInfo());
				// A key of one space and a NULL header must come back as stored, not trimmed or
				// replaced.
				db.Execute("INSERT INTO UWAgenInfo (AgenLiceKey, RepoHead) VALUES (?, ?)", " ", null);

				DataRow agent = dal.GetAgentInfo();

				Assert.Equal(" ", agent["AgenLiceKey"]);
				Assert.Equal(DBNull.Value, agent["RepoHead"]);
			}
		}

		[Fact]
		public void SaveTableDataDeleteLog_LogsUnderTableIDOrRefusesUnknownTable()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// A name holding an apostrophe must still be found; a blank name and an unknown
				// name give false and log nothing.
				Rows(db, "INSERT INTO SWTablMast (TablID, TablName) VALUES (?, ?)", 3, "UWMFFolio", 4, "O'Brien");
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				Assert.True(dal.SaveTableDataDeleteLog("UWMFFolio", 21, 2, null));
				Assert.True(dal.SaveTableDataDeleteLog("O'Brien", 22, 2, null));
				Assert.False(dal.SaveTableDataDeleteLog(" ", 23, 2, null));
				Assert.False(dal.SaveTableDataDeleteLog("UWNone", 24, 2, null));

				// Both "-" separators bind in order, giving "table-key-deletedBy" for the two rows
				// that were logged.
				Assert.Equal(new object[] { "3-21-2", "4-22-2" }, Values(db, "SELECT TablID & ? & PrimKeyValue & ? & DeleBy FROM UWTablDataDeleLog ORDER BY DeleLogID", "-", "-"));
			}
		}
	}
}
