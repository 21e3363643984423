// Stand-in for Microsoft SQL Server (for this project's tests and local runs), not the real server.
// SQL Server's built-in behaviours that SQLite lacks, registered as SQLite functions: dates, LIKE, CHARINDEX.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class SqlError : Exception
{
    public int Number; public byte Class;
    public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

public static class Funcs
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Regex DayMonth = new(@"^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})(?:\s+(\d{1,2}):(\d{2})(?::(\d{2})(?:[.:](\d{1,3})\d*)?)?\s*([AaPp][Mm])?)?$");
    static readonly string[] IsoFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss" };
    static readonly Dictionary<int, string> Styles = new() {
        [1] = "MM/dd/yy", [3] = "dd/MM/yy", [23] = "yyyy-MM-dd", [101] = "MM/dd/yyyy", [103] = "dd/MM/yyyy", [104] = "dd.MM.yyyy",
        [105] = "dd-MM-yyyy", [106] = "dd MMM yyyy", [107] = "MMM dd, yyyy", [108] = "HH:mm:ss", [110] = "MM-dd-yyyy", [111] = "yyyy/MM/dd",
        [112] = "yyyyMMdd", [113] = "dd MMM yyyy HH:mm:ss:fff", [114] = "HH:mm:ss:fff", [120] = "yyyy-MM-dd HH:mm:ss",
        [121] = "yyyy-MM-dd HH:mm:ss.fff", [126] = "yyyy-MM-ddTHH:mm:ss.fff" };
    static readonly ConcurrentDictionary<string, Regex> Likes = new();

    public static string Iso(DateTime d) => d.ToString(d.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", Inv);

    public static DateTime? ParseIso(object v) =>
        v is string s && s.Length >= 8 && char.IsDigit(s[0]) && DateTime.TryParseExact(s.Trim(), IsoFormats, Inv, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>Reads a date as SQL Server does; style 103 etc. (or DATEFORMAT dmy) puts the day first.</summary>
    public static DateTime? ParseDate(object v, int style, string dateFormat)
    {
        if (v is DateTime dt) return dt;
        if (v is not string s || (s = s.Trim()).Length == 0) return null;
        if (ParseIso(s) is DateTime iso) return iso;
        var m = DayMonth.Match(s);
        if (m.Success)
        {
            int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[2].Value), y = int.Parse(m.Groups[3].Value);
            if (y < 100) y += y < 50 ? 2000 : 1900;
            bool dayFirst = style is 3 or 103 or 104 or 105 or 113 || (style is not (1 or 101 or 110) && dateFormat != "mdy");
            int day = dayFirst ? a : b, month = dayFirst ? b : a;
            // A month above 12 with a day of 12 or less is swapped into a valid date here, whereas
            // SQL Server rejects such a string as out of range.
            if (month > 12 && day <= 12) (day, month) = (month, day);
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
            if (m.Groups[8].Success) { bool pm = char.ToUpperInvariant(m.Groups[8].Value[0]) == 'P'; h = h % 12 + (pm ? 12 : 0); }
            try
            {
                return new DateTime(y, month, day, h, m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0, m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0)
                    .AddMilliseconds(m.Groups[7].Success ? int.Parse(m.Groups[7].Value.PadRight(3, '0')) : 0);
            }
            catch (ArgumentOutOfRangeException) { return null; }
        }
        return DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out var d) ? d : null;
    }

    public static string Format(DateTime d, int style)
    {
        if (Styles.TryGetValue(style, out var f)) return d.ToString(f, Inv);
        // A style missing from Styles, such as 2 (yy.mm.dd), falls back to this style 0 layout in
        // this stub, unlike SQL Server, which uses that style's own pattern.
        var h = d.Hour % 12 == 0 ? 12 : d.Hour % 12;
        return string.Format(Inv, "{0} {1,2} {2} {3,2}:{4:00}{5}", d.ToString("MMM", Inv), d.Day, d.Year, h, d.Minute, d.Hour < 12 ? "AM" : "PM");
    }

    public static string Text(object v) => v switch
    {
        null or DBNull => null,
        double x => x == Math.Floor(x) && Math.Abs(x) < 1e15 ? ((long)x).ToString(Inv) : x.ToString("R", Inv),
        byte[] b => Encoding.UTF8.GetString(b),
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString()
    };

    public static Regex LikeRegex(string p) => Likes.GetOrAdd(p, pat =>
    {
        var sb = new StringBuilder("^");
        for (int i = 0; i < pat.Length; i++)
        {
            char ch = pat[i];
            if (ch == '%') sb.Append(".*");
            else if (ch == '_') sb.Append('.');
            else if (ch == '[' && pat.IndexOf(']', i + 1) is int e && e > i)
            {
                var set = pat.Substring(i + 1, e - i - 1);
                sb.Append('[').Append(set.StartsWith('^') ? "^" + Regex.Escape(set[1..]).Replace("\\-", "-") : Regex.Escape(set).Replace("\\-", "-")).Append(']');
                i = e;
            }
            else sb.Append(Regex.Escape(ch.ToString()));
        }
        return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    });

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond", var x => x
    };

    /// <summary>
    /// The week count here always starts weeks on Sunday and ignores dateFirst, whereas SQL
    /// Server's week datepart follows SET DATEFIRST.
    /// </summary>
    static object DatePart(string part, DateTime d, int dateFirst) => Part(part) switch
    {
        "year" => d.Year, "quarter" => (d.Month + 2) / 3, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
        "week" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
        "weekday" => ((int)d.DayOfWeek - dateFirst % 7 + 7) % 7 + 1, "hour" => d.Hour, "minute" => d.Minute,
        "second" => d.Second, "millisecond" => d.Millisecond, _ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.")
    };

    /// <summary>
    /// An unknown datepart name falls through to adding days, where SQL Server raises an
    /// unrecognized-datepart error.
    /// </summary>
    static DateTime DateAdd(string part, long n, DateTime d) => Part(part) switch
    {
        "year" => d.AddYears((int)n), "quarter" => d.AddMonths(3 * (int)n), "month" => d.AddMonths((int)n), "week" => d.AddDays(7 * n),
        "hour" => d.AddHours(n), "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n), "millisecond" => d.AddMilliseconds(n), _ => d.AddDays(n)
    };

    static long DateDiff(string part, DateTime a, DateTime b) => Part(part) switch
    {
        "year" => b.Year - a.Year, "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month, "week" => ((b.Date - a.Date).Days + (int)a.DayOfWeek - (int)b.DayOfWeek) / 7,
        "hour" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        "millisecond" => (long)(b - a).TotalMilliseconds, _ => (b.Date - a.Date).Days
    };

    static DateTime Trunc(DateTime d, long unit) => new(d.Ticks - d.Ticks % unit);

    static long L(object v) => Convert.ToInt64(v, Inv);

    /// <summary>Registers the built-ins on one SQLite connection; the session gives DATEFORMAT and DATEFIRST.</summary>
    public static void Register(SqliteConnection db, Session s)
    {
        DateTime? D(object v) => ParseDate(v, 0, s.DateFormat);
        void F(string name, Func<object[], object> f) => db.CreateFunction(name, f);
        F("like", (object[] a) => a[0] is null || a[1] is null ? null : (object)(LikeRegex(Text(a[0])).IsMatch(Text(a[1])) ? 1L : 0L));
        F("tsql_date", (object[] a) =>
        {
            if (a[0] is null) return null;
            var d = ParseDate(a[0], (int)L(a[1]), s.DateFormat);
            if (d == null) return (int)L(a[2]) == 2 ? a[0] : throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            return Iso(L(a[2]) == 1 ? d.Value.Date : d.Value);
        });
        F("tsql_str", (object[] a) =>
        {
            int style = (int)L(a[1]);
            if ((L(a[2]) == 1 || style >= 0) && ParseIso(a[0]) is DateTime d) return Format(d, Math.Max(style, 0));
            return Text(a[0]);
        });
        // A negative length is clamped to 0 and gives an empty string, unlike SQL Server's RIGHT,
        // which raises an invalid length error.
        F("tsql_right", (object[] a) => Text(a[0]) is string t ? t.Substring(Math.Max(0, t.Length - (int)Math.Max(0, L(a[1])))) : null);
        F("charindex", (object[] a) =>
        {
            if (a[0] is null || a[1] is null) return null;
            int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)L(a[2])) : 1; var h = Text(a[1]);
            // An empty search string yields the start position here (1 by default), whereas SQL
            // Server's CHARINDEX returns 0 for it.
            return start > h.Length ? 0L : (object)(long)(h.IndexOf(Text(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        });
        F("tsql_datepart", (object[] a) => D(a[1]) is DateTime d ? DatePart((string)a[0], d, s.DateFirst) : null);
        F("tsql_dateadd", (object[] a) => a[1] != null && D(a[2]) is DateTime d ? Iso(DateAdd((string)a[0], L(a[1]), d)) : null);
        F("tsql_datediff", (object[] a) => D(a[1]) is DateTime x && D(a[2]) is DateTime y ? DateDiff((string)a[0], x, y) : null);
        F("tsql_nz", a => a[0] is long or double && Convert.ToDouble(a[0]) == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a[0]);
        F("object_id", (object[] a) => s.ObjectId(Text(a[0])));
    }
}
