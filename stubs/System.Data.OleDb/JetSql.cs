// Stand-in for the Jet OLE DB provider (System.Data.OleDb cannot run on Linux), written for this project.
// Translates the Jet SQL that the project sends into SQLite SQL.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal enum TokKind { Space, Word, Number, Str, Bracket, Date, Sym }

    /// <summary>
    /// One token of a Jet SQL statement. Text is what is sent to SQLite; Value is the unquoted content
    /// of a string, bracketed name or date literal ("&amp;" marks a Jet concatenation).
    /// </summary>
    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;
        public string Value;

        public Tok(TokKind kind, string text, string value = null)
        {
            Kind = kind;
            Text = text;
            Value = value;
        }

        public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsSym(string s) => Kind == TokKind.Sym && Text == s;
        public bool IsConcat => Kind == TokKind.Sym && Value == "&";

        /// <summary>The name this token stands for (a bare word or a [bracketed] name).</summary>
        public string Name => Kind == TokKind.Bracket ? Value : Text;
    }

    /// <summary>
    /// Lexes Jet SQL (skipping 'strings', [names] and #dates#) and rewrites it for SQLite.
    /// </summary>
    internal static class JetSql
    {
        private static readonly Regex TokenRx = new Regex(@"\G(?:(?<sp>\s+)|'(?<s>(?:[^']|'')*)'|\[(?<b>[^\]]*)\]"
            + @"|#(?<d>[^#]*)#|(?<w>[\p{L}_@][\w@]*)|(?<n>(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)|(?<o><>|<=|>=|[^'""\[#]))");

        /// <summary>Words that end an operand of &amp;.</summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "OR", "NOT", "LIKE", "IS", "IN", "BETWEEN", "SELECT", "DISTINCT", "FROM", "WHERE", "AS", "BY", "HAVING",
            "ON", "THEN", "ELSE", "WHEN", "END", "SET", "VALUES", "ORDER", "GROUP", "UNION", "INNER", "LEFT", "RIGHT", "OUTER",
            "CROSS", "JOIN", "INTO", "LIMIT", "=", "<>", "<", ">", "<=", ">=", ",", ";"
        };

        public static OleDbException Syntax(string sql) => new OleDbException("Syntax error in query expression '" + sql + "'.");
        public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";
        private static OleDbException Syntax(List<Tok> t) => Syntax(Join(t, 0, t.Count));

        public static List<Tok> Lex(string sql)
        {
            var list = new List<Tok>();
            for (int i = 0; i < sql.Length; )
            {
                Match m = TokenRx.Match(sql, i);
                if (!m.Success) throw Syntax(sql);
                i += m.Length;
                if (m.Groups["sp"].Success) list.Add(new Tok(TokKind.Space, m.Value));
                else if (m.Groups["s"].Success) list.Add(new Tok(TokKind.Str, m.Value, m.Groups["s"].Value.Replace("''", "'")));
                else if (m.Groups["b"].Success) list.Add(new Tok(TokKind.Bracket, m.Value, m.Groups["b"].Value));
                else if (m.Groups["d"].Success)
                {
                    DateTime d;
                    if (!JetValues.TryParseDate(m.Groups["d"].Value, true, out d))
                    {
                        throw new OleDbException("Syntax error in date in query expression '" + m.Value + "'.");
                    }
                    list.Add(new Tok(TokKind.Date, Quote(JetValues.Canon(d)), m.Value));
                }
                else list.Add(new Tok(m.Groups["w"].Success ? TokKind.Word : m.Groups["n"].Success ? TokKind.Number : TokKind.Sym, m.Value));
            }
            return list;
        }

        /// <summary>Index of the first non-space token after i (t.Count when none).</summary>
        public static int Next(List<Tok> t, int i)
        {
            for (i++; i < t.Count && t[i].Kind == TokKind.Space; i++) { }
            return i;
        }

        public static string Join(List<Tok> t, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to && i < t.Count; i++) sb.Append(t[i].Text);
            return sb.ToString();
        }

        /// <summary>
        /// Scans [from, to) keeping count of parentheses; returns the first index where stop(index, depth)
        /// holds (depth is -1 at an unmatched closing parenthesis), or -1.
        /// </summary>
        private static int Scan(List<Tok> t, int from, int to, Func<int, int, bool> stop)
        {
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsSym(")")) depth--;
                if (stop(i, depth)) return i;
                if (t[i].IsSym("(")) depth++;
            }
            return -1;
        }

        private static int FindTop(List<Tok> t, int from, string word) => Scan(t, from, t.Count, (i, d) => d == 0 && t[i].Is(word));

        /// <summary>Index of the parenthesis closing the one at open.</summary>
        public static int Close(List<Tok> t, int open)
        {
            int close = Scan(t, open + 1, t.Count, (i, d) => d < 0);
            return close >= 0 ? close : throw Syntax(t);
        }

        /// <summary>Splits [from, to) on top-level commas into [start, end) ranges.</summary>
        public static List<int[]> SplitTop(List<Tok> t, int from, int to)
        {
            var parts = new List<int[]>();
            int start = from;
            Scan(t, from, to, (i, d) =>
            {
                if (d == 0 && t[i].IsSym(","))
                {
                    parts.Add(new[] { start, i });
                    start = i + 1;
                }
                return false;
            });
            parts.Add(new[] { start, to });
            return parts;
        }

        public static int IndexOf(IList<string> names, string name)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Translates one Jet statement. names are a saved query's declared parameters (they become
        /// @p1, @p2, ...); with names null, ? placeholders become @p1, ... and are counted in placeholders.
        /// external turns [file].Table into SQL reading a copy of that table.
        /// </summary>
        public static string Translate(List<Tok> t, IList<string> names, Func<string, string, string> external, ref int placeholders)
        {
            while (t.Count > 0 && (t[t.Count - 1].Kind == TokKind.Space || t[t.Count - 1].IsSym(";"))) t.RemoveAt(t.Count - 1);
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                int n = Next(t, i), p;
                bool call = n < t.Count && t[n].IsSym("("), dotted = i > 0 && t[i - 1].IsSym(".");
                if (k.Kind == TokKind.Bracket && n < t.Count && t[n].IsSym(".") && Regex.IsMatch(k.Value, @"[/\\]|\.(mdb|accdb|db)$", RegexOptions.IgnoreCase))
                {
                    int m = Next(t, n);
                    if (m >= t.Count || (t[m].Kind != TokKind.Word && t[m].Kind != TokKind.Bracket)) throw Syntax(t);
                    t[i] = new Tok(TokKind.Sym, external(k.Value, t[m].Name));
                    t.RemoveRange(i + 1, m - i);
                }
                else if (names != null && !dotted && (k.Kind == TokKind.Word || k.Kind == TokKind.Bracket) && (p = IndexOf(names, k.Name)) >= 0)
                {
                    t[i] = new Tok(TokKind.Sym, "@p" + (p + 1));
                }
                else if (k.Kind == TokKind.Word && !dotted)
                {
                    switch (k.Text.ToUpperInvariant())
                    {
                        case "TRUE": k.Text = "-1"; break;
                        case "FALSE": k.Text = "0"; break;
                        case "@@IDENTITY": k.Text = "last_insert_rowid()"; break;
                        case "ISNULL": k.Text = call ? "JetIsNull" : k.Text; break;
                    }
                }
                else if (k.IsSym("&")) t[i] = new Tok(TokKind.Sym, "||", "&");
                else if (k.IsSym("?") && names == null) k.Text = "@p" + (++placeholders);
            }
            int f = Next(t, -1), s = Next(t, f);
            if (f >= t.Count) throw new OleDbException("Invalid SQL statement; expected 'DELETE', 'INSERT', 'PROCEDURE', 'SELECT', or 'UPDATE'.");
            if (t[f].Is("CREATE") && s < t.Count && t[s].Is("TABLE")) return Table(t);
            Top(t);
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].IsConcat) continue;
                // Jet's & binds looser than arithmetic, SQLite's || tighter than anything: a + b & c -> (a + b) || (c).
                int a = Operand(t, i, -1), b = Operand(t, i, 1);
                t.Insert(b + 1, new Tok(TokKind.Sym, ")"));
                t.Insert(i + 1, new Tok(TokKind.Sym, "("));
                t.Insert(i, new Tok(TokKind.Sym, ")"));
                t.Insert(a, new Tok(TokKind.Sym, "("));
                i += 2;
            }
            return t[f].Is("UPDATE") ? Update(t, f) : Join(t, 0, t.Count);
        }

        /// <summary>Index of the far end of the operand beside the concatenation at i (dir -1 left, 1 right).</summary>
        private static int Operand(List<Tok> t, int i, int dir)
        {
            int depth = 0, last = i;
            for (int j = i + dir; j >= 0 && j < t.Count; j += dir)
            {
                Tok k = t[j];
                if (k.IsSym(dir > 0 ? "(" : ")")) depth++;
                else if (k.IsSym(dir > 0 ? ")" : "(") && depth-- == 0) break;
                else if (depth == 0 && (k.IsConcat || (k.Kind != TokKind.Str && Keywords.Contains(k.Text)))) break;
                if (k.Kind != TokKind.Space) last = j;
            }
            return last;
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n at the end of that SELECT.</summary>
        private static void Top(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int j = Next(t, i);
                if (j >= t.Count || !t[j].Is("TOP")) continue;
                int n = Next(t, j);
                if (n >= t.Count || t[n].Kind != TokKind.Number) throw Syntax(t);
                int e = Scan(t, n + 1, t.Count, (x, d) => d < 0);
                t.InsertRange(e < 0 ? t.Count : e, new[] { new Tok(TokKind.Space, " "), new Tok(TokKind.Word, "LIMIT"), new Tok(TokKind.Space, " "), t[n] });
                t.RemoveRange(j, n - j + 1);
            }
        }

        /// <summary>
        /// UPDATE T AS A, U AS B SET A.x = B.x WHERE ... becomes UPDATE T AS A SET x = B.x FROM U AS B WHERE ...;
        /// SET targets are always unqualified, as SQLite wants.
        /// </summary>
        private static string Update(List<Tok> t, int f)
        {
            int set = FindTop(t, f, "SET");
            if (set < 0) return Join(t, 0, t.Count);
            int where = FindTop(t, set, "WHERE");
            if (where < 0) where = t.Count;
            List<int[]> targets = SplitTop(t, f + 1, set), assigns = SplitTop(t, set + 1, where);
            var sb = new StringBuilder("UPDATE ").Append(Join(t, targets[0][0], targets[0][1]).Trim()).Append(" SET ");
            for (int a = 0; a < assigns.Count; a++)
            {
                int eq = Scan(t, assigns[a][0], assigns[a][1], (x, d) => t[x].IsSym("=")), col = eq - 1;
                while (col > assigns[a][0] && t[col].Kind == TokKind.Space) col--;
                if (eq < 0 || col < assigns[a][0]) throw Syntax(t);
                sb.Append(a > 0 ? ", " : "").Append(t[col].Text).Append(" = ").Append(Join(t, eq + 1, assigns[a][1]).Trim());
            }
            for (int x = 1; x < targets.Count; x++) sb.Append(x == 1 ? " FROM " : ", ").Append(Join(t, targets[x][0], targets[x][1]).Trim());
            return sb.Append(' ').Append(Join(t, where, t.Count)).ToString().TrimEnd();
        }

        /// <summary>CREATE TABLE with Jet types: its columns, then its CONSTRAINTs as they are.</summary>
        private static string Table(List<Tok> t)
        {
            int open = Scan(t, 0, t.Count, (i, d) => t[i].IsSym("("));
            int close = Close(t, open);
            var items = new List<string>();
            foreach (int[] r in SplitTop(t, open + 1, close))
            {
                int w = Next(t, r[0] - 1);
                items.Add(t[w].Is("CONSTRAINT") ? Join(t, w, r[1]).Trim() : Column(t, w, r[1]));
            }
            return Join(t, 0, open + 1) + string.Join(", ", items) + Join(t, close, t.Count);
        }

        /// <summary>
        /// Rewrites the column definition starting at name index w: keeps the Jet type name as the
        /// declared type (so it can be read back) and adds a word giving SQLite the right affinity.
        /// </summary>
        private static string Column(List<Tok> t, int w, int end)
        {
            int ty = Next(t, w), after = ty + 1, open = Next(t, ty);
            if (ty >= end || t[ty].Kind != TokKind.Word) return Join(t, w, end).Trim();
            if (open < end && t[open].IsSym("(")) after = Close(t, open) + 1;
            string rest = Join(t, after, end).TrimEnd(), type = t[ty].Text.ToUpperInvariant();
            switch (type)
            {
                case "COUNTER": return t[w].Text + " INTEGER PRIMARY KEY AUTOINCREMENT" + rest;
                case "LONG": case "BYTE": type += " INTEGER"; break;
                case "MEMO": type += " TEXT"; break;
                default: type = Join(t, ty, after); break;
            }
            // Jet compares, sorts and indexes text without regard to case.
            return t[w].Text + " " + type + (JetValues.ClrType(type) == typeof(string) ? " COLLATE NOCASE" : "") + rest;
        }

        /// <summary>Reads the arguments of EXEC name arg, arg, ... starting at token index i.</summary>
        public static List<object> ExecArgs(List<Tok> t, int i)
        {
            var args = new List<object>();
            if (Next(t, i - 1) >= t.Count) return args;
            foreach (int[] r in SplitTop(t, i, t.Count))
            {
                int a = Next(t, r[0] - 1), b = Next(t, a);
                string sign = "";
                if (a < r[1] && t[a].IsSym("-") && b < r[1] && t[b].Kind == TokKind.Number)
                {
                    sign = "-";
                    a = b;
                    b = Next(t, b);
                }
                if (a >= r[1] || b < r[1]) throw Syntax(t);
                Tok k = t[a];
                if (k.Kind == TokKind.Str) args.Add(k.Value);
                else if (k.Kind == TokKind.Date) args.Add(JetValues.ParseStored(k.Text.Trim('\'')));
                else if (k.Is("NULL")) args.Add(null);
                else if (k.Kind == TokKind.Number) args.Add(JetValues.ParseNumber(sign + k.Text));
                else throw Syntax(t);
            }
            return args;
        }

        /// <summary>
        /// Parses CREATE PROCEDURE name [(param type, ...)] AS body (p is the index of PROCEDURE);
        /// returns the parameters as "name\ttype" lines.
        /// </summary>
        public static string ParseProcedure(List<Tok> t, int p, out string name, out string body)
        {
            int n = Next(t, p), j = Next(t, n);
            var pars = new StringBuilder();
            if (n >= t.Count) throw Syntax(t);
            name = t[n].Name;
            if (j < t.Count && t[j].IsSym("("))
            {
                int close = Close(t, j);
                foreach (int[] r in SplitTop(t, j + 1, close))
                {
                    int a = Next(t, r[0] - 1);
                    string type = Join(t, a + 1, r[1]).Trim();
                    if (type.Length == 0) throw Syntax(t);
                    pars.Append(t[a].Name).Append('\t').Append(type).Append('\n');
                }
                j = Next(t, close);
            }
            if (j >= t.Count || !t[j].Is("AS")) throw Syntax(t);
            body = Join(t, j + 1, t.Count).Trim();
            return pars.ToString();
        }
    }
}
