// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// The listener and one session per connection: login, batches, sp_executesql, transactions and typed results,
// each database kept in an SQLite file <data folder>/<name>.db.
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace MsSqlServer;

public sealed class StandInServer : IDisposable
{
    internal static readonly string[] SystemDatabases = ["master", "tempdb", "model", "msdb"];
    readonly TcpListener listener;
    readonly List<string> calls = [];
    readonly List<(TcpClient Client, Thread Thread)> sessions = [];
    internal readonly string Folder, Login, Password;

    StandInServer(string folder, string login, string password, int port)
    {
        (Folder, Login, Password) = (Path.GetFullPath(folder), login, password);
        Directory.CreateDirectory(Folder);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true, Name = "stand-in SQL Server" }.Start();
    }

    /// <summary>Listens on 127.0.0.1 (port 0: a free one); databases are the *.db files of dataFolder.</summary>
    public static StandInServer Start(string dataFolder, string login, string password, int port = 0) => new(dataFolder, login, password, port);

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public string ConnectionString(string database) =>
        $"Server=127.0.0.1,{Port};Database={database};User ID={Login};Password={Password};Encrypt=False;Connect Timeout=15";

    /// <summary>The host ERP's procedures called so far (AP_…, JL_…), as "name arguments".</summary>
    public IReadOnlyList<string> ProcedureCalls { get { lock (calls) return [.. calls]; } }

    internal void Record(string call) { lock (calls) calls.Add(call); }

    void Accept()
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (Exception) { return; }
            client.NoDelay = true;
            var thread = new Thread(() =>
            {
                try { new Session(this, client.GetStream()).Run(); }
                finally
                {
                    client.Dispose();
                    lock (sessions) sessions.RemoveAll(s => s.Client == client);
                }
            }) { IsBackground = true };
            lock (sessions) sessions.Add((client, thread));
            thread.Start();
        }
    }

    internal IEnumerable<string> Databases() => Directory.GetFiles(Folder, "*.db").Select(f => Path.GetFileNameWithoutExtension(f))
        .Where(n => !SystemDatabases.Contains(n, StringComparer.OrdinalIgnoreCase)).Order(StringComparer.OrdinalIgnoreCase);

    /// <summary>The database's SQLite file and its name as stored; ":memory:" for the system databases; null if it does not exist.</summary>
    internal (string Path, string Name)? Database(string name)
    {
        var system = SystemDatabases.FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (system != null) return (":memory:", system);
        var file = Databases().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
        return file == null ? null : (Path.Combine(Folder, file + ".db"), file);
    }

    public void Dispose()
    {
        listener.Stop();
        List<(TcpClient Client, Thread Thread)> open;
        lock (sessions) open = [.. sessions];
        foreach (var s in open) s.Client.Dispose();
        foreach (var s in open) s.Thread.Join(2000);
    }
}

/// <summary>One client connection.</summary>
sealed class Session(StandInServer server, Stream stream)
{
    readonly TdsPipe io = new(stream);
    SqliteConnection? con;
    SqliteTransaction? tx;
    string db = "master", src = "";
    long txId;
    object? identity;
    Dictionary<string, object?> vars = new(StringComparer.OrdinalIgnoreCase);
    TdsWriter o = new();
    (ushort Status, ushort Cmd, long Count)? pending;
    bool rpc;

    public void Run()
    {
        try
        {
            while (io.Read() is { } m)
            {
                o = new TdsWriter();
                if (m.Type == 0x12) { io.Send(Tds.PreLogin()); continue; }
                if (m.Type == 0x10)
                {
                    int size = Login(m.Data);
                    io.Send(o.ToArray());
                    if (size == 0) return;
                    io.PacketSize = size;
                    continue;
                }
                if (m.Type == 0x06) o.Done(0xFD, 0x20, 0, 0);
                else Request(m.Type, m.Status, new TdsReader(m.Data));
                io.Send(o.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
        finally
        {
            tx?.Dispose();
            con?.Dispose();
        }
    }

    /// <summary>Checks the login and opens the database; the packet size agreed, 0 if the login failed.</summary>
    int Login(byte[] data)
    {
        var (user, password, database, size) = Tds.Login7(data);
        bool ok = user == server.Login && password == server.Password;
        var found = ok ? server.Database(database == "" ? "master" : database) : null;
        if (found is not { } d)
        {
            if (ok) o.Message(true, 4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            o.Message(true, 18456, 14, $"Login failed for user '{user}'.");
            o.Done(0xFD, 2, 0, 0);
            return 0;
        }
        con = Open(d.Path, false);
        db = d.Name;
        size = size < 512 ? 4096 : Math.Min(size, 32767);
        o.Env(1, db, "master");
        o.EnvBytes(7, Tds.Collation, []);
        o.Env(4, size.ToString(CultureInfo.InvariantCulture), "4096");
        o.LoginAck();
        o.Done(0xFD, 0, 0, 0);
        return size;
    }

    static SqliteConnection Open(string path, bool readOnly)
    {
        var memory = path == ":memory:";
        var c = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path, Pooling = false, DefaultTimeout = 30,
            Mode = readOnly && !memory ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate
        }.ToString());
        c.Open();
        c.CreateFunction<long?, long?>("int4", v => v is < int.MinValue or > int.MaxValue ? throw new OverflowException($"int4 overflow: {v}") : v);
        if (!memory && !readOnly)
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL";
            cmd.ExecuteNonQuery();
        }
        return c;
    }

    void Request(byte type, byte status, TdsReader r)
    {
        pending = null;
        rpc = false;
        vars = new(StringComparer.OrdinalIgnoreCase);
        if ((status & 0x18) != 0)
        {
            if ((status & 0x08) != 0 && tx != null) { tx.Dispose(); tx = null; }
            identity = null;
            o.EnvBytes(18, [], []);
        }
        try
        {
            r.SkipHeaders();
            if (type == 0x01) Batch(r.Rest());
            else if (type == 0x03) Rpc(r);
            else if (type == 0x0E) Transaction(r);
            else throw new SqlError(50000, $"The stand-in SQL Server does not take TDS messages of type 0x{type:X2}.");
            if (rpc)
            {
                Flush(true);
                o.ReturnStatus(0);
                o.Done(0xFE, 0, 0, 0);
            }
            else if (pending != null) Flush(false);
            else o.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            var err = e as SqlError ?? (e is SqliteException se ? Map(se) : new SqlError(50000, e.Message));
            Flush(true);
            o.Message(true, err.Number, err.Class, err.Message);
            o.Done(rpc ? (byte)0xFE : (byte)0xFD, 2, 0, 0);
        }
    }

    void Done(ushort status, ushort cmd, long count)
    {
        Flush(true);
        pending = (status, cmd, count);
    }

    void Flush(bool more)
    {
        if (pending is { } p) o.Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(p.Status | (more ? 1 : 0)), p.Cmd, p.Count);
        pending = null;
    }

    void Transaction(TdsReader r)
    {
        var kind = r.U16();
        if (kind == 5)
        {
            if (tx != null) throw new SqlError(50000, "The stand-in SQL Server keeps one transaction per connection.");
            tx = con!.BeginTransaction();
            o.EnvBytes(8, BitConverter.GetBytes(++txId), []);
        }
        else if (kind is 7 or 8)
        {
            if (kind == 8 && r.BStr() != "") return;
            try { if (kind == 7) tx?.Commit(); else tx?.Rollback(); }
            finally { tx?.Dispose(); tx = null; }
            o.EnvBytes((byte)(kind == 7 ? 9 : 10), [], BitConverter.GetBytes(txId));
        }
        else throw new SqlError(50000, $"The stand-in SQL Server does not take transaction requests of kind {kind}.");
    }

    void Rpc(TdsReader r)
    {
        int n = r.U16();
        var name = n == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "sp_prepare") : r.Str(n);
        r.U16();
        var ps = new List<(string Name, object? Value)>();
        while (!r.End && r.Peek is not (0xFF or 0x80)) ps.Add(r.Param());
        rpc = true;
        if (!name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            Call(name, string.Join(", ", ps.Select(p => $"{p.Name}={p.Value ?? "NULL"}")));
            return;
        }
        // A string holding a plain integer binds as that integer, so that it compares with numbers as SQL Server's
        // implicit conversion does ('1' IN (1, 2)); SQLite still stores it as text in a text column.
        foreach (var p in ps.Skip(2))
            vars[p.Name] = p.Value is string s && long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var whole)
                && whole.ToString(CultureInfo.InvariantCulture) == s ? whole : p.Value;
        Batch(ps[0].Value as string ?? "");
    }

    void Batch(string sql)
    {
        src = sql;
        Exec(SqlText.Parse(SqlText.Lex(sql)));
    }

    void Exec(Node node)
    {
        switch (node)
        {
            case Block b:
                foreach (var n in b.Body) Exec(n);
                break;
            case If f:
                if (System.Convert.ToInt64(Scalar([new(K.Raw, "CASE WHEN"), .. f.Cond, new(K.Raw, "THEN 1 ELSE 0 END")])) == 1) Exec(f.Then);
                else if (f.Else != null) Exec(f.Else);
                break;
            case Stmt s:
                Statement(s.T);
                break;
        }
    }

    void Statement(List<Tok> t)
    {
        var verb = t[0].Kind == K.Word ? t[0].Text.ToUpperInvariant() : "";
        switch (verb)
        {
            case "DECLARE":
                foreach (var item in SqlText.SplitCommas(t[1..]))
                {
                    if (item.Count < 2 || item[0].Kind != K.Var) throw new SqlError(102, "Incorrect syntax near 'DECLARE'.");
                    if (item.Skip(1).Take(2).Any(x => x.Is("TABLE"))) throw new SqlError(50000, "The stand-in SQL Server does not serve table variables.");
                    int eq = item.FindIndex(x => x.Is("="));
                    vars[item[0].Text] = eq > 0 ? Scalar(item[(eq + 1)..]) : null;
                }
                break;
            case "SET":
                if (t.Count > 2 && t[1].Kind == K.Var && t[2].Is("=")) vars[t[1].Text] = Scalar(t[3..]);
                break;
            case "SELECT" when t.Count > 2 && t[1].Kind == K.Var && t[2].Is("="):
                var (names, select) = SqlText.SelectInto(t);
                var rows = Read(Fix(select)).Rows;
                if (rows.Count > 0)
                    for (int i = 0; i < names.Count; i++) vars[names[i]] = rows[^1][i];
                break;
            case "SELECT":
                Select(t);
                break;
            case "INSERT" or "UPDATE" or "DELETE":
                Dml(verb, t);
                break;
            case "CREATE" when t.Count > 2 && t[1].Is("DATABASE"):
                if (server.Database(t[2].Text) != null) throw new SqlError(1801, $"Database '{t[2].Text}' already exists. Choose a different database name.");
                Open(Path.Combine(server.Folder, t[2].Text + ".db"), false).Dispose();
                Done(0, 0, 0);
                break;
            case "CREATE" when t.Count > 2 && t[1].Is("TABLE"):
                NonQuery(Fix(SqlText.CreateTable(t)));
                Done(0, 0, 0);
                break;
            case "EXEC" or "EXECUTE":
                int at = t.Count > 2 && t[1].Kind == K.Var && t[2].Is("=") ? 3 : 1, end = at + 1;
                while (end + 1 < t.Count && t[end].Is(".")) end += 2;
                Call(string.Concat(t[at..end].Select(x => x.Text)), end < t.Count ? src[t[end].Pos..t[^1].End] : "");
                if (at == 3) vars[t[1].Text] = 0L;
                Done(0, 0, 0);
                break;
            case "" or "BEGIN" or "COMMIT" or "ROLLBACK" or "WHILE" or "USE" or "RETURN":
                throw new SqlError(50000, $"The stand-in SQL Server does not serve '{SqlText.Sql(t.Take(3))} …'.");
            default:
                NonQuery(Fix(t));
                Done(0, 0, 0);
                break;
        }
    }

    /// <summary>A procedure call: the host ERP's own (AP_…, JL_…) are recorded and answer status 0; any other is unknown.</summary>
    void Call(string name, string args)
    {
        var proc = name.Split('.')[^1].Trim('[', ']');
        if (!proc.StartsWith("AP_", StringComparison.OrdinalIgnoreCase) && !proc.StartsWith("JL_", StringComparison.OrdinalIgnoreCase))
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        server.Record((proc + " " + args.Trim()).Trim());
    }

    List<Tok> Fix(List<Tok> t) => SqlText.Fix(t, SysView);

    SqliteCommand Command(List<Tok> t, SqliteConnection? other = null)
    {
        var cmd = (other ?? con!).CreateCommand();
        cmd.Transaction = other == null ? tx : null;
        cmd.CommandText = SqlText.Sql(t);
        foreach (var name in SqlText.Lex(cmd.CommandText).Where(x => x.Kind == K.Var).Select(x => x.Text).Distinct())
        {
            var value = name == "@__identity" ? identity
                : vars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }
        return cmd;
    }

    void NonQuery(List<Tok> t)
    {
        using var cmd = Command(t);
        cmd.ExecuteNonQuery();
    }

    object? Scalar(List<Tok> expr)
    {
        var rows = Read(Fix([new(K.Raw, "SELECT"), .. expr])).Rows;
        return rows.Count > 0 ? rows[0][0] : null;
    }

    (string[] Names, (string? Table, string? Column)[] Bases, List<object?[]> Rows) Read(List<Tok> t, SqliteConnection? other = null)
    {
        using var cmd = Command(t, other);
        using var rd = cmd.ExecuteReader();
        var names = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToArray();
        var bases = rd.GetSchemaTable().Rows.Cast<DataRow>().Select(r => (r["BaseTableName"] as string, r["BaseColumnName"] as string)).ToArray();
        var rows = new List<object?[]>();
        while (rd.Read())
        {
            var row = new object?[names.Length];
            for (int i = 0; i < row.Length; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
            rows.Add(row);
        }
        return (names, bases, rows);
    }

    void Select(List<Tok> t)
    {
        var hints = SqlText.Hints(t);
        var (names, bases, rows) = Read(Fix(t));
        if (hints?.Length != names.Length) hints = null;
        var declared = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        var cols = new List<Col>();
        for (int i = 0; i < names.Length; i++)
        {
            var name = Regex.IsMatch(names[i], @"[()@+\-*/']|^\d") ? "" : names[i];
            var col = ColumnOf(name, hints?[i] ?? (bases[i] is (string table, string column) ? Declared(table, column, declared) : null));
            if (col == null || !rows.All(r => Convert(col, r[i], out _))) col = Infer(name, rows.Select(r => r[i]));
            foreach (var r in rows) Convert(col, r[i], out r[i]);
            if (rows.Any(r => r[i] is string s && s.Length > 4000 || r[i] is byte[] b && b.Length > 8000)) col = col with { Max = true };
            cols.Add(col);
        }
        Flush(true);
        o.Columns(cols);
        foreach (var r in rows) o.Row(cols, r);
        Done(0x10, 0xC1, rows.Count);
    }

    void Dml(string verb, List<Tok> t)
    {
        var s = verb == "UPDATE" ? SqlText.UpdateFrom(t) : verb == "DELETE" ? SqlText.DeleteFrom(t) : t;
        if (verb == "INSERT" && !t[1].Is("INTO")) s = [t[0], new(K.Raw, "INTO"), .. t[1..]];
        if (verb == "INSERT" && s[2].Kind == K.Var) throw new SqlError(50000, "The stand-in SQL Server does not serve table variables.");
        int n;
        using (var cmd = Command(Fix(s))) n = Math.Max(cmd.ExecuteNonQuery(), 0);
        if (verb == "INSERT")
            identity = n > 0 && Scalar([new(K.Raw, $"EXISTS (SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = '{s[2].Text.Replace("'", "''")}' COLLATE NOCASE AND sql LIKE '%AUTOINCREMENT%')")]) is 1L
                ? Scalar([new(K.Raw, "last_insert_rowid()")]) : null;
        Done(0x10, (ushort)(verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : 0xC5), n);
    }

    string? Declared(string table, string column, Dictionary<string, Dictionary<string, string>> cache)
    {
        if (!cache.TryGetValue(table, out var types))
        {
            var rows = Read([new(K.Raw, $"SELECT name, type FROM pragma_table_info('{table.Replace("'", "''")}')")]).Rows;
            cache[table] = types = rows.ToDictionary(r => (string)r[0]!, r => (string)r[1]!, StringComparer.OrdinalIgnoreCase);
        }
        return types.GetValueOrDefault(column);
    }

    /// <summary>The inline view that stands for sys.databases, or [db].sys.tables / sys.columns.</summary>
    string SysView(string? name, string view)
    {
        if (view == "databases")
            return View(["name", "database_id", "state", "state_desc"],
                StandInServer.SystemDatabases.Concat(server.Databases()).Select((n, i) => new object[] { n, i + 1L, 0L, "ONLINE" }));
        if (view is not ("tables" or "columns")) throw new SqlError(208, $"Invalid object name 'sys.{view}'.");
        const string sql = "SELECT m.rowid, m.name, p.cid + 1, p.name, p.\"notnull\" FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'";
        (string Path, string Name)? d = name == null ? null : server.Database(name) ?? throw new SqlError(911, $"Database '{name}' does not exist.");
        using var other = d == null || d.Value.Name == db ? null : Open(d.Value.Path, true);
        var rows = Read([new(K.Raw, sql)], other).Rows;
        return view == "tables"
            ? View(["name", "object_id", "schema_id", "type", "type_desc", "is_ms_shipped"],
                rows.DistinctBy(r => r[0]).Select(r => new object[] { r[1]!, r[0]!, 1L, "U", "USER_TABLE", 0L }))
            : View(["object_id", "name", "column_id", "is_nullable"], rows.Select(r => new object[] { r[0]!, r[3]!, r[2]!, (long)r[4]! == 0 ? 1L : 0L }));
    }

    static string View(string[] names, IEnumerable<object[]> rows)
    {
        var list = rows.ToList();
        if (list.Count == 0) return "(SELECT " + string.Join(", ", names.Select(n => "NULL AS " + n)) + " WHERE 0)";
        static string Lit(object v) => v is string s ? "'" + s.Replace("'", "''") + "'" : System.Convert.ToString(v, CultureInfo.InvariantCulture)!;
        return "(SELECT " + string.Join(", ", names.Select((n, i) => $"column{i + 1}{(list[0][i] is string ? " COLLATE NOCASE" : "")} AS {n}"))
            + " FROM (VALUES " + string.Join(", ", list.Select(r => "(" + string.Join(", ", r.Select(Lit)) + ")")) + "))";
    }

    /// <summary>The wire type for a T-SQL type name such as NUMERIC(18,0) or VARCHAR(50); null if unknown.</summary>
    static Col? ColumnOf(string name, string? type)
    {
        if (type == null) return null;
        var m = Regex.Match(type, @"^\s*([A-Za-z]+)[^(]*(?:\(\s*(-?\w+)\s*(?:,\s*(\d+))?\s*\))?");
        var arg = m.Groups[2].Value;
        bool max = arg.Equals("MAX", StringComparison.OrdinalIgnoreCase) || arg == "-1";
        return m.Groups[1].Value.ToUpperInvariant() switch
        {
            "TINYINT" => new(name, CT.Int1),
            "SMALLINT" => new(name, CT.Int2),
            "INT" or "INTEGER" => new(name, CT.Int4),
            "BIGINT" => new(name, CT.Int8),
            "BIT" => new(name, CT.Bit),
            "FLOAT" or "REAL" or "DOUBLE" => new(name, CT.Float),
            "DECIMAL" or "NUMERIC" => new(name, CT.Dec, (byte)Math.Clamp(int.TryParse(arg, out var p) ? p : 18, 1, 38), byte.TryParse(m.Groups[3].Value, out var s) ? s : (byte)0),
            "MONEY" => new(name, CT.Dec, 19, 4),
            "SMALLMONEY" => new(name, CT.Dec, 10, 4),
            "DATETIME" or "DATETIME2" or "SMALLDATETIME" or "DATE" => new(name, CT.DateTime),
            "CHAR" or "VARCHAR" or "NCHAR" or "NVARCHAR" or "TEXT" or "NTEXT" or "SYSNAME" or "XML" => new(name, CT.NVarChar, Max: max),
            "BINARY" or "VARBINARY" or "IMAGE" => new(name, CT.VarBinary, Max: max),
            "UNIQUEIDENTIFIER" => new(name, CT.Guid),
            _ => null
        };
    }

    /// <summary>The wire type for a column SQLite computed: from the kinds of its values.</summary>
    static Col Infer(string name, IEnumerable<object?> values)
    {
        var v = values.Where(x => x != null).ToList();
        if (v.Count > 0 && v.All(x => x is byte[])) return new(name, CT.VarBinary);
        if (v.Any(x => x is string or byte[])) return new(name, CT.NVarChar);
        if (v.Any(x => x is double)) return new(name, CT.Float);
        return new(name, v.All(x => (long)x! is >= int.MinValue and <= int.MaxValue) ? CT.Int4 : CT.Int8);
    }

    /// <summary>A value SQLite returned, as the CLR type the column's wire type writes; false if it does not fit.</summary>
    static bool Convert(Col c, object? v, out object? r)
    {
        var inv = CultureInfo.InvariantCulture;
        r = v;
        if (v == null) return true;
        try
        {
            r = c.Type switch
            {
                CT.Int1 => (long)checked((byte)System.Convert.ToInt64(v, inv)),
                CT.Int2 => (long)checked((short)System.Convert.ToInt64(v, inv)),
                CT.Int4 => (long)checked((int)System.Convert.ToInt64(v, inv)),
                CT.Int8 => System.Convert.ToInt64(v, inv),
                CT.Bit => v is string s ? s == "1" || bool.Parse(s) : System.Convert.ToDouble(v) != 0,
                CT.Float => System.Convert.ToDouble(v, inv),
                CT.Dec => System.Convert.ToDecimal(v, inv),
                CT.DateTime => v is string s ? DateTime.Parse(s, inv) : throw new FormatException(),
                CT.NVarChar => v is byte[] b ? System.Convert.ToHexString(b) : System.Convert.ToString(v, inv),
                CT.VarBinary => (byte[])v,
                _ => v is byte[] g ? new Guid(g) : Guid.Parse((string)v)
            };
            return true;
        }
        catch (Exception) { return false; }
    }

    static readonly (string Pattern, int Number, string Message)[] Errors =
    [
        (@"^no such table: (?:main\.)?(.+)$", 208, "Invalid object name '$1'."),
        (@"^int4 overflow: (.+)$", 248, "The conversion of the varchar value '$1' overflowed an int column."),
        (@"^no such column: (?:.*\.)?(.+)$", 207, "Invalid column name '$1'."),
        (@"^NOT NULL constraint failed: (\w+)\.(\w+)", 515, "Cannot insert the value NULL into column '$2', table '{db}.dbo.$1'; column does not allow nulls. INSERT fails."),
        (@"^CHECK constraint failed: trunc (\w+)\.(\w+)", 2628, "String or binary data would be truncated in table '{db}.dbo.$1', column '$2'."),
        (@"^UNIQUE constraint failed: (\w+)\.", 2627, "Violation of PRIMARY KEY constraint 'PK_$1'. Cannot insert duplicate key in object 'dbo.$1'."),
        (@"^(.*constraint failed.*)$", 547, "The statement conflicted with a constraint ($1)."),
        (@"^table ""?(\w+)""? already exists", 2714, "There is already an object named '$1' in the database."),
        (@"^near ""(.*)"": syntax error", 102, "Incorrect syntax near '$1'.")
    ];

    /// <summary>SQLite's error as the SQL Server error the program would see.</summary>
    SqlError Map(SqliteException e)
    {
        var m = Regex.Match(e.Message, @"'(.*)'\.?$", RegexOptions.Singleline);
        var s = m.Success ? m.Groups[1].Value : e.Message;
        foreach (var (pattern, number, message) in Errors)
            if (Regex.Match(s, pattern) is { Success: true } x) return new(number, x.Result(message.Replace("{db}", db)));
        return new(50000, s);
    }
}
