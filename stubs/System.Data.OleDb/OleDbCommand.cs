// Stand-in for the Jet OLE DB provider (System.Data.OleDb cannot run on Linux), written for this project.
// Commands, parameters and the data adapter.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>The OLE DB types the project names.</summary>
    public enum OleDbType
    {
        Empty = 0,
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
        public OleDbType OleDbType { get; set; }
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public bool IsNullable { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public int Size { get; set; }
    }

    /// <summary>The parameters of an OleDbCommand, in the order they are bound.</summary>
    public sealed class OleDbParameterCollection : IEnumerable
    {
        private readonly List<OleDbParameter> items = new List<OleDbParameter>();

        public int Count => items.Count;
        public OleDbParameter this[int index] => items[index];
        public void Clear() => items.Clear();
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public OleDbParameter Add(OleDbParameter parameter)
        {
            items.Add(parameter);
            return parameter;
        }

        public int Add(IDbDataParameter parameter)
        {
            items.Add(parameter as OleDbParameter ?? new OleDbParameter(parameter.ParameterName, parameter.Value));
            return items.Count - 1;
        }
    }

    /// <summary>
    /// A Jet SQL command: Text (with ? placeholders, or EXEC saved-query args) or StoredProcedure
    /// (the saved query's name). It runs on the connection's open transaction when there is one.
    /// </summary>
    public sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand(string commandText, OleDbConnection connection)
            : this(commandText, connection, null)
        {
        }

        public OleDbCommand(string commandText, OleDbConnection connection, OleDbTransaction transaction)
        {
            CommandText = commandText;
            Connection = connection;
            Transaction = transaction;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public int CommandTimeout { get; set; } = 30;
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>Runs the command; returns the rows affected.</summary>
        public int ExecuteNonQuery() => Convert.ToInt32(Run(0, null));

        /// <summary>The first column of the first row (DBNull for NULL), or null when there is no row.</summary>
        public object ExecuteScalar() => Run(1, null);

        internal int Fill(DataTable table) => (int)Run(2, table);

        public void Dispose()
        {
        }

        private object Run(int mode, DataTable table)
        {
            OleDbConnection c = Connection;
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
            string text = (CommandText ?? string.Empty).Trim().TrimEnd(';').Trim();
            Func<string, string, string> external = (path, table) => c.External(path, table, temps);
            var args = new List<object>();
            foreach (OleDbParameter p in Parameters) args.Add(p.Value);
            if (CommandType == CommandType.StoredProcedure) return c.SavedQuery(text, args, values, external);
            List<Tok> t = JetSql.Lex(text);
            int f = JetSql.Next(t, -1), s = JetSql.Next(t, f), n = JetSql.Next(t, s);
            if (f < t.Count && (t[f].Is("EXEC") || t[f].Is("EXECUTE")))
            {
                if (s >= t.Count) throw JetSql.Syntax(text);
                List<object> execArgs = JetSql.ExecArgs(t, s + 1);
                return c.SavedQuery(t[s].Name, execArgs.Count > 0 ? execArgs : args, values, external);
            }
            if (f < t.Count && s < t.Count && (t[s].Is("PROCEDURE") || t[s].Is("PROC")) && (t[f].Is("CREATE") || t[f].Is("DROP")))
            {
                if (n >= t.Count) throw JetSql.Syntax(text);
                string name, body = null;
                string pars = t[f].Is("DROP") ? null : JetSql.ParseProcedure(t, s, out name, out body);
                c.SaveQuery(t[n].Name, pars, body);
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
                string name = r.GetName(i);
                DataColumn existing = table.Columns[name];
                for (int k = 1; existing != null && Array.IndexOf(columns, existing, 0, i) >= 0; k++)
                {
                    name = r.GetName(i) + k;
                    existing = table.Columns[name];
                }
                columns[i] = existing ?? table.Columns.Add(name, types[i]);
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
    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand { get; set; }

        /// <summary>Adds the result's columns (when missing) and rows to dataTable; returns the rows added.</summary>
        public int Fill(DataTable dataTable)
        {
            if (SelectCommand == null) throw new InvalidOperationException("The SelectCommand property has not been initialized.");
            return SelectCommand.Fill(dataTable);
        }

        public void Dispose()
        {
        }
    }
}
