// Stand-in for the Jet OLE DB provider (System.Data.OleDb cannot run on Linux), written for this project.
// The database is a SQLite file at the connection string's Data Source; Microsoft.Data.Sqlite does the work.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace System.Data.OleDb
{
    /// <summary>
    /// A connection to a "Jet database": a SQLite file opened in WAL mode, so that readers never wait
    /// on a writer and a write that meets another connection's write transaction fails at once.
    /// </summary>
    public sealed class OleDbConnection : IDbConnection
    {
        private string connectionString = string.Empty;
        private string dataSource = string.Empty;
        private int tempCount;
        internal SqliteConnection Inner;
        internal OleDbTransaction Active;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>Provider=Microsoft.Jet.OLEDB.4.0;Data Source=file (only Data Source is used).</summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? string.Empty;
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                dataSource = builder.TryGetValue("Data Source", out object path) ? Convert.ToString(path) : string.Empty;
            }
        }

        public int ConnectionTimeout => 15;
        public string Database => string.Empty;
        public ConnectionState State => Inner != null ? ConnectionState.Open : ConnectionState.Closed;

        public void Open()
        {
            if (Inner != null) throw new InvalidOperationException("The connection is already open.");
            if (dataSource.Length == 0 || !File.Exists(dataSource)) throw new OleDbException("Could not find file '" + dataSource + "'.");
            var builder = new SqliteConnectionStringBuilder { DataSource = dataSource, Mode = SqliteOpenMode.ReadWrite, Pooling = false };
            Inner = new SqliteConnection(builder.ToString());
            try
            {
                Inner.Open();
                if (!"wal".Equals(Scalar("PRAGMA journal_mode"))) Scalar("PRAGMA journal_mode=WAL");
                JetFunctions.Register(Inner);
            }
            catch (SqliteException e)
            {
                Inner.Dispose();
                Inner = null;
                throw OleDbException.Wrap(e);
            }
        }

        public void Close()
        {
            if (Inner == null) return;
            Inner.Dispose();
            Inner = null;
        }

        public void Dispose() => Close();
        IDbTransaction IDbConnection.BeginTransaction() => BeginTransaction();
        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il) => BeginTransaction();
        public void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        public IDbCommand CreateCommand() => throw new NotSupportedException("Use new OleDbCommand(text, connection).");

        /// <summary>Begins a deferred SQLite transaction (the write lock is taken at the first write).</summary>
        private OleDbTransaction BeginTransaction()
        {
            if (Inner == null) throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            if (Active != null) throw new InvalidOperationException("OleDbConnection does not support parallel transactions.");
            try
            {
                Active = new OleDbTransaction(this, Inner.BeginTransaction(IsolationLevel.Serializable, true));
            }
            catch (SqliteException e)
            {
                throw OleDbException.Wrap(e);
            }
            return Active;
        }

        /// <summary>
        /// A command on this connection and its open transaction, values bound as @p1, @p2, ...
        /// CommandTimeout -1: Microsoft.Data.Sqlite retries SQLITE_BUSY until the timeout has passed,
        /// and 0 means forever; a negative timeout makes it give up at once (busy_timeout is 0 too).
        /// </summary>
        internal SqliteCommand NewCommand(string sql, IList<object> values)
        {
            SqliteCommand cmd = Inner.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = -1;
            cmd.Transaction = Active != null ? Active.Inner : null;
            for (int i = 0; i < values.Count; i++) cmd.Parameters.AddWithValue("@p" + (i + 1), values[i] ?? DBNull.Value);
            return cmd;
        }

        internal object Scalar(string sql, params object[] values)
        {
            using (SqliteCommand cmd = NewCommand(sql, values)) return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Prepares sql without running it: returns the declared types of its result columns (null for
        /// expressions) and SQLite's error (null when it prepares).
        /// </summary>
        internal string[] Describe(string sql, out string error)
        {
            int rc = raw.sqlite3_prepare_v2(Inner.Handle, sql, out sqlite3_stmt stmt, out string tail);
            error = rc == raw.SQLITE_OK ? null : raw.sqlite3_errmsg(Inner.Handle).utf8_to_string();
            using (stmt)
            {
                var types = new string[rc == raw.SQLITE_OK && stmt != null ? raw.sqlite3_column_count(stmt) : 0];
                for (int i = 0; i < types.Length; i++) types[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                return types;
            }
        }

        /// <summary>
        /// Copies table from another database file into a TEMP table on this connection (ATTACH is not
        /// allowed inside a transaction) and returns a subquery over it keeping the declared types.
        /// The copy has no rowid, so that filling it leaves @@Identity alone.
        /// </summary>
        internal string External(string path, string table, List<string> temps)
        {
            if (!File.Exists(path)) throw new OleDbException("Could not find file '" + path + "'.");
            string name = "temp.JetExternal" + (++tempCount), quoted = "\"" + table.Replace("\"", "\"\"") + "\"";
            var cols = new List<string>();
            var defs = new List<string> { "JetRow INTEGER PRIMARY KEY" };
            var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
            using (var source = new SqliteConnection(builder.ToString()))
            using (SqliteCommand read = source.CreateCommand())
            {
                source.Open();
                read.CommandText = "PRAGMA table_info(" + quoted + ")";
                using (SqliteDataReader r = read.ExecuteReader())
                {
                    while (r.Read())
                    {
                        cols.Add("\"" + r.GetString(1).Replace("\"", "\"\"") + "\"");
                        defs.Add(cols[cols.Count - 1] + " " + (r.IsDBNull(2) ? "" : r.GetString(2)));
                    }
                }
                if (cols.Count == 0) throw NotFound(table);
                Scalar("CREATE TABLE " + name + " (" + string.Join(", ", defs) + ") WITHOUT ROWID");
                temps.Add(name);
                read.CommandText = "SELECT " + string.Join(", ", cols) + " FROM " + quoted;
                var values = new object[cols.Count + 1];
                string marks = string.Join(", ", Enumerable.Range(1, values.Length).Select(i => "@p" + i));
                using (SqliteDataReader r = read.ExecuteReader())
                using (SqliteCommand insert = NewCommand("INSERT INTO " + name + " VALUES (" + marks + ")", values))
                {
                    for (long row = 1; r.Read(); row++)
                    {
                        insert.Parameters[0].Value = row;
                        for (int i = 0; i < r.FieldCount; i++) insert.Parameters[i + 1].Value = r.GetValue(i);
                        insert.ExecuteNonQuery();
                    }
                }
            }
            return "(SELECT " + string.Join(", ", cols) + " FROM " + name + ")";
        }

        internal void DropTemps(List<string> temps)
        {
            foreach (string name in temps)
            {
                try { Scalar("DROP TABLE " + name); } catch (SqliteException) { }
            }
        }

        private bool HasTable(string name) => (long)Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = @p1 COLLATE NOCASE AND type = 'table'", name) > 0;

        internal static OleDbException NotFound(string name) => new OleDbException("The Microsoft Jet database engine cannot find the input table or query '"
            + name + "'. Make sure it exists and that its name is spelled correctly.");

        /// <summary>A saved query's declared parameters (name, type) and body, or null when there is none.</summary>
        private string[][] LoadQuery(string name, out string body)
        {
            body = null;
            if (!HasTable("MSysJetQueries")) return null;
            using (SqliteCommand cmd = NewCommand("SELECT Body, Params FROM MSysJetQueries WHERE Name = @p1", new object[] { name }))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (!r.Read()) return null;
                body = r.GetString(0);
                return Array.ConvertAll(r.GetString(1).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries), line => line.Split('\t'));
            }
        }

        /// <summary>
        /// Stores CREATE PROCEDURE's saved query in MSysJetQueries (created on demand). A body that
        /// SQLite cannot parse is refused (missing tables and columns are let through).
        /// </summary>
        internal void SaveQuery(string name, string parameters, string body)
        {
            string old;
            Scalar("CREATE TABLE IF NOT EXISTS MSysJetQueries (Name TEXT PRIMARY KEY COLLATE NOCASE, Params TEXT, Body TEXT)");
            if (LoadQuery(name, out old) != null) throw new OleDbException("Object '" + name + "' already exists.");
            Scalar("INSERT INTO MSysJetQueries (Name, Params, Body) VALUES (@p1, @p2, @p3)", name, parameters, body);
            string sql = SavedQuery(name, new object[0], new List<object>(), (path, table) => "(SELECT 1)");
            string error;
            Describe(sql, out error);
            if (error != null && !error.StartsWith("no such", StringComparison.Ordinal))
            {
                Scalar("DELETE FROM MSysJetQueries WHERE Name = @p1", name);
                throw new OleDbException("Syntax error in saved query: " + error + " (" + sql + ")");
            }
        }

        /// <summary>
        /// Translates saved query name for running with args bound by position to its declared
        /// parameters (missing ones NULL); the converted values go to values.
        /// </summary>
        internal string SavedQuery(string name, IList<object> args, List<object> values, Func<string, string, string> external)
        {
            string body;
            string[][] pars = LoadQuery(name, out body);
            if (pars == null) throw NotFound(name);
            if (args.Count > pars.Length)
            {
                throw new OleDbException("Too many parameters for query '" + name + "': it declares " + pars.Length + ", got " + args.Count + ".");
            }
            var names = new List<string>();
            foreach (string[] p in pars)
            {
                values.Add(JetValues.ToDb(names.Count < args.Count ? args[names.Count] : null, JetValues.ClrType(p[1])));
                names.Add(p[0]);
            }
            int placeholders = 0;
            return JetSql.Translate(JetSql.Lex(body), names, external, ref placeholders);
        }
    }

    /// <summary>A transaction on an OleDbConnection (a deferred SQLite transaction).</summary>
    public sealed class OleDbTransaction : IDbTransaction
    {
        private readonly OleDbConnection connection;
        internal SqliteTransaction Inner;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        IDbConnection IDbTransaction.Connection => connection;
        IsolationLevel IDbTransaction.IsolationLevel => IsolationLevel.ReadCommitted;
        public void Commit() => End(true);
        public void Rollback() => End(false);

        /// <summary>Rolls back when neither Commit nor Rollback was called.</summary>
        public void Dispose()
        {
            if (Inner != null) End(false);
        }

        private void End(bool commit)
        {
            SqliteTransaction t = Inner;
            if (t == null) throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable.");
            try
            {
                if (commit) t.Commit();
                else t.Rollback();
            }
            catch (SqliteException e)
            {
                // A failed commit leaves the transaction open for a rollback; a failed rollback
                // means SQLite has already ended it.
                if (commit) throw OleDbException.Wrap(e);
            }
            Inner = null;
            connection.Active = null;
            t.Dispose();
        }
    }

    /// <summary>The error raised for every failure of the database (SQLite's message kept).</summary>
    public class OleDbException : DbException
    {
        internal OleDbException(string message)
            : base(message)
        {
            HResult = unchecked((int)0x80004005);
        }

        internal OleDbException(string message, Exception inner)
            : base(message, inner)
        {
            HResult = unchecked((int)0x80004005);
        }

        internal static OleDbException Wrap(SqliteException e)
        {
            int code = e.SqliteErrorCode & 0xFF;
            if (code == 5 || code == 6) return new OleDbException("Could not update; currently locked. (" + e.Message + ")", e);
            return new OleDbException(e.Message, e);
        }
    }
}
