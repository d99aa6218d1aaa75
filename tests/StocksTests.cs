/*
 * Tests StocksCommonLibAccessDAL's price and trade operations on fresh TestDatabase instances,
 * using a second database file as the price source for transfers. Bhav writes SWSTBhav rows, Price
 * reads them, and Source builds the source file. InCulture and Column are shared with other test
 * classes: InCulture runs a call under a different culture, and Column turns a column into text
 * for comparison.
 */
using System;
using System.Data;
using System.Globalization;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// Stock jobs of StocksCommonLibAccessDAL: price transfer from another file, prices of a scrip,
	/// deleting an account's trades in a scrip, and the price of a day.
	/// </summary>
	public class StocksTests
	{
		/// <summary>
		/// Mar4 and Apr3 are the inclusive bounds in GetBhavOfScrip. Apr3 is also a date with no
		/// prices in GetScripPrice.
		/// </summary>
		static readonly DateTime Mar4 = new DateTime(2024, 3, 4), Mar5 = new DateTime(2024, 3, 5), Apr3 = new DateTime(2024, 4, 3);

		static void Bhav(TestDatabase db, int scriID, int exchange, DateTime date, double bhav)
		{
			db.Execute("INSERT INTO SWSTBhav (ScriID, ExchType, BhavDate, Bhav) VALUES (?, ?, ?, ?)", scriID, exchange, date, bhav);
		}

		static object Price(TestDatabase db, int scriID, DateTime date)
		{
			// Reads only exchange 1's price and returns null when the row is missing.
			return db.Scalar("SELECT Bhav FROM SWSTBhav WHERE ScriID = ? AND ExchType = ? AND BhavDate = ?", scriID, 1, date);
		}

		/// <summary>Source file: scrip 10 (invested here on BSE) on two days, scrip 20 (not invested).</summary>
		static TestDatabase Source()
		{
			TestDatabase source = new TestDatabase();
			Bhav(source, 10, 1, Mar4, 101);
			Bhav(source, 10, 1, Mar5, 102);
			Bhav(source, 20, 1, Mar4, 201);
			return source;
		}

		[Fact]
		public void TransferStockPricesToWMagicDB_InsertsMissingAndUpdatesHeldPricesOfInvestedScrips()
		{
			using (TestDatabase db = new TestDatabase())
			using (TestDatabase source = Source())
			{
				// A trade in scrip 10 on exchange 1 marks the scrip as invested, and Mar4 already
				// holds an older price of 99.
				db.Execute("INSERT INTO UWSTTransaction (DemaAccoID, ScriID, ExchID) VALUES (?, ?, ?)", 1, 10, 1);
				Bhav(db, 10, 1, Mar4, 99);

				// Scrip 0 transfers every invested scrip. Mar4 is overwritten to 101 and Mar5 is
				// inserted. Scrip 20 has no trade here and is not copied.
				Assert.True(new StocksCommonLibAccessDAL(db.DataLib).TransferStockPricesToWMagicDB(source.FilePath, 0, 1));

				Assert.Equal(101d, Price(db, 10, Mar4));
				Assert.Equal(102d, Price(db, 10, Mar5));
				Assert.Null(Price(db, 20, Mar4));
			}
		}

		[Fact]
		public void TransferStockPricesToWMagicDB_OneScrip_ImportsOnlyWhenItHasNoPrices()
		{
			using (TestDatabase db = new TestDatabase())
			using (TestDatabase source = Source())
			{
				db.Execute("INSERT INTO UWSTTransaction (DemaAccoID, ScriID, ExchID) VALUES (?, ?, ?)", 1, 10, 1);
				StocksCommonLibAccessDAL stocks = new StocksCommonLibAccessDAL(db.DataLib);
				using (IDbConnection connection = db.DataLib.GetConnection())
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					// Transfers scrip 10 alone, inside the caller's transaction. The scrip has no
					// prices yet, so both source days are copied.
					Assert.True(stocks.TransferStockPricesToWMagicDB(source.FilePath, 10, 1, transaction));
					transaction.Commit();
				}
				Assert.Equal(2, Convert.ToInt32(db.Scalar("SELECT Count(*) FROM SWSTBhav WHERE ScriID = ?", 10)));

				// After the source prices change to 150, a second import leaves Mar4 at 101
				// because the scrip already has prices.
				source.Execute("UPDATE SWSTBhav SET Bhav = ? WHERE ScriID = ?", 150, 10);
				Assert.True(stocks.TransferStockPricesToWMagicDB(source.FilePath, 10, 1));
				Assert.Equal(101d, Price(db, 10, Mar4));
			}
		}

		[Fact]
		public void GetBhavOfScrip_ReturnsThePricesBetweenTheDates()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Prices for scrip 10 from Mar 3 to Apr 4 across exchanges 1 and 2, plus one price
				// for scrip 11. Only scrip 10's prices from Mar4 to Apr3 should be returned.
				Bhav(db, 10, 1, new DateTime(2024, 3, 3), 100);
				Bhav(db, 10, 1, Mar4, 101);
				Bhav(db, 10, 2, Apr3, 103);
				Bhav(db, 10, 1, new DateTime(2024, 4, 4), 104);
				Bhav(db, 11, 1, Mar5, 1);

				// Runs under de-DE, so the result must not depend on culture-specific date
				// formatting.
				DataTable prices = InCulture("de-DE", () => new StocksCommonLibAccessDAL(db.DataLib).GetBhavOfScrip(10, Mar4, Apr3));

				// Both range ends are inclusive and the exchange does not filter the rows, which
				// come back in date order.
				Assert.Equal(new[] { "101", "103" }, Column(prices, "Bhav"));
				Assert.Equal(Mar4, (DateTime)prices.Rows[0]["BhavDate"]);
			}
		}

		[Fact]
		public void DeleteStocksAccountScripTransactions_LogsAndDeletesOnlyThatAccountsTradesInTheScrip()
		{
			using (TestDatabase db = new TestDatabase())
			{
				// Table ID 30 names UWSTTransaction and is the ID under which deleted trade keys
				// are logged.
				db.Execute("INSERT INTO SWTablMast (TablID, TablName) VALUES (?, ?)", 30, "UWSTTransaction");
				db.Execute("INSERT INTO UWDemaAccoMast (AccoID) VALUES (?)", 1);
				db.Execute("INSERT INTO UWDemaAccoMast (AccoID) VALUES (?)", 2);
				foreach (object[] trade in new[] { new object[] { 1, 10 }, new object[] { 1, 10 }, new object[] { 1, 11 }, new object[] { 2, 10 } })
					db.Execute("INSERT INTO UWSTTransaction (DemaAccoID, ScriID, ExchID) VALUES (?, ?, ?)", trade[0], trade[1], 1);

				// Only account 1's two trades in scrip 10, TranIDs 1 and 2, are deleted and
				// logged. Its scrip 11 trade and account 2's trade remain.
				Assert.True(new StocksCommonLibAccessDAL(db.DataLib).DeleteStocksAccountScripTransactions(1, 10));

				Assert.Equal(new[] { "3", "4" }, Column(db.Table("SELECT TranID FROM UWSTTransaction ORDER BY TranID")));
				Assert.Equal(new[] { "1", "2" }, Column(db.Table("SELECT PrimKeyValue FROM UWTablDataDeleLog WHERE TablID = ? ORDER BY PrimKeyValue", 30)));
			}
		}

		/// <summary>
		/// Exchanges 1 and 2 return their own Mar5 prices, while the exchange 3 case expects 0 even
		/// though 301 is stored for it. A date without a price gives 0, and de-DE must give the
		/// same results.
		/// </summary>
		[Theory]
		[InlineData(1, 101)]
		[InlineData(2, 201)]
		[InlineData(3, 0)]
		public void GetScripPrice_ReturnsThePriceOnTheExchangeThatDayOrZero(byte exchange, double expected)
		{
			using (TestDatabase db = new TestDatabase())
			{
				Bhav(db, 10, 1, Mar5, 101);
				Bhav(db, 10, 2, Mar5, 201);
				Bhav(db, 10, 3, Mar5, 301);
				Bhav(db, 10, 1, Mar4, 100);
				StocksCommonLibAccessDAL stocks = new StocksCommonLibAccessDAL(db.DataLib);

				Assert.Equal(expected, stocks.GetScripPrice(10, exchange, Mar5));
				Assert.Equal(0d, stocks.GetScripPrice(10, exchange, Apr3));
				Assert.Equal(expected, InCulture("de-DE", () => stocks.GetScripPrice(10, exchange, Mar5)));
			}
		}

		/// <summary>The call's result under another culture, whose month names and date separator differ.</summary>
		internal static T InCulture<T>(string name, Func<T> call)
		{
			// The caller's culture is restored in finally, even when the call throws, so later
			// tests are unaffected.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(name);
			try { return call(); }
			finally { CultureInfo.CurrentCulture = culture; }
		}

		/// <summary>A column's values as text, in row order.</summary>
		internal static string[] Column(DataTable table, string column = null)
		{
			string[] values = new string[table.Rows.Count];
			for (int i = 0; i < values.Length; i++)
				values[i] = Convert.ToString(column == null ? table.Rows[i][0] : table.Rows[i][column]);
			return values;
		}
	}
}
