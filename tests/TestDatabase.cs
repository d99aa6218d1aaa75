/*
 * Builds a throwaway database file in its own temp folder, runs the shipped WMagic.sql against it
 * one statement at a time through a DataLib, and offers helpers that run SQL with positional
 * values. Execute and Scalar go through the DataLib, while Table opens its own connection from it
 * and fills a DataTable. Dispose removes the whole folder.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bralerio.Shared.DataAccess;

namespace BackEnd.Tests
{
	/// <summary>
	/// A fresh database made from the shipped WMagic.sql in a temp folder, and a DataLib on it.
	/// Rows go in with parameterised SQL (? placeholders, bound by position).
	/// </summary>
	public sealed class TestDatabase : IDisposable
	{
		public readonly string FilePath;
		public readonly DataLib DataLib;

		public TestDatabase()
		{
			string folder = Path.Combine(Path.GetTempPath(), "wmagic-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			FilePath = Path.Combine(folder, "WMagic.mdb");
			File.Create(FilePath).Dispose();
			DataLib = new DataLib(ConnectionString(FilePath));
			// Lines that start with "--" after trimming are dropped before splitting, so a
			// semicolon inside a comment cannot cut a statement in two.
			string script = string.Join("\n", File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Database", "WMagic.sql")).Where(l => !l.TrimStart().StartsWith("--")));
			// A split needs a semicolon followed only by spaces or tabs and then a newline or the
			// end, so "A;\nB;  " gives "A", "B" and an empty piece, which is skipped; a semicolon
			// mid-line stays in its statement.
			foreach (string statement in Regex.Split(script, @";[ \t]*(?:\n|$)").Where(s => s.Trim() != ""))
				DataLib.ExecuteNonQuery(CommandType.Text, statement);
		}

		public static string ConnectionString(string file)
		{
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file;
		}

		public int Execute(string sql, params object[] values)
		{
			return DataLib.ExecuteNonQuery(CommandType.Text, sql, Parameters(values));
		}

		public object Scalar(string sql, params object[] values)
		{
			return DataLib.ExecuteScalar(CommandType.Text, sql, Parameters(values));
		}

		public DataTable Table(string sql, params object[] values)
		{
			DataTable table = new DataTable();
			// The connection is disposed once Fill has read every row, so the returned table holds
			// no open connection.
			using (OleDbConnection connection = (OleDbConnection)DataLib.GetConnection())
			{
				OleDbCommand command = new OleDbCommand(sql, connection);
				foreach (IDbDataParameter parameter in Parameters(values))
					command.Parameters.Add(parameter);
				new OleDbDataAdapter(command).Fill(table);
			}
			return table;
		}

		private static IDbDataParameter[] Parameters(object[] values)
		{
			// OleDb binds by position, so the names p0, p1 and so on only keep the parameters
			// apart, and a null argument is sent as DBNull.Value, which stores SQL NULL.
			return values.Select((v, i) => (IDbDataParameter)new OleDbParameter("p" + i, v ?? DBNull.Value)).ToArray();
		}

		public void Dispose()
		{
			// An IOException while deleting is swallowed, which leaves the folder behind rather
			// than failing the test.
			try { Directory.Delete(Path.GetDirectoryName(FilePath), true); } catch (IOException) { }
		}
	}
}
