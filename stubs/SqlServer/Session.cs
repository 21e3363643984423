// Stand-in for Microsoft SQL Server (for this project's tests and local runs), not the real server.
// One client connection: runs T-SQL batches, stored procedures and scalar functions on SQLite.
using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

public sealed class Var { public string Type; public object Value; }

public sealed class Param { public string Name, Type; public List<Node> Default; public bool Out; }

public sealed class Routine { public string Name, Returns; public bool IsFunc; public List<Param> Params = new(); public List<Stmt> Body; }

public enum Flow { Next, Return, Break, Continue }

/// <summary>What every session shares: tables' declared column types, procedures and functions.</summary>
public static class Catalog
{
    public static volatile Dictionary<string, Dictionary<string, string>> Tables = new();
    public static volatile Dictionary<string, char> ColumnKinds = new();
    public static readonly ConcurrentDictionary<string, Routine> Routines = new(StringComparer.OrdinalIgnoreCase);

    public static void Load(SqliteConnection db)
    {
        var t = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        var k = new Dictionary<string, char>(StringComparer.OrdinalIgnoreCase);
        using var c = db.CreateCommand();
        c.CommandText = "SELECT m.name, p.name, p.type FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view')";
        using (var r = c.ExecuteReader())
            while (r.Read())
            {
                var tab = r.GetString(0);
                if (!t.TryGetValue(tab, out var cols)) t[tab] = cols = new(StringComparer.OrdinalIgnoreCase);
                cols[r.GetString(1)] = r.GetString(2);
                var kind = TSql.TypeKind(r.GetString(2));
                if (!k.TryGetValue(r.GetString(1), out var old) || kind == 'T' || old == '?') k[r.GetString(1)] = kind;
            }
        Tables = t; ColumnKinds = k;
    }

    public static void Define(SqliteConnection db, string text, bool save)
    {
        var r = Parse(text);
        Routines[r.Name] = r;
        if (!save) return;
        using var c = db.CreateCommand();
        c.CommandText = "INSERT OR REPLACE INTO __tsql_objects(name, text) VALUES ($n, $t)";
        c.Parameters.AddWithValue("$n", r.Name); c.Parameters.AddWithValue("$t", text);
        c.ExecuteNonQuery();
    }

    public static bool IsRoutine(List<Node> n) =>
        n.Count > 2 && (n[0].Is("CREATE") || n[0].Is("ALTER")) && n.Take(4).Any(x => x.Is("PROC") || x.Is("PROCEDURE") || x.Is("FUNCTION"));

    static Routine Parse(string text)
    {
        var n = TSql.Lex(text); int i = 0;
        while (!(n[i].Is("PROC") || n[i].Is("PROCEDURE") || n[i].Is("FUNCTION"))) i++;
        var r = new Routine { IsFunc = n[i].Is("FUNCTION"), Name = n[++i].Text };
        for (i++; i + 1 < n.Count && n[i].IsOp("."); i += 2) r.Name = n[i + 1].Text;
        List<Node> ps;
        if (n[i].Kind == K.Group) ps = n[i++].Kids;
        else { int j = i; while (j < n.Count && !n[j].Is("AS") && !n[j].Is("WITH")) j++; ps = n.GetRange(i, j - i); i = j; }
        foreach (var p in TSql.Split(ps).Where(p => p.Count > 1))
        {
            int t = p[1].Is("AS") ? 2 : 1, eq = p.FindIndex(x => x.IsOp("="));
            var x = new Param { Name = p[0].Up, Type = p[t].Text, Out = p.Any(y => y.Is("OUTPUT") || y.Is("OUT")) };
            if (eq > 0) x.Default = p.Skip(eq + 1).TakeWhile(y => !y.Is("OUTPUT") && !y.Is("OUT") && !y.Is("READONLY")).ToList();
            r.Params.Add(x);
        }
        if (r.IsFunc && n[i].Is("RETURNS")) r.Returns = n[++i].Text;
        while (i < n.Count && !n[i].Is("AS")) i++;
        r.Body = TSql.Parse(n.GetRange(i + 1, n.Count - i - 1));
        return r;
    }
}

public sealed class Session : IDisposable
{
    public readonly SqliteConnection Db;
    public string DateFormat = "dmy";
    public int DateFirst = 7;
    public bool NoCount;
    Dictionary<string, Var> vars = new();
    readonly HashSet<string> registered = new(StringComparer.OrdinalIgnoreCase);
    int depth;

    public Session(string file)
    {
        Db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 30 }.ToString());
        Db.Open();
        Funcs.Register(Db, this);
        RegisterFunctions();
    }

    public void Dispose() => Db.Dispose();

    public void Reset() { DateFormat = "dmy"; DateFirst = 7; NoCount = false; }

    void RegisterFunctions()
    {
        foreach (var f in Catalog.Routines.Values.Where(f => f.IsFunc && registered.Add(f.Name)))
            Db.CreateFunction(f.Name, (Func<object[], object>)(a => CallFunction(f, a)));
    }

    // ---------- type lookups used by the translator ----------
    public char VarKind(string name) =>
        !vars.TryGetValue(name, out var v) ? '?' : TSql.TypeKind(v.Type) is var k && k != '?' ? k : v.Value is string ? 'T' : v.Value is long or double ? 'N' : '?';

    public char ColKind(string table, string col)
    {
        if (table != null && Catalog.Tables.TryGetValue(table, out var cols) && cols.TryGetValue(col, out var t)) return TSql.TypeKind(t);
        return Catalog.ColumnKinds.TryGetValue(col, out var k) ? k : '?';
    }

    public char FuncKind(string f) => Catalog.Routines.TryGetValue(f, out var r) && r.IsFunc ? TSql.TypeKind(r.Returns) : 'N';

    public object ObjectId(string name)
    {
        name = name?.Split('.').Last().Trim('[', ']', '"');
        if (Catalog.Routines.ContainsKey(name ?? "")) return (long)(name.ToUpperInvariant().GetHashCode() & 0x7FFFFFFF);
        using var c = Db.CreateCommand();
        c.CommandText = "SELECT rowid FROM sqlite_master WHERE name = $n COLLATE NOCASE";
        c.Parameters.AddWithValue("$n", name ?? "");
        return c.ExecuteScalar();
    }

    // ---------- entry points from the protocol ----------
    public byte[] SqlBatch(string text)
    {
        var o = new TdsOut();
        try { Batch(text, new(), o); }
        catch (Exception e) { Fail(o, e, 0xFD); }
        return o.Finish();
    }

    public byte[] Rpc(List<(string name, List<RpcParam> ps)> calls)
    {
        var o = new TdsOut { InProc = true };
        foreach (var (name, ps) in calls)
        {
            try
            {
                int status = 0; var outs = new List<(int, RpcParam, object)>();
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    var scope = new Dictionary<string, Var>();
                    var decl = ps.Count > 1 && ps[1].Value is string ds ? TSql.Split(TSql.Lex(ds)) : new();
                    foreach (var p in ps.Skip(2))
                    {
                        var d = decl.FirstOrDefault(x => x.Count > 1 && x[0].Up == p.Name.ToUpperInvariant());
                        var type = d?[1].Text ?? Tds.SqlType(p);
                        scope[p.Name.ToUpperInvariant()] = new Var { Type = type, Value = Coerce(type, p.Value) };
                    }
                    Batch(ps[0].Value as string ?? "", scope, o);
                    for (int i = 2; i < ps.Count; i++) if ((ps[i].Status & 1) != 0) outs.Add((i, ps[i], scope[ps[i].Name.ToUpperInvariant()].Value));
                }
                else
                {
                    var r = FindProc(name);
                    var args = ps.Select(p => (p.Name.Length > 0 ? p.Name.ToUpperInvariant() : null, p.Value)).ToList();
                    var res = Call(r, args, o, out status);
                    for (int i = 0; i < ps.Count; i++) if ((ps[i].Status & 1) != 0) outs.Add((i, ps[i], res[i]));
                }
                o.B(0x79); o.I32(status);
                foreach (var (i, p, v) in outs)
                {
                    var (t, sc) = Tds.OutType(p);
                    object val = v;
                    try { if (t == CT.Dt && v is not null) val = Funcs.ParseDate(v, 0, DateFormat); else if (t is CT.Int or CT.Big or CT.Bit && v is not null) val = Convert.ToInt64(v); }
                    catch (FormatException) { val = null; }
                    o.B(0xAC); o.U16(i); o.BVar(p.Name); o.B(1); o.I32(0); o.U16(0); o.TypeInfo(t, sc); o.Value(t, sc, val);
                }
                o.Done(0, 0, 0, 0xFE);
            }
            catch (Exception e) { Fail(o, e, 0xFE); }
        }
        return o.Finish();
    }

    static void Fail(TdsOut o, Exception e, int token)
    {
        var (num, msg, cls) = e switch
        {
            SqlError s => (s.Number, s.Message, s.Class),
            SqliteException q => Map(q.Message.Replace("SQLite Error " + q.SqliteErrorCode + ": ", "").Trim('\'', ' ', '.')),
            _ => (50000, e.Message, (byte)16)
        };
        if (e is not SqlError && e is not SqliteException) Console.Error.WriteLine(e);
        o.Error(num, msg, cls); o.Done(0x02, 0, 0, token);
    }

    static (int, string, byte) Map(string m)
    {
        string tail = m.Contains(':') ? m[(m.LastIndexOf(':') + 1)..].Trim() : m;
        if (m.StartsWith("no such table")) return (208, $"Invalid object name '{tail}'.", 16);
        if (m.StartsWith("no such column")) return (207, $"Invalid column name '{tail.Split('.').Last()}'.", 16);
        if (m.StartsWith("no such function")) return (195, $"'{tail}' is not a recognized built-in function name.", 16);
        if (m.StartsWith("UNIQUE constraint")) return (2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({tail}).", 14);
        if (m.StartsWith("NOT NULL constraint")) return (515, $"Cannot insert the value NULL into column '{tail}'; column does not allow nulls.", 16);
        if (m.Contains("Conversion failed")) return (241, m, 16);
        if (m.Contains("Divide by zero")) return (8134, "Divide by zero error encountered.", 16);
        if (m.EndsWith("syntax error") && m.StartsWith("near ")) return (102, $"Incorrect syntax near '{m[5..m.IndexOf(':')].Trim('"')}'.", 15);
        if (m.Contains("Must add values for the following parameters")) return (137, $"Must declare the scalar variable \"{tail}\".", 15);
        return (102, m, 15);
    }

    Routine FindProc(string name)
    {
        name = name.Split('.').Last().Trim('[', ']');
        return Catalog.Routines.TryGetValue(name, out var r) && !r.IsFunc ? r : throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
    }

    // ---------- batches and statements ----------
    public void Batch(string text, Dictionary<string, Var> scope, TdsOut o)
    {
        var n = TSql.Lex(text);
        if (Catalog.IsRoutine(n)) { Catalog.Define(Db, text, true); RegisterFunctions(); o?.Done(0, 0, 0); return; }
        var saved = vars; vars = scope;
        try { foreach (var s in TSql.Parse(n)) if (Run(s, o, out _) == Flow.Return) break; }
        finally { vars = saved; }
    }

    Flow Run(Stmt s, TdsOut o, out object ret)
    {
        ret = null;
        switch (s.Kind)
        {
            case "block":
                foreach (var x in s.Body) { var f = Run(x, o, out ret); if (f != Flow.Next) return f; }
                return Flow.Next;
            case "if":
                var b = Truth(s.N) ? s.Then : s.Else;
                return b == null ? Flow.Next : Run(b, o, out ret);
            case "while":
                while (Truth(s.N)) { var f = Run(s.Then, o, out ret); if (f == Flow.Break) break; if (f == Flow.Return) return f; }
                return Flow.Next;
        }
        var n = s.N; var u = n[0].Kind == K.Word ? n[0].Up : "";
        switch (u)
        {
            case "SET" when n.Count > 2 && n[1].Kind == K.Var:
                var v = Get(n[1].Up); var val = Scalar(n.GetRange(3, n.Count - 3));
                v.Value = Coerce(v.Type, n[2].Text switch
                {
                    "+=" => TSql.TypeKind(v.Type) == 'T' ? Funcs.Text(v.Value) + Funcs.Text(val) : Convert.ToDouble(v.Value) + Convert.ToDouble(val),
                    "-=" => Convert.ToDouble(v.Value) - Convert.ToDouble(val), _ => val
                });
                return Flow.Next;
            case "SET":
                if (n[1].Is("DATEFORMAT")) DateFormat = n[2].Text.ToLowerInvariant();
                else if (n[1].Is("DATEFIRST")) DateFirst = int.Parse(n[2].Text);
                else if (n[1].Is("NOCOUNT")) NoCount = n[2].Is("ON");
                if (depth == 0) o?.Done(0, 0, 0);
                return Flow.Next;
            case "DECLARE":
                foreach (var d in TSql.Split(n, 1).Where(d => d.Count > 1))
                {
                    int t = d[1].Is("AS") ? 2 : 1, eq = d.FindIndex(x => x.IsOp("="));
                    if (d[t].Is("TABLE")) throw new SqlError(50000, "Table variables are not supported by this stand-in.");
                    vars[d[0].Up] = new Var { Type = d[t].Text, Value = eq > 0 ? Coerce(d[t].Text, Scalar(d.GetRange(eq + 1, d.Count - eq - 1))) : null };
                }
                return Flow.Next;
            case "SELECT" when n.Count > 2 && n[1].Kind == K.Var && n[2].IsOp("="):
                int end = TSql.SelectListEnd(n, 1);
                var items = TSql.Split(n, 1, end);
                var q = new List<Node> { n[0] };
                foreach (var it in items) { if (q.Count > 1) q.Add(new Node(K.Op, ",")); q.Add(new Node(K.Group, "(", it.Skip(2).ToList())); }
                q.AddRange(n.Skip(end));
                var rs = Query(TSql.Tr(q, this));
                if (rs.Rows.Count > 0) for (int i = 0; i < items.Count; i++) { var x = Get(items[i][0].Up); x.Value = Coerce(x.Type, rs.Rows[^1][i]); }
                return Flow.Next;
            case "RETURN":
                ret = n.Count > 1 ? Scalar(n.GetRange(1, n.Count - 1)) : null;
                return Flow.Return;
            case "BREAK": return Flow.Break;
            case "CONTINUE": return Flow.Continue;
            case "PRINT": case "USE": case "COMMIT": case "ROLLBACK": case "BEGIN": case "SAVE": case "GO":
                return Flow.Next;
            case "RAISERROR":
                var ra = TSql.Split(n[1].Kids);
                var sev = ra.Count > 1 ? Convert.ToInt32(Scalar(ra[1])) : 16;
                if (sev > 10) throw new SqlError(50000, Funcs.Text(Scalar(ra[0])), (byte)Math.Min(sev, 16));
                return Flow.Next;
            case "THROW":
                var ta = TSql.Split(n, 1);
                throw new SqlError(Convert.ToInt32(Scalar(ta[0])), Funcs.Text(Scalar(ta[1])));
            case "EXEC": case "EXECUTE":
                Exec(n, o); return Flow.Next;
        }
        string sql = u == "TRUNCATE" ? "DELETE FROM " + TSql.Tr(n.Skip(2).ToList(), this)
            : u == "CREATE" && n[1].Is("TABLE") ? TSql.CreateTable(n, this)
            : TSql.Tr(u == "CREATE" ? n.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList() : n, this);
        if (u == "CREATE" && n[1].Is("TABLE")) { using var c = Db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }
        else
        {
            var rs = Query(sql, out int affected);
            if (rs != null) { o?.Rows(rs); o?.Done(NoCount ? 0 : 0x10, 0xC1, rs.Rows.Count); }
            else
            {
                int cmd = u switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" or "TRUNCATE" => 0xC4, _ => 0 };
                o?.Done(cmd != 0 && !NoCount ? 0x10 : 0, cmd, Math.Max(affected, 0));
            }
        }
        if (u is "CREATE" or "DROP" or "ALTER") Catalog.Load(Db);
        return Flow.Next;
    }

    void Exec(List<Node> n, TdsOut o)
    {
        int i = 1; string rv = null;
        if (n[1].Kind == K.Var && n[2].IsOp("=")) { rv = n[1].Up; i = 3; }
        string name = n[i].Text;
        for (i++; i + 1 < n.Count && n[i].IsOp("."); i += 2) name = n[i + 1].Text;
        var args = new List<(string, object)>(); var outVars = new List<string>();
        foreach (var a in TSql.Split(n, i).Where(a => a.Count > 0))
        {
            bool isOut = a[^1].Is("OUTPUT") || a[^1].Is("OUT");
            var e = isOut ? a.GetRange(0, a.Count - 1) : a; string pn = null;
            if (e.Count > 2 && e[0].Kind == K.Var && e[1].IsOp("=")) { pn = e[0].Up; e = e.GetRange(2, e.Count - 2); }
            args.Add((pn, Scalar(e))); outVars.Add(isOut ? e[0].Up : null);
        }
        var res = Call(FindProc(name), args, o, out int status);
        for (int k = 0; k < args.Count; k++) if (outVars[k] != null) Get(outVars[k]).Value = res[k];
        if (rv != null) Get(rv).Value = (long)status;
    }

    /// <summary>Runs a procedure; returns the final values of the given arguments (for OUTPUT ones).</summary>
    object[] Call(Routine r, List<(string name, object value)> args, TdsOut o, out int status)
    {
        var scope = new Dictionary<string, Var>(); var map = new int[args.Count];
        for (int k = 0; k < args.Count; k++)
        {
            map[k] = args[k].name == null ? k : r.Params.FindIndex(p => p.Name == args[k].name);
            if (map[k] < 0 || map[k] >= r.Params.Count) throw new SqlError(8145, $"{args[k].name} is not a parameter for procedure {r.Name}.");
        }
        for (int k = 0; k < r.Params.Count; k++)
        {
            var p = r.Params[k]; int a = Array.IndexOf(map, k);
            if (a < 0 && p.Default == null && !p.Out) throw new SqlError(201, $"Procedure or function '{r.Name}' expects parameter '{p.Name}', which was not supplied.");
            scope[p.Name] = new Var { Type = p.Type, Value = Coerce(p.Type, a >= 0 ? args[a].value : p.Default != null ? Scalar(p.Default) : null) };
        }
        var saved = vars; vars = scope; depth++;
        object ret = null;
        try { foreach (var s in r.Body) if (Run(s, o, out ret) == Flow.Return) break; }
        finally { vars = saved; depth--; }
        status = ret == null ? 0 : Convert.ToInt32(ret);
        return map.Select(k => scope[r.Params[k].Name].Value).ToArray();
    }

    object CallFunction(Routine f, object[] a)
    {
        var scope = new Dictionary<string, Var>();
        for (int k = 0; k < f.Params.Count; k++) scope[f.Params[k].Name] = new Var { Type = f.Params[k].Type, Value = Coerce(f.Params[k].Type, k < a.Length ? a[k] : null) };
        var saved = vars; vars = scope; depth++;
        try
        {
            foreach (var s in f.Body) if (Run(s, null, out var ret) == Flow.Return) return Coerce(f.Returns, ret);
            return null;
        }
        finally { vars = saved; depth--; }
    }

    Var Get(string name) => vars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");

    bool Truth(List<Node> cond)
    {
        var q = new List<Node> { new(K.Word, "CASE"), new(K.Word, "WHEN"), new(K.Group, "(", cond), new(K.Word, "THEN"), new(K.Num, "1"), new(K.Word, "ELSE"), new(K.Num, "0"), new(K.Word, "END") };
        return Convert.ToInt64(Scalar(q) ?? 0L) == 1;
    }

    object Scalar(List<Node> expr)
    {
        var rs = Query("SELECT " + TSql.Tr(expr, this));
        return rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
    }

    ResultSet Query(string sql) => Query(sql, out _);

    ResultSet Query(string sql, out int affected)
    {
        using var c = Db.CreateCommand();
        c.CommandText = sql;
        foreach (var (name, v) in vars) c.Parameters.AddWithValue(name, ToDb(v.Value) ?? DBNull.Value);
        using var r = c.ExecuteReader();
        affected = r.RecordsAffected;
        if (r.FieldCount == 0) return null;
        var rs = new ResultSet { Names = new string[r.FieldCount], Decls = new string[r.FieldCount] };
        for (int i = 0; i < r.FieldCount; i++) rs.Names[i] = r.GetName(i);
        if (raw.sqlite3_prepare_v2(Db.Handle, sql, out var st, out _) == 0)
            using (st) for (int i = 0; i < r.FieldCount && i < raw.sqlite3_column_count(st); i++) rs.Decls[i] = raw.sqlite3_column_decltype(st, i).utf8_to_string();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rs.Rows.Add(row);
        }
        return rs;
    }

    public static object ToDb(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        int or short or byte or sbyte or ushort or uint => Convert.ToInt64(v),
        decimal or float => Convert.ToDouble(v),
        DateTime d => Funcs.Iso(d),
        _ => v
    };

    public object Coerce(string type, object v)
    {
        v = ToDb(v);
        if (v == null || string.IsNullOrEmpty(type)) return v;
        var t = type.ToUpperInvariant();
        switch (TSql.TypeKind(t))
        {
            case 'D': return Funcs.ParseDate(v, 0, DateFormat) is DateTime d ? Funcs.Iso(d) : v;
            case 'T': return Funcs.Text(v);
            case 'N':
                if (t.Contains("INT") || t == "BIT")
                    return v is double x ? (long)Math.Truncate(x) : v is string s && long.TryParse(s.Trim(), out var l) ? (t == "BIT" ? (l != 0 ? 1L : 0L) : l) : v;
                return v is string s2 && double.TryParse(s2.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : v;
        }
        return v;
    }
}
