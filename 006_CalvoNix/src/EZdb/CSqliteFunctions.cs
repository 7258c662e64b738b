/*
 * Lets the program's T-SQL run on SQLite in two steps. Translate rewrites the text before each
 * command is built, and the registered functions getdate, dateadd, datediff, len and convert do
 * the T-SQL work at run time. Translate quotes date units and convert types so they reach these
 * functions as text arguments, which Add, Diff and FnConvert then switch on. Dates travel as text
 * written by ToText and are read back by ToDate. Register must run before a connection uses the
 * functions; the flag makes every later call return at once.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace EZdb
{
    /// <summary>
    /// The T-SQL functions the program's SQL uses, for SQLite: getdate, dateadd, datediff, len,
    /// convert. Dates are kept as ISO text ("yyyy-MM-dd HH:mm:ss", a midnight as "yyyy-MM-dd").
    /// Translate() turns the rest of the T-SQL the queries use into SQLite's form.
    /// </summary>
    internal static class CSqliteFunctions
    {
        private static bool _bRegistered;
        internal const string sDateFormat = "yyyy-MM-dd HH:mm:ss";

        internal static void Register()
        {
            if (_bRegistered) return;
            SqliteFunction.RegisterFunction(typeof(FnGetDate));
            SqliteFunction.RegisterFunction(typeof(FnDateAdd));
            SqliteFunction.RegisterFunction(typeof(FnDateDiff));
            SqliteFunction.RegisterFunction(typeof(FnLen));
            SqliteFunction.RegisterFunction(typeof(FnConvert));
            _bRegistered = true;
        }

        private static readonly Regex _rxIsNull = new Regex(@"\bisnull\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex _rxDateUnit = new Regex(@"\b(dateadd|datediff|datepart)\s*\(\s*([A-Za-z]+)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex _rxConvert = new Regex(@"\bconvert\s*\(\s*([A-Za-z]+)\s*(\(\s*\d+\s*\))?\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex _rxTop = new Regex(@"\btop\s*(\(\s*(\d+)\s*\)|(\d+))\s*", RegexOptions.IgnoreCase);
        /// <summary>
        /// Remarks and quoted literals are matched whole, so a + inside them comes back unchanged;
        /// only a bare + reaches JoinsLiteral.
        /// </summary>
        private static readonly Regex _rxLiteralOrPlus = new Regex(@"/\*.*?\*/|--[^\r\n]*|'(?:[^']|'')*'|\+", RegexOptions.Singleline);

        /// <summary>
        /// T-SQL text to SQLite text: isnull( to ifnull(, date units and convert types quoted, TOP n to
        /// LIMIT n, and a + that joins text to a quoted literal ("sDesc + ';' + sShortDesc") to ||.
        /// </summary>
        internal static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            string sIn = sql;
            // sIn keeps the untouched text because m.Index points into it. Example: "sDesc + ';' +
            // sShortDesc" becomes "sDesc || ';' || sShortDesc", while "a + b" stays numeric
            // addition.
            sql = _rxLiteralOrPlus.Replace(sIn, m => m.Value == "+" && JoinsLiteral(sIn, m.Index) ? "||" : m.Value);
            sql = _rxIsNull.Replace(sql, "ifnull(");
            // Example: "dateadd(day, 1, dt)" becomes "dateadd('day', 1, dt)", so the unit reaches
            // FnDateAdd as a string.
            sql = _rxDateUnit.Replace(sql, m => m.Groups[1].Value + "('" + m.Groups[2].Value + "',");
            // Example: "convert(varchar(10), x, 103)" becomes "convert('varchar', x, 103)"; the
            // length in brackets is dropped.
            sql = _rxConvert.Replace(sql, m => "convert('" + m.Groups[1].Value + "',");
            Match mTop;
            // Each pass removes one TOP, so the loop ends. Example: "select top 5 sName from T
            // where x" becomes "select sName from T where x\nLIMIT 5 ". In "(select top 1 a from
            // B)", LIMIT lands before the closing bracket.
            while ((mTop = _rxTop.Match(sql)).Success)
            {
                string sN = mTop.Groups[2].Success ? mTop.Groups[2].Value : mTop.Groups[3].Value;
                int iEnd = EndOfSelect(sql, mTop.Index + mTop.Length);
                sql = sql.Substring(0, mTop.Index) + sql.Substring(mTop.Index + mTop.Length, iEnd - mTop.Index - mTop.Length)
                    + "\nLIMIT " + sN + " " + sql.Substring(iEnd);
            }
            return sql;
        }

        /// <summary>True when the + at iAt (outside any literal or remark) has a quoted literal right before or after it.</summary>
        private static bool JoinsLiteral(string sql, int iAt)
        {
            // Looks at the nearest non-blank character on each side of the +. A quote there means
            // a literal touches it, as in "x + 'a'" or "'a' + x".
            int i = iAt - 1, j = iAt + 1;
            while (i >= 0 && char.IsWhiteSpace(sql[i])) i--;
            while (j < sql.Length && char.IsWhiteSpace(sql[j])) j++;
            return (i >= 0 && sql[i] == '\'') || (j < sql.Length && sql[j] == '\'');
        }

        /// <summary>Where the select that starts at iFrom ends: its closing bracket, a ";" or the end.</summary>
        private static int EndOfSelect(string sql, int iFrom)
        {
            // Counts only brackets opened after iFrom, so the first unmatched ")" closes the
            // enclosing sub-select.
            int iDepth = 0;
            for (int i = iFrom; i < sql.Length; i++)
            {
                char c = sql[i];
                // A literal is skipped up to its next quote, so brackets or ";" inside it are not
                // counted. An escaped '' reads as two adjacent literals. An unclosed quote runs to
                // the end of the text.
                if (c == '\'')
                {
                    int j = sql.IndexOf('\'', i + 1);
                    if (j < 0) return sql.Length;
                    i = j;
                }
                else if (c == '(') iDepth++;
                else if (c == ')')
                {
                    if (iDepth == 0) return i;
                    iDepth--;
                }
                else if (c == ';' && iDepth == 0) return i;
            }
            return sql.Length;
        }

        internal static DateTime ToDate(object o)
        {
            if (o is DateTime) return (DateTime)o;
            // A number counts as days after 1900-01-01, so 1 gives the next day and a fraction
            // adds time.
            if (o is long || o is double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(o));
            // Any other value is parsed as invariant text; text that does not parse throws a
            // FormatException.
            return DateTime.Parse(Convert.ToString(o, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
        /// <summary>A date as ISO text; a midnight as the date alone, so it equals the date-only literals the SQL compares with.</summary>
        internal static string ToText(DateTime d)
        {
            // Example: a value at 00:00:00 gives "yyyy-MM-dd" only, and one at 08:30 gives the
            // full "yyyy-MM-dd HH:mm:ss".
            return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : sDateFormat, CultureInfo.InvariantCulture);
        }

        internal static DateTime Add(string sUnit, int n, DateTime d)
        {
            // A quarter adds 3 months and a week 7 days. AddMonths clamps to the month's end, so
            // the 31st plus one month gives that month's last day.
            switch (sUnit.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return d.AddYears(n);
                case "q": case "qq": case "quarter": return d.AddMonths(3 * n);
                case "m": case "mm": case "month": return d.AddMonths(n);
                case "wk": case "ww": case "week": return d.AddDays(7 * n);
                case "hh": case "hour": return d.AddHours(n);
                case "mi": case "n": case "minute": return d.AddMinutes(n);
                case "ss": case "s": case "second": return d.AddSeconds(n);
                // Any unit not named above, including y and dy, adds days.
                default: return d.AddDays(n); // d, dd, day, dy, y, dw, weekday
            }
        }

        /// <summary>T-SQL datediff: the number of unit boundaries crossed from a to b.</summary>
        internal static long Diff(string sUnit, DateTime a, DateTime b)
        {
            switch (sUnit.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return b.Year - a.Year;
                // Each date maps to year*4 plus its zero-based quarter, so March to April gives 1
                // while January to March gives 0.
                case "q": case "qq": case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "m": case "mm": case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                // Each date is moved back to its Sunday (DayOfWeek 0), so a Saturday to the next
                // Sunday counts 1 week.
                case "wk": case "ww": case "week": return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                // Truncating both ends to the hour counts boundaries, not elapsed time: 10:59 to
                // 11:01 gives 1, and 10:01 to 10:59 gives 0.
                case "hh": case "hour": return (long)Math.Floor((Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours);
                case "mi": case "n": case "minute": return (long)Math.Floor((Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes);
                case "ss": case "s": case "second": return (long)Math.Floor((Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds);
                // Days compare dates only, so 23:59 to 00:01 the next day gives 1.
                default: return (long)(b.Date - a.Date).TotalDays;
            }
        }
        private static DateTime Trunc(DateTime d, long lTicks)
        {
            // Drops the ticks below the unit. The result has an unspecified Kind.
            return new DateTime(d.Ticks - d.Ticks % lTicks);
        }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class FnGetDate : SqliteFunction
        {
            /// <summary>
            /// Local time goes through ToText, so exactly at midnight it returns the date alone.
            /// </summary>
            public override object Invoke(object[] args) { return ToText(DateTime.Now); }
        }

        [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class FnDateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // A null count or date gives SQL NULL instead of throwing. The unit in args[0]
                // arrives as text because of Translate's quoting.
                if (args[1] == null || args[1] is DBNull || args[2] == null || args[2] is DBNull) return null;
                return ToText(Add(Convert.ToString(args[0]), Convert.ToInt32(args[1]), ToDate(args[2])));
            }
        }

        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class FnDateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] == null || args[1] is DBNull || args[2] == null || args[2] is DBNull) return null;
                return Diff(Convert.ToString(args[0]), ToDate(args[1]), ToDate(args[2]));
            }
        }

        [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FnLen : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                // Trailing spaces do not count, so "ab  " gives 2. The result is a long, which
                // SQLite stores as an integer.
                return (long)Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
            }
        }

        /// <summary>convert(type, value[, style]): the type decides; dates as ISO text, style 103 as dd/MM/yyyy.</summary>
        [SqliteFunction(Name = "convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class FnConvert : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Arguments = -1 takes any count. A missing or null value gives NULL, whatever the
                // type.
                object o = args.Length > 1 ? args[1] : null;
                if (o == null || o is DBNull) return null;
                string sType = Convert.ToString(args[0]).ToLowerInvariant();
                switch (sType)
                {
                    case "int": case "smallint": case "bigint": case "tinyint": case "bit":
                        // The cast drops the fraction: "3.7" gives 3 and "-2.5" gives -2.
                        return (long)Convert.ToDouble(o, CultureInfo.InvariantCulture);
                    case "money": case "decimal": case "float": case "real": case "numeric":
                        return Convert.ToDouble(o, CultureInfo.InvariantCulture);
                    case "datetime": case "date": case "smalldatetime":
                        DateTime d = ToDate(o);
                        // date gives the day alone; datetime and smalldatetime go through ToText,
                        // so midnight also comes back date-only.
                        return sType == "date" ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ToText(d);
                    default:
                        // Style 103 applies only to types not listed above, for example
                        // convert(varchar(10), dt, 103) gives "dd/MM/yyyy". Any other style
                        // returns the plain text.
                        if (args.Length > 2 && Convert.ToInt32(args[2]) == 103)
                            return ToDate(o).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                        return Convert.ToString(o, CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
