/*
 * Tests the SIP side of MFCommonLibAccessDAL on a fresh TestDatabase in each test, built with
 * MFCommonLibTests.Setup and its Sip, Ecs and Tran helpers. The usual path is to create a plan and
 * its ECS debits, insert NAVs, and call GetSIPTransactions to compute the pending instalments.
 * SaveSIPTransactions then posts those instalments and settles the ECS rows. The 2024 dates are
 * chosen so that weekends and inserted holidays force the date-shifting logic.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Xunit;
using static BackEnd.Tests.MFCommonLibTests;

namespace BackEnd.Tests
{
	/// <summary>
	/// SIP plans and their posting through MFCommonLibAccessDAL: the schedule, holiday and weekend
	/// shifts, daily plans and running CBUnits. The fixture is MFCommonLibTests.Setup's.
	/// </summary>
	public class SIPTests
	{
		/// <summary>
		/// Returns a view of every account, which is the filter GetSIPTransactions takes; tests
		/// narrow it with RowFilter.
		/// </summary>
		private static DataView Accounts(TestDatabase db)
		{
			return db.Table("SELECT AccoID FROM UWAccoMast").DefaultView;
		}

		/// <summary>
		/// Inserts one NAV per day for fund 10, starting at the given date. Fund 10 is the fund the
		/// fixture's plans use.
		/// </summary>
		private static void Navs(TestDatabase db, DateTime from, int days, double nav)
		{
			for (int i = 0; i < days; i++)
				db.Execute("INSERT INTO SWMFNAV (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 10, from.AddDays(i), nav);
		}

		private static DateTime[] Column(DataTable table, string column)
		{
			return table.Rows.Cast<DataRow>().Select(r => (DateTime)r[column]).ToArray();
		}

		/// <summary>
		/// All test dates fall in 2024, a leap year, so February has 29 days.
		/// </summary>
		private static DateTime D(int month, int day)
		{
			return new DateTime(2024, month, day);
		}

		[Fact]
		public void SIPPlan_GetUpdateBankAccountAndDelete()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int sipID = Sip(db, D(1, 5), D(12, 5), "M", 5);
				int otherSIP = Sip(db, D(1, 5), D(12, 5), "M", 5);
				Ecs(db, sipID, D(1, 5), D(2, 5));
				// A transaction posted under the plan. After the plan is deleted, the transaction
				// must still be readable, but unlinked from the plan.
				int tranID = Tran(db, D(1, 5), 100, 100, 1, sipID);
				// Two alert types for each of the two plans make four rows, so the test can check
				// that deletion removes only this plan's two alerts.
				foreach (int alertType in new[] { 0, 1 })
					foreach (int master in new[] { sipID, otherSIP })
						db.Execute("INSERT INTO UWAlerts (AlerTypeID, AlertTypeMasterID) VALUES (?, ?)", alertType, master);

				DataRow plan = dal.GetSIPPlan(sipID);
				Assert.Equal(10, Convert.ToInt32(plan["FundID"]));
				Assert.Equal(D(12, 5), plan["EndDate"]);
				// An unknown plan ID returns null instead of throwing.
				Assert.Null(dal.GetSIPPlan(99, null));
				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					Assert.True(dal.UpdateSIPBankAccount(sipID, 8, transaction));
					transaction.Commit();
				}
				Assert.Equal(8, Convert.ToInt32(dal.GetSIPPlan(sipID)["BankAccoID"]));

				// Deleting the plan clears SystematicID on its transactions and removes its ECS
				// master rows, ECS detail rows and alerts. The other plan's alerts are left in
				// place.
				Assert.True(dal.DeleteSIPPlan(sipID));

				Assert.Null(dal.GetSIPPlan(sipID));
				Assert.Equal(DBNull.Value, dal.GetMFTransactionRow(tranID)["SystematicID"]);
				Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWECSMast")) + Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWECSDeta")));
				Assert.Equal(otherSIP, Convert.ToInt32(db.Scalar("SELECT Max(AlertTypeMasterID) FROM UWAlerts")));
				Assert.Equal(2L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWAlerts")));
			}
		}

		/// <summary>
		/// The holidays are Apr 9 (Tuesday), Mar 15 (Friday) and Apr 1 (Monday). Flag 0 leaves
		/// Saturday Mar 9 unchanged. Flag 1 moves forward: Mar 9 becomes Monday Mar 11, and the
		/// Friday holiday Mar 15 moves past the weekend to Mar 18. Flag 2 moves backward: Apr 9
		/// becomes Apr 8, and Apr 1 moves back over the weekend to Friday Mar 29.
		/// </summary>
		[Theory]
		[InlineData(0, 3, 9, 3, 9)]
		[InlineData(1, 3, 9, 3, 11)]
		[InlineData(1, 4, 9, 4, 10)]
		[InlineData(2, 4, 9, 4, 8)]
		[InlineData(2, 4, 1, 3, 29)]
		[InlineData(1, 3, 15, 3, 18)]
		public void CheckDate_ShiftsByFundFlagOverHolidaysThenWeekends(byte flag, int month, int day, int toMonth, int toDay)
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db, flag);
				foreach (DateTime holiday in new[] { D(4, 9), D(3, 15), D(4, 1) })
					db.Execute("INSERT INTO SWHoliMast (HoliDate) VALUES (?)", holiday);
				DataTable holidays = new CommonFunctionsAccessDAL(db.DataLib).GetHolidays();

				Assert.Equal(D(toMonth, toDay), dal.CheckDate(D(month, day), 10, holidays));
			}
		}

		/// <summary>
		/// With SIP day 5, starting on Jan 20 gives Mar 5 and starting on Jan 1 gives Feb 5, so
		/// each skips the nearest 5th. SIP day 31 from Jan 10 lands on Feb 29, the last day of that
		/// month. Weekly from Jan 1 lands on Jan 8, and quarterly with day 0 lands on Apr 1.
		/// </summary>
		[Theory]
		[InlineData(1, 20, 5, 'M', 3, 5)]
		[InlineData(1, 1, 5, 'M', 2, 5)]
		[InlineData(1, 10, 31, 'M', 2, 29)]
		[InlineData(1, 1, 20, 'W', 1, 8)]
		[InlineData(1, 1, 0, 'Q', 4, 1)]
		public void GetSIPStartDate_AlignsFirstInstalmentToSIPDay(int month, int day, int sipDay, char frequency, int toMonth, int toDay)
		{
			using (TestDatabase db = new TestDatabase())
			{
				Assert.Equal(D(toMonth, toDay), new MFCommonLibAccessDAL(db.DataLib).GetSIPStartDate(D(month, day), sipDay, frequency));
			}
		}

		[Fact]
		public void GetSIPTransactions_MonthlyPlanShiftsAndSkipsPostedInstalments()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				// A monthly plan on the 9th. The Feb 9 instalment is already posted, Apr 9 is a
				// holiday, and only Jan 9 has a NAV.
				int sipID = Sip(db, D(1, 9), D(12, 9), "M", 9);
				int ecsID = Ecs(db, sipID);
				db.Execute("INSERT INTO SWHoliMast (HoliDate) VALUES (?)", D(4, 9));
				Navs(db, D(1, 9), 1, 20.0);
				Tran(db, D(2, 9), 50, 50, 1, sipID, D(2, 9));

				DataTable rows = dal.GetSIPTransactions(Accounts(db), D(1, 1), D(4, 30));

				// February is skipped because it is already posted. Mar 9, a Saturday, shifts to
				// Monday Mar 11, and the Apr 9 holiday shifts to Apr 10. PropDate and DueDate keep
				// the 9th.
				Assert.Equal(new[] { D(1, 9), D(3, 11), D(4, 10) }, Column(rows, "TranDate"));
				Assert.Equal(new[] { D(1, 9), D(3, 9), D(4, 9) }, Column(rows, "PropDate"));
				Assert.Equal(new[] { D(1, 9), D(3, 9), D(4, 9) }, Column(rows, "DueDate"));
				DataRow first = rows.Rows[0];
				// Only the first row has a NAV, so it carries units, net NAV, names and the plan
				// and ECS IDs without errors. The March row has no NAV and is flagged with errors.
				Assert.Equal(50.0, Convert.ToDouble(first["Units"]));
				Assert.Equal(20.5, Convert.ToDouble(first["NettNAV"]));
				Assert.Equal("ABC - Growth", first["FundShorName"]);
				Assert.Equal("Anil", first["AccoName"]);
				Assert.Equal(sipID, Convert.ToInt32(first["SystematicID"]));
				Assert.Equal(ecsID, Convert.ToInt32(first["ECSID"]));
				Assert.False(first.HasErrors);
				Assert.True(rows.Rows[1].HasErrors);
			}
		}

		[Fact]
		public void SaveSIPTransactions_MonthEndPlanSettlesEveryECSDebit()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Flag 0 leaves dates unshifted. The month-end plan has five instalments, Jan 31
				// to May 31, and posting them must settle every linked ECS debit.
				MFCommonLibAccessDAL dal = Setup(db, 0);
				int sipID = Sip(db, D(1, 31), D(5, 31), "M", 31);
				int ecsID = ECSPlanTests.Save(db, null, 'M', D(1, 31), D(7, 31), null, (byte)28, 2, sipID);
				// Links the saved ECS plan to the SIP before the instalments are computed.
				new WMCommonFunctionsAccessDAL(db.DataLib).UpdatePlanECS(2, sipID, ecsID, null);

				DataTable rows = dal.GetSIPTransactions(Accounts(db), D(1, 1), D(5, 31));
				Assert.True(dal.SaveSIPTransactions(rows.Rows.Cast<DataRow>().ToArray(), null));

				Assert.Equal(Enumerable.Repeat("S", 5), StocksTests.Column(db.Table("SELECT ECSStat FROM UWECSDeta WHERE ECSID = ?", ecsID)));
			}
		}

		[Fact]
		public void GetSIPTransactions_NoAccountsInViewGivesEmptyTable()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				Sip(db, D(1, 9), D(12, 9), "M", 9);
				DataView view = Accounts(db);
				// A filter that matches no account leaves the view empty. The result is still a
				// table with the full schema, including DueDate, but no rows.
				view.RowFilter = "AccoID = 0";

				DataTable rows = dal.GetSIPTransactions(view, D(1, 1), D(4, 30));

				Assert.Empty(rows.Rows);
				Assert.True(rows.Columns.Contains("DueDate"));
			}
		}

		[Fact]
		public void SaveSIPTransactions_PostsDailyPlanWithRunningCBUnitsAndSettlesECS()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				// A daily plan for Mar 1 to Mar 5, with ECS debits due Mar 2, Mar 5 and Mar 6 and
				// a NAV of 10 each day. A transaction on Mar 10, saved beforehand, follows the
				// plan in the folio.
				int sipID = Sip(db, D(3, 1), D(3, 5), "D", null);
				int ecsID = Ecs(db, sipID, D(3, 2), D(3, 5), D(3, 6));
				Navs(db, D(3, 1), 5, 10.0);
				int later = Tran(db, D(3, 10), -20, 80);
				DataRow plan = dal.GetSIPPlan(sipID);

				DataTable rows = dal.GetSIPTransactions(plan, null);
				// Saturday Mar 2 and Sunday Mar 3 both shift to Monday Mar 4, so three rows share
				// that TranDate while PropDate keeps each original day.
				Assert.Equal(new[] { D(3, 1), D(3, 4), D(3, 4), D(3, 4), D(3, 5) }, Column(rows, "TranDate"));
				Assert.Equal(new[] { D(3, 1), D(3, 2), D(3, 3), D(3, 4), D(3, 5) }, Column(rows, "PropDate"));

				Assert.True(dal.SaveSIPTransactions(rows.Rows.Cast<DataRow>().ToArray(), null));

				DataTable saved = dal.GetAllTransactionsOfFolio(1);
				// Each instalment adds 100 units to the running closing balance, from 100 up to
				// 500. The later Mar 10 row is then recalculated on top of that balance, ending at
				// 580.
				Assert.Equal(new[] { 100.0, 200, 300, 400, 500, 580 }, saved.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["CBUnits"])));
				Assert.Equal(5L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWMFTransaction WHERE SystematicID = ?", sipID)));
				// The debits due Mar 2 and Mar 5 are settled to S. The Mar 6 debit falls after the
				// plan's end and stays P.
				Assert.Equal(new[] { "S", "S", "P" }, StocksTests.Column(db.Table("SELECT ECSStat FROM UWECSDeta ORDER BY DueDate")));
				// With every instalment posted, a second call finds nothing pending.
				Assert.Empty(dal.GetSIPTransactions(plan, null).Rows);
			}
		}

		[Fact]
		public void SaveSIPTransactions_InCallersTransactionIsUndoneByItsRollback()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int sipID = Sip(db, D(3, 4), D(3, 5), "D", null);
				Navs(db, D(3, 4), 2, 10.0);

				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					// Reading the plan and computing instalments inside the same transaction lets
					// the save and the balance check see the uncommitted rows.
					DataTable rows = dal.GetSIPTransactions(dal.GetSIPPlan(sipID, transaction), transaction);
					Assert.True(dal.SaveSIPTransactions(rows.Rows.Cast<DataRow>().ToArray(), transaction));
					// Inside the transaction, the balance at Mar 5 is 200, made up of two
					// instalments of 100. After the rollback, no transaction rows remain.
					Assert.Equal(200.0, dal.GetPreviousCBUnits(1, D(3, 5), transaction));
					transaction.Rollback();
				}

				Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWMFTransaction")));
			}
		}
	}
}
