/*
 * Tests PolicyCommonLibAccessDAL against a fresh TestDatabase in each test. Each test inserts its
 * own rows with db.Execute, calls one DAL method, and checks the rows read back through db.Table
 * or db.Scalar. Policies builds the shared fixture of one account, two policies, two funds and
 * their NAVs. Values flattens fund-value rows into sorted text for comparison. Transactional tests
 * open a connection from db.DataLib and pass its transaction in, then commit or roll back before
 * reading the results.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// Policy jobs of PolicyCommonLibAccessDAL: cash flow rules, premium deposits and dates, fund
	/// values, life fund NAV transfer, master data and the policy list.
	/// </summary>
	public class PolicyTests
	{
		/// <summary>
		/// Fixed dates shared by the fixture and the tests. Mar5 is earlier than Apr5, and this
		/// order decides which NAV counts as the latest.
		/// </summary>
		static readonly DateTime Mar5 = new DateTime(2024, 3, 5), Apr5 = new DateTime(2024, 4, 5);

		/// <summary>Account 1 (group 3) holding policies P1 (units in funds 1 and 2) and P2 (units
		/// in fund 1); fund 1 has NAVs on two days, fund 2 on one.</summary>
		static void Policies(TestDatabase db)
		{
			// The rows below refer to AccoID 1 and PoliKey 1 and 2, so they rely on these inserts
			// receiving those keys in insertion order.
			db.Execute("INSERT INTO UWAccoMast (AccoName, GrouID) VALUES (?, ?)", "Anil", 3);
			db.Execute("INSERT INTO SWLIPoliStat (PoliStatID, PoliStatName) VALUES (?, ?)", 1, "In force");
			db.Execute("INSERT INTO UWLIPolicy (PoliNumb, AccoID, PoliStatCode) VALUES (?, ?, ?)", "P1", 1, 1);
			db.Execute("INSERT INTO UWLIPolicy (PoliNumb, AccoID, PoliStatCode) VALUES (?, ?, ?)", "P2", 1, 1);
			db.Execute("INSERT INTO SWLIFundMast (FundID, FundName) VALUES (?, ?)", 1, "Equity");
			db.Execute("INSERT INTO SWLIFundMast (FundID, FundName) VALUES (?, ?)", 2, "Debt");
			// Holdings: P1 has 10 units of fund 1 and 4 of fund 2, and P2 has 3.2 of fund 1. Fund
			// 1's latest NAV is 15.5 on Apr5, and fund 2's only NAV is 20.
			db.Execute("INSERT INTO UWLIPoliFundBala (PoliKey, FundID, CBUnits) VALUES (?, ?, ?)", 1, 1, 10);
			db.Execute("INSERT INTO UWLIPoliFundBala (PoliKey, FundID, CBUnits) VALUES (?, ?, ?)", 1, 2, 4);
			db.Execute("INSERT INTO UWLIPoliFundBala (PoliKey, FundID, CBUnits) VALUES (?, ?, ?)", 2, 1, 3.2);
			db.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 1, Mar5, 12);
			db.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 1, Apr5, 15.5);
			db.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 2, Mar5, 20);
		}

		/// <summary>Each row as "policy fund NAV units value".</summary>
		static string[] Values(DataTable table)
		{
			// Rows are sorted by policy and then fund name, so the expected arrays do not depend
			// on the query's row order. string.Join formats each value in the current culture.
			return Array.ConvertAll(table.Select("", "PoliNumb, FundName"), row => string.Join(" ", row["PoliNumb"], row["FundName"], row["NAV"], row["UnitsHeld"], row["FundValue"]));
		}

		[Fact]
		public void GetProductCashFlowRules_ReturnsTheRulesOfTheProductAndTerm()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Only two of the four rules match ProdID 5 and Term 20; the others differ in term
				// or product. The matching rules are inserted with year 10 before year 5, so the
				// expected order 5, 10 shows that the result is sorted by PoliYear.
				db.Execute("INSERT INTO SWLIProdCashFlowRule (ProdID, Term, PoliYear, SumAssuPerc) VALUES (?, ?, ?, ?)", 5, 20, 10, 15);
				db.Execute("INSERT INTO SWLIProdCashFlowRule (ProdID, Term, PoliYear, SumAssuPerc) VALUES (?, ?, ?, ?)", 5, 20, 5, 10);
				db.Execute("INSERT INTO SWLIProdCashFlowRule (ProdID, Term, PoliYear, SumAssuPerc) VALUES (?, ?, ?, ?)", 5, 25, 5, 20);
				db.Execute("INSERT INTO SWLIProdCashFlowRule (ProdID, Term, PoliYear, SumAssuPerc) VALUES (?, ?, ?, ?)", 6, 20, 5, 30);
				DBParameters parameters = new DBParameters();
				parameters.Add("Term", 20);
				parameters.Add("ProdID", 5);

				DataTable rules = new PolicyCommonLibAccessDAL(db.DataLib).GetProductCashFlowRules(parameters);

				Assert.Equal(new[] { "5", "10" }, StocksTests.Column(rules, "PoliYear"));
				Assert.Equal(new[] { "10", "15" }, StocksTests.Column(rules, "SumAssuPerc"));
			}
		}

		/// <summary>
		/// No deposit gives false, and so does one unmodified deposit. One deposit whose ModiOn
		/// differs from CreaOn gives true, as do two deposits.
		/// </summary>
		[Theory]
		[InlineData(0, false, false)]
		[InlineData(1, false, false)]
		[InlineData(1, true, true)]
		[InlineData(2, false, true)]
		public void IsPremDepoOrRecordUpdated_TrueForMoreThanOneDepositOrAModifiedOne(int deposits, bool modified, bool expected)
		{
			using (TestDatabase db = new TestDatabase())
			{
				for (int i = 0; i < deposits; i++)
					db.Execute("INSERT INTO UWLIPremDepo (PoliKey, CreaOn, ModiOn) VALUES (?, ?, ?)", 1, Mar5, modified ? Apr5 : Mar5);
				// A modified deposit of policy 2 is present in every case and must not count
				// toward policy 1's answer; this is what keeps the zero-deposit case false.
				db.Execute("INSERT INTO UWLIPremDepo (PoliKey, CreaOn, ModiOn) VALUES (?, ?, ?)", 2, Mar5, Apr5);

				Assert.Equal(expected, new PolicyCommonLibAccessDAL(db.DataLib).IsPremDepoOrRecordUpdated(1));
			}
		}

		[Fact]
		public void SaveNextPremiumDate_SetsThePolicysDatesInTheCallersTransaction()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Policies(db);
				PolicyCommonLibAccessDAL policies = new PolicyCommonLibAccessDAL(db.DataLib);
				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					// The write made through the transactional overload is rolled back. The plain
					// overload then commits FUPDate Mar5 and DueDate Apr5 on policy 2.
					policies.SaveNextPremiumDate(Apr5, Apr5, 2, transaction);
					transaction.Rollback();
				}
				policies.SaveNextPremiumDate(Mar5, Apr5, 2);

				DataTable dates = db.Table("SELECT FUPDate, DueDate FROM UWLIPolicy ORDER BY PoliKey");
				// Policy 1's FUPDate stays null, so only the given PoliKey is updated.
				Assert.Equal(DBNull.Value, dates.Rows[0]["FUPDate"]);
				Assert.Equal(Mar5, (DateTime)dates.Rows[1]["FUPDate"]);
				Assert.Equal(Apr5, (DateTime)dates.Rows[1]["DueDate"]);
			}
		}

		[Fact]
		public void GetPolicyFundValues_ValuesEachPolicysUnitsAtTheLatestNAV()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Policies(db);
				PolicyCommonLibAccessDAL policies = new PolicyCommonLibAccessDAL(db.DataLib);
				DBParameters policy = new DBParameters();
				policy.Add("PoliKey", 1);

				// Each value is units times the fund's latest NAV. Fund 1 uses 15.5 from Apr5
				// rather than 12, giving 10 × 15.5 = 155. Fund 2 gives 4 × 20 = 80.
				Assert.Equal(new[] { "P1 Debt 20 4 80", "P1 Equity 15.5 10 155" }, Values(policies.GetPolicyFundValues((object)policy)));
				// A null DBParameters applies no filter and returns all three holdings.
				Assert.Equal(3, policies.GetPolicyFundValues((DBParameters)null).Rows.Count);
				// The string overload takes an SQL condition, and an empty condition returns every
				// holding.
				DataTable all = policies.GetPolicyFundValues("");
				// P2's value is 3.2 × 15.5 = 49.6, which comes back as 50, so FundValue is rounded
				// to a whole number.
				Assert.Equal(new[] { "P1 Debt 20 4 80", "P1 Equity 15.5 10 155", "P2 Equity 15.5 3.2 50" }, Values(all));
				// Each row also carries the account's GrouID, which is 3 in the fixture.
				Assert.Equal(3, all.Rows[0]["GrouID"]);
				// The condition uses P as the alias of the policy table, so callers must write
				// conditions using the query's own aliases.
				Assert.Equal(new[] { "P2 Equity 15.5 3.2 50" }, Values(policies.GetPolicyFundValues("P.PoliNumb = 'P2'")));
			}
		}

		[Fact]
		public void TransferLIFundNAVToWMagicDB_CopiesNAVsOfInvestedFunds()
		{
			using (TestDatabase db = new TestDatabase())
			using (TestDatabase source = new TestDatabase())
			{
				// Funds 1 and 2 hold units here, while fund 3 holds none, so fund 3's source NAV
				// is not copied by either call. Fund 1 already has an NAV of 11 on Mar5.
				db.Execute("INSERT INTO UWLIPoliFundBala (PoliKey, FundID, CBUnits) VALUES (?, ?, ?)", 1, 1, 10);
				db.Execute("INSERT INTO UWLIPoliFundBala (PoliKey, FundID, CBUnits) VALUES (?, ?, ?)", 1, 2, 10);
				db.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV) VALUES (?, ?, ?)", 1, Mar5, 11);
				// Each source NAV carries an UpdaActi flag, and the flag is copied along with the
				// value.
				source.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV, UpdaActi) VALUES (?, ?, ?, ?)", 1, Mar5, 12, "U");
				source.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV, UpdaActi) VALUES (?, ?, ?, ?)", 1, Apr5, 13, "I");
				source.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV, UpdaActi) VALUES (?, ?, ?, ?)", 2, Apr5, 20, "I");
				source.Execute("INSERT INTO SWLINAVHist (FundID, NAVDate, NAV, UpdaActi) VALUES (?, ?, ?, ?)", 3, Apr5, 30, "I");
				PolicyCommonLibAccessDAL policies = new PolicyCommonLibAccessDAL(db.DataLib);

				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					// Passing fund ID 1 limits this transfer to fund 1. The Mar5 row is updated
					// from 11 to 12 and the Apr5 row is inserted, while fund 2's NAV is left for
					// the next call.
					Assert.True(policies.TransferLIFundNAVToWMagicDB(source.FilePath, 1, transaction));
					transaction.Commit();
				}
				Assert.Equal(new[] { "12 U", "13 I" }, Array.ConvertAll(db.Table("SELECT NAV, UpdaActi FROM SWLINAVHist ORDER BY FundID, NAVDate").Select(), row => row[0] + " " + row[1]));

				// Fund ID 0 with no transaction transfers every invested fund and adds fund 2's
				// NAV of 20. Fund 1's rows are passed again but produce no duplicates.
				Assert.True(policies.TransferLIFundNAVToWMagicDB(source.FilePath, 0, null));
				Assert.Equal(new[] { "12", "13", "20" }, StocksTests.Column(db.Table("SELECT NAV FROM SWLINAVHist ORDER BY FundID, NAVDate")));
			}
		}

		[Fact]
		public void LifePolicyMasterDataGet_ReturnsInsurersProductsFundsAndRiders()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("INSERT INTO SWLIInsuMast (InsuID, InsuShorName) VALUES (?, ?)", 1, "LIC");
				db.Execute("INSERT INTO SWLIProdMast (ProdID, ProdCode, ProdShorName) VALUES (?, ?, ?)", 2, "E", "Endowment");
				db.Execute("INSERT INTO SWLIFundMast (FundID, VMProFundID, FundShorName) VALUES (?, ?, ?)", 3, 33, "Equity");
				db.Execute("INSERT INTO SWLIRideMast (RideID, VMProRideID, RideShorName) VALUES (?, ?, ?)", 4, 44, "Accident");

				// The argument is null here. The result holds one named table per master list, and
				// each table's row is read by column name.
				DataSet master = new PolicyCommonLibAccessDAL(db.DataLib).LifePolicyMasterDataGet(null);

				Assert.Equal("LIC", master.Tables["Insurers"].Rows[0]["InsuShorName"]);
				Assert.Equal("Endowment", master.Tables["Products"].Rows[0]["ProdShorName"]);
				Assert.Equal(33, Convert.ToInt32(master.Tables["Funds"].Rows[0]["VMProFundID"]));
				Assert.Equal("Accident", master.Tables["Riders"].Rows[0]["RideShorName"]);
			}
		}

		[Fact]
		public void GetAllPolicies_ListsEveryPolicyWithItsAccount()
		{
			using (TestDatabase db = new TestDatabase())
			{
				Policies(db);

				// Each policy is joined to its account, so every row carries the AccoName.
				DataTable all = new PolicyCommonLibAccessDAL(db.DataLib).GetAllPolicies();

				Assert.Equal(new[] { "P1", "P2" }, StocksTests.Column(all, "PoliNumb"));
				Assert.Equal(new[] { "Anil", "Anil" }, StocksTests.Column(all, "AccoName"));
			}
		}
	}
}
