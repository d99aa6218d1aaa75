/*
 * Checks FISingleInvestmentAccessDAL against a fresh TestDatabase per test. It covers dated
 * lookups of scheme rates and premature withdrawal amounts, and the read, insert, update and
 * delete paths of a deposit's transaction rows. Inputs come from Tran, which inserts straight into
 * UWFIScheTranDeta, or from NewRow, which fills the empty row the DAL itself hands out. Each save
 * test then reads the tables back to see what was written, which ECS debits were settled and what
 * the delete log holds.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// Fixed income jobs of FISingleInvestmentAccessDAL: rates, premature withdrawal amounts, and
	/// reading, saving and deleting a deposit's transactions. Investment 5 throughout.
	/// </summary>
	public class FISingleInvestmentTests
	{
		/// <summary>
		/// Mar5 is the first transaction and debit date; Apr5 serves as a later debit, an edited
		/// date and a second new row.
		/// </summary>
		static readonly DateTime Mar5 = new DateTime(2024, 3, 5), Apr5 = new DateTime(2024, 4, 5);

		/// <summary>A transaction of investment 5; returns its id.</summary>
		static int Tran(TestDatabase db, double amount)
		{
			db.Execute("INSERT INTO UWFIScheTranDeta (InveID, TranType, TranDate, Amount, TranModeID, ReceTypeID, ModiBy) VALUES (?, ?, ?, ?, ?, ?, ?)", 5, 1, Mar5, amount, 2, null, 1);
			// Takes the largest InveTranID as the new row's id, so it depends on each insert
			// getting a larger id than the rows before it.
			return Convert.ToInt32(db.Scalar("SELECT Max(InveTranID) FROM UWFIScheTranDeta"));
		}

		/// <summary>A new transaction row of investment 5 filled as a caller fills it.</summary>
		static DataRow NewRow(FISingleInvestmentAccessDAL fi, DateTime date)
		{
			// An id of 0 gives a detached, empty row, which is then filled; with RowStatus 0 and
			// no InveTranID the save test expects an insert.
			DataRow row = fi.GetFixedIncomeTransactionRow(0);
			row["RowStatus"] = 0;
			row["TranType"] = 1;
			row["TranDate"] = date;
			row["Amount"] = 1000;
			row["TranModeID"] = 2;
			row["TranRefeNumb"] = "CHQ1";
			row["BankAccoID"] = 7;
			row["ReceTypeID"] = 3;
			row["ShorRema"] = "first";
			return row;
		}

		[Fact]
		public void GetFISingleInvestmentRate_ReturnsTheRateInForceOnTheDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO SWFIScheRate (ScheCode, EffeDate, InteRate) VALUES (?, ?, ?)", 1, new DateTime(2023, 1, 1), 7);
				db.Execute("INSERT INTO SWFIScheRate (ScheCode, EffeDate, InteRate) VALUES (?, ?, ?)", 1, new DateTime(2024, 3, 1), 8);
				db.Execute("INSERT INTO SWFIScheRate (ScheCode, EffeDate, InteRate) VALUES (?, ?, ?)", 2, new DateTime(2024, 3, 2), 9);
				FISingleInvestmentAccessDAL fi = new FISingleInvestmentAccessDAL(db.DataLib);

				// Scheme 1 has 7 from 1 Jan 2023 and 8 from 1 Mar 2024, and the scheme 2 row must
				// not leak in. The latest rate effective on or before the date wins: 2 Mar gives
				// 8, 29 Feb gives 7, and a date before every effective date gives null.
				Assert.Equal(8d, fi.GetFISingleInvestmentRate(1, new DateTime(2024, 3, 2))["InteRate"]);
				Assert.Equal(7d, fi.GetFISingleInvestmentRate(1, new DateTime(2024, 2, 29))["InteRate"]);
				Assert.Null(fi.GetFISingleInvestmentRate(1, new DateTime(2022, 12, 31)));
			}
		}

		[Fact]
		public void GetFISinglePreMatuWithAmt_ReturnsTheRowForTheMonthsHeldInForceOnTheInvestmentDate()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO SWFISchePreMatuAmt (ScheCode, EffeDate, Mont, WithAmou) VALUES (?, ?, ?, ?)", 1, new DateTime(2024, 1, 1), 6, 1020);
				db.Execute("INSERT INTO SWFISchePreMatuAmt (ScheCode, EffeDate, Mont, WithAmou) VALUES (?, ?, ?, ?)", 1, new DateTime(2024, 1, 1), 12, 1050);
				db.Execute("INSERT INTO SWFISchePreMatuAmt (ScheCode, EffeDate, Mont, WithAmou) VALUES (?, ?, ?, ?)", 1, new DateTime(2024, 5, 1), 12, 1060);
				FISingleInvestmentAccessDAL fi = new FISingleInvestmentAccessDAL(db.DataLib);

				// 5 Mar 2024 to 5 May 2025 is 14 months, so the largest period not above it (12)
				// from the set in force on 5 Mar gives 1050, not the later 1060, under de-DE too.
				// To 1 Sep 2024 gives the 6-month row, which fits months counted as a difference
				// of calendar months. To 31 Mar is 0 months, below every period, so null.
				Assert.Equal(1050d, StocksTests.InCulture("de-DE", () => fi.GetFISinglePreMatuWithAmt(1, Mar5, new DateTime(2025, 5, 5)))["WithAmou"]);
				Assert.Equal(1020d, fi.GetFISinglePreMatuWithAmt(1, Mar5, new DateTime(2024, 9, 1))["WithAmou"]);
				Assert.Null(fi.GetFISinglePreMatuWithAmt(1, Mar5, new DateTime(2024, 3, 31)));
			}
		}

		[Fact]
		public void GetFixedIncomeTransactionRow_ReturnsTheRowOrANewEmptyOne()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = Tran(db, 1500);
				FISingleInvestmentAccessDAL fi = new FISingleInvestmentAccessDAL(db.DataLib);

				// A saved id returns that row; 0, null and DBNull each give a detached row of an
				// empty table with DBNull InveTranID.
				DataRow row = fi.GetFixedIncomeTransactionRow(id);
				Assert.Equal(1500d, row["Amount"]);
				Assert.Equal(Mar5, (DateTime)row["TranDate"]);
				foreach (object none in new object[] { 0, null, DBNull.Value })
				{
					DataRow empty = fi.GetFixedIncomeTransactionRow(none);
					Assert.Equal(DataRowState.Detached, empty.RowState);
					Assert.Equal(DBNull.Value, empty["InveTranID"]);
					Assert.Equal(0, empty.Table.Rows.Count);
				}
			}
		}

		[Fact]
		public void SaveFixedIncomeTransaction_InsertsAPaymentAndSettlesThePlansECSDebitOfThatDay()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWECSMast (ECSCate, InveID, FIInveID) VALUES (?, ?, ?)", 4, 5, 5);
				db.Execute("INSERT INTO UWECSMast (ECSCate, InveID, PoliKey) VALUES (?, ?, ?)", 1, 5, 5);
				foreach (object[] debit in new[] { new object[] { 1, Mar5 }, new object[] { 1, Apr5 }, new object[] { 2, Mar5 } })
					db.Execute("INSERT INTO UWECSDeta (ECSID, DueDate, PropDate, ECSStat) VALUES (?, ?, ?, ?)", debit[0], debit[1], debit[1], "P");
				FISingleInvestmentAccessDAL fi = new FISingleInvestmentAccessDAL(db.DataLib);

				Assert.True(fi.SaveFixedIncomeTransaction(NewRow(fi, Mar5), 5, null, SITranType.Payment, 9, true));

				DataRow saved = db.Table("SELECT * FROM UWFIScheTranDeta").Rows[0];
				// InveID and ModiBy come from the arguments, not the row. For a payment, the
				// receipt type 3 set in NewRow is saved empty, while mode, reference and bank
				// account are kept.
				Assert.Equal("5 1000 2  CHQ1 7 9 first", string.Join(" ", saved["InveID"], saved["Amount"], saved["TranModeID"], saved["ReceTypeID"], saved["TranRefeNumb"], saved["BankAccoID"], saved["ModiBy"], saved["ShorRema"]));
				// Only plan 1's Mar5 debit becomes S; the same plan's Apr5 debit and plan 2's Mar5
				// debit stay pending.
				Assert.Equal(new[] { "S", "P", "P" }, StocksTests.Column(db.Table("SELECT ECSStat FROM UWECSDeta ORDER BY ECSDetaID")));
			}
		}

		[Fact]
		public void SaveFixedIncomeTransaction_UpdatesAWithdrawalWithoutTouchingECS()
		{
			using (TestDatabase db = new TestDatabase())
			{
				int id = Tran(db, 1500);
				db.Execute("INSERT INTO UWECSMast (ECSCate, InveID) VALUES (?, ?)", 4, 5);
				db.Execute("INSERT INTO UWECSDeta (ECSID, DueDate, PropDate, ECSStat) VALUES (?, ?, ?, ?)", 1, Apr5, Apr5, "P");
				FISingleInvestmentAccessDAL fi = new FISingleInvestmentAccessDAL(db.DataLib);
				DataRow row = fi.GetFixedIncomeTransactionRow(id);
				row["TranDate"] = Apr5;
				row["Amount"] = 400;
				row["ReceTypeID"] = 3;

				Assert.True(fi.SaveFixedIncomeTransaction(row, 5, null, SITranType.Withdrawal, 9, true));

				DataRow saved = db.Table("SELECT * FROM UWFIScheTranDeta").Rows[0];
				// For a withdrawal the receipt type is kept and the payment mode is saved empty,
				// the reverse of the payment case; the pending Apr5 debit is left as it was.
				Assert.Equal("400 3  9 " + Apr5, string.Join(" ", saved["Amount"], saved["ReceTypeID"], saved["TranModeID"], saved["ModiBy"], saved["TranDate"]));
				Assert.Equal("P", db.Scalar("SELECT ECSStat FROM UWECSDeta"));
			}
		}

		[Fact]
		public void SaveFixedIncomeTransaction_DeletesALogsItAndFollowsTheCallersTransaction()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO SWTablMast (TablID, TablName) VALUES (?, ?)", 40, "UWFIScheTranDeta");
				Tran(db, 100);
				int id = Tran(db, 200);
				FISingleInvestmentAccessDAL fi = new FISingleInvestmentAccessDAL(db.DataLib);
				DataRow row = fi.GetFixedIncomeTransactionRow(id);
				row["RowStatus"] = (byte)RowStatus.Delete;
				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					Assert.True(fi.SaveFixedIncomeTransaction(row, 5, transaction, SITranType.Payment, 9, true));
					Assert.True(fi.SaveFixedIncomeTransaction(NewRow(fi, Apr5), 5, transaction, SITranType.Payment, 9, true));
					// The delete and a second insert both ran in the caller's transaction, so the
					// rollback leaves both original rows and no log entry.
					transaction.Rollback();
				}
				Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT Count(*) FROM UWFIScheTranDeta")));
				Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT Count(*) FROM UWTablDataDeleLog")));

				// Without a transaction the delete commits: only id 1 remains, and the log holds
				// the deleted id under table 40 from SWTablMast.
				Assert.True(fi.SaveFixedIncomeTransaction(row, 5, null, SITranType.Payment, 9, true));

				Assert.Equal(new[] { "1" }, StocksTests.Column(db.Table("SELECT InveTranID FROM UWFIScheTranDeta")));
				Assert.Equal(id, Convert.ToInt32(db.Scalar("SELECT PrimKeyValue FROM UWTablDataDeleLog WHERE TablID = ?", 40)));
			}
		}
	}
}
