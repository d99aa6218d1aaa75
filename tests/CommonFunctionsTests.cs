/*
 * Checks the helpers of CommonFunctionsAccessDAL: calendar date differences, temporary ID tables,
 * step counting between dates, settings, database versions, holidays, report colours and the
 * add-on licence lookup. Each test opens its own TestDatabase. The temp-table tests also hold one
 * connection from db.DataLib, so the create, fill, drop and transaction calls share it, while
 * assertions read back through TestDatabase. Dates in the inline data are parsed as dd/MM/yyyy.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	public class CommonFunctionsTests
	{
		/// <summary>
		/// Builds a source with a Name and a double ID per value, in the order given, so the tests
		/// can show that the temp table's order comes from the query and not from the source.
		/// </summary>
		private static DataTable IDTable(params double[] ids)
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("ID", typeof(double));
			foreach (double id in ids)
				table.Rows.Add("n" + id, id);
			return table;
		}

		private static double[] IDs(TestDatabase db, string table, string column = "IDFld")
		{
			// Reads one column back as doubles in ascending order; IDFld is the column the temp
			// tables are read through.
			return db.Table("SELECT " + column + " FROM " + table + " ORDER BY " + column).Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r[0])).ToArray();
		}

		private static bool TableExists(TestDatabase db, string table)
		{
			// A missing table makes the select raise OleDbException, which is how a completed drop
			// is detected.
			try { db.Table("SELECT * FROM " + table); return true; }
			catch (System.Data.OleDb.OleDbException) { return false; }
		}

		/// <summary>
		/// Month and Year count the boundaries crossed, so 31 Dec 2023 to 1 Jan 2024 gives 1 of
		/// each though the dates are one day apart. 5 Mar to 4 May 2024 is 26 + 30 + 4 = 60 days.
		/// 1900 to 2000 is 36500 days plus 24 leap days, 1900 itself not being a leap year.
		/// </summary>
		[Theory]
		[InlineData(DateDiffType.Month, "31/12/2023", "01/01/2024", 1)]
		[InlineData(DateDiffType.Year, "31/12/2023", "01/01/2024", 1)]
		[InlineData(DateDiffType.Day, "05/03/2024", "04/05/2024", 60)]
		[InlineData(DateDiffType.Day, "01/01/1900", "01/01/2000", 36524)]
		public void DateDiff_CountsAsJetDoes(DateDiffType type, string first, string second, int expected)
		{
			using (TestDatabase db = new TestDatabase())
			{
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);
				Assert.Equal(expected, dal.DateDiff(type, DateTime.ParseExact(first, "dd/MM/yyyy", null), DateTime.ParseExact(second, "dd/MM/yyyy", null)));
			}
		}

		[Fact]
		public void CreateTempTable_FromDataTableAndView_FillsIDsReplacesAndDrops()
		{
			using (TestDatabase db = new TestDatabase())
			using (IDbConnection conn = db.DataLib.GetConnection())
			{
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);

				// With no column named, the IDs 3, 1 and 2 still land in IDFld, and the call
				// returns the table name.
				Assert.Equal("TmpIDs", dal.CreateTempTable(conn, "TmpIDs", IDTable(3, 1, 2), null));
				Assert.Equal(new double[] { 1, 2, 3 }, IDs(db, "TmpIDs"));

				DataView view = new DataView(IDTable(5, 6, 7), "ID > 5", "ID", DataViewRowState.CurrentRows);
				// A second create with the same name replaces the table: only the view's filtered
				// rows, 6 and 7, remain, taken from the ID column.
				dal.CreateTempTable(conn, "TmpIDs", view, "ID");
				Assert.Equal(new double[] { 6, 7 }, IDs(db, "TmpIDs"));

				// CreateTemp leaves the table in place but empty.
				Assert.Equal("TmpIDs", dal.CreateTemp(conn, "TmpIDs"));
				Assert.Empty(IDs(db, "TmpIDs"));

				dal.DropTempTable(conn, "TmpIDs");
				Assert.False(TableExists(db, "TmpIDs"));
				// Dropping a table that is already gone does not throw.
				dal.DropTempTable(conn, "TmpIDs");
			}
		}

		[Fact]
		public void CreateTempTable_WithColumns_OnConnectionOrTransaction_AndPopulate()
		{
			using (TestDatabase db = new TestDatabase())
			using (IDbConnection conn = db.DataLib.GetConnection())
			{
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);
				DataTable source = new DataTable();
				source.Columns.Add("Code", typeof(string));
				source.Columns.Add("ID", typeof(int));
				source.Rows.Add("O'Neil", 4);
				source.Rows.Add("B", 8);

				// Here the column list is given as SQL. PopulateTempTable takes no connection and
				// copies the Code values with the apostrophe in O'Neil intact.
				dal.CreateTempTable(conn, "TmpCodes", "Code TEXT(50)");
				dal.PopulateTempTable("TmpCodes", null, source);
				Assert.Equal(new[] { "B", "O'Neil" }, db.Table("SELECT Code FROM TmpCodes ORDER BY Code").Rows.Cast<DataRow>().Select(r => (string)r[0]));

				using (IDbTransaction transaction = conn.BeginTransaction())
				{
					// Recreating TmpCodes under a committed transaction swaps its columns for
					// IDFld, which the next populate fills from the source's ID column: 4 and 8.
					dal.CreateTempTable(transaction, "TmpCodes", "IDFld LONG");
					transaction.Commit();
				}
				dal.PopulateTempTable("TmpCodes", "ID", source);
				Assert.Equal(new double[] { 4, 8 }, IDs(db, "TmpCodes"));

				using (IDbTransaction transaction = conn.BeginTransaction())
				{
					dal.DropTempTable(transaction, "TmpCodes");
					// A drop inside a rolled-back transaction leaves the table, and only a
					// committed drop removes it.
					transaction.Rollback();
				}
				Assert.True(TableExists(db, "TmpCodes"));
				using (IDbTransaction transaction = conn.BeginTransaction())
				{
					dal.DropTempTable(transaction, "TmpCodes");
					transaction.Commit();
				}
				Assert.False(TableExists(db, "TmpCodes"));
			}
		}

		[Fact]
		public void GetApplicationSetting_ReturnsTheRowOrNull()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWApplSett (SettID, SettValue) VALUES (?, ?)", 1, "one");
				db.Execute("INSERT INTO UWApplSett (SettID, SettValue) VALUES (?, ?)", 2, "two");
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);

				Assert.Equal("two", dal.GetApplicationSetting(2)["SettValue"]);
				// A SettID with no row gives null rather than throwing.
				Assert.Null(dal.GetApplicationSetting(3));
			}
		}

		/// <summary>
		/// The count includes both ends. D counts 1, 2 and 3 Jan; w counts 1, 8 and 15 Jan; Q
		/// counts 1 Jan, Apr, Jul and Oct; H counts 1 Jan, 1 Jul and 1 Jan 2025. Y stops at 10 May
		/// 2023, since 10 May 2024 is past the end. An end before the start, or the unknown type X,
		/// leaves the count at 0.
		/// </summary>
		[Theory]
		[InlineData("D", "01/01/2024", "03/01/2024", 3)]
		[InlineData("w", "01/01/2024", "15/01/2024", 3)]
		[InlineData("M", "31/01/2024", "31/03/2024", 3)]
		[InlineData("Q", "01/01/2024", "31/12/2024", 4)]
		[InlineData("H", "01/01/2024", "01/01/2025", 3)]
		[InlineData("Y", "10/05/2020", "09/05/2024", 4)]
		[InlineData("D", "05/01/2024", "04/01/2024", 0)]
		[InlineData("X", "01/01/2024", "31/12/2024", 0)]
		public void GetDateDiffrence_CountsStepsWithBothEnds(string type, string start, string end, int expected)
		{
			using (TestDatabase db = new TestDatabase())
			{
				int count = 0;
				new CommonFunctionsAccessDAL(db.DataLib).GetDateDiffrence(type, DateTime.ParseExact(start, "dd/MM/yyyy", null), DateTime.ParseExact(end, "dd/MM/yyyy", null), ref count);
				Assert.Equal(expected, count);
			}
		}

		[Fact]
		public void DBVersions_CurrentAndMinimumForTheApplication()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO SWDBVers (DBMajoVers, DBMinoVers, DBBuilVers) VALUES (?, ?, ?)", 4, 9, 1);
				db.Execute("INSERT INTO SWDBVers (DBMajoVers, DBMinoVers, DBBuilVers) VALUES (?, ?, ?)", 5, 1, 3);
				db.Execute("INSERT INTO SWApplDBVers VALUES (?, ?, ?, ?, ?, ?)", 5, 2, 10, 5, 1, 0);
				db.Execute("INSERT INTO SWApplDBVers VALUES (?, ?, ?, ?, ?, ?)", 5, 3, 0, 5, 1, 3);
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);

				// Of the two SWDBVers rows, only 5.1.3 is returned as the current version.
				DataRow current = Assert.Single(dal.GetCurrentDBVersion().Rows.Cast<DataRow>());
				Assert.Equal(new[] { 5, 1, 3 }, new[] { "DBMajoVers", "DBMinoVers", "DBBuilVers" }.Select(c => Convert.ToInt32(current[c])));

				// The SWApplDBVers row whose first three values match 5.2.10 yields its last
				// three, 5.1.0, as the minimum database version.
				DataRow min = Assert.Single(dal.GetMinDBVersion(5, 2, 10).Rows.Cast<DataRow>());
				Assert.Equal(new[] { 5, 1, 0 }, new[] { "DBMajoVers", "DBMinoVers", "DBBuilVers" }.Select(c => Convert.ToInt32(min[c])));
			}
		}

		[Fact]
		public void GetHolidays_ReturnsTheDatesInOrder_WithOrWithoutTransaction()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO SWHoliMast (HoliDate) VALUES (?)", new DateTime(2024, 11, 1));
				db.Execute("INSERT INTO SWHoliMast (HoliDate) VALUES (?)", new DateTime(2024, 1, 26));
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);
				DateTime[] expected = { new DateTime(2024, 1, 26), new DateTime(2024, 11, 1) };

				// Holidays come back sorted by date even though they were inserted out of order.
				Assert.Equal(expected, dal.GetHolidays().Rows.Cast<DataRow>().Select(r => (DateTime)r["HoliDate"]));
				using (IDbConnection conn = db.DataLib.GetConnection())
				using (IDbTransaction transaction = conn.BeginTransaction())
				{
					db.DataLib.ExecuteNonQuery(transaction, CommandType.Text, "INSERT INTO SWHoliMast (HoliDate) VALUES (?)", new IDbDataParameter[] { new OleDbParameter("p0", new DateTime(2024, 3, 8)) });
					// Passing the transaction lets the read see the uncommitted third holiday,
					// which the rollback then discards.
					Assert.Equal(3, dal.GetHolidays(transaction).Rows.Count);
					transaction.Rollback();
				}
			}
		}

		[Fact]
		public void GetReportThemeColors_ReturnsThatReportsColours_QuoteInName()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// The apostrophe in the report name has to survive the query, and the Other row
				// must not be returned.
				db.Execute("INSERT INTO UWRepoThemColo VALUES (?, ?, ?)", "Investor's Summary", "Header", 255);
				db.Execute("INSERT INTO UWRepoThemColo VALUES (?, ?, ?)", "Investor's Summary", "Footer", 128);
				db.Execute("INSERT INTO UWRepoThemColo VALUES (?, ?, ?)", "Other", "Header", 1);

				DataTable colours = new CommonFunctionsAccessDAL(db.DataLib).GetReportThemeColors("Investor's Summary");

				// Row order is not asserted, so the pairs are sorted before comparing.
				Assert.Equal(new[] { "Footer:128", "Header:255" }, colours.Rows.Cast<DataRow>().Select(r => r["ElemName"] + ":" + r["ColoValue"]).OrderBy(s => s));
			}
		}

		[Fact]
		public void GetAddonLicenseInfo_WithNoLicenceConfigured_Refuses()
		{
			using (TestDatabase db = new TestDatabase())
			{
				CommonFunctionsAccessDAL dal = new CommonFunctionsAccessDAL(db.DataLib);
				// With no licence configured, the lookup for the enum's default value throws
				// InvalidOperationException.
				Assert.Throws<InvalidOperationException>(() => dal.GetAddonLicenseInfo(default(AddonLicenseType)));
			}
		}
	}
}
