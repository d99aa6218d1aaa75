/*
 * Builds an empty Access file under a unique temp name, runs the statements of Database/WMagic.sql
 * against it, inserts three accounts, then prints what AccountsCommonLibAccessDAL reports and
 * deletes the file.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM;

namespace Example
{
	/// <summary>
	/// The library's example: makes a database from WMagic.sql in a temp folder, puts in a few
	/// accounts and prints what AccountsCommonLibAccessDAL says of them.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			// The "N" format gives 32 hex digits without hyphens, so each run gets its own file.
			string file = Path.Combine(Path.GetTempPath(), "wmagic-example-" + Guid.NewGuid().ToString("N") + ".mdb");
			File.Create(file).Dispose();
			DataLib dataLib = new DataLib("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file);

			// Comment lines ("--" after leading blanks) are dropped before splitting, so a
			// semicolon inside a comment cannot end a statement.
			string script = string.Join("\n", File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Database", "WMagic.sql")).Where(l => !l.TrimStart().StartsWith("--")));
			// A statement ends only at a semicolon followed by optional spaces or tabs and then a
			// line break or the end of the text.
			foreach (string statement in Regex.Split(script, @";[ \t]*(?:\n|$)").Where(s => s.Trim() != ""))
				dataLib.ExecuteNonQuery(CommandType.Text, statement);

			foreach (string[] account in new[] { new[] { "Asha Rao", "CIN-1001" }, new[] { "Vikram Shah", null }, new[] { "Meera Iyer", "CIN-1003" } })
			{
				// OLE DB binds ? markers by position, so the order of the parameters, not their
				// names, matches the columns, and the null identity number goes in as
				// DBNull.Value.
				dataLib.ExecuteNonQuery(CommandType.Text, "INSERT INTO UWAccoMast (AccoName, CustIdenNumb) VALUES (?, ?)",
					new IDbDataParameter[] { new OleDbParameter("@AccoName", account[0]), new OleDbParameter("@CustIdenNumb", (object)account[1] ?? DBNull.Value) });
			}

			AccountsCommonLibAccessDAL accounts = new AccountsCommonLibAccessDAL(dataLib);
			Console.WriteLine("Accounts: " + accounts.GetAccountsCount());
			Console.WriteLine("Accounts allowed: " + accounts.GetTotalAccountsAllowed() + " (0: no limit)");
			Console.WriteLine("Limit reached: " + accounts.IsReachMaxCount());
			foreach (DataRow row in accounts.GetAllAccountsHavingCustIdenNumb().Rows)
				Console.WriteLine("Has a customer identity number: " + row["AccoName"] + " (" + row["CustIdenNumb"] + ")");

			File.Delete(file);
		}
	}
}
