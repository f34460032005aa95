using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// T-SQL's functions and conversions, registered on each SQLite connection. Values are SQLite's:
/// long, double, string, byte[] or null; datetimes are kept as text "yyyy-MM-dd HH:mm:ss.fff".
/// </summary>
static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    public static void Register(SqliteConnection db)
    {
        db.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormat, Inv), false);
        db.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(DateFormat, Inv), false);
        db.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        db.CreateFunction("tsql_convert", (string type, object v) => Convert(type, v, null), true);
        db.CreateFunction("tsql_convert", (string type, object v, object style) => Convert(type, v, style), true);
        db.CreateFunction("tsql_add", (object a, object b) => Add(a, b), true);
        db.CreateFunction("dateadd", (string unit, object n, object d) =>
            n == null || d == null ? null : DateAdd(unit, ToDouble(n), ToDate(d)).ToString(DateFormat, Inv), true);
        db.CreateFunction("datediff", (string unit, object a, object b) => a == null || b == null ? (object)null : DateDiff(unit, ToDate(a), ToDate(b)), true);
        db.CreateFunction("datepart", (string unit, object d) => d == null ? (object)null : DatePart(unit, ToDate(d)), true);
        db.CreateFunction("day", (object d) => d == null ? (object)null : (long)ToDate(d).Day, true);
        db.CreateFunction("month", (object d) => d == null ? (object)null : (long)ToDate(d).Month, true);
        db.CreateFunction("year", (object d) => d == null ? (object)null : (long)ToDate(d).Year, true);
        db.CreateFunction("len", (object s) => s == null ? (object)null : (long)ToText(s).TrimEnd(' ').Length, true);
        db.CreateFunction("tsql_left", (object s, object n) => s == null || n == null ? null : Left(ToText(s), (int)ToLong(n)), true);
        db.CreateFunction("tsql_right", (object s, object n) => s == null || n == null ? null : Right(ToText(s), (int)ToLong(n)), true);
        db.CreateFunction("replicate", (object s, object n) => s == null || n == null ? null : string.Concat(Enumerable.Repeat(ToText(s), Math.Max(0, (int)ToLong(n)))), true);
        db.CreateFunction("charindex", (object f, object s) => f == null || s == null ? (object)null : (long)ToText(s).IndexOf(ToText(f), StringComparison.OrdinalIgnoreCase) + 1, true);
        db.CreateFunction("stuff", (object s, object start, object len, object ins) => Stuff(s, start, len, ins), true);
    }

    /// <summary>CAST and CONVERT: type is the T-SQL type as written, style CONVERT's third argument.</summary>
    public static object Convert(string type, object v, object style)
    {
        if (v == null) return null;
        var (name, size, scale) = ParseType(type);
        switch (name)
        {
            case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                string s = v is string str && style != null && TryDate(str, out var dt) ? FormatDate(dt, (int)ToLong(style)) : ToText(v);
                int max = size > 0 ? size : size == 0 ? 30 : int.MaxValue;
                return s.Length > max ? s.Substring(0, max) : s;
            case "int": case "bigint": case "smallint": case "tinyint":
                return ToLong(v);
            case "bit":
                return ToDouble(v) != 0 ? 1L : 0L;
            case "decimal": case "numeric": case "money": case "smallmoney":
                return Math.Round(ToDouble(v), scale, MidpointRounding.AwayFromZero);
            case "float": case "real":
                return ToDouble(v);
            case "datetime": case "smalldatetime": case "date": case "datetime2":
                return ToDate(v).ToString(DateFormat, Inv);
            default:
                return v;
        }
    }

    /// <summary>
    /// A T-SQL type name split up: ("decimal", 18, 2), ("nvarchar", 50, 0); size 0 when not
    /// given, -1 for max.
    /// </summary>
    public static (string name, int size, int scale) ParseType(string type)
    {
        var m = Regex.Match(type ?? "", @"^\s*([A-Za-z_0-9 ]*?)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");
        if (!m.Success) return (type.ToLowerInvariant(), 0, 0);
        string name = m.Groups[1].Value.ToLowerInvariant();
        int size = !m.Groups[2].Success ? 0 : m.Groups[2].Value.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(m.Groups[2].Value);
        int scale = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
        if (name == "decimal" || name == "numeric") size = size == 0 ? 18 : size;
        if (name == "money") (size, scale) = (19, 4);
        if (name == "smallmoney") (size, scale) = (10, 4);
        return (name, size, scale);
    }

    /// <summary>
    /// T-SQL's +: text + text concatenates, a number with a number adds, a datetime plus a number
    /// adds days, text that holds a number is added as a number.
    /// </summary>
    static object Add(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is long la && b is long lb) return la + lb;
        if (a is string da && !IsNumber(da) && TryDate(da, out var d1)) return d1.AddDays(ToDouble(b)).ToString(DateFormat, Inv);
        if (b is string db && !IsNumber(db) && TryDate(db, out var d2)) return d2.AddDays(ToDouble(a)).ToString(DateFormat, Inv);
        if (a is long || b is long)
        {
            var other = a is long ? b : a;
            if (other is string os && long.TryParse(os.Trim(), out long ol)) return (a is long x ? x : ToLong(a)) + (b is long y ? y : ol);
        }
        return ToDouble(a) + ToDouble(b);
    }

    static bool IsNumber(string s) => double.TryParse(s.Trim(), NumberStyles.Float, Inv, out _);

    public static long ToLong(object v) => v switch
    {
        long l => l,
        double d => (long)Math.Truncate(d),
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l) => l,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double d) && d == Math.Truncate(d) => (long)d,
        _ => throw new SqlError("Conversion failed when converting the value '" + ToText(v) + "' to data type int.", 245)
    };

    public static double ToDouble(object v) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double d) => d,
        string s when s.Trim().Length == 0 => 0,
        _ => throw new SqlError("Error converting data type nvarchar to numeric: '" + ToText(v) + "'.", 8114)
    };

    public static string ToText(object v) => v switch
    {
        null => null,
        string s => s,
        long l => l.ToString(Inv),
        double d => d.ToString("0.###############", Inv),
        byte[] b => "0x" + System.Convert.ToHexString(b),
        _ => System.Convert.ToString(v, Inv)
    };

    public static bool TryDate(string s, out DateTime d)
    {
        s = s.Trim();
        return DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyyMMdd HH:mm:ss", DateFormat }, Inv, DateTimeStyles.None, out d)
            || (s.Length >= 8 && DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d));
    }

    /// <summary>The stored date text of a literal in the m/d/y form with slashes; null for any other text.</summary>
    public static string SlashDate(string s) => s.Contains('/') && TryDate(s, out var d) ? d.ToString(DateFormat, Inv) : null;

    public static DateTime ToDate(object v)
    {
        if (v is string s && TryDate(s, out var d)) return d;
        if (v is long || v is double) return new DateTime(1900, 1, 1).AddDays(ToDouble(v));
        throw new SqlError("Conversion failed when converting date and/or time from character string '" + ToText(v) + "'.", 241);
    }

    static string FormatDate(DateTime d, int style) => style switch
    {
        1 => d.ToString("MM/dd/yy", Inv),
        101 => d.ToString("MM/dd/yyyy", Inv),
        2 => d.ToString("yy.MM.dd", Inv),
        102 => d.ToString("yyyy.MM.dd", Inv),
        8 or 108 => d.ToString("HH:mm:ss", Inv),
        11 => d.ToString("yy/MM/dd", Inv),
        111 => d.ToString("yyyy/MM/dd", Inv),
        12 => d.ToString("yyMMdd", Inv),
        112 => d.ToString("yyyyMMdd", Inv),
        23 => d.ToString("yyyy-MM-dd", Inv),
        20 or 120 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        21 or 25 or 121 => d.ToString(DateFormat, Inv),
        126 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv),
        _ => d.ToString("MMM ", Inv) + d.Day.ToString(Inv).PadLeft(2) + d.ToString(" yyyy ", Inv)
            + (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(Inv).PadLeft(2) + d.ToString(":mmtt", Inv)
    };

    static DateTime DateAdd(string unit, double n, DateTime d) => unit.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => d.AddYears((int)n),
        "quarter" or "qq" or "q" => d.AddMonths(3 * (int)n),
        "month" or "mm" or "m" => d.AddMonths((int)n),
        "day" or "dd" or "d" or "dayofyear" or "dy" or "y" or "weekday" or "dw" => d.AddDays((int)n),
        "week" or "wk" or "ww" => d.AddDays(7 * (int)n),
        "hour" or "hh" => d.AddHours((int)n),
        "minute" or "mi" or "n" => d.AddMinutes((int)n),
        "second" or "ss" or "s" => d.AddSeconds((int)n),
        "millisecond" or "ms" => d.AddMilliseconds((int)n),
        _ => throw new SqlError("'" + unit + "' is not a recognized dateadd option.", 155)
    };

    static long DateDiff(string unit, DateTime a, DateTime b) => unit.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => b.Year - a.Year,
        "quarter" or "qq" or "q" => (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3),
        "month" or "mm" or "m" => (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month),
        "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => (long)(b.Date - a.Date).TotalDays,
        "week" or "wk" or "ww" => (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" or "hh" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
        "minute" or "mi" or "n" => (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
        "second" or "ss" or "s" => (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
        _ => throw new SqlError("'" + unit + "' is not a recognized datediff option.", 155)
    };

    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static long DatePart(string unit, DateTime d) => unit.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => d.Year,
        "quarter" or "qq" or "q" => (d.Month - 1) / 3 + 1,
        "month" or "mm" or "m" => d.Month,
        "dayofyear" or "dy" or "y" => d.DayOfYear,
        "day" or "dd" or "d" => d.Day,
        "weekday" or "dw" => (int)d.DayOfWeek + 1,
        "hour" or "hh" => d.Hour,
        "minute" or "mi" or "n" => d.Minute,
        "second" or "ss" or "s" => d.Second,
        "millisecond" or "ms" => d.Millisecond,
        _ => throw new SqlError("'" + unit + "' is not a recognized datepart option.", 155)
    };

    static string Left(string s, int n) => n < 0 ? throw new SqlError("Invalid length parameter passed to the left function.", 536) : s.Substring(0, Math.Min(n, s.Length));
    static string Right(string s, int n) => n < 0 ? throw new SqlError("Invalid length parameter passed to the right function.", 536) : s.Substring(s.Length - Math.Min(n, s.Length));

    static object Stuff(object s, object start, object len, object ins)
    {
        if (s == null || start == null || len == null) return null;
        string text = ToText(s);
        int st = (int)ToLong(start) - 1, ln = (int)ToLong(len);
        if (st < 0 || st >= text.Length || ln < 0) return null;
        return text.Substring(0, st) + (ins == null ? "" : ToText(ins)) + text.Substring(Math.Min(text.Length, st + ln));
    }
}
