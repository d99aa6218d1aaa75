/*
 * Runs the delete methods of DeleteFunctionsAccessDAL on seeded data and checks both what goes and
 * what stays. The Accounts fixture relies on a fresh database handing out IDs 1 and 2 in step with
 * its loop, so each dependant's key equals its account's number and Holding can print one number
 * per surviving row. A null transaction is passed except where a caller's transaction, or a
 * failure partway through a delete, is being tested.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// Delete jobs of DeleteFunctionsAccessDAL: an account with its dependants, documents, ECS
	/// plans, notes and import mappings.
	/// </summary>
	public class DeleteFunctionsTests
	{
		/// <summary>Accounts 1 and 2, each with a bank account and its ECS plan, a note, an asset
		/// trade, a demat account with a stock trade, and an account import mapping.</summary>
		static void Accounts(TestDatabase db)
		{
			// acco doubles as the AccoID, bank account ID and demat ID the autonumbers give, which
			// is why it is reused as each foreign key; both plans share ECSCate 4 and InveID 5.
			for (int acco = 1; acco <= 2; acco++)
			{
				db.Execute("INSERT INTO UWAccoMast (AccoName) VALUES (?)", "A");
				db.Execute("INSERT INTO UWBankAccoMast (AccoID) VALUES (?)", acco);
				db.Execute("INSERT INTO UWECSMast (BankAccoID, ECSCate, InveID) VALUES (?, ?, ?)", acco, 4, 5);
				db.Execute("INSERT INTO UWNotes (AccoID) VALUES (?)", acco);
				db.Execute("INSERT INTO UWAssetTransaction (AccoID) VALUES (?)", acco);
				db.Execute("INSERT INTO UWDemaAccoMast (AccoID) VALUES (?)", acco);
				db.Execute("INSERT INTO UWSTTransaction (DemaAccoID, ScriID, ExchID) VALUES (?, ?, ?)", acco, 10, 1);
				db.Execute("INSERT INTO UWMFImpoDataMapp (WMDataID, ImpoType) VALUES (?, ?)", acco, 4);
			}
		}

		/// <summary>
		/// Each query selects the column linking a row to its account, bank account or demat
		/// account. The import mapping query must stay last, because the failure test drops that
		/// table and reads only the first five.
		/// </summary>
		static readonly string[] Held =
		{
			"SELECT AccoID FROM UWAccoMast", "SELECT BankAccoID FROM UWECSMast", "SELECT AccoID FROM UWNotes",
			"SELECT AccoID FROM UWAssetTransaction", "SELECT DemaAccoID FROM UWSTTransaction", "SELECT WMDataID FROM UWMFImpoDataMapp"
		};

		/// <summary>Which account's rows each table of Held still holds.</summary>
		static string Holding(TestDatabase db, int tables = 6)
		{
			return string.Join(" ", Array.ConvertAll(Held[..tables], sql => string.Join(",", StocksTests.Column(db.Table(sql + " ORDER BY 1")))));
		}

		[Fact]
		public void DeleteCustomerAccount_DeletesTheAccountAndItsDependantsOnly()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Accounts(db);

				Assert.True(new DeleteFunctionsAccessDAL(db.DataLib).DeleteCustomerAccount(1, null));

				// All six tables keep account 2's rows only, including the ECS plan reached
				// through the bank account and the stock trade reached through the demat account.
				Assert.Equal("2 2 2 2 2 2", Holding(db));
			}
		}

		[Fact]
		public void DeleteCustomerAccount_FailureRollsBackAndCallersTransactionDecides()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Accounts(db);
				DeleteFunctionsAccessDAL deletes = new DeleteFunctionsAccessDAL(db.DataLib);
				using (IDbConnection connection = db.DataLib.GetConnection())
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// Under a caller's transaction the method reports success but does not
						// commit, so the rollback restores every row.
						Assert.True(deletes.DeleteCustomerAccount(1, transaction));
						transaction.Rollback();
					}
				}
				Assert.Equal("1,2 1,2 1,2 1,2 1,2 1,2", Holding(db));

				// Dropping the mapping table makes the delete fail partway through. With no
				// caller's transaction the earlier deletes are undone, so the five remaining
				// tables still hold both accounts.
				db.Execute("DROP TABLE UWMFImpoDataMapp");
				Assert.ThrowsAny<Exception>(() => deletes.DeleteCustomerAccount(1, null));
				Assert.Equal("1,2 1,2 1,2 1,2 1,2", Holding(db, 5));
			}
		}

		[Fact]
		public void DeleteDocument_DeletesTheRecordsDocumentsOfThatType()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWDocuments (RecoID, DocuType) VALUES (?, ?)", 7, 2);
				db.Execute("INSERT INTO UWDocuments (RecoID, DocuType) VALUES (?, ?)", 7, 3);
				db.Execute("INSERT INTO UWDocuments (RecoID, DocuType) VALUES (?, ?)", 8, 2);

				Assert.True(new DeleteFunctionsAccessDAL(db.DataLib).DeleteDocument(7, (WMDocumentsType)2, null));

				// The & concatenation with a ':' parameter turns each row into RecoID:DocuType;
				// only 7:2 is gone.
				Assert.Equal(new[] { "7:3", "8:2" }, StocksTests.Column(db.Table("SELECT RecoID & ? & DocuType FROM UWDocuments ORDER BY DocuID", ":")));
			}
		}

		[Fact]
		public void DeleteECSDetails_DeletesTheInvestorsPlansOfThatCategory()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWECSMast (InveID, ECSCate) VALUES (?, ?)", 5, 4);
				db.Execute("INSERT INTO UWECSMast (InveID, ECSCate) VALUES (?, ?)", 5, 1);
				db.Execute("INSERT INTO UWECSMast (InveID, ECSCate) VALUES (?, ?)", 6, 4);

				Assert.True(new DeleteFunctionsAccessDAL(db.DataLib).DeleteECSDetails(5, 4, null));

				// ECS 1 (InveID 5, category 4) is the only match: ECS 2 shares the investor but
				// not the category, and ECS 3 shares the category but not the investor.
				Assert.Equal(new[] { "2", "3" }, StocksTests.Column(db.Table("SELECT ECSID FROM UWECSMast ORDER BY ECSID")));
			}
		}

		[Fact]
		public void DeleteNotes_DeletesThatNote()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWNotes (AccoID) VALUES (?)", 1);
				db.Execute("INSERT INTO UWNotes (AccoID) VALUES (?)", 1);

				// Both notes belong to AccoID 1, yet only note 2 survives, so the argument is a
				// NoteID, not an account.
				Assert.True(new DeleteFunctionsAccessDAL(db.DataLib).DeleteNotes(1, null));

				Assert.Equal(new[] { "2" }, StocksTests.Column(db.Table("SELECT NoteID FROM UWNotes")));
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		public void DeleteFromImpoDataMapp_DeletesOnlyThatKindsMapping(int kind)
		{
			using (TestDatabase db = new TestDatabase())
			{
				for (int type = 1; type <= 4; type++)
				{
					db.Execute("INSERT INTO UWMFImpoDataMapp (WMDataID, ImpoType) VALUES (?, ?)", 7, type);
					db.Execute("INSERT INTO UWMFImpoDataMapp (WMDataID, ImpoType) VALUES (?, ?)", 8, type);
				}
				DeleteFunctionsAccessDAL deletes = new DeleteFunctionsAccessDAL(db.DataLib);
				// The four methods sit in kind order, so kind 4 is DeleteAccountFromImpoDataMapp,
				// which removes ImpoType 4, the type the Accounts fixture uses.
				Func<int, IDbTransaction, bool>[] jobs = { deletes.DeleteAMCFromImpoDataMapp, deletes.DeleteFundFromImpoDataMapp, deletes.DeleteBrokerFromImpoDataMapp, deletes.DeleteAccountFromImpoDataMapp };

				Assert.True(jobs[kind - 1](7, null));

				Assert.Equal(Array.FindAll(new[] { "1", "2", "3", "4" }, type => type != kind.ToString()), StocksTests.Column(db.Table("SELECT ImpoType FROM UWMFImpoDataMapp WHERE WMDataID = ? ORDER BY ImpoType", 7)));
				// WMDataID 8 keeps all four mappings, so each delete is limited to the ID given.
				Assert.Equal(4, Convert.ToInt32(db.Scalar("SELECT Count(*) FROM UWMFImpoDataMapp WHERE WMDataID = ?", 8)));
			}
		}
	}
}
