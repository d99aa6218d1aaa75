/*
 * Checks MFCommonLibAccessDAL against fresh TestDatabase files. The internal static helpers insert
 * fixture rows directly, so other test classes can reuse them. Setup builds the shared fund,
 * account and folio before creating the DAL. Tran, Sip and Ecs add transactions, plans and pending
 * debits. Each helper returns the new id through Last. Tests then call the DAL and read the tables
 * back, with some saves and deletes run in a caller-owned transaction that is committed or rolled
 * back.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// Mutual fund jobs of MFCommonLibAccessDAL: transactions, NAVs, folios, imports and deletes.
	/// Fixture: AMC 1, fund 10 (DateCons 1, ConsNAVOf 2), account 1, folio 1 in fund 10 with bank
	/// account 7. SIP posting tests are in SIPTests.
	/// </summary>
	public class MFCommonLibTests
	{
		internal static readonly DateTime Mar1 = new DateTime(2024, 3, 1);

		/// <summary>
		/// In a fresh database the account and folio get id 1; dateCons becomes fund 10's DateCons,
		/// and the DAL is created only after the fixture rows exist.
		/// </summary>
		internal static MFCommonLibAccessDAL Setup(TestDatabase db, byte dateCons = 1)
		{
			db.Execute("INSERT INTO SWMFAMCMast (AMCID, AMCShorName) VALUES (?, ?)", 1, "ABC");
			db.Execute("INSERT INTO SWMFFundMast (FundID, AMCID, FundShorName, ConsNAVOf, DateCons) VALUES (?, ?, ?, ?, ?)", 10, 1, "Growth", 2, dateCons);
			db.Execute("INSERT INTO UWAccoMast (AccoName) VALUES (?)", "Anil");
			Folio(db, 10, 7);
			return new MFCommonLibAccessDAL(db.DataLib);
		}

		/// <summary>
		/// Every folio belongs to account 1; null leaves it without a bank account.
		/// </summary>
		internal static int Folio(TestDatabase db, int fundID, object bankAccoID)
		{
			db.Execute("INSERT INTO UWMFFolio (AccoID, FundID, FoliNumb, BankAccoID) VALUES (?, ?, ?, ?)", 1, fundID, "F", bankAccoID);
			return Last(db, "FoliID", "UWMFFolio");
		}

		/// <summary>
		/// Units and CBUnits are stored as given, so each test writes the running closing balance
		/// itself; type 3 and amount 1000 are fixed.
		/// </summary>
		internal static int Tran(TestDatabase db, DateTime date, double units, double cbUnits, int folioID = 1, object sipID = null, object propDate = null)
		{
			db.Execute("INSERT INTO UWMFTransaction (FoliID, TranDate, TranTypeID, Amount, Units, CBUnits, SystematicID, PropDate) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
				folioID, date, 3, 1000, units, cbUnits, sipID, propDate);
			return Last(db, "TranID", "UWMFTransaction");
		}

		internal static int Sip(TestDatabase db, DateTime start, DateTime end, string frequency, object sipDay, int folioID = 1)
		{
			db.Execute("INSERT INTO UWMFSIP (FoliID, StarDate, EndDate, Frequency, SIPDay, Amount, EntrLoad, ModiBy) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
				folioID, start, end, frequency, sipDay, 1000, 2.5, 9);
			return Last(db, "SIPID", "UWMFSIP");
		}

		/// <summary>An ECS plan of the SIP (category 2) with pending debits on the dates.</summary>
		internal static int Ecs(TestDatabase db, int sipID, params DateTime[] debits)
		{
			db.Execute("INSERT INTO UWECSMast (ECSCate, InveID, SIPID) VALUES (?, ?, ?)", 2, sipID, sipID);
			int ecsID = Last(db, "ECSID", "UWECSMast");
			db.Execute("UPDATE UWMFSIP SET ECSID = ? WHERE SIPID = ?", ecsID, sipID);
			foreach (DateTime debit in debits)
				db.Execute("INSERT INTO UWECSDeta (ECSID, DueDate, PropDate, ECSStat) VALUES (?, ?, ?, ?)", ecsID, debit, debit, "P");
			return ecsID;
		}

		/// <summary>
		/// Relies on ids growing with each insert, as every helper above assumes.
		/// </summary>
		internal static int Last(TestDatabase db, string column, string table)
		{
			return Convert.ToInt32(db.Scalar("SELECT Max(" + column + ") FROM " + table));
		}

		[Fact]
		public void GetSIPDue_ReturnsPendingDebitsOfSIPsDueUpToToday()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int sipID = Sip(db, new DateTime(2024, 1, 5), new DateTime(2030, 1, 5), "M", 5);
				int ecsID = Ecs(db, sipID, new DateTime(2024, 1, 5), new DateTime(2024, 2, 5), DateTime.Today.AddDays(3));
				// The 5 Feb debit is settled and the third falls three days after today, so only 5
				// Jan is left due.
				db.Execute("UPDATE UWECSDeta SET ECSStat = ? WHERE DueDate = ?", "S", new DateTime(2024, 2, 5));

				DataTable due = dal.GetSIPDue();

				Assert.Equal(new DateTime(2024, 1, 5), Assert.Single(due.Rows.Cast<DataRow>())["DueDate"]);
				Assert.Equal(sipID, Convert.ToInt32(due.Rows[0]["SIPID"]));
				Assert.Equal(ecsID, Convert.ToInt32(due.Rows[0]["ECSID"]));
			}
		}

		[Fact]
		public void SaveTransaction_InsertsNewRowAndUpdatesSavedRow()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				DataRow row = dal.GetMFTransactionRow(0);
				row["FoliID"] = 1; row["TranDate"] = Mar1; row["TranTypeID"] = 1; row["Amount"] = 500.0;
				row["Units"] = 50.0; row["CBUnits"] = 50.0; row["ShorRema"] = "first"; row["IsInward"] = true;

				Assert.True(dal.SaveTransaction(row));
				int tranID = Last(db, "TranID", "UWMFTransaction");
				row = dal.GetMFTransactionRow(tranID);
				Assert.Equal("first", row["ShorRema"]);
				Assert.Equal(Mar1, row["TranDate"]);

				row["Amount"] = 600.0;
				Assert.True(dal.SaveTransaction(row, null));
				Assert.Equal(600.0, Convert.ToDouble(db.Scalar("SELECT Amount FROM UWMFTransaction WHERE TranID = ?", tranID)));
				Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWMFTransaction")));
				// The inward row is saved without a bank account even though folio 1 has account
				// 7. The update with a null transaction changed the amount without adding a row.
				Assert.Equal(DBNull.Value, db.Scalar("SELECT BankAccoID FROM UWMFTransaction"));
			}
		}

		[Theory]
		[InlineData(7, 7)]
		[InlineData(null, null)]
		public void SaveTransaction_OutwardRowTakesFolioBankAccount(object folioBank, object savedBank)
		{
			using (TestDatabase db = new TestDatabase())
			{
				Setup(db);
				int folioID = Folio(db, 10, folioBank);
				db.Execute("INSERT INTO SWMFTranType (TranTypeID, IsInward) VALUES (?, ?)", 4, false);
				int tranID = Tran(db, Mar1, -10, 0, folioID);
				// Type 4 is registered as not inward, and bank account 3 is written straight onto
				// the row so the save has a value to replace.
				db.Execute("UPDATE UWMFTransaction SET TranTypeID = ?, BankAccoID = ?", 4, 3);
				MFCommonLibAccessDAL dal = new MFCommonLibAccessDAL(db.DataLib);
				DataRow row = dal.GetMFTransactionRow(tranID);

				Assert.False((bool)row["IsInward"]);
				dal.SaveTransaction(row, false);

				object bank = db.Scalar("SELECT BankAccoID FROM UWMFTransaction");
				// An outward row takes its folio's bank account: 7 when the folio has one, and
				// empty, replacing the 3, when it has none.
				Assert.Equal(savedBank, bank == DBNull.Value ? null : (object)Convert.ToInt32(bank));
			}
		}

		[Fact]
		public void SaveTransaction_UpdateProceedingAddsUnitsToLaterTransactionsOnly()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int earlier = Tran(db, Mar1, 10, 10);
				int later = Tran(db, Mar1.AddDays(9), 5, 15);
				DataRow row = dal.GetMFTransactionRow(0);
				row["FoliID"] = 1; row["TranDate"] = Mar1.AddDays(4); row["TranTypeID"] = 3; row["Units"] = 20.0; row["CBUnits"] = 30.0;

				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					dal.SaveTransaction(row, true, transaction);
					transaction.Commit();
				}

				Assert.Equal(10.0, Convert.ToDouble(db.Scalar("SELECT CBUnits FROM UWMFTransaction WHERE TranID = ?", earlier)));
				// The new 5 Mar row of 20 units, saved with true in a committed transaction, adds
				// 20 to the later 10 Mar row's balance (15 to 35). The earlier 1 Mar row stays at
				// 10.
				Assert.Equal(35.0, Convert.ToDouble(db.Scalar("SELECT CBUnits FROM UWMFTransaction WHERE TranID = ?", later)));
			}
		}

		[Fact]
		public void GetMFTransactionRow_ZeroGivesEmptyRowOfTheTransactionColumns()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				Tran(db, Mar1, 10, 10);

				DataRow row = dal.GetMFTransactionRow(0);

				Assert.Equal(DataRowState.Detached, row.RowState);
				Assert.Equal(DBNull.Value, row["TranID"]);
				// The empty row already has the AgentId and IsInward columns, and id 1 with a null
				// transaction loads the saved balance.
				Assert.True(row.Table.Columns.Contains("AgentId") && row.Table.Columns.Contains("IsInward"));
				Assert.Equal(10.0, Convert.ToDouble(dal.GetMFTransactionRow(1, null)["CBUnits"]));
			}
		}

		[Fact]
		public void CheckMFTransactionUnique_FalseWhenTypeAlreadyOnThatDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				Tran(db, Mar1, 10, 10);

				// Folio 1 type 3 clashes on 1 Mar but not on 2 Mar, and type 2 does not clash on 1
				// Mar.
				Assert.False(dal.CheckMFTransactionUnique(1, 3, Mar1));
				Assert.True(dal.CheckMFTransactionUnique(1, 3, Mar1.AddDays(1)));
				Assert.True(dal.CheckMFTransactionUnique(1, 2, Mar1, null));
			}
		}

		[Fact]
		public void CheckSIPTransactionUnique_MatchesSavedInstalmentOfThePlan()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				// Instalment of plan 5 dated 4 Mar with proposed date 2 Mar.
				int saved = Tran(db, Mar1.AddDays(3), 100, 100, 1, 5, Mar1.AddDays(1));
				DataRow row = dal.GetMFTransactionRow(0);
				row["FoliID"] = 1; row["TranTypeID"] = 3; row["Amount"] = 1000.0; row["TranDate"] = Mar1.AddDays(3);

				// With no plan the row never clashes. With plan 5 it clashes when the proposed
				// date is unset or equal to the saved one, and not when it differs. Setting TranID
				// to the saved row's id stops it clashing with itself.
				Assert.True(dal.CheckSIPTransactionUnique(row));
				row["SystematicID"] = 5;
				Assert.False(dal.CheckSIPTransactionUnique(row));
				row["PropDate"] = Mar1.AddDays(2);
				Assert.True(dal.CheckSIPTransactionUnique(row, null));
				row["PropDate"] = Mar1.AddDays(1);
				Assert.False(dal.CheckSIPTransactionUnique(row));
				row["TranID"] = saved;
				Assert.True(dal.CheckSIPTransactionUnique(row));
			}
		}

		[Fact]
		public void GetConsiderNAVOfAndDateConsiderationFlag_ReadTheFund()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db, 2);

				// Setup gave fund 10 ConsNAVOf 2 and here DateCons 2; an unknown fund reads as 0.
				Assert.Equal(2, dal.GetConsiderNAVOf(10));
				Assert.Equal(2, dal.GetDateConsiderationFlag(10, null));
				Assert.Equal(0, dal.GetDateConsiderationFlag(99, null));
			}
		}

		[Fact]
		public void NAVs_OfDateFirstOnOrAfterAndRange()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				// NAVs 11, 14 and 18 on 1, 4 and 8 Mar.
				foreach (int day in new[] { 1, 4, 8 })
					db.Execute("INSERT INTO SWMFNAV (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 10, Mar1.AddDays(day - 1), 10.0 + day);

				// GetNAV needs the exact date, so 2 Mar gives 0. GetNAVDataRow takes the first NAV
				// on or after the date: 2 Mar gives the 4 Mar row, and 9 Mar, past the last, gives
				// null. The range includes both ends.
				Assert.Equal(14.0, dal.GetNAV(10, Mar1.AddDays(3)));
				Assert.Equal(0.0, dal.GetNAV(10, Mar1.AddDays(1)));
				Assert.Equal(Mar1.AddDays(3), dal.GetNAVDataRow(Mar1.AddDays(1), 10)["NAVDate"]);
				Assert.Equal(14.0, Convert.ToDouble(dal.GetNAVDataRow(Mar1.AddDays(3), 10, null)["NAV"]));
				Assert.Null(dal.GetNAVDataRow(Mar1.AddDays(8), 10));
				DataTable navs = dal.GetNAVsOfFund(10, Mar1, Mar1.AddDays(3));
				Assert.Equal(new[] { 11.0, 14.0 }, navs.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["NAV"])));
			}
		}

		[Fact]
		public void Balances_PreviousUptoAllAndUpdate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				// Folio 1 holds 100, then 150, then 120 units; the 7 units go to a new folio that
				// no check may count.
				Tran(db, Mar1, 100, 100);
				int second = Tran(db, Mar1.AddDays(4), 50, 150);
				Tran(db, Mar1.AddDays(9), -30, 120);
				Tran(db, Mar1, 7, 7, Folio(db, 10, null));

				// The balance is the latest on or before the date: 0 before any, 100 on 4 Mar, 150
				// on 5 Mar itself; GetTransactionsUpto also counts that day.
				Assert.Equal(0.0, dal.GetPreviousCBUnits(1, Mar1.AddDays(-1)));
				Assert.Equal(100.0, dal.GetPreviousCBUnits(1, Mar1.AddDays(3)));
				Assert.Equal(150.0, dal.GetPreviousCBUnits(1, Mar1.AddDays(4), null));
				Assert.Equal(2, dal.GetTransactionsUpto(1, Mar1.AddDays(4)).Rows.Count);
				DataTable all = dal.GetAllTransactionsOfFolio(1);
				Assert.Equal(new[] { 100.0, 150.0, 120.0 }, all.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["CBUnits"])));

				// Under de-DE the decimal separator is a comma, and 149.5 must still be stored as
				// 149.5; the lambda returns true only because InCulture takes a function.
				StocksTests.InCulture("de-DE", () => { dal.UpdateCBUnitOfTransaction(second, 149.5); return true; });
				Assert.Equal(149.5, Convert.ToDouble(db.Scalar("SELECT CBUnits FROM UWMFTransaction WHERE TranID = ?", second)));
			}
		}

		[Fact]
		public void TransferNAVToWMagicDB_InsertsInvestedFundsAndUpdatesHeldRows()
		{
			using (TestDatabase db = new TestDatabase())
			using (TestDatabase source = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				Folio(db, 30, null);
				// The target has folios in funds 10 and 30 and an old NAV of 9 for fund 10 on 4
				// Mar; the source file has NAVs of funds 10, 20 and 30.
				db.Execute("INSERT INTO SWMFNAV (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 10, Mar1.AddDays(3), 9);
				foreach (object[] nav in new[] { new object[] { 10, 1, 11.0 }, new object[] { 10, 4, 12.0 }, new object[] { 20, 1, 30.0 }, new object[] { 30, 1, 40.0 } })
					source.Execute("INSERT INTO SWMFNAV (FundID, NAVDate, NAV, UpdaActi) VALUES (?, ?, ?, ?)", nav[0], Mar1.AddDays((int)nav[1] - 1), nav[2], "A");

				// With fund 10 the 4 Mar NAV is updated to 12 and 1 Mar inserted, while fund 30 is
				// left alone.
				Assert.True(dal.TransferNAVToWMagicDB(source.FilePath, 10));
				Assert.Equal(12.0, dal.GetNAV(10, Mar1.AddDays(3)));
				Assert.Equal(11.0, dal.GetNAV(10, Mar1));
				Assert.Equal(0.0, dal.GetNAV(30, Mar1));

				// With 0 the held fund 30 gets 40, but fund 20, held by no folio, gets nothing,
				// leaving three NAV rows.
				dal.TransferNAVToWMagicDB(source.FilePath, 0);
				Assert.Equal(40.0, dal.GetNAV(30, Mar1));
				Assert.Equal(0.0, dal.GetNAV(20, Mar1));
				Assert.Equal(3L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM SWMFNAV")));
			}
		}

		[Fact]
		public void TransferDIVIToWMagicDB_InsertsMissingRecordDatesAndUpdatesHeldOnes()
		{
			using (TestDatabase db = new TestDatabase())
			using (TestDatabase source = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				db.Execute("INSERT INTO UWMFDIVIMast (FundID, RecoDate, DIVIRate) VALUES (?, ?, ?)", 10, Mar1, 1);
				source.Execute("INSERT INTO UWMFDIVIMast (FundID, RecoDate, DIVIRate) VALUES (?, ?, ?)", 10, Mar1, 2);
				source.Execute("INSERT INTO UWMFDIVIMast (FundID, RecoDate, DIVIRate) VALUES (?, ?, ?)", 10, Mar1.AddDays(7), 3);
				source.Execute("INSERT INTO UWMFDIVIMast (FundID, RecoDate, DIVIRate) VALUES (?, ?, ?)", 20, Mar1, 4);

				// Fund 10's 1 Mar rate is updated from 1 to 2 and 8 Mar inserted; fund 20, held by
				// no folio, is not copied.
				Assert.True(dal.TransferDIVIToWMagicDB(source.FilePath, 0));

				DataTable rows = db.Table("SELECT FundID, DIVIRate FROM UWMFDIVIMast ORDER BY RecoDate");
				Assert.Equal(new[] { 2.0, 3.0 }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["DIVIRate"])));
			}
		}

		[Fact]
		public void Transfers_RefuseAPathWithAClosingBracket()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);

				// A path with a closing bracket makes both transfers throw ArgumentException.
				Assert.Throws<ArgumentException>(() => dal.TransferNAVToWMagicDB("/tmp/a].mdb", 0));
				Assert.Throws<ArgumentException>(() => dal.TransferDIVIToWMagicDB("/tmp/a].mdb", 0));
			}
		}

		[Fact]
		public void Folios_DistinctOfFundOfAccountAndBankAccount()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int second = Folio(db, 10, null);
				Folio(db, 30, null);
				Tran(db, Mar1, 1, 1);
				Tran(db, Mar1.AddDays(9), 1, 1, second);

				// Folio 1 traded on 1 Mar and the second fund 10 folio on 10 Mar, so by 5 Mar only
				// folio 1 counts and by 10 Mar both; the fund 30 folio never does.
				DataTable distinct = dal.GetDistinctFolios(10, Mar1.AddDays(4));
				Assert.Equal(1, Convert.ToInt32(Assert.Single(distinct.Rows.Cast<DataRow>())["FoliID"]));
				Assert.Equal(2, dal.GetDistinctFolios(10, Mar1.AddDays(9), null).Rows.Count);
				// All three folios of account 1 are listed whatever their fund; a folio without a
				// bank account reads as 0.
				Assert.Equal(3, dal.GetFoliosOfAccount(1).Rows.Count);
				Assert.Equal(7, dal.GetFolioBankAccountID(1));
				Assert.Equal(0, dal.GetFolioBankAccountID(second, null));
			}
		}

		[Fact]
		public void DeleteMFFolio_RemovesFolioAndItsSIPsECSPlans()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int other = Folio(db, 10, null);
				// One SIP with an ECS plan and debit on each of the two folios; only the other
				// folio's plan may survive.
				Ecs(db, Sip(db, Mar1, Mar1.AddYears(1), "M", 1), Mar1);
				int kept = Ecs(db, Sip(db, Mar1, Mar1.AddYears(1), "M", 1, other), Mar1);

				Assert.True(dal.DeleteMFFolio(1));

				Assert.Equal(other, Convert.ToInt32(db.Scalar("SELECT FoliID FROM UWMFFolio")));
				Assert.Equal(kept, Convert.ToInt32(db.Scalar("SELECT ECSID FROM UWECSMast")));
				Assert.Equal(kept, Convert.ToInt32(db.Scalar("SELECT ECSID FROM UWECSDeta")));
			}
		}

		[Fact]
		public void DeleteMFAccountFundFolios_DeletesFoliosOfFundWithAlertsAndLogsEach()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				int second = Folio(db, 10, null);
				int otherFund = Folio(db, 30, null);
				// Maps table id 12 to UWMFFolio so each deleted folio is logged under it.
				db.Execute("INSERT INTO SWTablMast (TablID, TablName) VALUES (?, ?)", 12, "UWMFFolio");
				foreach (int folioID in new[] { 1, second, otherFund })
				{
					// SIP ids run 1 to 3 in folio order, each with alerts of types 0 and 1
					// pointing at it.
					int sipID = Sip(db, Mar1, Mar1.AddYears(1), "M", 1, folioID);
					db.Execute("INSERT INTO UWAlerts (AlerTypeID, AlertTypeMasterID) VALUES (?, ?)", 0, sipID);
					db.Execute("INSERT INTO UWAlerts (AlerTypeID, AlertTypeMasterID) VALUES (?, ?)", 1, sipID);
				}

				Assert.True(dal.DeleteMFAccountFundFolios(1, 10, 9));

				Assert.Equal(otherFund, Convert.ToInt32(db.Scalar("SELECT FoliID FROM UWMFFolio")));
				// Only the two alerts of SIP 3, on the fund 30 folio, remain; both alert types of
				// the deleted folios' SIPs are gone.
				Assert.Equal(2L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWAlerts WHERE AlertTypeMasterID = ?", 3)));
				Assert.Equal(2L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWAlerts")));
				DataTable log = db.Table("SELECT TablID, PrimKeyValue, DeleBy FROM UWTablDataDeleLog ORDER BY PrimKeyValue");
				// One log row per deleted folio, each carrying the user 9 passed to the delete.
				Assert.Equal(new[] { 1, second }, log.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["PrimKeyValue"])));
				Assert.All(log.Rows.Cast<DataRow>(), r => Assert.Equal(9, Convert.ToInt32(r["DeleBy"])));
			}
		}

		[Fact]
		public void FolioDeletes_InCallersTransactionAreUndoneByItsRollback()
		{
			using (TestDatabase db = new TestDatabase())
			{
				MFCommonLibAccessDAL dal = Setup(db);
				Ecs(db, Sip(db, Mar1, Mar1.AddYears(1), "M", 1), Mar1);

				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					// The second delete runs after folio 1 is already gone in the same transaction
					// and still returns true; the rollback restores the folio and its plan.
					Assert.True(dal.DeleteMFFolio(1, transaction));
					Assert.True(dal.DeleteMFAccountFundFolios(1, 10, 9, transaction));
					transaction.Rollback();
				}

				Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWMFFolio")));
				Assert.Equal(1L, Convert.ToInt64(db.Scalar("SELECT Count(*) FROM UWECSMast")));
			}
		}
	}
}
