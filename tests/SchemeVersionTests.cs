/*
 * Tests SchemeDAL's storage of scheme rows and the master row, and VersionAccessDAL's version
 * lookup, each on a fresh TestDatabase. Scheme reads a UWScheme row straight from the database, so
 * saves are checked independently of the DAL's own getters. Several values contain apostrophes to
 * show that they are stored and matched as given.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	public class SchemeVersionTests
	{
		/// <summary>
		/// Returns null when no scheme has the given ID.
		/// </summary>
		private static DataRow Scheme(TestDatabase db, int scheID)
		{
			DataTable table = db.Table("SELECT ScheInfo, OtheInfo FROM UWScheme WHERE ScheID = ?", scheID);
			return table.Rows.Count == 0 ? null : table.Rows[0];
		}

		[Fact]
		public void GetSchemeData_ByInfoOrByID_ReturnsTheRowOrNull()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWScheme (ScheInfo, OtheInfo) VALUES (?, ?)", "K1", "first");
				db.Execute("INSERT INTO UWScheme (ScheInfo, OtheInfo) VALUES (?, ?)", "O'K2", "second");
				SchemeDAL dal = new SchemeDAL(db.DataLib);

				// Lookup by ScheInfo text matches a value containing an apostrophe. Lookup by ID
				// finds the first insert under ScheID 1. Both lookups return null when nothing
				// matches.
				Assert.Equal("second", dal.GetSchemeData("O'K2")["OtheInfo"]);
				Assert.Equal("K1", dal.GetSchemeData(1)["ScheInfo"]);
				Assert.Null(dal.GetSchemeData("K3"));
				Assert.Null(dal.GetSchemeData(3));
			}
		}

		[Fact]
		public void SaveSchemeData_UpdatesRowOne_EmptyOtheInfoKeepsIt()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWScheme (ScheInfo, OtheInfo) VALUES (?, ?)", "old", "kept");
				SchemeDAL dal = new SchemeDAL(db.DataLib);

				// The two-argument save updates row 1. An empty OtheInfo leaves the old value in
				// place, and a non-empty one replaces it.
				dal.SaveSchemeData("new", "");
				Assert.Equal(new object[] { "new", "kept" }, Scheme(db, 1).ItemArray);
				dal.SaveSchemeData("O'Brien", "it's");
				Assert.Equal(new object[] { "O'Brien", "it's" }, Scheme(db, 1).ItemArray);
			}
		}

		[Fact]
		public void SaveSchemeData_OtherEdition_InsertsThenKeepsTheOneRow()
		{
			using (TestDatabase db = new TestDatabase())
			{
				SchemeDAL dal = new SchemeDAL(db.DataLib);
				// Edition value 0 stands for an edition other than EzyRiches.
				WMEditionType other = (WMEditionType)0;

				// The first save inserts into the empty table, and later saves update that one
				// row. An empty OtheInfo again keeps the value x'1.
				dal.SaveSchemeData("a'1", "x'1", other);
				dal.SaveSchemeData("a2", "", other);
				Assert.Equal(new object[] { "a2", "x'1" }, Scheme(db, 1).ItemArray);
				dal.SaveSchemeData("a3", "x3", other);
				Assert.Equal(new object[] { "a3", "x3" }, Scheme(db, 1).ItemArray);
				Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT Count(*) FROM UWScheme")));
			}
		}

		[Fact]
		public void SaveSchemeData_EzyRiches_KeysTheRowByScheInfo()
		{
			using (TestDatabase db = new TestDatabase())
			{
				SchemeDAL dal = new SchemeDAL(db.DataLib);

				// For EzyRiches, each ScheInfo has its own row. Saving an existing key updates
				// that row, saving a new key inserts one, and an empty OtheInfo keeps the stored
				// value two.
				dal.SaveSchemeData("K'1", "one", WMEditionType.EzyRiches);
				dal.SaveSchemeData("K2", "two", WMEditionType.EzyRiches);
				dal.SaveSchemeData("K'1", "uno", WMEditionType.EzyRiches);
				dal.SaveSchemeData("K2", "", WMEditionType.EzyRiches);

				Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT Count(*) FROM UWScheme")));
				Assert.Equal("uno", dal.GetSchemeData("K'1")["OtheInfo"]);
				Assert.Equal("two", dal.GetSchemeData("K2")["OtheInfo"]);
			}
		}

		[Fact]
		public void MasterRow_EmptyAtFirst_SavedThenReturned()
		{
			using (TestDatabase db = new TestDatabase())
			{
				SchemeDAL dal = new SchemeDAL(db.DataLib);

				// When no master row is stored, a detached blank row is returned for the caller to
				// fill in.
				DataRow row = dal.GetMasterRow(null);
				Assert.Equal(DataRowState.Detached, row.RowState);
				Assert.Equal(DBNull.Value, row["CustIdenNumb"]);

				row["CustIdenNumb"] = "CIN'1";
				row["ChecSum"] = "abc";
				// The first save inserts the detached row, and saving the row read back afterward
				// updates it.
				Assert.True(dal.SaveMaster(row));
				DataRow saved = dal.GetMasterRow(null);
				Assert.Equal("CIN'1", saved["CustIdenNumb"]);
				Assert.Equal("abc", saved["ChecSum"]);

				saved["ChecSum"] = "def";
				dal.SaveMaster(saved);
				Assert.Equal("def", dal.GetMasterRow(null)["ChecSum"]);
			}
		}

		[Fact]
		public void GetWMCurrentDBVersion_ReturnsTheCurrentRow_OrThrowsWithNone()
		{
			using (TestDatabase db = new TestDatabase())
			{
				VersionAccessDAL dal = new VersionAccessDAL(db.DataLib);
				// An empty version table makes the getter throw a plain Exception with this
				// message.
				Exception error = Assert.Throws<Exception>(() => dal.GetWMCurrentDBVersion());
				Assert.Equal("DB version not found in database.", error.Message);

				db.Execute("INSERT INTO SWDBVers (DBMajoVers, DBMinoVers, DBBuilVers) VALUES (?, ?, ?)", 4, 9, 1);
				db.Execute("INSERT INTO SWDBVers (DBMajoVers, DBMinoVers, DBBuilVers) VALUES (?, ?, ?)", 5, 1, 3);
				// With two version rows present, 5.1.3 is returned rather than 4.9.1.
				DataRow version = dal.GetWMCurrentDBVersion();
				Assert.Equal(new[] { 5, 1, 3 }, new[] { Convert.ToInt32(version["DBMajoVers"]), Convert.ToInt32(version["DBMinoVers"]), Convert.ToInt32(version["DBBuilVers"]) });
			}
		}
	}
}
