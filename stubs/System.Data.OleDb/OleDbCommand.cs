// Stand-in for the Jet OLE DB provider (System.Data.OleDb cannot run on Linux), written for this project.
// Commands, parameters and the data adapter.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>The OLE DB types the project names.</summary>
    public enum OleDbType
    {
        Integer = 3,
        DBDate = 133
    }

    /// <summary>A parameter, bound by position (as OLE DB binds), never by name.</summary>
    public sealed class OleDbParameter : IDbDataParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
            OleDbType = dataType;
        }

        public object Value { get; set; }
        public string ParameterName { get; set; }
        internal OleDbType OleDbType { get; }

        // The rest of IDbDataParameter, which nothing reads.
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public bool IsNullable => false;
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public int Size { get; set; }
    }

    /// <summary>The parameters of an OleDbCommand, in the order they are bound.</summary>
    public sealed class OleDbParameterCollection
    {
        private readonly List<OleDbParameter> items = new List<OleDbParameter>();

        internal int Count => items.Count;
        internal OleDbParameter this[int index] => items[index];

        public int Add(IDbDataParameter parameter)
        {
            items.Add((OleDbParameter)parameter);
            return items.Count - 1;
        }
    }

    /// <summary>
    /// A Jet SQL command: Text (with ? placeholders, or EXEC saved-query args) or StoredProcedure
    /// (the saved query's name). It runs on the connection's open transaction when there is one.
    /// </summary>
    public sealed class OleDbCommand
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        /// <summary>transaction is the connection's open one, which the command runs on in any case.</summary>
        public OleDbCommand(string commandText, OleDbConnection connection, OleDbTransaction transaction)
            : this(commandText, connection)
        {
        }

        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>Runs the command; returns the rows affected.</summary>
        public int ExecuteNonQuery() => Convert.ToInt32(Run(0, null));

        /// <summary>The first column of the first row (DBNull for NULL), or null when there is no row.</summary>
        public object ExecuteScalar() => Run(1, null);

        internal int Fill(DataTable table) => (int)Run(2, table);

        private object Run(int mode, DataTable table)
        {
            OleDbConnection c = connection;
            if (c == null || c.Inner == null) throw new InvalidOperationException("The command requires an open and available Connection.");
            var temps = new List<string>();
            try
            {
                var values = new List<object>();
                string sql = Prepare(c, values, temps);
                if (sql == null) return mode == 1 ? null : (object)0;
                using (SqliteCommand cmd = c.NewCommand(sql, values))
                {
                    if (mode == 0) return cmd.ExecuteNonQuery();
                    string error;
                    string[] declared = c.Describe(sql, out error);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        return mode == 1 ? ReadScalar(r, declared) : FillTable(r, declared, table);
                    }
                }
            }
            catch (SqliteException e)
            {
                throw OleDbException.Wrap(e);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                throw new OleDbException("Data type mismatch in criteria expression. (" + e.Message + ")", e);
            }
            catch (InvalidOperationException e)
            {
                throw new OleDbException(e.Message, e);
            }
            finally
            {
                c.DropTemps(temps);
            }
        }

        /// <summary>Translates the command to SQLite SQL (null when it was carried out here, as CREATE PROCEDURE is).</summary>
        private string Prepare(OleDbConnection c, List<object> values, List<string> temps)
        {
            string text = (commandText ?? string.Empty).Trim().TrimEnd(';').Trim();
            Func<string, string, string> external = (path, table) => c.External(path, table, temps);
            if (CommandType == CommandType.StoredProcedure)
            {
                var args = new List<object>();
                for (int i = 0; i < Parameters.Count; i++) args.Add(Parameters[i].Value);
                return c.SavedQuery(text, args, values, external);
            }
            List<Tok> t = JetSql.Lex(text);
            int f = JetSql.Next(t, -1), s = JetSql.Next(t, f);
            if (f < t.Count && (t[f].Is("EXEC") || t[f].Is("EXECUTE")))
            {
                if (s >= t.Count) throw JetSql.Syntax(text);
                return c.SavedQuery(t[s].Name, JetSql.ExecArgs(t, s + 1), values, external);
            }
            if (f < t.Count && s < t.Count && t[f].Is("CREATE") && t[s].Is("PROCEDURE"))
            {
                string name, body;
                string pars = JetSql.ParseProcedure(t, s, out name, out body);
                c.SaveQuery(name, pars, body);
                return null;
            }
            int placeholders = 0;
            string sql = JetSql.Translate(t, null, external, ref placeholders);
            if (placeholders > Parameters.Count) throw new OleDbException("No value given for one or more required parameters.");
            for (int i = 0; i < placeholders; i++)
            {
                OleDbType type = Parameters[i].OleDbType;
                values.Add(JetValues.ToDb(Parameters[i].Value, type == OleDbType.DBDate ? typeof(DateTime) : type == OleDbType.Integer ? typeof(int) : null));
            }
            return sql;
        }

        private static object ReadScalar(SqliteDataReader r, string[] declared)
        {
            if (r.FieldCount == 0 || !r.Read()) return null;
            object v = r.GetValue(0);
            return JetValues.FromDb(v, JetValues.ClrType(declared.Length > 0 ? declared[0] : null) ?? JetValues.Infer(new[] { v }));
        }

        private static int FillTable(SqliteDataReader r, string[] declared, DataTable table)
        {
            int n = r.FieldCount;
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                r.GetValues(row);
                rows.Add(row);
            }
            var columns = new DataColumn[n];
            var types = new Type[n];
            for (int i = 0; i < n; i++)
            {
                int col = i;
                types[i] = JetValues.ClrType(i < declared.Length ? declared[i] : null) ?? JetValues.Infer(rows.ConvertAll(x => x[col]));
                columns[i] = table.Columns.Add(r.GetName(i), types[i]);
            }
            table.BeginLoadData();
            foreach (object[] row in rows)
            {
                DataRow dr = table.NewRow();
                for (int i = 0; i < n; i++) dr[columns[i]] = JetValues.FromDb(row[i], types[i]);
                table.Rows.Add(dr);
            }
            table.EndLoadData();
            return rows.Count;
        }
    }

    /// <summary>Fills a DataTable from a select command, columns typed from the Jet column types.</summary>
    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        /// <summary>Adds the result's columns and rows to dataTable (a new one); returns the rows added.</summary>
        public int Fill(DataTable dataTable) => selectCommand.Fill(dataTable);
    }
}
