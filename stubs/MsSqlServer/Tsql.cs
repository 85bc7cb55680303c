// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// T-SQL's conversions and built-in functions as SQLite functions of each connection, so that values come out as
// SQL Server computes them: CAST/CONVERT with styles, string +, DATEDIFF/DATEADD, LIKE classes, dates as text
// 'yyyy-MM-dd HH:mm:ss.fff' (DATE: 'yyyy-MM-dd'), dd.mm.yyyy read day first as under a Polish login; text compared
// in the collation the stand-in announces, registered as NOCASE.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace MsSqlServer;

static class Tsql
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime Zero = new(1900, 1, 1);
    static readonly ConcurrentDictionary<string, Regex> Likes = new();

    /// <summary>The T-SQL error a function raised inside SQLite on this thread, which SQLite passes on as text only.</summary>
    [ThreadStatic] public static SqlError? Failed;
    /// <summary>GETDATE() of the statement running on this thread: one value for the whole statement.</summary>
    [ThreadStatic] public static string? Now;
    /// <summary>The collation the stand-in announces: Polish, case-insensitive, accent-sensitive.</summary>
    static readonly CultureInfo Polish = CultureInfo.GetCultureInfo("pl-PL");
    const CompareOptions CaseInsensitive = CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;
    static readonly string[] Defaults = ["yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "d.M.yyyy", "d.M.yyyy H:mm:ss", "d.M.yyyy H:mm", "d/M/yyyy", "d-M-yyyy", "MMM d yyyy h:mmtt"];
    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [3] = "dd/MM/yy", [103] = "dd/MM/yyyy", [4] = "dd.MM.yy", [104] = "dd.MM.yyyy",
        [5] = "dd-MM-yy", [105] = "dd-MM-yyyy", [102] = "yyyy.MM.dd", [111] = "yyyy/MM/dd", [112] = "yyyyMMdd", [108] = "HH:mm:ss",
        [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss", [21] = Tds.DateFormat, [121] = Tds.DateFormat, [23] = "yyyy-MM-dd",
        [126] = "yyyy-MM-ddTHH:mm:ss.fff", [127] = "yyyy-MM-ddTHH:mm:ss.fff"
    };

    public static void Register(SqliteConnection c)
    {
        // Text columns and compared text take NOCASE, which here is the announced collation; trailing blanks do not count.
        c.CreateCollation("NOCASE", Compare);
        c.CreateFunction("tsql_cast", (object?[] a) => Cast(a[0], (string)a[1]!, a[2] is long s ? (int)s : null, a[3] is 1L, a[4] as string), true);
        c.CreateFunction<object?, object?, object?>("tsql_add", (a, b) => { try { return Add(a, b); } catch (SqlError e) { throw Failed = e; } }, true);
        c.CreateFunction<string, object?, object?, object?>("tsql_datediff", (p, a, b) => Date(a) is { } x && Date(b) is { } y ? Diff(p, x, y) : null, true);
        c.CreateFunction<string, object?, object?, object?>("tsql_dateadd", (p, n, d) => n is null or DBNull || Date(d) is not { } x ? null
            : Plus(p, x, System.Convert.ToInt32(n, Inv)).ToString(Tds.DateFormat, Inv), true);
        c.CreateFunction<string, object?, object?>("tsql_datepart", (p, d) => Date(d) is { } x ? (long)Part(p, x) : null, true);
        c.CreateFunction("tsql_now", () => Now ??= DateTime.Now.ToString(Tds.DateFormat, Inv), false);
        c.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
        c.CreateFunction<object?, object?, object?, object?>("tsql_like", (v, p, e) => v is null or DBNull || p is null or DBNull ? null
            : Like(Text(p), e as string).IsMatch(Text(v)) ? 1L : 0L, true);
        c.CreateFunction<object?, object?, object?>("tsql_right", (s, n) => s is null or DBNull || n is null or DBNull ? null
            : Text(s) is var t && t.Length <= (long)n ? t : t[^(int)(long)n..], true);
        c.CreateFunction<object?, object?, object?, object?>("tsql_charindex", (f, s, start) => f is null or DBNull || s is null or DBNull ? null
            : (long)Polish.CompareInfo.IndexOf(Text(s), Text(f), Math.Max((int)(start as long? ?? 1) - 1, 0), CaseInsensitive) + 1, true);
        c.CreateFunction<object?, object?, object?, object?>("tsql_replace", (s, f, r) => s is null or DBNull || f is null or DBNull || r is null or DBNull ? null
            : Text(f) == "" ? Text(s) : Text(s).Replace(Text(f), Text(r), true, Polish), true);
        c.CreateFunction<object?, object?, object?>("tsql_replicate", (s, n) => s is null or DBNull || n is not long k || k < 0 ? null : string.Concat(Enumerable.Repeat(Text(s), (int)k)), true);
        c.CreateFunction("tsql_concat", (object?[] a) => string.Concat(a.Select(Text)), true);
        c.CreateFunction<string?, string?>("upper", s => s?.ToUpperInvariant(), true);
        c.CreateFunction<string?, string?>("lower", s => s?.ToLowerInvariant(), true);
        c.CreateFunction<string?, string?>("reverse", s => s == null ? null : new string(s.Reverse().ToArray()), true);
    }

    /// <summary>Two texts in the announced collation; trailing blanks do not count.</summary>
    public static int Compare(string a, string b) => Polish.CompareInfo.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CaseInsensitive);

    /// <summary>CAST / CONVERT / TRY_*: the value as the T-SQL type says; from is the value's own T-SQL type where known.</summary>
    public static object? Cast(object? v, string type, int? style, bool isTry, string? from)
    {
        if (v is null or DBNull) return null;
        try { return Conv(v, type, style, from); }
        catch (SqlError e) when (!isTry) { Failed = e; throw; }
        catch (SqlError) { return null; }
    }

    /// <summary>The base name of a T-SQL type and its two numbers (-1 for MAX).</summary>
    public static (string Base, int? A, int? B) Type(string? type)
    {
        var m = Regex.Match(type ?? "", @"^\s*([A-Za-z_]+)(?:\s*\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?");
        int? Num(Group g) => !g.Success ? null : g.Value.Equals("MAX", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(g.Value, Inv);
        return (m.Groups[1].Value.ToUpperInvariant(), Num(m.Groups[2]), Num(m.Groups[3]));
    }

    public static bool IsText(string? t) => Type(t).Base is "CHAR" or "VARCHAR" or "NCHAR" or "NVARCHAR" or "TEXT" or "NTEXT" or "SYSNAME" or "XML";
    public static bool IsDate(string? t) => Type(t).Base is "DATE" or "DATETIME" or "DATETIME2" or "SMALLDATETIME";
    public static bool IsWhole(string? t) => Type(t).Base is "INT" or "BIGINT" or "SMALLINT" or "TINYINT" or "BIT";
    public static bool IsNumber(string? t) => IsWhole(t) || Type(t).Base is "DECIMAL" or "NUMERIC" or "MONEY" or "SMALLMONEY" or "FLOAT" or "REAL";

    static object? Conv(object v, string type, int? style, string? from)
    {
        var (b, a, s) = Type(type);
        // An empty string is 0 to the whole numbers, bit and float, and 1900-01-01 to the dates.
        if (v is string blank && blank.Trim() == "" && (IsWhole(type) || IsDate(type) || b is "FLOAT" or "REAL")) v = 0L;
        switch (b)
        {
            case "INT" or "BIGINT" or "SMALLINT" or "TINYINT":
                var (min, max) = b switch { "TINYINT" => (0L, 255L), "SMALLINT" => (short.MinValue, short.MaxValue), "INT" => (int.MinValue, int.MaxValue), _ => (long.MinValue, long.MaxValue) };
                long n;
                if (v is string t)
                {
                    if (!long.TryParse(t.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, Inv, out n))
                        throw new SqlError(t.Trim().All(char.IsDigit) && t.Trim().Length > 0 ? 248 : 245, t.Trim().All(char.IsDigit) && t.Trim().Length > 0
                            ? $"The conversion of the varchar value '{t}' overflowed an {b.ToLowerInvariant()} column."
                            : $"Conversion failed when converting the varchar value '{t}' to data type {b.ToLowerInvariant()}.");
                    if (n < min || n > max) throw new SqlError(248, $"The conversion of the varchar value '{t}' overflowed an {b.ToLowerInvariant()} column.");
                    return n;
                }
                // Binary input always fails here with error 245. SQL Server reads a binary value
                // as the integer's bytes, so CAST(0x0001 AS int) gives 1 there.
                var d = v is byte[] ? throw Error(245, v, b) : System.Convert.ToDouble(v, Inv);
                if (Math.Truncate(d) < min || Math.Truncate(d) > max) throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {b.ToLowerInvariant()}.");
                return v is long l ? l : (long)Math.Truncate(d);
            case "BIT":
                return v is string bit ? bit.Trim().ToUpperInvariant() switch { "TRUE" or "1" => 1L, "FALSE" or "0" => 0L, _ => throw Error(245, v, b) }
                    : System.Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
            case "DECIMAL" or "NUMERIC" or "MONEY" or "SMALLMONEY":
                int scale = b.EndsWith("MONEY") ? 4 : s ?? 0, precision = b.EndsWith("MONEY") ? 19 : a ?? 18;
                if (!decimal.TryParse(v is string x ? x.Trim() : System.Convert.ToString(v, Inv), NumberStyles.Float, Inv, out var m))
                    throw new SqlError(8114, "Error converting data type varchar to numeric.");
                m = Math.Round(m, scale, MidpointRounding.AwayFromZero);
                if (Math.Abs(m) >= (decimal)Math.Pow(10, precision - scale)) throw new SqlError(8115, "Arithmetic overflow error converting expression to data type numeric.");
                return Tds.Number(m);
            case "FLOAT" or "REAL":
                return v is string f ? double.TryParse(f.Trim(), NumberStyles.Float, Inv, out var g) ? g : throw new SqlError(8114, "Error converting data type varchar to float.")
                    : System.Convert.ToDouble(v, Inv);
            case "DATE" or "DATETIME" or "DATETIME2" or "SMALLDATETIME":
                if (b == "DATE" && v is long or double && !(v is 0L)) throw new SqlError(529, "Explicit conversion from data type int to date is not allowed.");
                var at = Date(v, IsDate(from) ? null : style) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                return b == "DATE" ? at.ToString("yyyy-MM-dd", Inv) : at.ToString(Tds.DateFormat, Inv);
            case "CHAR" or "VARCHAR" or "NCHAR" or "NVARCHAR" or "TEXT" or "NTEXT" or "SYSNAME":
                var text = Str(v, from, style);
                int len = a ?? (b is "TEXT" or "NTEXT" ? -1 : 30);
                if (len >= 0 && text.Length > len)
                {
                    if (IsWhole(from) || v is long) return "*";
                    if (IsNumber(from)) throw new SqlError(8115, $"Arithmetic overflow error converting numeric to data type {b.ToLowerInvariant()}.");
                    text = text[..len];
                }
                return b is "CHAR" or "NCHAR" ? text.PadRight(len) : text;
            case "UNIQUEIDENTIFIER":
                return v is byte[] bytes && bytes.Length == 16 ? new Guid(bytes).ToString("D").ToUpperInvariant()
                    : Guid.TryParse(Text(v).Trim(), out var guid) ? guid.ToString("D").ToUpperInvariant()
                    : throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            case "VARBINARY" or "BINARY" or "IMAGE":
                return v as byte[] ?? Encoding.Latin1.GetBytes(Text(v));
            default:
                return v;
        }
    }

    static SqlError Error(int number, object v, string type) => new(number, $"Conversion failed when converting the value '{Text(v)}' to data type {type.ToLowerInvariant()}.");

    /// <summary>A value as T-SQL writes it in text: decimals with their scale, dates in the style asked for.</summary>
    public static string Str(object v, string? from, int? style)
    {
        var (b, _, s) = Type(from);
        if (IsDate(from) && v is string ds && Date(ds) is { } at)
        {
            if (style is { } st && Styles.TryGetValue(st, out var format)) return at.ToString(format, Inv);
            // Without a known style, DATETIME2 also takes the 'Jan 15 2020 10:30AM' form here. SQL
            // Server writes a datetime2 in the ISO form '2020-01-15 10:30:00.0000000' and keeps
            // the month-name form for datetime and smalldatetime.
            return b == "DATE" ? at.ToString("yyyy-MM-dd", Inv) : at.ToString("MMM d yyyy h:mmtt", Inv).Insert(4, at.Day < 10 ? " " : "");
        }
        return v switch
        {
            string t => t,
            byte[] bytes => Encoding.Latin1.GetString(bytes),
            double d when b is "DECIMAL" or "NUMERIC" => d.ToString("F" + (s ?? 0), Inv),
            double d when b is "MONEY" or "SMALLMONEY" => d.ToString("F2", Inv),
            long l when b is "DECIMAL" or "NUMERIC" && s > 0 => l.ToString("F" + s, Inv),
            long l when b is "MONEY" or "SMALLMONEY" => l.ToString("F2", Inv),
            double d when b is "FLOAT" or "REAL" => d.ToString("G6", Inv),
            _ => Text(v)
        };
    }

    /// <summary>A value as text the way SQLite holds it (CONCAT's NULL is '').</summary>
    static string Text(object? v) => v switch
    {
        null or DBNull => "",
        string s => s,
        byte[] b => Encoding.Latin1.GetString(b),
        double d => d.ToString("0.###############", Inv),
        _ => System.Convert.ToString(v, Inv)!
    };

    /// <summary>A date from its text (in the style given, else the usual forms) or from a day number counted from 1900-01-01.</summary>
    public static DateTime? Date(object? v, int? style = null)
    {
        if (v is long or double) return Zero.AddDays(System.Convert.ToDouble(v, Inv));
        if (v is not string s) return null;
        s = s.Trim();
        if (style is { } st && Styles.TryGetValue(st, out var f) && DateTime.TryParseExact(s, f, Inv, DateTimeStyles.None, out var r)) return r;
        return DateTime.TryParseExact(s, Defaults, Inv, DateTimeStyles.AllowWhiteSpaces, out r) ? r : null;
    }

    /// <summary>
    /// Any part not listed counts as a day here, including dayofyear (DY, Y), ISO_WEEK and unknown
    /// names. In SQL Server, DATEPART(dayofyear, '2020-02-01') gives 32, where the Day fallback
    /// gives 1. SQL Server also rejects an unknown datepart with an error instead of treating it as
    /// a day.
    /// </summary>
    static string Unit(string part) => part.ToUpperInvariant() switch
    {
        "YEAR" or "YY" or "YYYY" => "Y", "QUARTER" or "QQ" or "Q" => "Q", "MONTH" or "MM" or "M" => "M",
        "WEEK" or "WK" or "WW" => "W", "HOUR" or "HH" => "H", "MINUTE" or "MI" or "N" => "N", "SECOND" or "SS" or "S" => "S",
        "MILLISECOND" or "MS" => "MS", "WEEKDAY" or "DW" => "DW", _ => "D"
    };

    static long Diff(string part, DateTime a, DateTime b) => Unit(part) switch
    {
        "Y" => b.Year - a.Year,
        "Q" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "M" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "W" => ((b.Date - Zero).Days + 1) / 7 - ((a.Date - Zero).Days + 1) / 7,
        "H" => (long)Math.Floor((b - Zero).TotalHours) - (long)Math.Floor((a - Zero).TotalHours),
        "N" => (long)Math.Floor((b - Zero).TotalMinutes) - (long)Math.Floor((a - Zero).TotalMinutes),
        "S" => (long)Math.Floor((b - Zero).TotalSeconds) - (long)Math.Floor((a - Zero).TotalSeconds),
        "MS" => (long)(b - a).TotalMilliseconds,
        _ => (b.Date - a.Date).Days
    };

    static DateTime Plus(string part, DateTime d, int n) => Unit(part) switch
    {
        "Y" => d.AddYears(n), "Q" => d.AddMonths(3 * n), "M" => d.AddMonths(n), "W" => d.AddDays(7 * n), "H" => d.AddHours(n),
        "N" => d.AddMinutes(n), "S" => d.AddSeconds(n), "MS" => d.AddMilliseconds(n), _ => d.AddDays(n)
    };

    static int Part(string part, DateTime d) => Unit(part) switch
    {
        "Y" => d.Year, "Q" => (d.Month - 1) / 3 + 1, "M" => d.Month, "H" => d.Hour, "N" => d.Minute, "S" => d.Second,
        "MS" => d.Millisecond, "DW" => (int)d.DayOfWeek + 1, "W" => ISOWeek.GetWeekOfYear(d), _ => d.Day
    };

    /// <summary>+ as T-SQL reads it: two strings are joined, else numbers are added (a string that is no number fails).</summary>
    static object? Add(object? a, object? b)
    {
        if (a is null or DBNull || b is null or DBNull) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
        object Num(object v) => v is string s
            ? long.TryParse(s.Trim(), NumberStyles.AllowLeadingSign, Inv, out var l) ? l
              : double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d
              : throw new SqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type int.")
            : v;
        var (x, y) = (Num(a), Num(b));
        return x is long lx && y is long ly ? lx + ly : System.Convert.ToDouble(x, Inv) + System.Convert.ToDouble(y, Inv);
    }

    /// <summary>A LIKE pattern (%, _, [a-z], [^…], an ESCAPE character) as a regular expression, case-insensitive;
    /// a range holds the letters the collation puts between its ends (Ł is in [A-Z]).</summary>
    static Regex Like(string pattern, string? escape) => Likes.GetOrAdd(pattern + "\0" + escape, _ =>
    {
        var sb = new StringBuilder("^");
        for (int i = 0; i < pattern.Length; i++)
        {
            char c = pattern[i];
            if (escape?.Length == 1 && c == escape[0] && i + 1 < pattern.Length) sb.Append(Regex.Escape(pattern[++i].ToString()));
            else if (c == '%') sb.Append(".*");
            else if (c == '_') sb.Append('.');
            else if (c == '[' && pattern.IndexOf(']', i + 1) is var end && end > i)
            {
                var set = Regex.Replace(pattern[(i + 1)..end], @"(?!^\^)(.)-(.)|\\", m => m.Value == "\\" ? "\\\\" : Range(m.Groups[1].Value, m.Groups[2].Value));
                sb.Append('[').Append(set).Append(']');
                i = end;
            }
            else sb.Append(Regex.Escape(c.ToString()));
        }
        return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    });

    /// <summary>The characters (Latin, Polish letters among them) that the collation puts from one end to the other, for a class.</summary>
    static string Range(string from, string to) => string.Concat(Enumerable.Range(' ', 0x250 - ' ').Select(k => ((char)k).ToString())
        .Where(k => Compare(k, from) >= 0 && Compare(k, to) <= 0).Select(k => k is "\\" or "]" or "[" or "^" or "-" ? "\\" + k : k));
}
