// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// Turns the T-SQL the program and its plug-ins send (parsed by ScriptDom) into SQLite SQL, and works out the T-SQL
// type of each expression, so that results carry the types SQL Server would give and + joins strings.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace MsSqlServer;

/// <summary>SQLite SQL for an expression and its T-SQL type (null where unknown).</summary>
readonly record struct Sql(string S, string? T);

/// <summary>A result column: its name and T-SQL type.</summary>
sealed record ColInfo(string Name, string? Type);

/// <summary>What the translation asks of the session.</summary>
interface ICatalog
{
    /// <summary>A table or view as SQLite names it, and its columns (null if it does not exist).</summary>
    (string Sql, List<ColInfo>? Cols) Table(SchemaObjectName name);
    string? VarType(string name);
    object? Global(string name);
    string SysView(string? database, string view);
    long? ObjectId(string name, string? type);
    /// <summary>A scalar function a seed defined: its parameters and the expression it returns.</summary>
    (List<ProcedureParameter> Params, ScalarExpression Body, string Type)? Function(string name);
    /// <summary>A recursive CTE's rows, worked out level by level: the query that reads them.</summary>
    string Recursive(string name, List<string> cols, string prior, string anchor, string step);
}

sealed class SqlText(ICatalog catalog)
{
    sealed record Source(string Alias, List<ColInfo>? Cols, bool Apply);
    sealed class Scope(Scope? outer)
    {
        public readonly Scope? Outer = outer;
        public readonly List<Source> Sources = [];
    }

    Scope? scope;
    readonly Dictionary<string, List<ColInfo>?> ctes = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> used = new(StringComparer.OrdinalIgnoreCase);
    readonly Stack<Dictionary<string, Sql>> inlined = new();

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Each construct that is not translated fails with error 50000 and this text, where SQL Server
    /// would run it.
    /// </summary>
    public static SqlError NotServed(TSqlFragment f) => new(50000, $"The stand-in SQL Server does not serve {f.GetType().Name} ('{Head(f)}').");
    static string Head(TSqlFragment f) => string.Concat(Enumerable.Range(f.FirstTokenIndex, Math.Min(6, f.LastTokenIndex - f.FirstTokenIndex + 1)).Select(i => f.ScriptTokenStream[i].Text)).Trim();

    /// <summary>A data type as written, e.g. NUMERIC(18,0), VARCHAR(MAX).</summary>
    public static string TypeName(DataTypeReference t) => t switch
    {
        SqlDataTypeReference s => s.SqlDataTypeOption.ToString().ToUpperInvariant() + (s.Parameters.Count == 0 ? "" : "(" + string.Join(",", s.Parameters.Select(p => p.Value)) + ")"),
        _ => t.Name.BaseIdentifier.Value.ToUpperInvariant()
    };

    // ---- statements ----

    /// <summary>A query with its WITH clause; its columns.</summary>
    public (string Sql, List<ColInfo>? Cols) Select(QueryExpression q, WithCtesAndXmlNamespaces? with)
    {
        var w = With(with);
        var (s, cols) = Query(q);
        return (w + s, cols);
    }

    string With(WithCtesAndXmlNamespaces? with)
    {
        if (with == null) return "";
        var parts = new List<string>();
        foreach (var cte in with.CommonTableExpressions)
        {
            var name = cte.ExpressionName.Value;
            ctes[name] = null;
            used.Remove(name);
            var (s, cols) = Query(cte.QueryExpression);
            if (cte.Columns.Count > 0) cols = cte.Columns.Select((c, i) => new ColInfo(c.Value, cols?.ElementAtOrDefault(i)?.Type)).ToList();
            ctes[name] = cols;
            // A recursive CTE runs as SQL Server runs it, its member once per level (SQLite's recursion takes no window functions).
            if (used.Contains(name) && cte.QueryExpression is BinaryQueryExpression b && cols != null)
                s = catalog.Recursive(name, cols.Select(c => c.Name).ToList(), string.Join(", ", parts), Query(b.FirstQueryExpression).Sql, Query(b.SecondQueryExpression).Sql);
            parts.Add(Q(name) + (cte.Columns.Count > 0 ? "(" + string.Join(", ", cte.Columns.Select(c => Q(c.Value))) + ")" : "") + " AS (" + s + ")");
        }
        return "WITH RECURSIVE " + string.Join(", ", parts) + " ";
    }

    public string Insert(InsertStatement st, out string target)
    {
        // TOP and the OUTPUT clause are not read, so no rows are held back or returned, where SQL
        // Server honours both.
        var spec = st.InsertSpecification;
        var w = With(st.WithCtesAndXmlNamespaces);
        var t = Named(spec.Target);
        target = catalog.Table(t.SchemaObject).Sql;
        var cols = spec.Columns.Count == 0 ? "" : " (" + string.Join(", ", spec.Columns.Select(c => Q(c.MultiPartIdentifier.Identifiers[^1].Value))) + ")";
        var src = spec.InsertSource switch
        {
            ValuesInsertSource { IsDefaultValues: true } => " DEFAULT VALUES",
            ValuesInsertSource v => " VALUES " + string.Join(", ", v.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(e => Expr(e).S)) + ")")),
            SelectInsertSource s => " " + Query(s.Select).Sql,
            _ => throw NotServed(spec.InsertSource)
        };
        return w + "INSERT INTO " + target + cols + src;
    }

    /// <summary>UPDATE a SET … FROM T a JOIN U b ON … WHERE … → UPDATE T AS a SET … FROM U AS b WHERE (on) AND (where).</summary>
    public string Update(UpdateStatement st)
    {
        var spec = st.UpdateSpecification;
        var w = With(st.WithCtesAndXmlNamespaces);
        Push();
        try
        {
            var (target, others, conds) = Target(spec.Target, spec.FromClause);
            // The assignment kind is not read, so SET c += 1 is written as c = 1, where SQL Server
            // adds; SET @v = … has no Column and fails as not served.
            var sets = spec.SetClauses.Select(c => c is AssignmentSetClause a && a.Column != null
                ? Q(a.Column.MultiPartIdentifier.Identifiers[^1].Value) + " = " + Expr(a.NewValue).S : throw NotServed(c)).ToList();
            if (spec.WhereClause != null) conds.Add(Cond(spec.WhereClause.SearchCondition));
            return w + "UPDATE " + target + " SET " + string.Join(", ", sets) + (others.Count > 0 ? " FROM " + string.Join(", ", others) : "")
                + (conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds.Select(c => "(" + c + ")")) : "");
        }
        finally { Pop(); }
    }

    /// <summary>DELETE a FROM T a … WHERE … → DELETE FROM T WHERE rowid IN (SELECT a.rowid FROM T a … WHERE …).</summary>
    public string Delete(DeleteStatement st)
    {
        var spec = st.DeleteSpecification;
        var w = With(st.WithCtesAndXmlNamespaces);
        Push();
        try
        {
            var named = Named(spec.Target);
            if (spec.FromClause == null)
            {
                var sql = Table(named);
                return w + "DELETE FROM " + sql + (spec.WhereClause != null ? " WHERE " + Cond(spec.WhereClause.SearchCondition) : "");
            }
            var alias = named.SchemaObject.BaseIdentifier.Value;
            var from = string.Join(", ", spec.FromClause.TableReferences.Select(Table));
            var src = scope!.Sources.FirstOrDefault(s => Same(s.Alias, alias)) ?? throw new SqlError(208, $"Invalid object name '{alias}'.");
            var table = Find(spec.FromClause.TableReferences, alias) ?? throw new SqlError(208, $"Invalid object name '{alias}'.");
            return w + "DELETE FROM " + catalog.Table(table.SchemaObject).Sql + " WHERE rowid IN (SELECT " + Q(src.Alias) + ".rowid FROM " + from
                + (spec.WhereClause != null ? " WHERE " + Cond(spec.WhereClause.SearchCondition) : "") + ")";
        }
        finally { Pop(); }
    }

    /// <summary>A table or a table variable (@T), which is the temp table of its name.</summary>
    public static NamedTableReference Named(TableReference t) => t as NamedTableReference ?? (t is VariableTableReference v
        ? new() { SchemaObject = new() { Identifiers = { new Identifier { Value = v.Variable.Name } } }, Alias = v.Alias } : throw NotServed(t));

    static NamedTableReference? Find(IEnumerable<TableReference> refs, string alias)
    {
        foreach (var r in refs)
        {
            var hit = r switch
            {
                NamedTableReference n when Same(n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, alias) => n,
                JoinTableReference j => Find([j.FirstTableReference, j.SecondTableReference], alias),
                JoinParenthesisTableReference p => Find([p.Join], alias),
                _ => null
            };
            if (hit != null) return hit;
        }
        return null;
    }

    (string Target, List<string> Others, List<string> Conds) Target(TableReference targetRef, FromClause? from)
    {
        var named = Named(targetRef);
        if (from == null) return (Table(named), [], []);
        var alias = named.SchemaObject.BaseIdentifier.Value;
        var items = new List<(TableReference T, BooleanExpression? On)>();
        void Flatten(TableReference r, BooleanExpression? on)
        {
            // Each ON condition, an outer join's too, goes into the WHERE, so target rows with no
            // match stay unchanged, where SQL Server's LEFT JOIN updates them with NULLs from the
            // other side.
            if (r is QualifiedJoin q) { Flatten(q.FirstTableReference, on); Flatten(q.SecondTableReference, q.SearchCondition); }
            else if (r is UnqualifiedJoin { UnqualifiedJoinType: UnqualifiedJoinType.CrossJoin } u) { Flatten(u.FirstTableReference, on); Flatten(u.SecondTableReference, null); }
            else items.Add((r, on));
        }
        foreach (var r in from.TableReferences) Flatten(r, null);
        int ti = items.FindIndex(x => x.T is NamedTableReference n && Same(n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, alias));
        var target = Table(ti < 0 ? named : items[ti].T);
        var others = items.Where((_, i) => i != ti).Select(x => Table(x.T)).ToList();
        var conds = items.Where(x => x.On != null).Select(x => Cond(x.On!)).ToList();
        return (target, others, conds);
    }

    /// <summary>CREATE TABLE → SQLite: IDENTITY → INTEGER PRIMARY KEY AUTOINCREMENT, text compared without case, lengths checked;
    /// then the triggers that keep its date columns in the stand-in's date text and its decimals at their scale, as SQL Server stores them.</summary>
    public List<string> CreateTable(SchemaObjectName tableName, List<ColInfo> cols, IList<ColumnDefinition>? columns = null, IEnumerable<UniqueConstraintDefinition>? keys = null)
    {
        var table = catalog.Table(tableName).Sql;
        var name = tableName.BaseIdentifier.Value;
        var defs = new List<string>();
        var kept = new List<ColInfo>();
        for (int i = 0; i < cols.Count; i++)
        {
            var c = columns?[i];
            var (col, type) = (cols[i].Name, cols[i].Type);
            var (b, len, _) = Tsql.Type(type);
            // Seed and increment are not read, so numbering starts at 1 and steps by 1, unlike SQL
            // Server's IDENTITY(seed, increment); the column also becomes the primary key, so a
            // second PRIMARY KEY on the table fails in SQLite, though SQL Server allows it.
            if (c?.IdentityOptions != null) { defs.Add(Q(col) + " INTEGER PRIMARY KEY AUTOINCREMENT"); continue; }
            // SQLite takes this type only as an affinity and stores a value of another type as it
            // comes, where SQL Server converts or refuses it.
            var d = Q(col) + (type == null ? "" : " " + type.Replace("(MAX)", "(-1)"));
            foreach (var k in c?.Constraints ?? [])
                d += k switch
                {
                    NullableConstraintDefinition n => n.Nullable ? "" : " NOT NULL",
                    UniqueConstraintDefinition u => u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE",
                    _ => ""
                };
            if (c?.DefaultConstraint != null) d += " DEFAULT (" + Expr(c.DefaultConstraint.Expression).S + ")";
            bool text = Tsql.IsText(type);
            // SQLite's NOCASE folds only ASCII letters, so é and É still differ, unlike a
            // case-insensitive SQL Server collation; an accent-insensitive collation gets NOCASE
            // too.
            if (text) d += c?.Collation?.Value is { } co && (co.Contains("_CS", StringComparison.OrdinalIgnoreCase) || co.Contains("_BIN", StringComparison.OrdinalIgnoreCase)) ? " COLLATE BINARY" : " COLLATE NOCASE";
            if ((text || b is "BINARY" or "VARBINARY") && len > 0)
                d += $" CONSTRAINT {Q($"trunc {name}.{col}")} CHECK (length({Q(col)}) <= {len})";
            if (Tsql.IsDate(type) || b is "DECIMAL" or "NUMERIC" or "MONEY" or "SMALLMONEY") kept.Add(cols[i]);
            defs.Add(d);
        }
        foreach (var u in keys ?? [])
            defs.Add((u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", u.Columns.Select(x => Q(x.Column.MultiPartIdentifier.Identifiers[^1].Value))) + ")");
        var r = new List<string> { "CREATE TABLE " + table + " (" + string.Join(", ", defs) + ")" };
        if (kept.Count == 0) return r;
        int dot = table.LastIndexOf(".\"", StringComparison.Ordinal);
        var (schema, bare) = dot > 0 ? (table[..(dot + 1)], table[(dot + 1)..]) : ("", table);
        var set = string.Join(", ", kept.Select(d => $"{Q(d.Name)} = tsql_cast({Q(d.Name)}, {Lit(d.Type!)}, NULL, 0, NULL)"));
        foreach (var when in new[] { "INSERT", "UPDATE OF " + string.Join(", ", kept.Select(d => Q(d.Name))) })
            r.Add($"CREATE TRIGGER {schema}{Q("kept " + name + " " + when[..6])} AFTER {when} ON {bare} BEGIN UPDATE {bare} SET {set} WHERE rowid = NEW.rowid; END");
        return r;
    }

    // ---- queries ----

    void Push() => scope = new Scope(scope);
    void Pop() => scope = scope!.Outer;

    public (string Sql, List<ColInfo>? Cols) Query(QueryExpression q)
    {
        switch (q)
        {
            case QuerySpecification s:
                return Spec(s);
            case QueryParenthesisExpression p:
                var (ps, pc) = Query(p.QueryExpression);
                return ("SELECT * FROM (" + ps + ")" + Order(p.OrderByClause, p.OffsetClause), pc);
            case BinaryQueryExpression b:
                var (a, ac) = Member(b.FirstQueryExpression);
                var (c, cc) = Member(b.SecondQueryExpression);
                var op = b.BinaryQueryExpressionType switch
                {
                    BinaryQueryExpressionType.Union => b.All ? " UNION ALL " : " UNION ",
                    BinaryQueryExpressionType.Except => " EXCEPT ",
                    _ => " INTERSECT "
                };
                var cols = ac?.Select((x, i) => x with { Type = Wider(x.Type, cc?.ElementAtOrDefault(i)?.Type) }).ToList();
                return (a + op + c + Order(b.OrderByClause, b.OffsetClause), cols);
            default:
                throw NotServed(q);
        }
    }

    (string, List<ColInfo>?) Member(QueryExpression q)
    {
        var (s, c) = Query(q);
        return q is QuerySpecification { TopRowFilter: null, OrderByClause: null, OffsetClause: null } or BinaryQueryExpression ? (s, c) : ("SELECT * FROM (" + s + ")", c);
    }

    string Order(OrderByClause? o, OffsetClause? off) =>
        (o == null ? "" : " ORDER BY " + string.Join(", ", o.OrderByElements.Select(e => Coll(Expr(e.Expression)) + (e.SortOrder == SortOrder.Descending ? " DESC" : ""))))
        + (off == null ? "" : " LIMIT " + (off.FetchExpression != null ? Expr(off.FetchExpression).S : "-1") + " OFFSET " + Expr(off.OffsetExpression).S);

    (string, List<ColInfo>?) Spec(QuerySpecification qs)
    {
        Push();
        try
        {
            var from = qs.FromClause == null ? "" : " FROM " + string.Join(", ", qs.FromClause.TableReferences.Select(Table));
            var items = new List<string>();
            List<ColInfo>? cols = [];
            foreach (var e in qs.SelectElements)
                switch (e)
                {
                    case SelectScalarExpression s:
                        var x = Expr(s.Expression);
                        var name = s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier != null ? c.MultiPartIdentifier.Identifiers[^1].Value : "");
                        items.Add(Coll(x) + " AS " + Q(name));
                        cols?.Add(new(name, x.T));
                        break;
                    case SelectSetVariable v:
                        items.Add(Expr(v.Expression).S + " AS " + Q(v.Variable.Name));
                        cols?.Add(new(v.Variable.Name, catalog.VarType(v.Variable.Name)));
                        break;
                    case SelectStarExpression star:
                        var qual = star.Qualifier?.Identifiers[^1].Value;
                        foreach (var src in scope!.Sources.Where(src => qual == null || Same(src.Alias, qual)))
                        {
                            if (src.Apply) items.AddRange(src.Cols!.Select((col, i) => $"json_extract({Q(src.Alias)}.value, '$[{i}]') AS {Q(col.Name)}"));
                            else items.Add(Q(src.Alias) + ".*");
                            if (src.Cols == null) cols = null; else cols?.AddRange(src.Cols);
                        }
                        break;
                    default:
                        throw NotServed(e);
                }
            // TOP's PERCENT and WITH TIES are not read, so TOP 10 PERCENT gives 10 rows; TOP
            // beside OFFSET is dropped, where SQL Server rejects the query.
            var sql = "SELECT " + (qs.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", items) + from
                + (qs.WhereClause != null ? " WHERE " + Cond(qs.WhereClause.SearchCondition) : "")
                + (qs.GroupByClause != null ? " GROUP BY " + string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g =>
                    g is ExpressionGroupingSpecification eg ? Coll(Expr(eg.Expression)) : throw NotServed(g))) : "")
                + (qs.HavingClause != null ? " HAVING " + Cond(qs.HavingClause.SearchCondition) : "")
                + Order(qs.OrderByClause, qs.OffsetClause)
                + (qs.TopRowFilter != null && qs.OffsetClause == null ? " LIMIT " + Expr(qs.TopRowFilter.Expression).S : "");
            return (sql, cols);
        }
        finally { Pop(); }
    }

    void Add(string alias, List<ColInfo>? cols, bool apply = false) => scope!.Sources.Add(new(alias, cols, apply));

    string Table(TableReference t)
    {
        switch (t)
        {
            case NamedTableReference n:
                var o = n.SchemaObject;
                var alias = n.Alias?.Value ?? o.BaseIdentifier.Value;
                if (o.SchemaIdentifier == null && ctes.TryGetValue(o.BaseIdentifier.Value, out var cc))
                {
                    used.Add(o.BaseIdentifier.Value);
                    Add(alias, cc);
                    return Q(o.BaseIdentifier.Value) + " AS " + Q(alias);
                }
                if (Same(o.SchemaIdentifier?.Value, "sys"))
                {
                    Add(alias, null);
                    return catalog.SysView(o.DatabaseIdentifier?.Value, o.BaseIdentifier.Value.ToLowerInvariant()) + " AS " + Q(alias);
                }
                var (sql, cols) = catalog.Table(o);
                Add(alias, cols);
                return sql + " AS " + Q(alias);
            case QualifiedJoin j:
                var left = Table(j.FirstTableReference);
                var right = Table(j.SecondTableReference);
                var kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.LeftOuter => " LEFT JOIN ", QualifiedJoinType.RightOuter => " RIGHT JOIN ",
                    QualifiedJoinType.FullOuter => " FULL JOIN ", _ => " JOIN "
                };
                return left + kind + right + " ON " + Cond(j.SearchCondition);
            case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                return Table(u.FirstTableReference) + " CROSS JOIN " + Table(u.SecondTableReference);
            case UnqualifiedJoin u:
                // APPLY: the right side, correlated with the left, is gathered per left row into a JSON array that json_each unrolls.
                var l = Table(u.FirstTableReference);
                var (sub, subCols, subAlias) = Derived(u.SecondTableReference);
                if (subCols == null) throw NotServed(u.SecondTableReference);
                var gather = $"SELECT json_group_array(json_array({string.Join(", ", subCols.Select((_, i) => "\"c" + i + "\""))})) FROM (WITH \"a\"({string.Join(", ", subCols.Select((_, i) => "\"c" + i + "\""))}) AS ({sub}) SELECT * FROM \"a\")";
                Add(subAlias, subCols, true);
                return l + (u.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? " LEFT JOIN " : " JOIN ") + $"json_each(({gather})) AS {Q(subAlias)}"
                    + (u.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? " ON 1" : "");
            case QueryDerivedTable or InlineDerivedTable:
                var (s, dc, da) = Derived(t);
                Add(da, dc);
                return "(" + s + ") AS " + Q(da);
            case JoinParenthesisTableReference p:
                return "(" + Table(p.Join) + ")";
            case VariableTableReference v:
                return Table(Named(v));
            default:
                throw NotServed(t);
        }
    }

    /// <summary>A derived table (a query or VALUES) with its column names applied, its columns and its alias.</summary>
    (string Sql, List<ColInfo>? Cols, string Alias) Derived(TableReference t)
    {
        switch (t)
        {
            case QueryDerivedTable d:
                var (s, cols) = Query(d.QueryExpression);
                if (d.Columns.Count == 0) return (s, cols, d.Alias.Value);
                var named = d.Columns.Select((c, i) => new ColInfo(c.Value, cols?.ElementAtOrDefault(i)?.Type)).ToList();
                return ($"WITH \"d\"({string.Join(", ", named.Select(c => Q(c.Name)))}) AS ({s}) SELECT * FROM \"d\"", named, d.Alias.Value);
            case InlineDerivedTable v:
                var rows = v.RowValues.Select(r => r.ColumnValues.Select(Expr).ToList()).ToList();
                var vc = v.Columns.Select((c, i) => new ColInfo(c.Value, rows.Select(r => r[i].T).Aggregate((a, b) => Wider(a, b)))).ToList();
                return ($"WITH \"v\"({string.Join(", ", vc.Select(c => Q(c.Name)))}) AS (VALUES {string.Join(", ", rows.Select(r => "(" + string.Join(", ", r.Select(x => x.S)) + ")"))}) SELECT * FROM \"v\"",
                    vc, v.Alias.Value);
            default:
                throw NotServed(t);
        }
    }

    // ---- expressions ----

    /// <summary>Of two T-SQL types, the one SQL Server's precedence gives a CASE, UNION or ISNULL.</summary>
    static string? Wider(string? a, string? b)
    {
        if (a == null || b == null) return a ?? b;
        // SQL Server ranks DATETIME2 above DATETIME, unlike this list; for two types of equal rank
        // the first one's length, precision and scale are kept, where SQL Server derives them from
        // both (DECIMAL(5,2) with DECIMAL(10,0) gives DECIMAL(12,2) there).
        string[] order = ["DATETIME", "DATETIME2", "SMALLDATETIME", "DATE", "FLOAT", "REAL", "DECIMAL", "NUMERIC", "MONEY", "SMALLMONEY", "BIGINT", "INT", "SMALLINT", "TINYINT", "BIT"];
        int ia = Array.IndexOf(order, Tsql.Type(a).Base), ib = Array.IndexOf(order, Tsql.Type(b).Base);
        if (ia < 0 && ib < 0) return Tsql.Type(a).A == -1 || Tsql.Type(b).A is { } lb && Tsql.Type(a).A is { } la && lb > la ? b : a;
        if (ia < 0 || ib < 0) return ia < 0 ? b : a;
        return ia <= ib ? a : b;
    }

    Sql Column(ColumnReferenceExpression c)
    {
        if (c.ColumnType == ColumnType.Wildcard) return new("*", null);
        var ids = c.MultiPartIdentifier.Identifiers;
        var col = ids[^1].Value;
        var qual = ids.Count > 1 ? ids[^2].Value : null;
        for (var s = scope; s != null; s = s.Outer)
            foreach (var src in s.Sources)
            {
                int i = src.Cols?.FindIndex(x => Same(x.Name, col)) ?? -1;
                // The first source holding an unqualified name wins, where SQL Server raises error
                // 209 if two sources in one scope hold it.
                if (qual == null ? i < 0 : !Same(src.Alias, qual)) continue;
                var type = i >= 0 ? src.Cols![i].Type : null;
                if (src.Apply && i >= 0) return new($"json_extract({Q(src.Alias)}.value, '$[{i}]')", type);
                // Qualified as SQL Server binds it: an ON clause sees only the tables joined so far.
                return new(Q(src.Alias) + "." + Q(col), type);
            }
        // An unresolved name passes through untyped, so SQL Server's error 207 for an unknown
        // column is not raised here.
        return new((qual == null ? "" : Q(qual) + ".") + Q(col), null);
    }

    public Sql Expr(ScalarExpression e)
    {
        switch (e)
        {
            case ColumnReferenceExpression c: return Column(c);
            // A whole literal past the int range is BIGINT here but NUMERIC with scale 0 in SQL
            // Server; past the long range, long.Parse throws.
            case IntegerLiteral i: return new(i.Value, long.Parse(i.Value, Inv) is >= int.MinValue and <= int.MaxValue ? "INT" : "BIGINT");
            case NumericLiteral n: return new(n.Value, $"NUMERIC({n.Value.Count(char.IsDigit)},{(n.Value.Contains('.') ? n.Value.Length - n.Value.IndexOf('.') - 1 : 0)})");
            case RealLiteral r: return new(r.Value, "FLOAT");
            case MoneyLiteral m: return new(m.Value.TrimStart('$'), "MONEY");
            case StringLiteral s: return new(Lit(s.Value), (s.IsNational ? "NVARCHAR(" : "VARCHAR(") + Math.Max(s.Value.Length, 1) + ")");
            case NullLiteral: return new("NULL", null);
            case BinaryLiteral b: return new("X'" + b.Value[2..] + "'", "VARBINARY");
            case VariableReference v:
                foreach (var frame in inlined) if (frame.TryGetValue(v.Name, out var arg)) return arg with { S = "(" + arg.S + ")" };
                return new(v.Name, catalog.VarType(v.Name));
            // Globals are read once, during translation, and written in as literals typed INT, so
            // @@VERSION is INT here, where SQL Server gives nvarchar.
            case GlobalVariableExpression g: return Value(catalog.Global(g.Name), g.Name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? "NUMERIC(38,0)" : "INT");
            case ParenthesisExpression p: var x = Expr(p.Expression); return x with { S = "(" + x.S + ")" };
            case UnaryExpression u:
                var o = Expr(u.Expression);
                return o with { S = (u.UnaryExpressionType switch { UnaryExpressionType.Negative => "-", UnaryExpressionType.BitwiseNot => "~", _ => "" }) + o.S };
            case BinaryExpression b: return Binary(b);
            case CastCall c: return Cast(c.Parameter, c.DataType, null, false);
            case TryCastCall c: return Cast(c.Parameter, c.DataType, null, true);
            case ConvertCall c: return Cast(c.Parameter, c.DataType, c.Style, false);
            case TryConvertCall c: return Cast(c.Parameter, c.DataType, c.Style, true);
            case SearchedCaseExpression sc:
                var whens = sc.WhenClauses.Select(w => (Cond(w.WhenExpression), Expr(w.ThenExpression))).ToList();
                return Case(null, whens, sc.ElseExpression);
            case SimpleCaseExpression sc:
                var input = Expr(sc.InputExpression).S;
                return Case(input, sc.WhenClauses.Select(w => (Expr(w.WhenExpression).S, Expr(w.ThenExpression))).ToList(), sc.ElseExpression);
            case IIfCall iif: return Case(null, [(Cond(iif.Predicate), Expr(iif.ThenExpression))], iif.ElseExpression);
            case CoalesceExpression co:
                var args = co.Expressions.Select(Expr).ToList();
                return new("coalesce(" + string.Join(", ", args.Select(a => a.S)) + ")", args.Select(a => a.T).Aggregate(Wider));
            case NullIfExpression ni: var a1 = Expr(ni.FirstExpression); return new($"nullif({a1.S}, {Expr(ni.SecondExpression).S})", a1.T);
            // A subquery returning several rows yields its first row in SQLite, where SQL Server
            // raises error 512.
            case ScalarSubquery sq: var (qs, qc) = Query(sq.QueryExpression); return new("(" + qs + ")", qc?.FirstOrDefault()?.Type);
            // A negative length gives an empty string through substr, where SQL Server's LEFT
            // raises an invalid-length error.
            case LeftFunctionCall lf: return new($"substr({Expr(lf.Parameters[0]).S}, 1, {Expr(lf.Parameters[1]).S})", Varchar(lf.Parameters[0]));
            case RightFunctionCall rf: return new($"tsql_right({Expr(rf.Parameters[0]).S}, {Expr(rf.Parameters[1]).S})", Varchar(rf.Parameters[0]));
            case ParameterlessCall { ParameterlessCallType: ParameterlessCallType.CurrentTimestamp }: return new("tsql_now()", "DATETIME");
            case FunctionCall f: return Function(f);
            default: throw NotServed(e);
        }
    }

    static Sql Value(object? v, string type) => v switch
    {
        null => new("NULL", type),
        string s => new(Lit(s), type),
        double d => new(d.ToString("R", Inv), type),
        _ => new(Convert.ToString(v, Inv)!, type)
    };

    /// <summary>Text compared, sorted or grouped in the collation the stand-in announces (NOCASE, see Tsql.Register).</summary>
    static string Coll(Sql x) => Tsql.IsText(x.T) ? x.S + " COLLATE NOCASE" : x.S;

    string? Varchar(ScalarExpression e) => Expr(e).T is { } t && Tsql.IsText(t) ? t : "VARCHAR(8000)";

    Sql Case(string? input, List<(string When, Sql Then)> whens, ScalarExpression? @else)
    {
        var el = @else == null ? (Sql?)null : Expr(@else);
        var type = whens.Select(w => w.Then.T).Append(el?.T).Aggregate(Wider);
        return new("CASE" + (input == null ? "" : " " + input) + string.Concat(whens.Select(w => $" WHEN {w.When} THEN {w.Then.S}")) + (el == null ? "" : " ELSE " + el.Value.S) + " END", type);
    }

    Sql Cast(ScalarExpression p, DataTypeReference dt, ScalarExpression? style, bool isTry)
    {
        var x = Expr(p);
        var type = TypeName(dt);
        return new($"tsql_cast({x.S}, {Lit(type)}, {(style == null ? "NULL" : Expr(style).S)}, {(isTry ? 1 : 0)}, {(x.T == null ? "NULL" : Lit(x.T))})", type);
    }

    /// <summary>The value as T-SQL text: decimals keep their scale, dates their form.</summary>
    static string AsText(Sql x) => Tsql.IsNumber(x.T) && !Tsql.IsWhole(x.T) || Tsql.IsDate(x.T) ? $"tsql_cast({x.S}, 'VARCHAR(8000)', NULL, 0, {Lit(x.T!)})" : x.S;

    Sql Binary(BinaryExpression b)
    {
        var (x, y) = (Expr(b.FirstExpression), Expr(b.SecondExpression));
        var type = Wider(x.T, y.T);
        switch (b.BinaryExpressionType)
        {
            case BinaryExpressionType.Add when Tsql.IsText(x.T) && Tsql.IsText(y.T):
                var (lx, ly) = (Tsql.Type(x.T).A, Tsql.Type(y.T).A);
                return new($"({x.S} || {y.S})", (Tsql.Type(x.T).Base.StartsWith('N') || Tsql.Type(y.T).Base.StartsWith('N') ? "NVARCHAR(" : "VARCHAR(") + (lx == -1 || ly == -1 ? "MAX" : Math.Min((lx ?? 30) + (ly ?? 30), 8000)) + ")");
            case BinaryExpressionType.Add or BinaryExpressionType.Subtract when Tsql.IsDate(x.T) && Tsql.IsNumber(y.T):
                return new($"tsql_dateadd('DAY', {(b.BinaryExpressionType == BinaryExpressionType.Add ? "" : "-")}({y.S}), {x.S})", x.T);
            case BinaryExpressionType.Add when Tsql.IsNumber(x.T) && Tsql.IsNumber(y.T):
                return new($"({x.S} + {y.S})", type);
            case BinaryExpressionType.Add:
                return new($"tsql_add({x.S}, {y.S})", Tsql.IsText(x.T) && Tsql.IsText(y.T) || x.T == null || y.T == null ? (x.T ?? y.T) : type);
            // The quotient here is a float, not SQL Server's exact numeric; division or modulo by
            // zero, here or below, gives NULL in SQLite, where SQL Server raises error 8134.
            case BinaryExpressionType.Divide when !Tsql.IsWhole(x.T) || !Tsql.IsWhole(y.T):
                // A decimal held as an SQLite integer still divides as a decimal, as SQL Server's numeric does.
                return new($"(CAST({x.S} AS REAL) / {y.S})", type);
            default:
                var op = b.BinaryExpressionType switch
                {
                    BinaryExpressionType.Subtract => "-", BinaryExpressionType.Multiply => "*", BinaryExpressionType.Divide => "/",
                    BinaryExpressionType.Modulo => "%", BinaryExpressionType.BitwiseAnd => "&", BinaryExpressionType.BitwiseOr => "|", _ => throw NotServed(b)
                };
                return new($"({x.S} {op} {y.S})", type);
        }
    }

    Sql Function(FunctionCall f)
    {
        var name = f.FunctionName.Value.ToUpperInvariant();
        var ps = f.Parameters;
        // A scalar function of the database is called with its schema (dbo.fn…), so only such a call is looked up.
        if (f.CallTarget != null)
        {
            var fn = catalog.Function(name) ?? throw new SqlError(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{f.FunctionName.Value}\", or the name is ambiguous.");
            // Each parameter is replaced by its argument's SQL at every use, so an argument read
            // twice runs twice (two NEWID() values), where SQL Server evaluates it once; the
            // call's schema is not read.
            inlined.Push(fn.Params.Select((p, i) => (p.VariableName.Value, Expr(ps[i]))).ToDictionary(p => p.Item1, p => p.Item2, StringComparer.OrdinalIgnoreCase));
            try { var body = Expr(fn.Body); return new($"tsql_cast({body.S}, {Lit(fn.Type)}, NULL, 0, {(body.T == null ? "NULL" : Lit(body.T))})", fn.Type); }
            finally { inlined.Pop(); }
        }
        Sql Arg(int i) => Expr(ps[i]);
        string Args() => string.Join(", ", ps.Select(p => Expr(p).S));
        string Part() => Lit(ps[0] is IdentifierLiteral id ? id.Value : ((ColumnReferenceExpression)ps[0]).MultiPartIdentifier.Identifiers[0].Value);
        string Over() => f.OverClause == null ? "" : " OVER (" + (f.OverClause.Partitions.Count > 0 ? "PARTITION BY " + string.Join(", ", f.OverClause.Partitions.Select(p => Coll(Expr(p)))) : "")
            + (f.OverClause.OrderByClause != null ? Order(f.OverClause.OrderByClause, null) : "") + ")";
        // Unlike SQL Server: SYSDATETIME is typed DATETIME, not datetime2(7); SQLite's round takes
        // a negative length as 0, so ROUND(1234, -2) gives 1234.0, not 1200; avg of whole numbers
        // gives a float, where SQL Server truncates; COUNT_BIG ignores DISTINCT; and OBJECT_ID
        // takes only string literals, a variable argument failing the cast.
        return name switch
        {
            "ISNULL" => new($"ifnull({Arg(0).S}, {Arg(1).S})", Arg(0).T ?? Arg(1).T),
            "GETDATE" or "SYSDATETIME" or "CURRENT_TIMESTAMP" => new("tsql_now()", "DATETIME"),
            "NEWID" => new("tsql_newid()", "UNIQUEIDENTIFIER"),
            "LEN" => new($"length(rtrim({AsText(Arg(0))}))", "INT"),
            "SUBSTRING" => new($"substr({Args()})", Varchar(ps[0])),
            "LTRIM" or "RTRIM" or "UPPER" or "LOWER" or "REVERSE" => new($"{name.ToLowerInvariant()}({AsText(Arg(0))})", Varchar(ps[0])),
            "TRIM" => new($"trim({AsText(Arg(0))})", Varchar(ps[0])),
            "REPLACE" => new($"tsql_replace({AsText(Arg(0))}, {Arg(1).S}, {Arg(2).S})", Varchar(ps[0])),
            "CHARINDEX" => new($"tsql_charindex({Args()}{(ps.Count == 2 ? ", 1" : "")})", "INT"),
            "REPLICATE" => new($"tsql_replicate({Args()})", "VARCHAR(8000)"),
            "SPACE" => new($"tsql_replicate(' ', {Arg(0).S})", "VARCHAR(8000)"),
            "CONCAT" => new("tsql_concat(" + string.Join(", ", ps.Select(p => AsText(Expr(p)))) + ")", "VARCHAR(8000)"),
            "DATEDIFF" => new($"tsql_datediff({Part()}, {Arg(1).S}, {Arg(2).S})", "INT"),
            "DATEADD" => new($"tsql_dateadd({Part()}, {Arg(1).S}, {Arg(2).S})", Arg(2).T ?? "DATETIME"),
            "DATEPART" => new($"tsql_datepart({Part()}, {Arg(1).S})", "INT"),
            "YEAR" or "MONTH" or "DAY" => new($"tsql_datepart('{name}', {Arg(0).S})", "INT"),
            "ABS" or "SIGN" => new($"{name.ToLowerInvariant()}({Arg(0).S})", Arg(0).T),
            "ROUND" => new($"round({Arg(0).S}, {Arg(1).S})", Arg(0).T),
            "COUNT" => new($"count({(f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "")}{Args()}){Over()}", "INT"),
            "COUNT_BIG" => new($"count({Args()}){Over()}", "BIGINT"),
            "SUM" => new($"sum({Args()}){Over()}", Tsql.IsWhole(Arg(0).T) ? "INT" : Arg(0).T is { } st && Tsql.Type(st).Base is "DECIMAL" or "NUMERIC" ? $"NUMERIC(38,{Tsql.Type(st).B ?? 0})" : Arg(0).T),
            "MAX" or "MIN" or "AVG" => new($"{name.ToLowerInvariant()}({(f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "")}{Args()}){Over()}", Arg(0).T),
            "ROW_NUMBER" or "RANK" or "DENSE_RANK" => new($"{name.ToLowerInvariant()}(){Over()}", "BIGINT"),
            "OBJECT_ID" => Value(catalog.ObjectId(((StringLiteral)ps[0]).Value, ps.Count > 1 ? ((StringLiteral)ps[1]).Value : null), "INT"),
            "SCOPE_IDENTITY" => Value(catalog.Global("@@IDENTITY"), "NUMERIC(38,0)"),
            _ => throw new SqlError(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name.")
        };
    }

    // ---- conditions ----

    public string Cond(BooleanExpression b)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
                var (x, y) = Compared(Expr(c.FirstExpression), Expr(c.SecondExpression));
                var op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
                    BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=", _ => "<>"
                };
                return $"{x} {op} {y}";
            case BooleanBinaryExpression bb:
                return $"{Cond(bb.FirstExpression)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Cond(bb.SecondExpression)}";
            case BooleanNotExpression n: return "NOT " + Cond(n.Expression);
            case BooleanParenthesisExpression p: return "(" + Cond(p.Expression) + ")";
            case BooleanIsNullExpression n: return Expr(n.Expression).S + (n.IsNot ? " IS NOT NULL" : " IS NULL");
            case InPredicate i:
                var v = Expr(i.Expression);
                var list = i.Subquery != null ? Query(i.Subquery.QueryExpression).Sql : string.Join(", ", i.Values.Select(e => Compared(v, Expr(e)).Item2));
                return $"{Coll(v)}{(i.NotDefined ? " NOT" : "")} IN ({list})";
            case LikePredicate l:
                var like = $"tsql_like({AsText(Expr(l.FirstExpression))}, {Expr(l.SecondExpression).S}, {(l.EscapeExpression == null ? "NULL" : Expr(l.EscapeExpression).S)})";
                return l.NotDefined ? $"NOT {like}" : like;
            case ExistsPredicate ex: return "EXISTS (" + Query(ex.Subquery.QueryExpression).Sql + ")";
            case BooleanTernaryExpression t:
                var (a, lo) = Compared(Expr(t.FirstExpression), Expr(t.SecondExpression));
                var hi = Compared(Expr(t.FirstExpression), Expr(t.ThirdExpression)).Item2;
                return $"{a}{(t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT" : "")} BETWEEN {lo} AND {hi}";
            default: throw NotServed(b);
        }
    }

    /// <summary>Two sides of a comparison with SQL Server's implicit conversion: text meets a number as a number, and a date as a date;
    /// text meets text in the collation.</summary>
    static (string, string) Compared(Sql x, Sql y)
    {
        static string To(Sql s, string type) => $"tsql_cast({s.S}, {Lit(type)}, NULL, 0, {(s.T == null ? "NULL" : Lit(s.T))})";
        if (Tsql.IsDate(x.T) && !Tsql.IsDate(y.T) && y.T != null) return (x.S, To(y, x.T!));
        if (Tsql.IsDate(y.T) && !Tsql.IsDate(x.T) && x.T != null) return (To(x, y.T!), y.S);
        if (Tsql.IsDate(x.T) && Tsql.IsDate(y.T) && Tsql.Type(x.T).Base != Tsql.Type(y.T).Base) return (To(x, "DATETIME"), To(y, "DATETIME"));
        // SQL Server converts the text to the number's own type, so '1.5' against an INT fails
        // there, while here it compares as 1.5.
        if (Tsql.IsNumber(x.T) && Tsql.IsText(y.T)) return (x.S, To(y, "FLOAT"));
        if (Tsql.IsNumber(y.T) && Tsql.IsText(x.T)) return (To(x, "FLOAT"), y.S);
        // An explicit COLLATE beats a column's collation in SQLite, so a column created COLLATE
        // BINARY (an _CS or _BIN collation) still compares without case here.
        return (Tsql.IsText(x.T) || Tsql.IsText(y.T) ? x.S + " COLLATE NOCASE" : x.S, y.S);
    }
}
