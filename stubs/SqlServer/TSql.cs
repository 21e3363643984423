// Stand-in for Microsoft SQL Server (for this project's tests and local runs), not the real server.
// T-SQL lexer, statement parser and translator to SQLite's SQL dialect.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

public enum K { Word, Quoted, Str, Num, Var, Op, Group }

public sealed class Node
{
    public K Kind; public string Text; public List<Node> Kids;
    public Node(K kind, string text, List<Node> kids = null) { Kind = kind; Text = text; Kids = kids; }
    public bool Is(string w) => Kind == K.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => Kind == K.Op && Text == o;
    public string Up => Text.ToUpperInvariant();
}

public sealed class Stmt
{
    public string Kind; public List<Node> N; public List<Stmt> Body; public Stmt Then, Else;
}

public static class TSql
{
    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase) {
        "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "WHILE", "BEGIN", "RETURN", "EXEC", "EXECUTE",
        "PRINT", "RAISERROR", "THROW", "CREATE", "DROP", "ALTER", "TRUNCATE", "USE", "BREAK", "CONTINUE", "COMMIT", "ROLLBACK" };
    static readonly HashSet<string> NotFunc = new(StringComparer.OrdinalIgnoreCase) {
        "IN", "EXISTS", "AND", "OR", "NOT", "ON", "WHERE", "FROM", "AS", "THEN", "ELSE", "WHEN", "SELECT", "VALUES", "JOIN",
        "OVER", "INTO", "BY", "IS", "LIKE", "BETWEEN", "CASE", "END", "RETURN", "SET", "TABLE", "WITH", "IF", "WHILE", "HAVING" };
    static readonly HashSet<string> ClauseEnd = new(StringComparer.OrdinalIgnoreCase) {
        "FROM", "WHERE", "GROUP", "ORDER", "UNION", "HAVING", "INTO", "EXCEPT", "INTERSECT" };
    static readonly HashSet<string> Cmp = new() { "=", "<", ">", "<=", ">=", "<>", "!=" };

    // ---------- lexer: tokens, with parenthesised parts nested as Group nodes ----------
    public static List<Node> Lex(string s)
    {
        var root = new List<Node>(); var stack = new Stack<List<Node>>(); var cur = root;
        int i = 0;
        char At(int k) => k < s.Length ? s[k] : '\0';
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if (c == '(') { stack.Push(cur); var g = new List<Node>(); cur.Add(new Node(K.Group, "(", g)); cur = g; i++; continue; }
            if (c == ')') { if (stack.Count == 0) throw new SqlError(102, "Incorrect syntax near ')'."); cur = stack.Pop(); i++; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && At(i + 1) == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'') { if (At(i + 1) == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                cur.Add(new Node(K.Str, sb.ToString())); continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; int e = s.IndexOf(close, i + 1); if (e < 0) e = s.Length;
                cur.Add(new Node(K.Quoted, s.Substring(i + 1, e - i - 1))); i = e + 1; continue;
            }
            int st = i;
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                while (char.IsDigit(At(i)) || At(i) == '.') i++;
                if ((At(i) == 'e' || At(i) == 'E') && (char.IsDigit(At(i + 1)) || ((At(i + 1) == '-' || At(i + 1) == '+') && char.IsDigit(At(i + 2))))) { i += 2; while (char.IsDigit(At(i))) i++; }
                cur.Add(new Node(K.Num, s[st..i])); continue;
            }
            if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++; if (c == '@' && At(i) == '@') i++;
                while (char.IsLetterOrDigit(At(i)) || At(i) == '_' || At(i) == '$' || At(i) == '#') i++;
                cur.Add(new Node(c == '@' ? K.Var : K.Word, s[st..i])); continue;
            }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "||" or "+=" or "-=") { cur.Add(new Node(K.Op, two)); i += 2; continue; }
            cur.Add(new Node(K.Op, c.ToString())); i++;
        }
        if (stack.Count > 0) throw new SqlError(102, "Incorrect syntax: missing ')'.");
        return root;
    }

    // ---------- statements: blocks, IF/ELSE, WHILE, simple statements ----------
    public static List<Stmt> Parse(List<Node> n)
    {
        var l = new List<Stmt>(); int i = 0;
        while (true) { var s = ParseOne(n, ref i); if (s == null) break; l.Add(s); }
        return l;
    }

    static Stmt ParseOne(List<Node> n, ref int i)
    {
        while (i < n.Count && n[i].IsOp(";")) i++;
        if (i >= n.Count) return null;
        var x = n[i];
        if (x.Is("BEGIN") && !(i + 1 < n.Count && (n[i + 1].Is("TRAN") || n[i + 1].Is("TRANSACTION"))))
        {
            i++; var body = new List<Stmt>();
            while (true)
            {
                while (i < n.Count && n[i].IsOp(";")) i++;
                if (i >= n.Count) break;
                if (n[i].Is("END")) { i++; break; }
                body.Add(ParseOne(n, ref i));
            }
            return new Stmt { Kind = "block", Body = body };
        }
        if (x.Is("IF") || x.Is("WHILE"))
        {
            i++; var cond = Collect(n, ref i, true);
            var s = new Stmt { Kind = x.Up == "IF" ? "if" : "while", N = cond, Then = ParseOne(n, ref i) };
            int j = i; while (j < n.Count && n[j].IsOp(";")) j++;
            if (s.Kind == "if" && j < n.Count && n[j].Is("ELSE")) { i = j + 1; s.Else = ParseOne(n, ref i); }
            return s;
        }
        return new Stmt { Kind = "simple", N = Collect(n, ref i, false) };
    }

    static List<Node> Collect(List<Node> n, ref int i, bool cond)
    {
        var r = new List<Node>(); int cases = 0; bool values = false, set = false;
        string first = cond ? "" : n[i].Up;
        for (; i < n.Count; i++)
        {
            var x = n[i];
            if (x.IsOp(";")) { i++; break; }
            if (x.Kind == K.Word)
            {
                var u = x.Up;
                if (u == "CASE") cases++;
                else if (u == "END") { if (cases == 0) break; cases--; }
                else if (u == "ELSE" && cases == 0) break;
                else if ((r.Count > 0 || cond) && Starts.Contains(u))
                {
                    var prev = r.Count > 0 ? r[^1] : null;
                    bool cont = (u == "SELECT" && ((first == "INSERT" && !values) || (prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")))))
                        || (u == "SET" && first == "UPDATE" && !set) || (u == "DELETE" && first == "ON") || (first == "BEGIN" && r.Count == 1);
                    if (!cont) break;
                }
                if (u == "VALUES") values = true;
                if (u == "SET") set = true;
            }
            r.Add(x);
        }
        return r;
    }

    public static List<List<Node>> Split(List<Node> n, int from = 0, int to = -1)
    {
        var r = new List<List<Node>> { new() };
        for (int i = from; i < (to < 0 ? n.Count : to); i++) { if (n[i].IsOp(",")) r.Add(new()); else r[^1].Add(n[i]); }
        return r;
    }

    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    public static int SelectListEnd(List<Node> n, int from)
    {
        int j = from; int cases = 0;
        for (; j < n.Count; j++)
        {
            if (n[j].Is("CASE")) cases++; else if (n[j].Is("END")) cases--;
            else if (cases == 0 && n[j].Kind == K.Word && ClauseEnd.Contains(n[j].Text)) break;
        }
        return j;
    }

    // ---------- translation of an expression or statement to SQLite ----------
    public static string Tr(List<Node> n, Session c)
    {
        n = new List<Node>(n);
        var sb = new StringBuilder(); string limit = null;
        void Emit(string t) { if (sb.Length > 0) sb.Append(' '); sb.Append(t); }
        for (int i = 0; i < n.Count; i++)
        {
            var x = n[i]; var next = i + 1 < n.Count ? n[i + 1] : null;
            switch (x.Kind)
            {
                case K.Word:
                case K.Quoted:
                    if (x.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next != null && next.IsOp(".")) { i++; continue; }
                    if (x.Kind == K.Quoted) { Emit("\"" + x.Text + "\""); continue; }
                    if (x.Is("SELECT"))
                    {
                        Emit("SELECT"); int j = i + 1;
                        if (j < n.Count && (n[j].Is("DISTINCT") || n[j].Is("ALL")))
                        {
                            Emit(n[j].Up); j++;
                            if (j < n.Count && n[j].Kind == K.Group && n[j].Kids.All(k => k.Kind is K.Word or K.Quoted || k.IsOp(".")))
                            { var g = n[j].Kids; n.RemoveAt(j); n.InsertRange(j, g); }
                        }
                        if (j < n.Count && n[j].Is("TOP")) { limit = n[j + 1].Kind == K.Group ? Tr(n[j + 1].Kids, c) : n[j + 1].Text; j += 2; if (j < n.Count && n[j].Is("PERCENT")) j++; }
                        int e = SelectListEnd(n, j);
                        var items = Split(n, j, e).Select(it =>
                            it.Count > 2 && it[0].Kind is K.Word or K.Quoted && it[1].IsOp("=")
                                ? Tr(it.GetRange(2, it.Count - 2), c) + " AS \"" + it[0].Text + "\"" : Tr(it, c));
                        Emit(string.Join(", ", items)); i = e - 1; continue;
                    }
                    if (x.Is("WITH") && next?.Kind == K.Group && next.Kids.Any(k => k.Is("NOLOCK"))) { i++; continue; }
                    if (next?.Kind == K.Group && !NotFunc.Contains(x.Text)) { Emit(Func(x.Text, next.Kids, c)); i++; continue; }
                    if (x.Is("CURRENT_TIMESTAMP")) { Emit("datetime('now','localtime')"); continue; }
                    Emit(x.Text); continue;
                case K.Var:
                    var u = x.Up;
                    if (u == "@@IDENTITY") Emit("last_insert_rowid()");
                    else if (u == "@@ROWCOUNT") Emit("changes()");
                    else if (u == "@@ERROR" || u == "@@TRANCOUNT") Emit("0");
                    else if (u.StartsWith("@@")) Emit("NULL");
                    else Emit(DateCtx(n, i, c) && Kind(n, i, i, c) != 'D' ? "tsql_date(" + u + ",0,0)" : u);
                    continue;
                case K.Str:
                    if (DateCtx(n, i, c) && Funcs.ParseDate(x.Text, 0, c.DateFormat) is DateTime d) Emit(Lit(Funcs.Iso(d)));
                    else Emit(Lit(x.Text));
                    continue;
                case K.Num:
                    Emit(x.Text); continue;
                case K.Group:
                    Emit("(" + Tr(x.Kids, c) + ")"); continue;
                default:
                    if ((x.IsOp("%") || x.IsOp("/")) && i > 0 && i + 1 < n.Count)
                    { int e = Next(n, i); Emit(x.Text + " tsql_nz(" + Tr(n.GetRange(i + 1, e - i), c) + ")"); i = e; continue; }
                    if (x.IsOp("+") && i > 0 && (Kind(n, Prev(n, i), i - 1, c) == 'T' || Kind(n, i + 1, Next(n, i), c) == 'T')) Emit("||");
                    else if (!x.IsOp(";")) Emit(x.Text);
                    continue;
            }
        }
        if (limit != null) Emit("LIMIT " + limit);
        return sb.ToString();
    }

    static string Func(string name, List<Node> g, Session c)
    {
        var a = Split(g); string A(int k) => Tr(a[k], c);
        switch (name.ToUpperInvariant())
        {
            case "GETDATE": case "SYSDATETIME": return "datetime('now','localtime')";
            case "GETUTCDATE": return "datetime('now')";
            case "ISNULL": return "ifnull(" + A(0) + ", " + A(1) + ")";
            case "CONVERT": return Conv(a[0], a[1], a.Count > 2 ? A(2) : null, c);
            case "CAST":
                int k = g.FindLastIndex(t => t.Is("AS"));
                return Conv(g.GetRange(k + 1, g.Count - k - 1), g.GetRange(0, k), null, c);
            case "LEFT": return "substr(" + A(0) + ", 1, " + A(1) + ")";
            case "RIGHT": return "tsql_right(" + A(0) + ", " + A(1) + ")";
            case "SUBSTRING": return "substr(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
            case "LEN": return "length(rtrim(" + A(0) + "))";
            case "SCOPE_IDENTITY": case "IDENT_CURRENT": return "last_insert_rowid()";
            case "NEWID": return "lower(hex(randomblob(16)))";
            case "DATEADD": case "DATEDIFF": case "DATEPART":
                return "tsql_" + name.ToLowerInvariant() + "(" + Lit(a[0][0].Text) + ", " + string.Join(", ", a.Skip(1).Select(x => Tr(x, c))) + ")";
            case "YEAR": case "MONTH": case "DAY": return "tsql_datepart('" + name.ToLowerInvariant() + "', " + A(0) + ")";
            default: return name + "(" + Tr(g, c) + ")";
        }
    }

    static string Conv(List<Node> type, List<Node> expr, string style, Session c)
    {
        string t = type[0].Up, e = Tr(expr, c);
        if (TypeKind(t) == 'D') return "tsql_date(" + e + ", " + (style ?? "0") + ", " + (t == "DATE" ? 1 : 0) + ")";
        if (TypeKind(t) == 'T') return "tsql_str(" + e + ", " + (style ?? "-1") + ", " + (Kind(expr, 0, expr.Count - 1, c) == 'D' ? 1 : 0) + ")";
        if (t is "NUMERIC" or "DECIMAL" or "MONEY" or "FLOAT" or "REAL" or "SMALLMONEY")
        {
            var sc = type.Count > 1 && type[1].Kind == K.Group ? Split(type[1].Kids) : null;
            int scale = sc?.Count > 1 ? int.Parse(sc[1][0].Text) : t.Contains("MONEY") ? 4 : t is "FLOAT" or "REAL" ? -1 : 0;
            return scale == 0 ? "CAST(" + e + " AS INTEGER)" : scale < 0 ? "CAST(" + e + " AS REAL)" : "round(CAST(" + e + " AS REAL), " + scale + ")";
        }
        return "CAST(" + e + " AS INTEGER)";
    }

    // ---------- light type inference: 'T' text, 'D' date, 'N' number, '?' unknown ----------
    public static char TypeKind(string t)
    {
        t = (t ?? "").ToUpperInvariant();
        return t.Contains("CHAR") || t.Contains("TEXT") || t == "SYSNAME" ? 'T' : t.Contains("DATE") || t.Contains("TIME") ? 'D' : t == "" ? '?' : 'N';
    }

    static int Prev(List<Node> n, int i)
    {
        int s = i - 1;
        if (s < 0) return 0;
        if (n[s].Kind == K.Group && s > 0 && n[s - 1].Kind == K.Word && !NotFunc.Contains(n[s - 1].Text)) s--;
        while (s >= 2 && n[s - 1].IsOp(".")) s -= 2;
        return s;
    }

    static int Next(List<Node> n, int i)
    {
        int e = i + 1;
        if (e >= n.Count) return n.Count - 1;
        if (n[e].Is("CASE")) { int d = 0; for (; e < n.Count; e++) { if (n[e].Is("CASE")) d++; else if (n[e].Is("END") && --d == 0) break; } return Math.Min(e, n.Count - 1); }
        while (e + 2 < n.Count && n[e + 1].IsOp(".")) e += 2;
        if (n[e].Kind == K.Word && e + 1 < n.Count && n[e + 1].Kind == K.Group && !NotFunc.Contains(n[e].Text)) e++;
        return e;
    }

    public static char Kind(List<Node> n, int s, int e, Session c)
    {
        if (s < 0 || e >= n.Count || s > e) return '?';
        var x = n[s];
        if (x.Is("CASE")) { int t = n.FindIndex(s, k => k.Is("THEN")); return t < 0 || t >= e ? '?' : Kind(n, t + 1, Next(n, t), c); }
        if (x.IsOp("(") || x.IsOp("-")) return 'N';
        if (n[e].Kind == K.Group && e > s && n[e - 1].Kind == K.Word) return FuncKind(n[e - 1].Text, n[e].Kids, c);
        switch (n[e].Kind)
        {
            case K.Str: return 'T';
            case K.Num: return 'N';
            case K.Var: return c.VarKind(n[e].Up);
            case K.Word: case K.Quoted: return c.ColKind(e >= s + 2 && n[e - 1].IsOp(".") ? n[e - 2].Text : null, n[e].Text);
            case K.Group:
                var g = n[e].Kids;
                if (g.Count > 0 && g[0].Is("SELECT")) { int j = g[1].Is("TOP") ? 3 : 1; return Kind(g, j, Next(g, j - 1), c); }
                return Kind(g, 0, Next(g, -1), c);
        }
        return '?';
    }

    static char FuncKind(string f, List<Node> g, Session c)
    {
        var a = Split(g);
        switch (f.ToUpperInvariant())
        {
            case "CONVERT": return TypeKind(a[0][0].Text);
            case "CAST": return TypeKind(g[g.FindLastIndex(t => t.Is("AS")) + 1].Text);
            case "GETDATE": case "GETUTCDATE": case "DATEADD": case "SYSDATETIME": return 'D';
            case "LEFT": case "RIGHT": case "SUBSTRING": case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "REPLACE":
            case "STR": case "CHAR": case "NCHAR": case "SPACE": case "REPLICATE": case "STUFF": case "CONCAT": return 'T';
            case "ISNULL": case "COALESCE": case "MAX": case "MIN": case "NULLIF":
                var k = Kind(a[0], 0, a[0].Count - 1, c);
                return k == '?' && a.Count > 1 ? Kind(a[1], 0, a[1].Count - 1, c) : k;
        }
        return c.FuncKind(f);
    }

    static bool DateCtx(List<Node> n, int i, Session c)
    {
        if (i >= 2 && n[i - 1].Kind == K.Op && Cmp.Contains(n[i - 1].Text)) return Kind(n, Prev(n, i - 1), i - 2, c) == 'D';
        if (i + 2 < n.Count && n[i + 1].Kind == K.Op && Cmp.Contains(n[i + 1].Text)) return Kind(n, i + 2, Next(n, i + 1), c) == 'D';
        if (i >= 2 && n[i - 1].Is("BETWEEN")) return Kind(n, Prev(n, i - 1), i - 2, c) == 'D';
        if (i >= 4 && n[i - 1].Is("AND") && n[i - 3].Is("BETWEEN")) return Kind(n, Prev(n, i - 3), i - 4, c) == 'D';
        return false;
    }

    // ---------- CREATE TABLE: identity columns, text columns compared without case, date columns kept ISO ----------
    public static string CreateTable(List<Node> n, Session c)
    {
        int gi = n.FindIndex(k => k.Kind == K.Group);
        var nameParts = n.GetRange(2, gi - 2).Where(k => k.Kind is K.Word or K.Quoted && !k.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase)).ToList();
        string table = nameParts[^1].Text;
        var defs = Split(n[gi].Kids);
        bool hasIdentity = defs.Any(d => d.Any(k => k.Is("IDENTITY")));
        var cols = new List<string>(); var dates = new List<string>();
        foreach (var d in defs)
        {
            if (d.Count == 0) continue;
            var d0 = d[0];
            if (d0.Is("CONSTRAINT") || d0.Is("PRIMARY") || d0.Is("UNIQUE") || d0.Is("FOREIGN") || d0.Is("CHECK") || d0.Is("INDEX"))
            {
                var rest = d0.Is("CONSTRAINT") ? d.Skip(2).ToList() : d;
                if (rest.Count == 0 || rest[0].Is("FOREIGN") || rest[0].Is("CHECK") || rest[0].Is("INDEX")) continue;
                var g = rest.First(k => k.Kind == K.Group);
                cols.Add((rest[0].Is("PRIMARY") && !hasIdentity ? "PRIMARY KEY" : "UNIQUE") + " (" + string.Join(", ", Split(g.Kids).Select(p => "\"" + p[0].Text + "\"")) + ")");
                continue;
            }
            string type = d.Count > 1 ? d[1].Up : "";
            var sb = new StringBuilder("\"" + d0.Text + "\" ");
            int i = 2;
            if (d.Any(k => k.Is("IDENTITY"))) { sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT"); i = d.Count; }
            else
            {
                sb.Append(type);
                if (i < d.Count && d[i].Kind == K.Group) { if (!d[i].Kids[0].Is("MAX")) sb.Append("(" + string.Concat(d[i].Kids.Select(k => k.Text)) + ")"); i++; }
                if (TypeKind(type) == 'T') sb.Append(" COLLATE NOCASE");
                if (TypeKind(type) == 'D') dates.Add(d0.Text);
            }
            for (; i < d.Count; i++)
            {
                var k = d[i];
                if (k.Is("CLUSTERED") || k.Is("NONCLUSTERED") || k.Is("ROWGUIDCOL")) continue;
                if (k.Is("CONSTRAINT")) { i++; continue; }
                if (k.Is("REFERENCES")) { while (i + 1 < d.Count && !d[i + 1].Is("NOT") && !d[i + 1].Is("NULL") && !d[i + 1].Is("DEFAULT")) i++; continue; }
                if (k.Is("DEFAULT")) { int e = d[i + 1].IsOp("-") ? i + 2 : Next(d, i); sb.Append(" DEFAULT (" + Tr(d.GetRange(i + 1, e - i), c) + ")"); i = e; continue; }
                if (k.Is("PRIMARY") && hasIdentity) { sb.Append(" UNIQUE"); i++; continue; }
                sb.Append(' ').Append(k.Kind == K.Group ? "(" + Tr(k.Kids, c) + ")" : k.Kind == K.Str ? Lit(k.Text) : k.Text);
            }
            cols.Add(sb.ToString());
        }
        var sql = new StringBuilder($"CREATE TABLE \"{table}\" (\n  {string.Join(",\n  ", cols)}\n);");
        foreach (var col in dates)
            foreach (var ev in new[] { "INSERT", "UPDATE OF \"" + col + "\"" })
                sql.Append($"\nCREATE TRIGGER \"tsql_{table}_{col}_{ev[0]}\" AFTER {ev} ON \"{table}\" FOR EACH ROW WHEN NEW.\"{col}\" IS NOT tsql_date(NEW.\"{col}\",0,2) " +
                           $"BEGIN UPDATE \"{table}\" SET \"{col}\" = tsql_date(NEW.\"{col}\",0,2) WHERE rowid = NEW.rowid; END;");
        return sql.ToString();
    }
}
