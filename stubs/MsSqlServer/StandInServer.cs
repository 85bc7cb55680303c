// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// The listener and one session per connection: login, batches, sp_executesql, transactions and typed results,
// each database kept in an SQLite file <data folder>/<name>.db. Batches are parsed by ScriptDom and run statement by
// statement: variables, IF/WHILE, cursors, #temp tables, table variables, procedures and functions a seed defines; queries through SqlText.
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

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
        // Only the loopback address is listened on, so clients on other machines cannot connect,
        // unlike SQL Server, which listens on the addresses and ports it is configured for.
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

    /// <summary>Told of each procedure call as it is recorded (the console when started by hand).</summary>
    public Action<string>? Recorded { get; set; }

    internal void Record(string call)
    {
        lock (calls) calls.Add(call);
        Recorded?.Invoke(call);
    }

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
        // Each session opens a system database as its own empty SQLite in-memory database, so
        // nothing written to master, tempdb, model or msdb outlasts the connection or is seen by
        // other connections, unlike SQL Server, where these databases are shared and persist.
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
sealed class Session(StandInServer server, Stream stream) : ICatalog
{
    readonly TdsPipe io = new(stream);
    SqliteConnection? con;
    SqliteTransaction? tx;
    string db = "master", src = "";
    long txId;
    object? identity;
    Dictionary<string, object?> vars = new(StringComparer.OrdinalIgnoreCase);
    Dictionary<string, string?> types = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, (SelectStatement Select, List<object?[]> Rows, int At)> cursors = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, (string Text, TSqlStatement Statement)> modules = new(StringComparer.OrdinalIgnoreCase);
    List<object?[]>? capture;
    long fetchStatus = -1, rowCount;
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
        // The single login and password given at start are the only credentials accepted, compared
        // case-sensitively; SQL Server checks against its own set of logins and database users.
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
        Tsql.Register(c);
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
        types = new(StringComparer.OrdinalIgnoreCase);
        Tsql.Failed = null;
        if ((status & 0x18) != 0)
        {
            if ((status & 0x08) != 0 && tx != null) { tx.Dispose(); tx = null; }
            identity = null;
            cursors.Clear();
            foreach (var row in Read("SELECT name FROM temp.sqlite_master WHERE type = 'table'").Rows) NonQuery("DROP TABLE temp." + SqlText.Q((string)row[0]!));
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
            var err = e as SqlError ?? (e is SqliteException se ? Tsql.Failed ?? Map(se) : new SqlError(50000, e.Message));
            Flush(true);
            o.Message(true, err.Number, err.Class, err.Message);
            o.Done(rpc ? (byte)0xFE : (byte)0xFD, 2, 0, 0);
        }
    }

    void Done(ushort status, ushort cmd, long count)
    {
        Flush(true);
        pending = (status, cmd, count);
        rowCount = count;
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
            // A second BEGIN TRANSACTION request on a connection fails here, whereas SQL Server
            // nests transactions and counts them in @@TRANCOUNT.
            if (tx != null) throw new SqlError(50000, "The stand-in SQL Server keeps one transaction per connection.");
            tx = con!.BeginTransaction();
            o.EnvBytes(8, BitConverter.GetBytes(++txId), []);
        }
        else if (kind is 7 or 8)
        {
            // A rollback request that carries a name returns without rolling anything back or
            // sending an environment change; SQL Server rolls back to that savepoint or named
            // transaction.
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
        // Of the special procedure ids, only 10 is taken as sp_executesql and any other is named
        // sp_prepare. That name then fails in Call with error 2812, while SQL Server serves
        // sp_prepare, sp_execute and the other numbered system procedures.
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
        var declared = Regex.Matches(ps.Count > 1 ? ps[1].Value as string ?? "" : "", @"(@\w+)\s+(\w+(?:\s*\([^)]*\))?)")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.ToUpperInvariant(), StringComparer.OrdinalIgnoreCase);
        foreach (var p in ps.Skip(2))
        {
            vars[p.Name] = p.Value;
            types[p.Name] = declared.GetValueOrDefault(p.Name);
        }
        Batch(ps[0].Value as string ?? "");
    }

    void Batch(string sql)
    {
        var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0) throw new SqlError(102, errors[0].Message);
        var outer = src;
        src = sql;
        try
        {
            foreach (var st in script.Batches.SelectMany(b => b.Statements)) Exec(st);
        }
        catch (Signal s) when (s.Kind == "RETURN") { }
        finally
        {
            src = outer;
            DropTableVariables();
        }
    }

    /// <summary>RETURN, BREAK and CONTINUE leave the statements they stand in.</summary>
    sealed class Signal(string kind) : Exception(kind)
    {
        public readonly string Kind = kind;
    }

    SqlText T() => new(this);

    void Exec(TSqlStatement st)
    {
        Tsql.Now = null;
        switch (st)
        {
            case BeginEndBlockStatement b:
                foreach (var s in b.StatementList.Statements) Exec(s);
                break;
            case IfStatement f:
                if (Truth(f.Predicate)) Exec(f.ThenStatement);
                else if (f.ElseStatement != null) Exec(f.ElseStatement);
                break;
            case WhileStatement w:
                while (Truth(w.Predicate))
                    try { Exec(w.Statement); }
                    catch (Signal s) when (s.Kind is "BREAK" or "CONTINUE") { if (s.Kind == "BREAK") break; }
                break;
            case BreakStatement: throw new Signal("BREAK");
            case ContinueStatement: throw new Signal("CONTINUE");
            case ReturnStatement: throw new Signal("RETURN");
            // PRINT, SET options and CREATE SCHEMA are accepted and have no effect here: no PRINT
            // message reaches the client and no option changes behaviour, unlike SQL Server.
            case PrintStatement or SetOnOffStatement or PredicateSetStatement or CreateSchemaStatement:
                break;
            case DeclareVariableStatement d:
                foreach (var v in d.Declarations)
                {
                    var type = SqlText.TypeName(v.DataType);
                    if (Tsql.IsText(type) && Tsql.Type(type).A == null) type += "(1)";
                    types[v.VariableName.Value] = type;
                    vars[v.VariableName.Value] = v.Value == null ? null : Assign(Scalar(v.Value), type);
                }
                break;
            case DeclareTableVariableStatement d:
                CreateTable(new() { Identifiers = { d.Body.VariableName } }, d.Body.Definition);
                types[d.Body.VariableName.Value] = "TABLE";
                break;
            case SetVariableStatement sv when sv.AssignmentKind is AssignmentKind.Equals or AssignmentKind.AddEquals && sv.Expression != null:
                var value = sv.AssignmentKind == AssignmentKind.Equals ? sv.Expression
                    : new BinaryExpression { FirstExpression = sv.Variable, SecondExpression = sv.Expression, BinaryExpressionType = BinaryExpressionType.Add };
                vars[sv.Variable.Name] = Assign(Scalar(value), VarType(sv.Variable.Name));
                break;
            case SelectStatement s when s.Into != null:
                var (query, cols) = T().Select(s.QueryExpression, s.WithCtesAndXmlNamespaces);
                if (cols == null || cols.Any(c => c.Name == "")) throw new SqlError(1038, "An object or column name is missing or empty.");
                foreach (var sql in T().CreateTable(s.Into, cols)) NonQuery(sql);
                Done(0x10, 0xC1, NonQuery($"INSERT INTO {Table(s.Into).Sql} {query}"));
                break;
            case SelectStatement s when s.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable):
                var (assign, _) = T().Select(s.QueryExpression, s.WithCtesAndXmlNamespaces);
                var (names, _, rows) = Read(assign);
                if (rows.Count > 0)
                    for (int i = 0; i < names.Length; i++) vars[names[i]] = Assign(rows[^1][i], VarType(names[i]));
                break;
            case SelectStatement s:
                var (select, info) = T().Select(s.QueryExpression, s.WithCtesAndXmlNamespaces);
                Select(select, info);
                break;
            case InsertStatement { InsertSpecification.InsertSource: ExecuteInsertSource e } i:
                var target = Table(SqlText.Named(i.InsertSpecification.Target).SchemaObject).Sql;
                var captured = capture;
                capture = [];
                List<object?[]> got;
                try { Execute(e.Execute); }
                finally { (got, capture) = (capture, captured); }
                var list = i.InsertSpecification.Columns.Count == 0 ? "" : "(" + string.Join(", ", i.InsertSpecification.Columns.Select(c => SqlText.Q(c.MultiPartIdentifier.Identifiers[^1].Value))) + ") ";
                foreach (var row in got)
                {
                    using var cmd = Command($"INSERT INTO {target} {list}VALUES ({string.Join(", ", row.Select((_, k) => "@__v" + k))})");
                    for (int k = 0; k < row.Length; k++) cmd.Parameters.AddWithValue("@__v" + k, row[k] ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
                Done(0x10, 0xC3, got.Count);
                break;
            case InsertStatement i:
                var sqlInsert = T().Insert(i, out var into);
                int n = NonQuery(sqlInsert);
                identity = n > 0 && Read($"SELECT sql LIKE '%AUTOINCREMENT%' FROM {Schema(into)}sqlite_master WHERE type = 'table' AND name = {Bare(into)}").Rows is [[1L]]
                    ? Read("SELECT last_insert_rowid()").Rows[0][0] : null;
                Done(0x10, 0xC3, n);
                break;
            case UpdateStatement u:
                Done(0x10, 0xC5, NonQuery(T().Update(u)));
                break;
            case DeleteStatement d:
                Done(0x10, 0xC4, NonQuery(T().Delete(d)));
                break;
            case TruncateTableStatement t:
                // TRUNCATE TABLE runs as a plain DELETE, which in SQLite leaves an AUTOINCREMENT
                // counter where it was. SQL Server reseeds the table's identity column on
                // TRUNCATE.
                NonQuery("DELETE FROM " + Table(t.TableName).Sql);
                Done(0, 0, 0);
                break;
            case CreateDatabaseStatement c:
                var dbName = c.DatabaseName.Value;
                if (server.Database(dbName) != null) throw new SqlError(1801, $"Database '{dbName}' already exists. Choose a different database name.");
                Open(Path.Combine(server.Folder, dbName + ".db"), false).Dispose();
                Done(0, 0, 0);
                break;
            case CreateTableStatement c:
                CreateTable(c.SchemaObjectName, c.Definition);
                Done(0, 0, 0);
                break;
            case CreateViewStatement v:
                NonQuery($"CREATE VIEW {Table(v.SchemaObjectName).Sql} AS {T().Select(v.SelectStatement.QueryExpression, v.SelectStatement.WithCtesAndXmlNamespaces).Sql}");
                Done(0, 0, 0);
                break;
            // CREATE INDEX creates nothing and only reports completion; SQL Server builds the
            // index and enforces it when it is UNIQUE.
            case CreateIndexStatement:
                Done(0, 0, 0);
                break;
            case DropTableStatement d:
                foreach (var o in d.Objects)
                {
                    var (sql, existing) = Table(o);
                    if (existing == null && !d.IsIfExists) throw new SqlError(3701, $"Cannot drop the table '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                    NonQuery("DROP TABLE IF EXISTS " + sql);
                }
                Done(0, 0, 0);
                break;
            case CreateProcedureStatement or CreateFunctionStatement:
                NonQuery("CREATE TABLE IF NOT EXISTS \"__modules\" (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT)");
                using (var cmd = Command("INSERT INTO \"__modules\" (name, text) VALUES (@__name, @__text)"))
                {
                    cmd.Parameters.AddWithValue("@__name", (st as CreateProcedureStatement)?.ProcedureReference.Name.BaseIdentifier.Value ?? ((CreateFunctionStatement)st).Name.BaseIdentifier.Value);
                    cmd.Parameters.AddWithValue("@__text", src.Substring(st.StartOffset, st.FragmentLength));
                    try { cmd.ExecuteNonQuery(); }
                    catch (SqliteException) { throw new SqlError(2714, "There is already an object with that name in the database."); }
                }
                Done(0, 0, 0);
                break;
            case ExecuteStatement e:
                Execute(e.ExecuteSpecification);
                Done(0, 0, 0);
                break;
            case DeclareCursorStatement c:
                cursors[c.Name.Value] = (c.CursorDefinition.Select, [], 0);
                break;
            case OpenCursorStatement o:
                var cur = Cursor(o.Cursor);
                var (cq, _) = T().Select(cur.Select.QueryExpression, cur.Select.WithCtesAndXmlNamespaces);
                cursors[o.Cursor.Name.Value] = (cur.Select, Read(cq).Rows, 0);
                break;
            case FetchCursorStatement f:
                var c0 = Cursor(f.Cursor);
                fetchStatus = c0.At < c0.Rows.Count ? 0 : -1;
                if (fetchStatus == 0)
                {
                    for (int k = 0; k < f.IntoVariables.Count; k++) vars[f.IntoVariables[k].Name] = Assign(c0.Rows[c0.At][k], VarType(f.IntoVariables[k].Name));
                    cursors[f.Cursor.Name.Value] = c0 with { At = c0.At + 1 };
                }
                break;
            case CloseCursorStatement c:
                // CLOSE only checks that the cursor exists and leaves its rows and position as
                // they are, so a later FETCH still returns rows. SQL Server releases the result
                // set on CLOSE and fails a FETCH on a closed cursor.
                Cursor(c.Cursor);
                break;
            case DeallocateCursorStatement c:
                Cursor(c.Cursor);
                cursors.Remove(c.Cursor.Name.Value);
                break;
            default:
                throw SqlText.NotServed(st);
        }
    }

    void CreateTable(SchemaObjectName name, TableDefinition definition)
    {
        var defs = definition.ColumnDefinitions;
        foreach (var sql in T().CreateTable(name, defs.Select(x => new ColInfo(x.ColumnIdentifier.Value, x.DataType == null ? null : SqlText.TypeName(x.DataType))).ToList(),
                     defs, definition.TableConstraints.OfType<UniqueConstraintDefinition>()))
            NonQuery(sql);
    }

    /// <summary>A table variable (DECLARE @T TABLE) is a temp table of its name that lives for its batch or procedure.</summary>
    void DropTableVariables()
    {
        foreach (var (name, type) in types)
            if (type == "TABLE") NonQuery("DROP TABLE IF EXISTS temp." + SqlText.Q(name));
    }

    (SelectStatement Select, List<object?[]> Rows, int At) Cursor(CursorId id) =>
        cursors.TryGetValue(id.Name.Value, out var c) ? c : throw new SqlError(16916, $"A cursor with the name '{id.Name.Value}' does not exist.");

    /// <summary>EXEC: a procedure a seed defined runs with its arguments and hands each one passed OUTPUT (to a parameter declared
    /// OUTPUT) back to the caller's variable; the host ERP's own (AP_…, JL_…) are recorded and answer status 0.</summary>
    void Execute(ExecuteSpecification spec)
    {
        var proc = (spec.ExecutableEntity as ExecutableProcedureReference)?.ProcedureReference?.ProcedureReference?.Name ?? throw SqlText.NotServed(spec);
        var args = spec.ExecutableEntity.Parameters.Select(p => (Name: p.Variable?.Name, Value: Scalar(p.ParameterValue),
            Output: p.IsOutput ? (p.ParameterValue as VariableReference)?.Name : null)).ToList();
        if (spec.Variable != null) vars[spec.Variable.Name] = 0L;
        var module = Module(proc.BaseIdentifier.Value);
        if (module is not CreateProcedureStatement body)
        {
            Call(proc.BaseIdentifier.Value, string.Join(", ", args.Select(a => (a.Name == null ? "" : a.Name + "=") + (a.Value is string s ? "'" + s + "'" : a.Value ?? "NULL"))));
            return;
        }
        var (outerVars, outerTypes, outerSrc) = (vars, types, src);
        (vars, types, src) = (new(StringComparer.OrdinalIgnoreCase), new(StringComparer.OrdinalIgnoreCase), modules[proc.BaseIdentifier.Value].Text);
        List<(string Caller, string Parameter)> outputs = [];
        List<(string Caller, object? Value)> back = [];
        try
        {
            for (int i = 0; i < body.Parameters.Count; i++)
            {
                var p = body.Parameters[i];
                var type = SqlText.TypeName(p.DataType);
                var arg = args.FindIndex(a => string.Equals(a.Name, p.VariableName.Value, StringComparison.OrdinalIgnoreCase));
                if (arg < 0 && i < args.Count && args[i].Name == null) arg = i;
                types[p.VariableName.Value] = type;
                vars[p.VariableName.Value] = Assign(arg >= 0 ? args[arg].Value : p.Value == null ? null : Scalar(p.Value), type);
                if (arg >= 0 && args[arg].Output is string caller && p.Modifier == ParameterModifier.Output) outputs.Add((caller, p.VariableName.Value));
            }
            try { foreach (var s in body.StatementList.Statements) Exec(s); }
            catch (Signal s) when (s.Kind == "RETURN") { }
            back = [.. outputs.Select(o => (o.Caller, vars[o.Parameter]))];
        }
        finally
        {
            DropTableVariables();
            (vars, types, src) = (outerVars, outerTypes, outerSrc);
        }
        foreach (var (caller, value) in back) vars[caller] = Assign(value, VarType(caller));
    }

    /// <summary>A procedure call that no seed defined: the host ERP's own (AP_…, JL_…) are recorded and answer status 0; any other is unknown.</summary>
    void Call(string name, string args)
    {
        var proc = name.Split('.')[^1].Trim('[', ']');
        if (!proc.StartsWith("AP_", StringComparison.OrdinalIgnoreCase) && !proc.StartsWith("JL_", StringComparison.OrdinalIgnoreCase))
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        server.Record((proc + " " + args.Trim()).Trim());
    }

    /// <summary>A procedure or function a seed defined in this database (CREATE PROCEDURE / FUNCTION), parsed.</summary>
    TSqlStatement? Module(string name)
    {
        if (Read("SELECT 1 FROM sqlite_master WHERE name = '__modules'").Rows.Count == 0) return null;
        using var cmd = Command("SELECT text FROM \"__modules\" WHERE name = @__name");
        cmd.Parameters.AddWithValue("@__name", name);
        if (cmd.ExecuteScalar() is not string text) return null;
        if (!modules.TryGetValue(name, out var m) || m.Text != text)
        {
            var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(text), out _);
            modules[name] = m = (text, script.Batches[0].Statements[0]);
        }
        return m.Statement;
    }

    public (List<ProcedureParameter> Params, ScalarExpression Body, string Type)? Function(string name)
    {
        if (Module(name) is not CreateFunctionStatement { ReturnType: ScalarFunctionReturnType r } f) return null;
        var ret = f.StatementList.Statements.SelectMany(s => s is BeginEndBlockStatement b ? b.StatementList.Statements : [s]).OfType<ReturnStatement>().FirstOrDefault();
        return ret?.Expression == null ? throw SqlText.NotServed(f) : ([.. f.Parameters], ret.Expression, SqlText.TypeName(r.DataType));
    }

    /// <summary>A recursive CTE as SQL Server runs it: the anchor's rows, then the recursive member on the last level's rows
    /// until it gives none (at most 100 levels), kept in a temp table.</summary>
    public string Recursive(string name, List<string> cols, string prior, string anchor, string step)
    {
        var (t, list) = ("temp." + SqlText.Q("cte " + name), string.Join(", ", cols.Select(SqlText.Q)));
        var with = prior == "" ? "WITH RECURSIVE " : "WITH RECURSIVE " + prior + ", ";
        NonQuery($"DROP TABLE IF EXISTS {t}");
        NonQuery($"CREATE TABLE {t} ({list}, \"__level\")");
        NonQuery($"INSERT INTO {t} SELECT *, 0 FROM ({(prior == "" ? "" : with[..^2] + " ")}{anchor})");
        for (int level = 0; NonQuery($"INSERT INTO {t} SELECT *, {level + 1} FROM ({with}{SqlText.Q(name)}({list}) AS (SELECT {list} FROM {t} WHERE \"__level\" = {level}) {step})") > 0; level++)
            if (level == 100) throw new SqlError(530, "The statement terminated. The maximum recursion 100 has been exhausted before statement completion.");
        return $"SELECT {list} FROM {t}";
    }

    public string? VarType(string name) => types.GetValueOrDefault(name) ?? (vars.TryGetValue(name, out var v) ? v switch
    {
        long => "BIGINT", double => "FLOAT", string => "NVARCHAR(4000)", byte[] => "VARBINARY(MAX)", _ => null
    } : null);

    public object? Global(string name) => name.ToUpperInvariant() switch
    {
        "@@FETCH_STATUS" => fetchStatus,
        "@@IDENTITY" => identity,
        "@@ROWCOUNT" => rowCount,
        "@@VERSION" => "Stand-in SQL Server (not a SQL Server)",
        _ => throw new SqlError(137, $"Must declare the scalar variable \"{name}\".")
    };

    /// <summary>A table or view as SQLite names it: dbo. dropped, another schema kept in the name ("CDN.Bazy"),
    /// #temp tables and table variables in SQLite's per-connection temp schema, another database's tables through ATTACH.</summary>
    public (string Sql, List<ColInfo>? Cols) Table(SchemaObjectName n)
    {
        var name = n.SchemaIdentifier == null || n.SchemaIdentifier.Value.Equals("dbo", StringComparison.OrdinalIgnoreCase)
            ? n.BaseIdentifier.Value : n.SchemaIdentifier.Value + "." + n.BaseIdentifier.Value;
        var schema = name[0] is '#' or '@' ? "temp" : n.DatabaseIdentifier?.Value is { } other && !other.Equals(db, StringComparison.OrdinalIgnoreCase) ? Attach(other) : "main";
        using var cmd = Command("SELECT name, type FROM pragma_table_info(@__t, @__s)");
        cmd.Parameters.AddWithValue("@__t", name);
        cmd.Parameters.AddWithValue("@__s", schema);
        using var rd = cmd.ExecuteReader();
        var cols = new List<ColInfo>();
        while (rd.Read()) cols.Add(new(rd.GetString(0), rd.GetString(1) is var t && t != "" ? t.Replace("(-1)", "(MAX)") : null));
        return ((schema == "main" ? "" : SqlText.Q(schema) + ".") + SqlText.Q(name), cols.Count == 0 ? null : cols);
    }

    static string Schema(string table) => table.LastIndexOf(".\"", StringComparison.Ordinal) is var dot && dot > 0 ? table[..(dot + 1)] : "";
    static string Bare(string table) => "'" + table[(Schema(table).Length + 1)..^1].Replace("\"\"", "\"").Replace("'", "''") + "'";

    /// <summary>Another database of this server, attached under its own name.</summary>
    string Attach(string name)
    {
        var d = server.Database(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        if (Read($"SELECT 1 FROM pragma_database_list WHERE name = '{d.Name.Replace("'", "''")}'").Rows.Count == 0)
            NonQuery($"ATTACH DATABASE '{d.Path.Replace("'", "''")}' AS {SqlText.Q(d.Name)}");
        return d.Name;
    }

    public long? ObjectId(string name, string? type)
    {
        var bare = name.Split('.')[^1].Trim('[', ']', '"');
        var kinds = type?.Trim().ToUpperInvariant() switch { "U" => "'table'", "V" => "'view'", _ => "'table','view'" };
        return Read($"SELECT rowid FROM {(bare.StartsWith('#') ? "temp." : "")}sqlite_master WHERE type IN ({kinds}) AND name = '{bare.Replace("'", "''")}' COLLATE NOCASE").Rows
            .Select(r => (long?)r[0]).FirstOrDefault() ?? (type is null or "P" or "FN" && Module(bare) != null ? 0 : null);
    }

    /// <summary>A value assigned to a variable of the given type, converted as SQL Server converts it.</summary>
    static object? Assign(object? v, string? type) => type == null ? v : Tsql.Cast(v, type, null, false, null);

    bool Truth(BooleanExpression b) => Read("SELECT CASE WHEN " + T().Cond(b) + " THEN 1 ELSE 0 END").Rows[0][0] is 1L;

    object? Scalar(ScalarExpression e)
    {
        var rows = Read("SELECT " + T().Expr(e).S).Rows;
        return rows.Count > 0 ? rows[0][0] : null;
    }

    SqliteCommand Command(string sql, SqliteConnection? other = null)
    {
        var cmd = (other ?? con!).CreateCommand();
        cmd.Transaction = other == null ? tx : null;
        cmd.CommandText = sql;
        foreach (var name in Variables(sql))
        {
            if (!vars.TryGetValue(name, out var value)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            cmd.Parameters.AddWithValue(name, value switch { null => DBNull.Value, decimal d => Tds.Number(d), bool b => b ? 1L : 0L, _ => value });
        }
        return cmd;
    }

    /// <summary>The @variables an SQL text names outside its quoted strings and names.</summary>
    static HashSet<string> Variables(string sql)
    {
        var r = new HashSet<string>();
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c is '\'' or '"') i = sql.IndexOf(c, i + 1) is var e && e < 0 ? sql.Length : e;
            else if (c == '@' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_'))
            {
                int s = i;
                for (i++; i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '@' or '$' or '#');) i++;
                if (!sql[s..i].StartsWith("@__")) r.Add(sql[s..i]);
                i--;
            }
        }
        return r;
    }

    int NonQuery(string sql)
    {
        using var cmd = Command(sql);
        return Math.Max(cmd.ExecuteNonQuery(), 0);
    }

    (string[] Names, (string? Table, string? Column)[] Bases, List<object?[]> Rows) Read(string sql, SqliteConnection? other = null)
    {
        using var cmd = Command(sql, other);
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

    /// <summary>A result set to the client (or to INSERT … EXEC), typed as the query's T-SQL says where it says it.</summary>
    void Select(string sql, List<ColInfo>? info)
    {
        var (names, bases, rows) = Read(sql);
        if (capture != null) { capture.AddRange(rows); return; }
        if (info?.Count != names.Length) info = null;
        var declared = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        var cols = new List<Col>();
        for (int i = 0; i < names.Length; i++)
        {
            var col = ColumnOf(names[i], info?[i].Type ?? (bases[i] is (string table, string column) ? Declared(table, column, declared) : null));
            if (col == null || !rows.All(r => Convert(col, r[i], out _))) col = Infer(names[i], rows.Select(r => r[i]));
            foreach (var r in rows) Convert(col, r[i], out r[i]);
            if (rows.Any(r => r[i] is string s && s.Length > 4000 || r[i] is byte[] b && b.Length > 8000)) col = col with { Max = true };
            cols.Add(col);
        }
        Flush(true);
        o.Columns(cols);
        foreach (var r in rows) o.Row(cols, r);
        Done(0x10, 0xC1, rows.Count);
    }

    string? Declared(string table, string column, Dictionary<string, Dictionary<string, string>> cache)
    {
        if (!cache.TryGetValue(table, out var types))
        {
            var rows = Read($"SELECT name, type FROM pragma_table_info('{table.Replace("'", "''")}')").Rows;
            cache[table] = types = rows.ToDictionary(r => (string)r[0]!, r => (string)r[1]!, StringComparer.OrdinalIgnoreCase);
        }
        return types.GetValueOrDefault(column);
    }

    /// <summary>The inline view that stands for sys.databases, or [db].sys.tables / sys.columns.</summary>
    public string SysView(string? name, string view)
    {
        if (view == "databases")
            return View(["name", "database_id", "state", "state_desc"],
                StandInServer.SystemDatabases.Concat(server.Databases()).Select((n, i) => new object[] { n, i + 1L, 0L, "ONLINE" }));
        if (view is not ("tables" or "columns")) throw new SqlError(208, $"Invalid object name 'sys.{view}'.");
        const string sql = "SELECT m.rowid, m.name, p.cid + 1, p.name, p.\"notnull\" FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%' AND m.name <> '__modules'";
        (string Path, string Name)? d = name == null ? null : server.Database(name) ?? throw new SqlError(911, $"Database '{name}' does not exist.");
        using var other = d == null || d.Value.Name == db ? null : Open(d.Value.Path, true);
        var rows = Read(sql, other).Rows;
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
        (@"^table (.+) has \d+ columns but \d+ values were supplied", 213, "Column name or number of supplied values does not match table definition."),
        (@"^no such function: (.+)$", 195, "'$1' is not a recognized built-in function name."),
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
