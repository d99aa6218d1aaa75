// Stand-in for the Jet OLE DB provider (System.Data.OleDb cannot run on Linux), written for this project.
// Jet value conversions and the Jet functions registered on every SQLite connection.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Converts values between .NET, Jet and their SQLite storage: dates as 'yyyy-MM-dd HH:mm:ss'
    /// text, booleans as -1/0, enums as integers.
    /// </summary>
    internal static class JetValues
    {
        public const string CanonicalFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Regex CanonRx = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$");
        private static readonly Regex DateRx = new Regex(@"^(\d{1,2})[/\-. ]([A-Za-z]+|\d{1,2})[/\-. ,]+(\d{4})$");

        public static string Canon(DateTime d) => d.ToString(CanonicalFormat, Inv);
        public static bool IsCanonical(string s) => CanonRx.IsMatch(s);
        public static OleDbException Mismatch() => new OleDbException("Data type mismatch in criteria expression.");

        /// <summary>
        /// Reads a date as Jet does: a named month (05/Mar/2024), or numbers read month first
        /// (monthFirst) or day first, switching when the first choice cannot be a month.
        /// </summary>
        public static bool TryParseDate(string s, bool monthFirst, out DateTime d)
        {
            d = default(DateTime);
            Match m = DateRx.Match(s.Trim());
            if (!m.Success) return false;
            var g = new int[4];
            for (int i = 1; i < 4; i++) g[i] = char.IsDigit(m.Groups[i].Value[0]) ? int.Parse(m.Groups[i].Value, Inv) : 0;
            string b = m.Groups[2].Value;
            int named = char.IsDigit(b[0]) ? 0 : Array.FindIndex(Inv.DateTimeFormat.AbbreviatedMonthNames, n => n.Length > 0 && b.Length >= 3 && b.StartsWith(n, StringComparison.OrdinalIgnoreCase)) + 1;
            bool mf = named == 0 && (monthFirst ? g[1] <= 12 : g[2] > 12);
            int year = g[3], month = named > 0 ? named : mf ? g[1] : g[2], day = mf ? g[2] : g[1];
            if (year < 1 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)) return false;
            d = new DateTime(year, month, day);
            return true;
        }

        /// <summary>Reads a stored date (canonical text).</summary>
        public static DateTime ParseStored(string s) => DateTime.ParseExact(s, CanonicalFormat, Inv, DateTimeStyles.None);

        public static object ParseNumber(string s) => long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out long l) ? l : (object)double.Parse(s, NumberStyles.Float, Inv);

        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        static JetValues()
        {
            // COUNTER needs no entry: CREATE TABLE declares it INTEGER.
            string[] groups = { "LONG INTEGER", "BYTE", "DOUBLE", "CURRENCY", "TEXT MEMO", "DATETIME", "YESNO" };
            Type[] types = { typeof(int), typeof(byte), typeof(double), typeof(decimal), typeof(string), typeof(DateTime), typeof(bool) };
            for (int i = 0; i < groups.Length; i++)
            {
                foreach (string name in groups[i].Split(' ')) Types[name] = types[i];
            }
        }

        /// <summary>The .NET type that a declared (Jet) column or parameter type reads back as; null when untyped.</summary>
        public static Type ClrType(string declared)
        {
            Type t;
            return declared != null && Types.TryGetValue(Regex.Match(declared, @"^\s*([A-Za-z]+)").Groups[1].Value.ToUpperInvariant(), out t) ? t : null;
        }

        /// <summary>The type of an untyped result column, taken from its values.</summary>
        public static Type Infer(IEnumerable<object> values)
        {
            bool anyInt = false, anyReal = false, anyText = false, allDates = true;
            foreach (object v in values)
            {
                if (v is long) anyInt = true;
                else if (v is double) anyReal = true;
                else if (v is string s)
                {
                    anyText = true;
                    allDates &= IsCanonical(s);
                }
            }
            if (anyText) return !anyInt && !anyReal && allDates ? typeof(DateTime) : typeof(string);
            if (anyReal) return typeof(double);
            return anyInt ? typeof(int) : typeof(string);
        }

        /// <summary>Converts a stored SQLite value to the given .NET type.</summary>
        public static object FromDb(object v, Type t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (t == typeof(DateTime)) return ParseStored((string)v);
            if (t == typeof(bool)) return ToBool(v);
            if (t == typeof(string)) return v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);
            return Convert.ChangeType(v, t, Inv);
        }

        public static bool ToBool(object v)
        {
            string s = (v as string)?.Trim().ToUpperInvariant();
            if (s is "TRUE" or "YES" or "ON" or "FALSE" or "NO" or "OFF") return s is "TRUE" or "YES" or "ON";
            return v is bool b ? b : Convert.ToDouble(v, Inv) != 0;
        }

        /// <summary>
        /// Converts a value to what SQLite stores, by the declared Jet type when there is one (target),
        /// else by its .NET type.
        /// </summary>
        public static object ToDb(object v, Type target)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is Enum) v = Convert.ToInt64(v, Inv);
            if (v is char ch) v = ch.ToString();
            if (target == null)
            {
                if (v is DateTime d) return Canon(d);
                if (v is bool b) return b ? -1L : 0L;
                if (v is string) return v;
                TypeCode code = Convert.GetTypeCode(v);
                if (code >= TypeCode.SByte && code <= TypeCode.UInt64) return Convert.ToInt64(v, Inv);
                return code >= TypeCode.Single && code <= TypeCode.Decimal ? Convert.ToDouble(v, Inv) : (object)Convert.ToString(v, Inv);
            }
            if (target == typeof(string)) return v is double x ? x.ToString("R", Inv) : Convert.ToString(v, Inv);
            if (v is string str && str.Trim().Length == 0) return DBNull.Value;
            if (target == typeof(DateTime))
            {
                DateTime d;
                if (v is DateTime dt) return Canon(dt);
                return v is string s && TryParseDate(s, false, out d) ? Canon(d) : throw Mismatch();
            }
            if (target == typeof(bool)) return ToBool(v) ? -1L : 0L;
            if (v is bool b2) v = b2 ? -1L : 0L;
            if (target == typeof(double) || target == typeof(decimal)) return Convert.ToDouble(v, Inv);
            return (long)Math.Round(Convert.ToDecimal(v, Inv), MidpointRounding.ToEven);
        }
    }

    /// <summary>The Jet functions that SQLite lacks (or has with other meanings), registered per connection.</summary>
    internal static class JetFunctions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static bool Null(object v) => v == null || v is DBNull;
        private static DateTime D(object v) => JetValues.ParseStored((string)v);
        private static double N(object v) => v is long l ? l : v is double d ? d : throw new ArgumentException("Type mismatch.");

        private static void F(SqliteConnection c, string name, int args, Func<object[], object> f)
        {
            c.CreateFunction<object>(name, a =>
            {
                if (a.Length < args) throw new ArgumentException("Wrong number of arguments to " + name + ".");
                return f(a) ?? DBNull.Value;
            });
        }

        public static void Register(SqliteConnection c)
        {
            c.CreateFunction<object>("date", () => JetValues.Canon(DateTime.Today));
            F(c, "JetIsNull", 1, a => Null(a[0]) ? -1L : 0L);
            F(c, "Nz", 2, a => Null(a[0]) ? a[1] : a[0]);
            F(c, "Round", 1, a => Null(a[0]) || a[0] is long ? a[0] : Math.Round(N(a[0]), MidpointRounding.ToEven));
            F(c, "DateDiff", 3, a => Null(a[0]) || Null(a[1]) || Null(a[2]) ? null : (object)DateDiff(Convert.ToString(a[0], Inv), D(a[1]), D(a[2])));
            F(c, "DateAdd", 3, a => Null(a[0]) || Null(a[1]) || Null(a[2]) ? null : DateAdd(Convert.ToString(a[0], Inv), (int)Math.Truncate(N(a[1])), D(a[2])));
        }

        /// <summary>Counts interval boundaries between two dates as Jet's DateDiff does (the intervals spDateDiffGet receives).</summary>
        private static long DateDiff(string interval, DateTime x, DateTime y)
        {
            switch (interval.ToLowerInvariant())
            {
                case "yyyy": return y.Year - x.Year;
                case "m": return 12 * (y.Year - x.Year) + y.Month - x.Month;
                case "d": return (long)(y.Date - x.Date).TotalDays;
            }
            throw new ArgumentException("Invalid procedure call or argument: interval '" + interval + "'.");
        }

        /// <summary>DateAdd for the interval the schema's queries use (days).</summary>
        private static string DateAdd(string interval, int n, DateTime d)
        {
            if (!interval.Equals("d", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid procedure call or argument: interval '" + interval + "'.");
            }
            return JetValues.Canon(d.AddDays(n));
        }
    }
}
