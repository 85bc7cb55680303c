// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// Splits T-SQL batches into statements and IF/BEGIN/END blocks, and rewrites the forms the program sends into SQLite SQL.
using System.Text;

namespace MsSqlServer;

enum K { Word, Quoted, Str, Num, Var, Op, Raw }

readonly record struct Tok(K Kind, string Text, int Pos = -1, int End = -1)
{
    public bool Is(string s) => Kind is K.Word or K.Op && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
    public bool IsName => Kind is K.Word or K.Quoted;
    public override string ToString() => Kind switch
    {
        K.Quoted => "\"" + Text.Replace("\"", "\"\"") + "\"",
        K.Str => "'" + Text.Replace("'", "''") + "'",
        _ => Text
    };
}

abstract record Node;
sealed record Stmt(List<Tok> T) : Node;
sealed record Block(List<Node> Body) : Node;
sealed record If(List<Tok> Cond, Node Then, Node? Else) : Node;

static class SqlText
{
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE",
        "CREATE", "DROP", "ALTER", "TRUNCATE", "WHILE", "RETURN", "PRINT", "USE", "COMMIT", "ROLLBACK"
    };
    static readonly string[] Joins = ["JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER"];
    const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    public static string Sql(IEnumerable<Tok> t) => string.Join(" ", t);
    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c is '_' or '$' or '#';

    /// <summary>Tokens of a batch; comments dropped, N'…' read as '…', [x] and "x" as quoted names, dbo. dropped.</summary>
    public static List<Tok> Lex(string s)
    {
        var t = new List<Tok>();
        char At(int i) => i < s.Length ? s[i] : '\0';
        for (int i = 0; i < s.Length;)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; continue; }
            if (c is '\'' or '[' or '"' || c is 'N' or 'n' && At(i + 1) == '\'')
            {
                if (c is 'N' or 'n') c = s[++i];
                char close = c == '[' ? ']' : c;
                var sb = new StringBuilder();
                for (i++; i < s.Length; i++)
                {
                    if (s[i] != close) { sb.Append(s[i]); continue; }
                    if (At(i + 1) != close) break;
                    sb.Append(close);
                    i++;
                }
                i++;
                t.Add(new(c == '\'' ? K.Str : K.Quoted, sb.ToString(), st, i));
                continue;
            }
            if (char.IsDigit(c) || c == '.' && char.IsDigit(At(i + 1)))
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                t.Add(new(K.Num, s[st..i], st, i));
                continue;
            }
            if (c == '@' || IsWordChar(c))
            {
                for (i++; i < s.Length && (IsWordChar(s[i]) || s[i] == '@');) i++;
                t.Add(new(c == '@' ? K.Var : K.Word, s[st..i], st, i));
                continue;
            }
            i += i + 1 < s.Length && s.Substring(i, 2) is "<=" or ">=" or "<>" or "!=" ? 2 : 1;
            t.Add(new(K.Op, s[st..i], st, i));
        }
        for (int i = t.Count - 2; i >= 0; i--)
            if (t[i].IsName && t[i].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 1].Is("."))
                t.RemoveRange(i, 2);
        return t;
    }

    public static int Close(List<Tok> t, int open)
    {
        for (int i = open, depth = 0; i < t.Count; i++)
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")") && --depth == 0) return i;
        throw new SqlError(102, "Incorrect syntax near '('.");
    }

    /// <summary>First token equal to word at paren depth 0, from index from; -1 if none.</summary>
    public static int Find(List<Tok> t, int from, params string[] words)
    {
        for (int i = Math.Max(from, 0), depth = 0; i < t.Count; i++)
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")")) depth--;
            else if (depth == 0 && words.Any(t[i].Is)) return i;
        return -1;
    }

    public static List<List<Tok>> SplitCommas(List<Tok> t)
    {
        var r = new List<List<Tok>> { new() };
        int depth = 0;
        foreach (var k in t)
        {
            if (k.Is("(")) depth++;
            else if (k.Is(")")) depth--;
            if (depth == 0 && k.Is(",")) r.Add([]);
            else r[^1].Add(k);
        }
        return r;
    }

    public static Block Parse(List<Tok> t)
    {
        int p = 0;
        return Nodes(t, ref p, false);
    }

    /// <summary>Statements up to the end, or up to the END of a BEGIN … END block.</summary>
    static Block Nodes(List<Tok> t, ref int p, bool block)
    {
        var r = new List<Node>();
        while (p < t.Count && !(block && t[p].Is("END")))
            if (t[p].Is(";")) p++;
            else r.Add(One(t, ref p));
        p++;
        return new Block(r);
    }

    static Node One(List<Tok> t, ref int p)
    {
        if (t[p].Is("BEGIN") && !(p + 1 < t.Count && (t[p + 1].Is("TRAN") || t[p + 1].Is("TRANSACTION"))))
        {
            p++;
            return Nodes(t, ref p, true);
        }
        if (t[p].Is("IF"))
        {
            int e = End(t, p + 1, "");
            var cond = t[(p + 1)..e];
            p = e;
            if (p >= t.Count) throw new SqlError(102, "Incorrect syntax near the end of IF.");
            var then = One(t, ref p);
            int q = p;
            while (q < t.Count && t[q].Is(";")) q++;
            if (q >= t.Count || !t[q].Is("ELSE")) return new If(cond, then, null);
            p = q + 1;
            return new If(cond, then, One(t, ref p));
        }
        int end = End(t, p + 1, t[p].Text.ToUpperInvariant());
        var s = new Stmt(t[p..end]);
        p = end;
        return s;
    }

    /// <summary>Where the statement begun by verb (or an IF condition, verb "") ends: at ';' or at the next statement's first word.</summary>
    static int End(List<Tok> t, int i, string verb)
    {
        int depth = 0, cases = 0;
        bool setSeen = false, bodySeen = false;
        for (; i < t.Count; i++)
        {
            var k = t[i];
            if (k.Is("(")) depth++;
            else if (k.Is(")")) depth--;
            else if (depth > 0 || k.Kind != K.Word && !k.Is(";")) continue;
            else if (k.Is(";")) return i;
            else if (k.Is("CASE")) cases++;
            else if (k.Is("END") && cases > 0) cases--;
            else if (k.Is("VALUES")) bodySeen = true;
            else if (Starters.Contains(k.Text) && !(k.Is("ELSE") && cases > 0))
            {
                var prev = t[i - 1];
                if (k.Is("SELECT") && (verb == "INSERT" && !bodySeen || new[] { "UNION", "ALL", "EXCEPT", "INTERSECT" }.Any(prev.Is))) { bodySeen = true; continue; }
                if (k.Is("SET") && verb == "UPDATE" && !setSeen) { setSeen = true; continue; }
                if (prev.Is("ON") || k.Is("IF") && prev.Is("TABLE")) continue;
                return i;
            }
        }
        return i;
    }

    /// <summary>The declared T-SQL types of a SELECT's columns where the select list says them (CAST, CONVERT, COUNT, SCOPE_IDENTITY); null if it has a *.</summary>
    public static string?[]? Hints(List<Tok> t)
    {
        int i = 1;
        if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
        if (i < t.Count && t[i].Is("TOP")) i += t[i + 1].Is("(") ? Close(t, i + 1) - i + 1 : 2;
        int end = Find(t, i, "FROM", "WHERE", "GROUP", "ORDER", "UNION", "INTO", "HAVING", "EXCEPT", "INTERSECT");
        var items = SplitCommas(t[i..(end < 0 ? t.Count : end)]);
        var r = new string?[items.Count];
        for (int n = 0; n < items.Count; n++)
        {
            var it = items[n];
            if (it.Count == 0 || it[^1].Is("*")) return null;
            var head = it[0];
            if (it.Count < 3 || !it[1].Is("(")) continue;
            int close = Close(it, 1);
            if (close < it.Count - 3 || close == it.Count - 3 && !it[^2].Is("AS") || close == it.Count - 2 && !it[^1].IsName) continue;
            if (head.Is("SCOPE_IDENTITY")) r[n] = "NUMERIC(38,0)";
            else if (head.Is("COUNT")) r[n] = "INT";
            else if (head.Is("CONVERT")) r[n] = Concat(it[2..Find(it, 2, ",")]);
            else if (head.Is("CAST")) r[n] = Concat(it[(LastAs(it, 1, close) + 1)..close]);
        }
        return r;
    }

    static string Concat(IEnumerable<Tok> t) => string.Concat(t.Select(x => x.Text));

    static int LastAs(List<Tok> t, int open, int close)
    {
        for (int i = close - 1, depth = 0; i > open; i--)
            if (t[i].Is(")")) depth++;
            else if (t[i].Is("(")) depth--;
            else if (depth == 0 && t[i].Is("AS")) return i;
        throw new SqlError(102, "Incorrect syntax near 'CAST'.");
    }

    static string SqliteType(string tsql)
    {
        var b = new string(tsql.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
        return b switch
        {
            "INT" or "INTEGER" or "BIGINT" or "SMALLINT" or "TINYINT" or "BIT" => "INTEGER",
            "NUMERIC" or "DECIMAL" or "MONEY" or "SMALLMONEY" => "NUMERIC",
            "FLOAT" or "REAL" => "REAL",
            "VARBINARY" or "BINARY" or "IMAGE" => "BLOB",
            _ => "TEXT"
        };
    }

    /// <summary>Rewrites functions, TOP, OBJECT_ID and sys views to SQLite; sysView(db, view) gives an inline view's SQL.</summary>
    public static List<Tok> Fix(List<Tok> t, Func<string?, string, string> sysView)
    {
        var r = new List<Tok>();
        var limits = new Dictionary<int, string>();
        for (int i = 0; i <= t.Count; i++)
        {
            if (limits.Remove(i, out var lim)) r.Add(new(K.Raw, "LIMIT " + lim));
            if (i == t.Count) break;
            var k = t[i];
            bool call = i + 1 < t.Count && t[i + 1].Is("(");
            if (k.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
            {
                int next = t[i + 1].Is("(") ? Close(t, i + 1) + 1 : i + 2;
                int at = i;
                for (int depth = 0; at < t.Count; at++)
                {
                    if (t[at].Is("(")) depth++;
                    else if (t[at].Is(")") && --depth < 0) break;
                    if (depth == 0 && (t[at].Is(";") || t[at].Is("UNION") || t[at].Is("EXCEPT") || t[at].Is("INTERSECT"))) break;
                }
                limits[at] = Sql(Fix(t[(i + 1)..next], sysView));
                i = next - 1;
            }
            else if (k.IsName && i + 4 < t.Count && t[i + 1].Is(".") && t[i + 2].Text.Equals("sys", StringComparison.OrdinalIgnoreCase) && t[i + 3].Is("."))
            {
                r.Add(new(K.Raw, sysView(k.Text, t[i + 4].Text.ToLowerInvariant())));
                i += 4;
            }
            else if (k.Text.Equals("sys", StringComparison.OrdinalIgnoreCase) && k.IsName && i + 2 < t.Count && t[i + 1].Is(".") && (i == 0 || !t[i - 1].Is(".")))
            {
                r.Add(new(K.Raw, sysView(null, t[i + 2].Text.ToLowerInvariant())));
                i += 2;
            }
            else if (!call || k.Kind != K.Word) r.Add(k);
            else if (k.Is("ISNULL")) r.Add(k with { Text = "IFNULL" });
            else if (k.Is("GETDATE") || k.Is("SCOPE_IDENTITY"))
            {
                r.Add(k.Is("SCOPE_IDENTITY") ? new(K.Var, "@__identity") : new(K.Raw, Now));
                i = Close(t, i + 1);
            }
            else if (k.Is("YEAR"))
            {
                int close = Close(t, i + 1);
                r.Add(new(K.Raw, $"CAST(strftime('%Y', {Sql(Fix(t[(i + 2)..close], sysView))}) AS INTEGER)"));
                i = close;
            }
            else if (k.Is("CONVERT") || k.Is("CAST"))
            {
                int close = Close(t, i + 1), sep = k.Is("CAST") ? LastAs(t, i + 1, close) : Find(t, i + 2, ",");
                var (type, expr) = k.Is("CAST") ? (t[(sep + 1)..close], t[(i + 2)..sep]) : (t[(i + 2)..sep], SplitCommas(t[(sep + 1)..close])[0]);
                var cast = $"CAST({Sql(Fix(expr, sysView))} AS {SqliteType(Concat(type))})";
                // SQL Server's INT is 32-bit: int4 raises its overflow error (248) where SQLite's INTEGER would not.
                r.Add(new(K.Raw, Concat(type).Trim().Equals("INT", StringComparison.OrdinalIgnoreCase) ? $"int4({cast})" : cast));
                i = close;
            }
            else if (k.Is("OBJECT_ID"))
            {
                int close = Close(t, i + 1);
                var args = t[(i + 2)..close].Where(x => x.Kind == K.Str).Select(x => x.Text).ToList();
                var name = args.Count > 0 ? args[0].Split('.')[^1].Trim('[', ']', '"') : "";
                var type = args.Count > 1 ? args[1].Trim().ToUpperInvariant() : "";
                var kinds = type == "U" ? "'table'" : type == "V" ? "'view'" : "'table','view'";
                r.Add(new(K.Raw, $"(SELECT rowid FROM sqlite_master WHERE type IN ({kinds}) AND name = '{name.Replace("'", "''")}' COLLATE NOCASE)"));
                i = close;
            }
            else r.Add(k);
        }
        return r;
    }

    /// <summary>A FROM list's items: source tokens, name, alias and the ON condition of a JOIN.</summary>
    static List<(List<Tok> Src, string Name, string? Alias, List<Tok>? On)> FromItems(List<Tok> t)
    {
        var items = new List<(List<Tok>, string, string?, List<Tok>?)>();
        for (int i = 0; i < t.Count;)
        {
            while (i < t.Count && (t[i].Is(",") || Joins.Any(t[i].Is))) i++;
            if (i >= t.Count) break;
            int s = i;
            if (t[i].Is("(")) i = Close(t, i) + 1;
            else for (i++; i + 1 < t.Count && t[i].Is(".");) i += 2;
            var src = t[s..i];
            if (i < t.Count && t[i].Is("AS")) i++;
            string? alias = i < t.Count && t[i].IsName && !t[i].Is("ON") && !Joins.Any(t[i].Is) ? t[i++].Text : null;
            List<Tok>? on = null;
            if (i < t.Count && t[i].Is("ON"))
            {
                int e = Find(t, i + 1, [",", .. Joins]);
                if (e < 0) e = t.Count;
                on = t[(i + 1)..e];
                i = e;
            }
            items.Add((src, src[^1].Text, alias, on));
        }
        return items;
    }

    static bool Same(string a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    static List<Tok> Raw(string s) => [new(K.Raw, s)];

    /// <summary>UPDATE a SET … FROM T a JOIN U b ON … WHERE … → UPDATE T AS a SET … FROM U b WHERE (on) AND (where).</summary>
    public static List<Tok> UpdateFrom(List<Tok> t)
    {
        int set = Find(t, 1, "SET"), from = Find(t, set, "FROM");
        if (set < 0 || from < 0) return t;
        int where = Find(t, from, "WHERE");
        if (where < 0) where = t.Count;
        var target = t[set - 1].Text;
        var items = FromItems(t[(from + 1)..where]);
        int ti = items.FindIndex(x => Same(target, x.Alias ?? x.Name));
        if (ti < 0) ti = items.FindIndex(x => Same(target, x.Name));
        if (ti < 0) throw new SqlError(208, $"Invalid object name '{target}'.");
        var r = new List<Tok>(t[..1]);
        r.AddRange(items[ti].Src);
        if (items[ti].Alias != null) r.AddRange([new(K.Raw, "AS"), new(K.Quoted, items[ti].Alias!)]);
        r.Add(t[set]);
        foreach (var (a, n) in SplitCommas(t[(set + 1)..from]).Select((a, n) => (a, n)))
        {
            if (n > 0) r.Add(new(K.Op, ","));
            r.AddRange(a.Count > 3 && a[1].Is(".") && a[3].Is("=") ? a[2..] : a);
        }
        var others = items.Where((_, n) => n != ti).ToList();
        for (int n = 0; n < others.Count; n++)
        {
            r.AddRange(Raw(n == 0 ? "FROM" : ","));
            r.AddRange(others[n].Src);
            if (others[n].Alias != null) r.Add(new(K.Quoted, others[n].Alias!));
        }
        var conds = items.Where(x => x.On != null).Select(x => x.On!).ToList();
        if (where < t.Count) conds.Add(t[(where + 1)..]);
        for (int n = 0; n < conds.Count; n++)
        {
            r.AddRange(Raw(n == 0 ? "WHERE (" : "AND ("));
            r.AddRange(conds[n].Where(x => !x.Is(";")));
            r.AddRange(Raw(")"));
        }
        return r;
    }

    /// <summary>DELETE a FROM T a … WHERE … → DELETE FROM T WHERE rowid IN (SELECT a.rowid FROM T a … WHERE …); DELETE T → DELETE FROM T.</summary>
    public static List<Tok> DeleteFrom(List<Tok> t)
    {
        int from = Find(t, 2, "FROM");
        if (t.Count > 1 && t[1].Is("FROM") || from < 0)
            return t.Count > 1 && t[1].Is("FROM") ? t : [t[0], new(K.Raw, "FROM"), .. t[1..]];
        var alias = t[from - 1].Text;
        int where = Find(t, from, "WHERE");
        var item = FromItems(t[(from + 1)..(where < 0 ? t.Count : where)]).FirstOrDefault(x => Same(alias, x.Alias ?? x.Name));
        if (item.Src == null) throw new SqlError(208, $"Invalid object name '{alias}'.");
        return [t[0], new(K.Raw, "FROM"), .. item.Src, new(K.Raw, "WHERE rowid IN (SELECT"), new(K.Quoted, alias), new(K.Raw, ". rowid FROM"), .. t[(from + 1)..].Where(x => !x.Is(";")), new(K.Raw, ")")];
    }

    /// <summary>SELECT @a = x, @b = y FROM … → the variables and SELECT x, y FROM ….</summary>
    public static (List<string> Vars, List<Tok> Select) SelectInto(List<Tok> t)
    {
        int end = Find(t, 1, "FROM", "WHERE", "GROUP", "ORDER", "UNION");
        if (end < 0) end = t.Count;
        var vars = new List<string>();
        var r = new List<Tok> { t[0] };
        foreach (var item in SplitCommas(t[1..end]))
        {
            if (item.Count < 3 || item[0].Kind != K.Var || !item[1].Is("=")) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
            if (vars.Count > 0) r.Add(new(K.Op, ","));
            vars.Add(item[0].Text);
            r.AddRange(item[2..]);
        }
        r.AddRange(t[end..]);
        return (vars, r);
    }

    /// <summary>CREATE TABLE in T-SQL → SQLite: IDENTITY → INTEGER PRIMARY KEY AUTOINCREMENT, text compared without case, lengths checked.</summary>
    public static List<Tok> CreateTable(List<Tok> t)
    {
        int open = t.FindIndex(2, x => x.Is("(")), close = Close(t, open);
        var table = t[open - 1].Text;
        var defs = SplitCommas(t[(open + 1)..close]);
        var identity = defs.FirstOrDefault(d => d.Any(x => x.Is("IDENTITY")))?[0].Text;
        var r = new List<Tok>(t[..(open + 1)]);
        foreach (var d0 in defs)
        {
            var d = d0.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED") && !x.Is("ROWGUIDCOL")).ToList();
            int w = Find(d, 1, "WITH");
            if (w > 0 && w + 1 < d.Count && d[w + 1].Is("(")) d.RemoveRange(w, Close(d, w + 1) - w + 1);
            if (d.Count == 0 || d[0].Is("INDEX")) continue;
            if (new[] { "CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK" }.Any(d[0].Is))
            {
                int on = Find(d, 1, "ON");
                if (on > 0 && !d.Take(on).Any(x => x.Is("REFERENCES"))) d.RemoveRange(on, d.Count - on);
                int pk = Find(d, 0, "PRIMARY");
                var keys = pk < 0 ? [] : d[(pk + 2)..].Where(x => x.IsName && !x.Is("ASC") && !x.Is("DESC")).ToList();
                if (keys.Count != 1 || !Same(keys[0].Text, identity)) r.AddRange([.. d, new(K.Op, ",")]);
                continue;
            }
            int ts = 2;
            if (ts < d.Count && d[ts].Is("(")) ts = Close(d, ts) + 1;
            var type = d[1..ts].Select(x => x.Is("MAX") ? x with { Kind = K.Num, Text = "-1" } : x).ToList();
            var rest = d[ts..];
            int id = rest.FindIndex(x => x.Is("IDENTITY"));
            if (id >= 0)
            {
                rest.RemoveRange(id, id + 1 < rest.Count && rest[id + 1].Is("(") ? Close(rest, id + 1) + 1 - id : 1);
                int pk = rest.FindIndex(x => x.Is("PRIMARY"));
                if (pk >= 0) rest.RemoveRange(pk, 2);
                r.AddRange([d[0], new(K.Raw, "INTEGER PRIMARY KEY AUTOINCREMENT"), .. rest, new(K.Op, ",")]);
                continue;
            }
            int col = rest.FindIndex(x => x.Is("COLLATE"));
            if (col >= 0) rest[col + 1] = new(K.Word, rest[col + 1].Text.Contains("_CS", StringComparison.OrdinalIgnoreCase) || rest[col + 1].Text.Contains("_BIN", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE");
            var b = d[1].Text.ToUpperInvariant();
            bool text = b is "CHAR" or "VARCHAR" or "NCHAR" or "NVARCHAR" or "TEXT" or "NTEXT" or "SYSNAME";
            r.AddRange([d[0], .. type, .. rest]);
            if (text && col < 0) r.AddRange(Raw("COLLATE NOCASE"));
            if ((text || b is "BINARY" or "VARBINARY") && type.Count == 4 && int.TryParse(type[2].Text, out var len) && len > 0)
                r.AddRange([new(K.Raw, "CONSTRAINT"), new(K.Quoted, $"trunc {table}.{d[0].Text}"), new(K.Raw, "CHECK (length("), new(K.Quoted, d[0].Text), new(K.Raw, $") <= {len})")]);
            r.Add(new(K.Op, ","));
        }
        r[^1] = new(K.Op, ")");
        return r;
    }
}
