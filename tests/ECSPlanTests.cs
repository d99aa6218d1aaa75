/*
 * Drives the ECS plan methods of WMCommonFunctionsAccessDAL and checks the plan row in UWECSMast
 * together with its debit schedule in UWECSDeta. Save sends every plan through the long
 * SaveECSPlan overload, so an edit is the same call as a creation but with an existing ID. Settle
 * marks a debit as taken with status S, the state an edit may not trim past, while newly scheduled
 * debits are P. Dues reads a plan's schedule back in due-date order, and the schedule, trim and
 * extend assertions compare against it.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// ECS plans of WMCommonFunctionsAccessDAL and the rules of their debit schedules. The base
	/// plan is a monthly policy plan (category 1, policy 5) from 1 Jan 2024 to 1 Dec 2024 on day 1.
	/// </summary>
	public class ECSPlanTests
	{
		internal static DateTime D(int year, int month, int day)
		{
			return new DateTime(year, month, day);
		}

		/// <summary>
		/// Passes the start date twice, defaults the debit day to the start's day as a byte and the
		/// investment to 5, and saves without a transaction. A null ecsID creates a plan, an
		/// existing ID edits it, and the plan ID is returned either way.
		/// </summary>
		internal static int Save(TestDatabase db, object ecsID, char freq, DateTime start, DateTime expiry, object cease = null, object day = null, int category = 1, object inveID = null, int bank = 7)
		{
			return new WMCommonFunctionsAccessDAL(db.DataLib).SaveECSPlan(ecsID, "Plan", bank, 'E', 1000, freq, start, expiry, cease, start, day ?? (byte)start.Day, category, inveID ?? 5, true, 1, null);
		}

		internal static int BasePlan(TestDatabase db)
		{
			// The schedule runs from 1 Jan to 1 Dec inclusive, giving 12 debits, the count several
			// tests compare with.
			return Save(db, null, 'M', D(2024, 1, 1), D(2024, 12, 1));
		}

		internal static DateTime[] Dues(TestDatabase db, int ecsID, string column = "DueDate")
		{
			// Rows are ordered by DueDate even when another column is read, so the DueDate and
			// PropDate lists line up row for row.
			return db.Table("SELECT " + column + " FROM UWECSDeta WHERE ECSID = ? ORDER BY DueDate", ecsID).Rows.Cast<DataRow>().Select(r => (DateTime)r[0]).ToArray();
		}

		internal static void Settle(TestDatabase db, int ecsID, DateTime due)
		{
			// Matches by due date, so it marks a single debit; a date the schedule lacks changes
			// nothing.
			db.Execute("UPDATE UWECSDeta SET ECSStat = ? WHERE ECSID = ? AND DueDate = ?", "S", ecsID, due);
		}

		[Fact]
		public void SaveECSPlan_NewPlanSavesPlanAndPendingSchedule()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Quarterly from 5 Feb 2024 to 5 Feb 2025 on day 5 gives DebiMont 2,5,8,11 and
				// five debits, both ends included.
				int id = Save(db, null, 'Q', D(2024, 2, 5), D(2025, 2, 5), null, (byte)5);

				// Category 1 stores the investment ID as PoliKey and leaves SIPID null; with no
				// cease date, ECSCeasDate stays null.
				DataRow plan = db.Table("SELECT * FROM UWECSMast").Rows[0];
				Assert.Equal(id, plan["ECSID"]);
				Assert.Equal("2,5,8,11", plan["DebiMont"]);
				Assert.Equal(5, plan["PoliKey"]);
				Assert.Equal(DBNull.Value, plan["SIPID"]);
				Assert.Equal(DBNull.Value, plan["ECSCeasDate"]);
				Assert.Equal(true, plan["AutoPost"]);
				Assert.Equal(new[] { D(2024, 2, 5), D(2024, 5, 5), D(2024, 8, 5), D(2024, 11, 5), D(2025, 2, 5) }, Dues(db, id));
				// Each proposed date starts equal to its due date, and all five debits are
				// pending.
				Assert.Equal(Dues(db, id), Dues(db, id, "PropDate"));
				Assert.Equal(5, db.Scalar("SELECT Count(*) FROM UWECSDeta WHERE ECSStat = ?", "P"));
			}
		}

		[Theory]
		// A debit day other than the start's moves the first debit at least one period on.
		[InlineData('M', 20, 5, null, 3, 5, 10)]
		[InlineData('M', 20, 25, null, 2, 25, 11)]
		// A cease date before the expiry date ends the schedule.
		[InlineData('M', 1, 1, 4, 1, 1, 4)]
		[InlineData('W', 1, 3, 2, 1, 8, 4)]
		public void SaveECSPlan_NewScheduleStartsOnDebitDayAndEndsAtCeaseOrExpiry(char freq, int startDay, int debitDay, object ceaseMonth, int firstMonth, int firstDay, int count)
		{
			using (TestDatabase db = new TestDatabase())
			{
				// ceaseMonth is an object so the inline data can pass null.
				object cease = ceaseMonth == null ? null : (object)D(2024, (int)ceaseMonth, 1);
				int id = Save(db, null, freq, D(2024, 1, startDay), D(2024, 12, 31), cease, (byte)debitDay);

				// Traced: a start on 20 Jan with day 5 skips 5 Feb and begins on 5 Mar, giving Mar
				// to Dec, 10 debits; day 25 begins on 25 Feb, 11 debits. A cease date of 1 Apr
				// keeps Jan to Apr. Weekly with day 3 begins on 8 Jan, and a cease date of 1 Feb
				// keeps 8, 15, 22 and 29 Jan.
				DateTime[] dues = Dues(db, id);
				Assert.Equal(D(2024, firstMonth, firstDay), dues[0]);
				Assert.Equal(count, dues.Length);
			}
		}

		[Fact]
		public void SaveECSPlan_MutualFundPlanLinksSIPAndSetsItsBankAccount()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWMFSIP (FoliID, BankAccoID) VALUES (?, ?)", 1, 3);

				// Category 2 treats investment ID 1 as a SIPID: the plan links to that SIP, its
				// PoliKey stays null, and the SIP's bank account moves from 3 to the plan's bank,
				// 9.
				int id = Save(db, null, 'M', D(2024, 1, 1), D(2024, 3, 1), null, null, 2, 1, 9);

				Assert.Equal(9, db.Scalar("SELECT BankAccoID FROM UWMFSIP WHERE SIPID = ?", 1));
				Assert.Equal(1, db.Scalar("SELECT SIPID FROM UWECSMast WHERE ECSID = ?", id));
				Assert.Equal(DBNull.Value, db.Scalar("SELECT PoliKey FROM UWECSMast WHERE ECSID = ?", id));
				Assert.Equal(3, Dues(db, id).Length);
			}
		}

		[Fact]
		public void SaveECSPlan_RefusesDebitDayOver28AndSavesNothing()
		{
			using (TestDatabase db = new TestDatabase())
			{
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				// There is no plan 0; the row read here serves to try the DataRow overload with
				// day 29.
				DataRow row = dal.GetECSMasterRow(0);
				row["DebiDay"] = 29;

				Exception error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => Save(db, null, 'M', D(2024, 1, 1), D(2024, 12, 1), null, (byte)29));
				Assert.StartsWith("InvalidECSDay: ", error.Message);
				Assert.StartsWith("InvalidECSDay: ", Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => dal.SaveECSPlan(row)).Message);
				// Both overloads refuse with an InvalidECSDay message before writing, leaving
				// UWECSMast empty.
				Assert.Equal(0, db.Scalar("SELECT Count(*) FROM UWECSMast"));
			}
		}

		[Theory]
		// No cease date: an earlier expiry trims, a later one extends from the last debit, an equal one keeps.
		[InlineData(0, 6, 0, 6, 6)]
		[InlineData(0, 15, 0, 15, 15)]
		[InlineData(0, 12, 0, 12, 12)]
		// A new cease date trims after it; a later cease date extends up to it.
		[InlineData(0, 12, 4, 4, 4)]
		[InlineData(4, 12, 7, 7, 7)]
		public void SaveECSPlan_EditTrimsOrExtendsSchedule(int oldCease, int expiry, int cease, int count, int lastMonth)
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				// A nonzero oldCease first saves the plan with an earlier cease date, trimming it,
				// so the next save has to extend from there.
				if (oldCease > 0)
					Save(db, id, 'M', D(2024, 1, 1), D(2024, 12, 1), D(2024, oldCease, 1));
				// Settling 1 Jan gives the plan a taken debit that none of these edits reaches.
				Settle(db, id, D(2024, 1, 1));

				// Expiry and cease are counted in months after Dec 2023. Expiry 6 is 1 Jun 2024,
				// giving 6 debits, and expiry 15 is 1 Mar 2025, giving 15. Cease 4 is 1 Apr,
				// giving 4 debits. Cease 7 after an old cease of 4 grows the 4 debits back to 7.
				Assert.Equal(id, Save(db, id, 'M', D(2024, 1, 1), D(2023, 12, 1).AddMonths(expiry), cease > 0 ? (object)D(2024, cease, 1) : null));

				DateTime[] dues = Dues(db, id);
				Assert.Equal(count, dues.Length);
				Assert.Equal(D(2023, 12, 1).AddMonths(lastMonth), dues.Last());
				// No due date appears twice, so extending adds only dates past the last debit.
				Assert.Equal(count, dues.Distinct().Count());
			}
		}

		[Theory]
		[InlineData(6, 0, "ECSTransaction: ")]
		[InlineData(12, 6, "ECSCease: ")]
		public void SaveECSPlan_EditRefusesToTrimPastTakenDebitAndUndoesUpdate(int expiry, int cease, string error)
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				// A debit taken on 1 Aug blocks both an expiry of 1 Jun and a cease date of 1 Jun,
				// and each raises its own error.
				Settle(db, id, D(2024, 8, 1));

				Exception thrown = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => Save(db, id, 'M', D(2024, 1, 1), D(2024, expiry, 1), cease > 0 ? (object)D(2024, cease, 1) : null));

				Assert.StartsWith(error, thrown.Message);
				// The plan row keeps its old expiry and null cease date, and all 12 debits remain,
				// so the update is undone when the schedule check fails.
				Assert.Equal(D(2024, 12, 1), db.Scalar("SELECT ECSExpiDate FROM UWECSMast"));
				Assert.Equal(DBNull.Value, db.Scalar("SELECT ECSCeasDate FROM UWECSMast"));
				Assert.Equal(12, Dues(db, id).Length);
			}
		}

		[Fact]
		public void SaveECSPlan_FrequencyChangeRebuildsAfterLastTakenDebit()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				Settle(db, id, D(2024, 1, 1));
				Settle(db, id, D(2024, 2, 1));

				// Changing to quarterly keeps the taken 1 Jan and 1 Feb debits and rebuilds from
				// the last of them: 1 May, 1 Aug and 1 Nov, since 1 Feb 2025 would pass the
				// expiry.
				Save(db, id, 'Q', D(2024, 1, 1), D(2024, 12, 1));

				Assert.Equal(new[] { D(2024, 1, 1), D(2024, 2, 1), D(2024, 5, 1), D(2024, 8, 1), D(2024, 11, 1) }, Dues(db, id));
				Assert.Equal("Q", db.Scalar("SELECT ECSFreq FROM UWECSMast"));
				// DebiMont follows the plan's start month, giving 1,4,7,10, not the rebuilt
				// months.
				Assert.Equal("1,4,7,10", db.Scalar("SELECT DebiMont FROM UWECSMast"));
			}
		}

		[Fact]
		public void SaveECSPlan_FrequencyChangeWithNoTakenDebitRebuildsFromStart()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);

				Save(db, id, 'H', D(2024, 1, 1), D(2024, 12, 1));

				// With nothing taken, half-yearly rebuilds from 1 Jan, giving 1 Jan and 1 Jul,
				// since 1 Jan 2025 lies past the expiry.
				Assert.Equal(new[] { D(2024, 1, 1), D(2024, 7, 1) }, Dues(db, id));
			}
		}

		[Fact]
		public void SaveECSPlanRow_InsertsWritesIDBackThenUpdates()
		{
			using (TestDatabase db = new TestDatabase())
			{
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				DataRow row = dal.GetECSMasterRow(DBNull.Value);
				row["ECSDesc"] = "Row plan";
				row["BankAccoID"] = 7;
				row["EcsType"] = "E";
				row["Amount"] = 500.0;
				row["ECSFreq"] = "Y";
				row["ECSStarDate"] = D(2024, 3, 10);
				row["ECSExpiDate"] = D(2026, 3, 10);
				row["DebiDay"] = 10;
				row["ECSCate"] = 4;
				row["InveID"] = 8;
				row["AutoPost"] = false;
				row["ModiBy"] = 1;

				// The DataRow save writes the new ECSID back into the row, so saving it again
				// updates that plan instead of inserting another.
				int id = dal.SaveECSPlan(row);
				row["Amount"] = 750.0;
				Assert.Equal(id, dal.SaveECSPlan(row, null));

				Assert.Equal(id, Convert.ToInt32(row["ECSID"]));
				DataRow saved = db.Table("SELECT * FROM UWECSMast").Rows[0];
				Assert.Equal(750.0, saved["Amount"]);
				// A yearly plan starting in March gets DebiMont 3, category 4 puts InveID into
				// FIInveID, and this overload schedules no debits.
				Assert.Equal("3", saved["DebiMont"]);
				Assert.Equal(8, saved["FIInveID"]);
				Assert.Equal(D(2026, 3, 10), saved["ECSExpiDate"]);
				Assert.Empty(Dues(db, id));
			}
		}

		[Fact]
		public void GetECSMasterRow_ReadsPlanOrGivesNewRow()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				DataRow row = dal.GetECSMasterRow(id);
				DataRow empty = dal.GetECSMasterRow(null, null);

				Assert.Equal("M", row["ECSFreq"]);
				Assert.Equal(D(2024, 12, 1), row["ECSExpiDate"]);
				Assert.Equal(DataRowState.Detached, empty.RowState);
				Assert.Equal(DBNull.Value, empty["ECSID"]);
			}
		}

		[Fact]
		public void SaveECSDebitEntries_InsertsPendingRows()
		{
			using (TestDatabase db = new TestDatabase())
			{
				DataTable table = new DataTable();
				table.Columns.Add("ECSDueDate", typeof(DateTime));
				table.Columns.Add("ECSPropDate", typeof(DateTime));
				table.Rows.Add(D(2024, 5, 3), D(2024, 5, 1));
				table.Rows.Add(D(2024, 6, 3), D(2024, 6, 1));

				// ECSDueDate and ECSPropDate map to DueDate and PropDate, and each new row is
				// pending; ECS 4 has no plan row, and none is needed.
				Assert.True(new WMCommonFunctionsAccessDAL(db.DataLib).SaveECSDebitEntries(4, table.Select(), null));

				Assert.Equal(new[] { D(2024, 5, 3), D(2024, 6, 3) }, Dues(db, 4));
				Assert.Equal(new[] { D(2024, 5, 1), D(2024, 6, 1) }, Dues(db, 4, "PropDate"));
				Assert.Equal(2, db.Scalar("SELECT Count(*) FROM UWECSDeta WHERE ECSStat = ?", "P"));
			}
		}

		[Fact]
		public void UpdateECSTransactionStatus_ByDebitRowAndByProposedDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				int first = (int)db.Scalar("SELECT Min(ECSDetaID) FROM UWECSDeta");

				dal.UpdateECSTransactionStatus(first, 'S');
				// The date carries 15:00, yet the 1 Mar debit is still matched, so the time of day
				// is ignored; 10 of the 12 debits stay pending.
				dal.UpdateECSTransactionStatus(id, D(2024, 3, 1).AddHours(15), 'B', null);

				Assert.Equal("S", db.Scalar("SELECT ECSStat FROM UWECSDeta WHERE ECSDetaID = ?", first));
				Assert.Equal("B", db.Scalar("SELECT ECSStat FROM UWECSDeta WHERE PropDate = ?", D(2024, 3, 1)));
				Assert.Equal(10, db.Scalar("SELECT Count(*) FROM UWECSDeta WHERE ECSStat = ?", "P"));
			}
		}

		[Fact]
		public void GetECSTransactionsCount_CountsDebitsTakenAfterDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				Settle(db, id, D(2024, 3, 1));
				Settle(db, id, D(2024, 6, 1));

				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				// Only debits taken strictly after the date count: after 1 Feb gives 2, after 1
				// Mar gives only the 1 Jun one, and after 1 Jun gives none.
				Assert.Equal(2, dal.GetECSTransactionsCount(id, D(2024, 2, 1)));
				Assert.Equal(1, dal.GetECSTransactionsCount(id, D(2024, 3, 1), null));
				Assert.Equal(0, dal.GetECSTransactionsCount(id, D(2024, 6, 1)));
			}
		}

		[Fact]
		public void DeleteECS_UnlinksSIPAndDeletesScheduleAndPlan()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWMFSIP (FoliID, BankAccoID, PaymMode) VALUES (?, ?, ?)", 1, 3, 2);
				int id = Save(db, null, 'M', D(2024, 1, 1), D(2024, 3, 1), null, null, 2, 1);
				int other = BasePlan(db);
				// Pointing the SIP at the plan lets the check confirm that DeleteECS nulls its
				// ECSID, BankAccoID and PaymMode together.
				db.Execute("UPDATE UWMFSIP SET ECSID = ?", id);

				Assert.True(new WMCommonFunctionsAccessDAL(db.DataLib).DeleteECS(id));

				DataRow sip = db.Table("SELECT ECSID, BankAccoID, PaymMode FROM UWMFSIP").Rows[0];
				Assert.All(sip.ItemArray, v => Assert.Equal(DBNull.Value, v));
				// The other plan and its 12 debits are untouched.
				Assert.Equal(other, db.Scalar("SELECT ECSID FROM UWECSMast"));
				Assert.Empty(Dues(db, id));
				Assert.Equal(12, Dues(db, other).Length);
			}
		}

		[Fact]
		public void DeleteECS_InCallersTransactionIsUndoneByRollback()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				db.Execute("INSERT INTO UWLIPolicy (PoliKey, ECSID, FirsPremECSDate) VALUES (?, ?, ?)", 5, id, D(2024, 1, 1));

				// The transaction runs on a connection from GetConnection; after the rollback, the
				// plan, its 12 debits and the policy's ECSID link all read as before.
				using (IDbTransaction transaction = db.DataLib.GetConnection().BeginTransaction())
				{
					Assert.True(new WMCommonFunctionsAccessDAL(db.DataLib).DeleteECS(id, transaction));
					transaction.Rollback();
				}

				Assert.Equal(12, Dues(db, id).Length);
				Assert.Equal(id, db.Scalar("SELECT ECSID FROM UWLIPolicy"));
				Assert.Equal(1, db.Scalar("SELECT Count(*) FROM UWECSMast"));
			}
		}

		[Fact]
		public void DeleteECSDebitTransaction_DeletesDebitsDueAfterDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);

				// Debits due after 1 Mar are deleted, and 1 Mar itself stays.
				Assert.True(new WMCommonFunctionsAccessDAL(db.DataLib).DeleteECSDebitTransaction(id, D(2024, 3, 1), null));

				Assert.Equal(new[] { D(2024, 1, 1), D(2024, 2, 1), D(2024, 3, 1) }, Dues(db, id));
			}
		}

		[Fact]
		public void GetLastECSTransactionDetails_GivesLastTakenDebitOrNull()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);
				// With nothing settled there is no row; afterwards the latest settled debit, 1
				// Apr, is returned rather than the last scheduled one.
				Assert.Null(dal.GetLastECSTransactionDetails(id, null));
				Settle(db, id, D(2024, 2, 1));
				Settle(db, id, D(2024, 4, 1));

				DataRow last = dal.GetLastECSTransactionDetails(id, null);

				Assert.Equal(D(2024, 4, 1), last["DueDate"]);
				Assert.Equal(D(2024, 4, 1), last["PropDate"]);
			}
		}

		[Fact]
		public void GetECSLastDebitRow_GivesLastScheduledDebit()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				Assert.Equal(D(2024, 12, 1), dal.GetECSLastDebitRow(id)["DueDate"]);
				// The plan's last scheduled debit is 1 Dec, and an ID with no plan gives null.
				Assert.Null(dal.GetECSLastDebitRow(id + 1, null));
			}
		}

		[Fact]
		public void UpdateECSCeaseDate_SetsCeaseDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = BasePlan(db);

				Assert.True(new WMCommonFunctionsAccessDAL(db.DataLib).UpdateECSCeaseDate(id, D(2024, 5, 31), null));

				Assert.Equal(D(2024, 5, 31), db.Scalar("SELECT ECSCeasDate FROM UWECSMast"));
			}
		}

		[Fact]
		public void GetECSIDAndGetECSListForPlan_FindPlansOfInvestment()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int policyPlan = BasePlan(db);
				int fiPlan = Save(db, null, 'M', D(2024, 1, 1), D(2024, 2, 1), null, null, 4, 5);
				int second = Save(db, null, 'M', D(2024, 1, 1), D(2024, 2, 1), null, null, 4, 5);
				int fundPlan = Save(db, null, 'M', D(2024, 1, 1), D(2024, 2, 1), null, null, 2, 6);
				WMCommonFunctionsAccessDAL dal = new WMCommonFunctionsAccessDAL(db.DataLib);

				// Category.Insurance, FixedIncome and MutualFund find the plans saved under
				// categories 1, 4 and 2. With two fixed-income plans GetECSID returns the first,
				// and no match gives 0.
				Assert.Equal(policyPlan, dal.GetECSID(Category.Insurance, 5, null));
				Assert.Equal(fiPlan, dal.GetECSID(Category.FixedIncome, 5, null));
				Assert.Equal(fundPlan, dal.GetECSID(Category.MutualFund, 6, null));
				Assert.Equal(0, dal.GetECSID(Category.Insurance, 6, null));
				// GetECSListForPlan takes the category as a number and lists both fixed-income
				// plans, first one first; category 2 has no plan for investment 5, so the table is
				// empty.
				Assert.Equal(new[] { fiPlan, second }, dal.GetECSListForPlan(4, 5, null).Rows.Cast<DataRow>().Select(r => (int)r["ECSID"]));
				Assert.Empty(dal.GetECSListForPlan(2, 5, null).Rows);
			}
		}
	}
}
