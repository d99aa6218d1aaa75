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
        private static readonly Regex DateRx = new Regex(
            @"^(\d{1,4})[/\-. ]([A-Za-z]+|\d{1,2})[/\-. ,]+(\d{1,4})(?:[ T]+(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.\d+)?)?\s*([AaPp][Mm])?)?$");

        public static string Canon(DateTime d) => d.ToString(CanonicalFormat, Inv);
        public static bool IsCanonical(string s) => CanonRx.IsMatch(s);
        public static OleDbException Mismatch() => new OleDbException("Data type mismatch in criteria expression.");

        /// <summary>
        /// Reads a date as Jet does: yyyy-mm-dd, a named month (05/Mar/2024), or numbers read month first
        /// (monthFirst) or day first, switching when the first choice cannot be a month.
        /// </summary>
        public static bool TryParseDate(string s, bool monthFirst, out DateTime d)
        {
            d = default(DateTime);
            Match m = DateRx.Match(s.Trim());
            if (!m.Success) return false;
            var g = new int[8];
            for (int i = 1; i < 7; i++) g[i] = m.Groups[i].Success && char.IsDigit(m.Groups[i].Value[0]) ? int.Parse(m.Groups[i].Value, Inv) : 0;
            string b = m.Groups[2].Value;
            int named = char.IsDigit(b[0]) ? 0 : Array.FindIndex(Inv.DateTimeFormat.AbbreviatedMonthNames, n => n.Length > 0 && b.Length >= 3 && b.StartsWith(n, StringComparison.OrdinalIgnoreCase)) + 1;
            int year = g[3], month, day;
            if (m.Groups[1].Length > 2)
            {
                year = g[1];
                month = named > 0 ? named : g[2];
                day = g[3];
            }
            else
            {
                bool mf = named == 0 && (monthFirst ? g[1] <= 12 : g[2] > 12);
                year += m.Groups[3].Length > 2 ? 0 : year < 30 ? 2000 : 1900;
                month = named > 0 ? named : mf ? g[1] : g[2];
                day = mf ? g[2] : g[1];
            }
            if (m.Groups[7].Success)
            {
                if (g[4] > 12) return false;
                g[4] = g[4] % 12 + (char.ToUpperInvariant(m.Groups[7].Value[0]) == 'P' ? 12 : 0);
            }
            if (year < 1 || year > 9999 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)
                || g[4] > 23 || g[5] > 59 || g[6] > 59) return false;
            d = new DateTime(year, month, day, g[4], g[5], g[6]);
            return true;
        }

        /// <summary>Reads a stored date (canonical text, or any form TryParseDate reads day first).</summary>
        public static DateTime ParseStored(string s)
        {
            DateTime d;
            if (DateTime.TryParseExact(s, CanonicalFormat, Inv, DateTimeStyles.None, out d) || TryParseDate(s, false, out d)) return d;
            throw new FormatException("'" + s + "' is not a date.");
        }

        public static object ParseNumber(string s) => long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out long l) ? l : (object)double.Parse(s, NumberStyles.Float, Inv);

        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        static JetValues()
        {
            string[] groups =
            {
                "COUNTER AUTOINCREMENT LONG INTEGER INT", "SHORT SMALLINT", "BYTE TINYINT", "DOUBLE SINGLE FLOAT REAL NUMBER",
                "CURRENCY MONEY DECIMAL NUMERIC", "TEXT VARCHAR CHAR MEMO LONGTEXT STRING NVARCHAR NCHAR",
                "DATETIME DATE TIME TIMESTAMP", "YESNO BIT BOOLEAN LOGICAL"
            };
            Type[] types = { typeof(int), typeof(short), typeof(byte), typeof(double), typeof(decimal), typeof(string), typeof(DateTime), typeof(bool) };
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
            bool anyInt = false, anyReal = false, anyText = false, anyBlob = false, allDates = true, big = false;
            foreach (object v in values)
            {
                if (v is long l)
                {
                    anyInt = true;
                    big |= l < int.MinValue || l > int.MaxValue;
                }
                else if (v is double) anyReal = true;
                else if (v is string s)
                {
                    anyText = true;
                    allDates &= IsCanonical(s);
                }
                else if (v is byte[]) anyBlob = true;
            }
            if (anyText) return !anyInt && !anyReal && allDates ? typeof(DateTime) : typeof(string);
            if (anyBlob) return typeof(byte[]);
            if (anyReal) return typeof(double);
            return anyInt ? (big ? typeof(long) : typeof(int)) : typeof(string);
        }

        /// <summary>Converts a stored SQLite value to the given .NET type.</summary>
        public static object FromDb(object v, Type t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (t == typeof(DateTime)) return v is string s ? ParseStored(s) : DateTime.FromOADate(Convert.ToDouble(v, Inv));
            if (t == typeof(bool)) return ToBool(v);
            if (t == typeof(string)) return v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);
            if (t == typeof(byte[])) return v;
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
            if (v is DateTimeOffset o) v = o.DateTime;
            if (target == null)
            {
                if (v is DateTime d) return Canon(d);
                if (v is bool b) return b ? -1L : 0L;
                if (v is string || v is byte[]) return v;
                TypeCode code = Convert.GetTypeCode(v);
                if (code >= TypeCode.SByte && code <= TypeCode.UInt64) return Convert.ToInt64(v, Inv);
                return code >= TypeCode.Single && code <= TypeCode.Decimal ? Convert.ToDouble(v, Inv) : (object)Convert.ToString(v, Inv);
            }
            if (target == typeof(string))
            {
                if (v is bool b) return b ? "True" : "False";
                if (v is DateTime d) return Canon(d);
                return v is double x ? x.ToString("R", Inv) : Convert.ToString(v, Inv);
            }
            if (v is string str && str.Trim().Length == 0) return DBNull.Value;
            if (target == typeof(DateTime))
            {
                DateTime d;
                if (v is DateTime dt) return Canon(dt);
                if (v is string s) return TryParseDate(s, false, out d) ? Canon(d) : throw Mismatch();
                return Canon(DateTime.FromOADate(Convert.ToDouble(v, Inv)));
            }
            if (target == typeof(bool)) return ToBool(v) ? -1L : 0L;
            if (v is bool b2) v = b2 ? -1L : 0L;
            if (v is DateTime) throw Mismatch();
            if (target == typeof(double) || target == typeof(decimal)) return Convert.ToDouble(v, Inv);
            return (long)Math.Round(Convert.ToDecimal(v, Inv), MidpointRounding.ToEven);
        }
    }

    /// <summary>The Jet functions that SQLite lacks (or has with other meanings), registered per connection.</summary>
    internal static class JetFunctions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static bool Null(object v) => v == null || v is DBNull;
        private static DateTime D(object v) => v is string s ? JetValues.ParseStored(s) : DateTime.FromOADate(N(v));
        private static string S(object v) => v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);

        private static double N(object v) => v is long l ? l : v is double d ? d
            : v is string s && double.TryParse(s, NumberStyles.Float, Inv, out double r) ? r : throw new ArgumentException("Type mismatch.");

        private static void F(SqliteConnection c, string name, int args, Func<object[], object> f)
        {
            c.CreateFunction<object>(name, a =>
            {
                if (a.Length < args) throw new ArgumentException("Wrong number of arguments to " + name + ".");
                return f(a) ?? DBNull.Value;
            });
        }

        /// <summary>A function of one argument that is NULL when its argument is.</summary>
        private static void F1(SqliteConnection c, string name, Func<object, object> f) => F(c, name, 1, a => Null(a[0]) ? null : f(a[0]));

        public static void Register(SqliteConnection c)
        {
            c.CreateFunction<object>("now", () => JetValues.Canon(DateTime.Now));
            c.CreateFunction<object>("date", () => JetValues.Canon(DateTime.Today));
            F(c, "JetIsNull", 1, a => Null(a[0]) ? -1L : 0L);
            F(c, "Nz", 1, a => Null(a[0]) ? (a.Length > 1 ? a[1] : "") : a[0]);
            F(c, "Left", 2, a => Null(a[0]) ? null : Cut(S(a[0]), 0, (int)N(a[1])));
            F(c, "Right", 2, a => Null(a[0]) ? null : Cut(S(a[0]), Math.Max(0, S(a[0]).Length - (int)N(a[1])), (int)N(a[1])));
            F(c, "Mid", 2, a => Null(a[0]) ? null : Cut(S(a[0]), (int)N(a[1]) - 1, a.Length > 2 ? (int)N(a[2]) : int.MaxValue));
            F1(c, "Len", v => (long)S(v).Length);
            F1(c, "UCase", v => S(v).ToUpperInvariant());
            F1(c, "LCase", v => S(v).ToLowerInvariant());
            F1(c, "Year", v => (long)D(v).Year);
            F1(c, "Month", v => (long)D(v).Month);
            F1(c, "Day", v => (long)D(v).Day);
            F1(c, "Hour", v => (long)D(v).Hour);
            F1(c, "Minute", v => (long)D(v).Minute);
            F1(c, "Second", v => (long)D(v).Second);
            F(c, "Weekday", 1, a => Null(a[0]) ? null : (object)(long)(((int)D(a[0]).DayOfWeek + 8 - (a.Length > 1 ? (int)N(a[1]) : 1)) % 7 + 1));
            F1(c, "CDate", v => JetValues.Canon(D(v)));
            F1(c, "DateValue", v => JetValues.Canon(D(v).Date));
            F1(c, "CLng", v => (long)Math.Round(N(v), MidpointRounding.ToEven));
            F1(c, "CInt", v => (long)Math.Round(N(v), MidpointRounding.ToEven));
            F1(c, "CDbl", v => N(v));
            F1(c, "CCur", v => Math.Round(N(v), 4, MidpointRounding.ToEven));
            F1(c, "CBool", v => JetValues.ToBool(v) ? -1L : 0L);
            F1(c, "CStr", v => S(v));
            F1(c, "Int", v => v is long ? v : Math.Floor(N(v)));
            F1(c, "Fix", v => v is long ? v : Math.Truncate(N(v)));
            F1(c, "Val", v =>
            {
                Match m = Regex.Match(S(v), @"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");
                return m.Success ? double.Parse(m.Value, NumberStyles.Float, Inv) : 0.0;
            });
            F(c, "Round", 1, a => Null(a[0]) || a[0] is long ? a[0] : Math.Round(N(a[0]), a.Length > 1 && !Null(a[1]) ? (int)N(a[1]) : 0, MidpointRounding.ToEven));
            F(c, "DateSerial", 3, a =>
            {
                if (Null(a[0]) || Null(a[1]) || Null(a[2])) return null;
                int y = (int)N(a[0]);
                if (y < 100) y += y < 30 ? 2000 : 1900;
                return JetValues.Canon(new DateTime(y, 1, 1).AddMonths((int)N(a[1]) - 1).AddDays((int)N(a[2]) - 1));
            });
            F(c, "DateDiff", 3, a => Null(a[0]) || Null(a[1]) || Null(a[2]) ? null : (object)DateDiff(S(a[0]), D(a[1]), D(a[2])));
            F(c, "DateAdd", 3, a => Null(a[0]) || Null(a[1]) || Null(a[2]) ? null : DateAdd(S(a[0]), (int)Math.Truncate(N(a[1])), D(a[2])));
            F(c, "Format", 1, a => Null(a[0]) ? null : Format(a[0], a.Length > 1 && !Null(a[1]) ? S(a[1]) : ""));
            c.CreateAggregate<object, Tuple<object>, object>("First", null, (acc, v) => acc ?? Tuple.Create(v), acc => acc?.Item1);
            c.CreateAggregate<object, Tuple<object>, object>("Last", null, (acc, v) => Tuple.Create(v), acc => acc?.Item1);
        }

        private static string Cut(string s, int start, int length)
        {
            if (start < 0 || length < 0) throw new ArgumentException("Invalid procedure call or argument.");
            if (start >= s.Length) return "";
            return s.Substring(start, (int)Math.Min((long)length, s.Length - start));
        }

        /// <summary>Counts interval boundaries between two dates as Jet's DateDiff does.</summary>
        private static long DateDiff(string interval, DateTime x, DateTime y)
        {
            switch (interval.ToLowerInvariant())
            {
                case "yyyy": return y.Year - x.Year;
                case "q": return (y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3);
                case "m": return 12 * (y.Year - x.Year) + y.Month - x.Month;
                case "d": case "y": return (long)(y.Date - x.Date).TotalDays;
                case "w": return (long)(y.Date - x.Date).TotalDays / 7;
                case "ww": return (long)(y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7;
                case "h": return y.Ticks / TimeSpan.TicksPerHour - x.Ticks / TimeSpan.TicksPerHour;
                case "n": return y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute;
                case "s": return y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond;
            }
            throw new ArgumentException("Invalid procedure call or argument: interval '" + interval + "'.");
        }

        private static string DateAdd(string interval, int n, DateTime d)
        {
            switch (interval.ToLowerInvariant())
            {
                case "yyyy": d = d.AddYears(n); break;
                case "q": d = d.AddMonths(3 * n); break;
                case "m": d = d.AddMonths(n); break;
                case "d": case "y": case "w": d = d.AddDays(n); break;
                case "ww": d = d.AddDays(7 * n); break;
                case "h": d = d.AddHours(n); break;
                case "n": d = d.AddMinutes(n); break;
                case "s": d = d.AddSeconds(n); break;
                default: throw new ArgumentException("Invalid procedure call or argument: interval '" + interval + "'.");
            }
            return JetValues.Canon(d);
        }

        /// <summary>Format(value, fmt): Jet date formats (d, dd, mm, mmm, yyyy, hh, nn, ss) or .NET number formats.</summary>
        private static string Format(object v, string fmt)
        {
            DateTime d;
            if (!(v is string)) return fmt.Length == 0 ? S(v) : N(v).ToString(fmt, Inv);
            if (!JetValues.TryParseDate((string)v, false, out d)) return (string)v;
            if (fmt.Length == 0) return JetValues.Canon(d);
            bool afterHour = false;
            string net = Regex.Replace(fmt, @"([A-Za-z])\1*|.", m =>
            {
                char c = char.ToLowerInvariant(m.Value[0]);
                int n = m.Length;
                string r = c == 'y' ? (n >= 3 ? "yyyy" : "yy") : c == 'd' ? new string('d', Math.Min(n, 4))
                    : c == 'm' ? (afterHour ? (n > 1 ? "mm" : "m") : new string('M', Math.Min(n, 4)))
                    : c == 'h' ? (n > 1 ? "HH" : "H") : c == 'n' ? (n > 1 ? "mm" : "m") : c == 's' ? (n > 1 ? "ss" : "s")
                    : Regex.Replace(m.Value, ".", x => "\\" + x.Value);
                if (char.IsLetter(c)) afterHour = c == 'h';
                return r;
            });
            return d.ToString(net.Length == 1 ? "%" + net : net, Inv);
        }
    }
}
