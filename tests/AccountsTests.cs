/*
 * Exercises the account queries of AccountsCommonLibAccessDAL against a fresh TestDatabase per
 * test: portfolio presence, account counts, the account limit, accounts with a CustIdenNumb and
 * the group head update. Each test seeds rows with raw SQL through TestDatabase, builds the DAL
 * over db.DataLib, and checks either the DAL's return values or the tables read back. Group IDs
 * such as 1 and 2 are taken to be the autonumber values a fresh database hands out.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	public class AccountsTests
	{
		/// <summary>
		/// Inserts an account and returns the highest AccoID, which is the new row's ID as long as
		/// autonumbers only grow; leaving custIdenNumb out stores a null, not an empty string.
		/// </summary>
		private static int AddAccount(TestDatabase db, string name, string custIdenNumb = null)
		{
			db.Execute("INSERT INTO UWAccoMast (AccoName, CustIdenNumb) VALUES (?, ?)", name, custIdenNumb);
			return Convert.ToInt32(db.Scalar("SELECT Max(AccoID) FROM UWAccoMast"));
		}

		[Theory]
		[InlineData("UWMFFolio")]
		[InlineData("UWLIPolicy")]
		[InlineData("UWDemaAccoMast")]
		[InlineData("UWFIInveMast")]
		public void IsPortFolioExists_TrueOnlyForTheAccountHoldingAnInvestment(string investmentTable)
		{
			using (TestDatabase db = new TestDatabase())
			{
				int holder = AddAccount(db, "Holder");
				int empty = AddAccount(db, "Empty");
				// One row keyed to the holder in whichever of the four tables the case names is
				// enough to count as a portfolio.
				db.Execute("INSERT INTO " + investmentTable + " (AccoID) VALUES (?)", holder);

				AccountsCommonLibAccessDAL dal = new AccountsCommonLibAccessDAL(db.DataLib);
				Assert.True(dal.IsPortFolioExists(holder));
				Assert.False(dal.IsPortFolioExists(empty));
			}
		}

		[Fact]
		public void GetAccountsCount_CountsTheAccounts()
		{
			using (TestDatabase db = new TestDatabase())
			{
				AccountsCommonLibAccessDAL dal = new AccountsCommonLibAccessDAL(db.DataLib);
				Assert.Equal(0, dal.GetAccountsCount());
				AddAccount(db, "A");
				AddAccount(db, "B");
				AddAccount(db, "C");
				Assert.Equal(3, dal.GetAccountsCount());
			}
		}

		[Fact]
		public void AccountLimit_NoLimitRowMeansNoLimit()
		{
			using (TestDatabase db = new TestDatabase())
			{
				AddAccount(db, "A");
				AddAccount(db, "B");

				AccountsCommonLibAccessDAL dal = new AccountsCommonLibAccessDAL(db.DataLib);
				// With no UWAccoAllo row the allowed total reads as 0 and, even with two accounts
				// present, the limit is not reached; a stored 0 is treated the same way.
				Assert.Equal(0, dal.GetTotalAccountsAllowed());
				Assert.False(dal.IsReachMaxCount());

				db.Execute("INSERT INTO UWAccoAllo (TotaAccoAllo) VALUES (?)", 0);
				Assert.Equal(0, dal.GetTotalAccountsAllowed());
				Assert.False(dal.IsReachMaxCount());
			}
		}

		[Theory]
		[InlineData(2, 1, false)]
		[InlineData(2, 2, true)]
		public void IsReachMaxCount_ComparesTheAccountsWithTheLicenceLimit(int limit, int accounts, bool reached)
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWAccoAllo (TotaAccoAllo) VALUES (?)", limit);
				for (int i = 0; i < accounts; i++)
					AddAccount(db, "Account " + i);

				AccountsCommonLibAccessDAL dal = new AccountsCommonLibAccessDAL(db.DataLib);
				Assert.Equal(limit, dal.GetTotalAccountsAllowed());
				// Limit 2 with 1 account is not reached, but with 2 accounts it is, so equality
				// already counts as reaching the limit.
				Assert.Equal(reached, dal.IsReachMaxCount());
			}
		}

		[Fact]
		public void GetAllAccountsHavingCustIdenNumb_ReturnsOnlyThoseWithOne()
		{
			using (TestDatabase db = new TestDatabase())
			{
				AddAccount(db, "None");
				AddAccount(db, "Blank", "");
				int withOne = AddAccount(db, "With", "CIN-42");

				DataTable accounts = new AccountsCommonLibAccessDAL(db.DataLib).GetAllAccountsHavingCustIdenNumb();

				// The null and the empty CustIdenNumb are both left out, so exactly one row, the
				// CIN-42 account, comes back.
				DataRow row = Assert.Single(accounts.Rows.Cast<DataRow>());
				Assert.Equal(withOne, Convert.ToInt32(row["AccoID"]));
				Assert.Equal("CIN-42", row["CustIdenNumb"]);
			}
		}

		[Fact]
		public void UpdateHeadMembID_SetsAndClearsTheGroupHead()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWGrouMast (GrouName) VALUES (?)", "Family");
				db.Execute("INSERT INTO UWGrouMast (GrouName) VALUES (?)", "Other");
				AccountsCommonLibAccessDAL dal = new AccountsCommonLibAccessDAL(db.DataLib);

				// Only group 1 changes and group 2 stays DBNull; passing null for the member then
				// writes DBNull back into group 1.
				dal.UpdateHeadMembID(7, 1);
				Assert.Equal(7, Convert.ToInt32(db.Scalar("SELECT HeadMembID FROM UWGrouMast WHERE GrouID = ?", 1)));
				Assert.Equal(DBNull.Value, db.Scalar("SELECT HeadMembID FROM UWGrouMast WHERE GrouID = ?", 2));

				dal.UpdateHeadMembID(null, 1);
				Assert.Equal(DBNull.Value, db.Scalar("SELECT HeadMembID FROM UWGrouMast WHERE GrouID = ?", 1));
			}
		}

		[Fact]
		public void UpdateHeadMembID_UnderATransaction_CommitsOrRollsBack()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO UWGrouMast (GrouName, HeadMembID) VALUES (?, ?)", "Family", 3);
				AccountsCommonLibAccessDAL dal = new AccountsCommonLibAccessDAL(db.DataLib);

				using (IDbConnection connection = db.DataLib.GetConnection())
				{
					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						// The update runs inside the caller's transaction, so rolling back keeps
						// HeadMembID at 3, and only the committed run makes it 9.
						dal.UpdateHeadMembID(9, 1, transaction);
						transaction.Rollback();
					}
					Assert.Equal(3, Convert.ToInt32(db.Scalar("SELECT HeadMembID FROM UWGrouMast WHERE GrouID = ?", 1)));

					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						dal.UpdateHeadMembID(9, 1, transaction);
						transaction.Commit();
					}
					Assert.Equal(9, Convert.ToInt32(db.Scalar("SELECT HeadMembID FROM UWGrouMast WHERE GrouID = ?", 1)));
				}
			}
		}
	}
}
