using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>An error answered to the client as SQL Server's ERROR token (a SqlException there).</summary>
sealed class SqlError : Exception
{
    public readonly int Number;
    public readonly byte Class, State;
    public SqlError(string message, int number = 50000, byte cls = 16, byte state = 1) : base(message)
    {
        Number = number;
        Class = cls;
        State = state;
    }
}

/// <summary>What a batch sends back; the TDS session writes it out.</summary>
interface IReply
{
    void Rows(List<Column> columns, List<object[]> rows);
    void Done(long count, bool select);
    /// <summary>8 begin, 9 commit, 10 rollback (the ENVCHANGE types).</summary>
    void Transaction(int change);
}

/// <summary>A result column: its name and its SQL Server type as written, e.g. decimal(18,2).</summary>
sealed record Column(string Name, string Type);

enum K { Word, Quoted, Var, Temp, Str, Num, Op }

sealed class Tok
{
    public K Kind;
    public string Text;   // Quoted: the name inside; Str: the SQLite literal 'x'
    public int Pos = -1, End = -1;
    public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Kind == K.Op && Text == op;
    public bool IsName => Kind is K.Word or K.Quoted or K.Temp;
    public override string ToString() => Text;
}

abstract class Stmt { public string Text; }
sealed class Simple : Stmt { public List<Tok> T; }
sealed class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; public bool While; }

sealed class Var { public string Type; public object Value; }
sealed class ReturnSignal : Exception { public readonly long Status; public ReturnSignal(long s) { Status = s; } }

/// <summary>An argument of a procedure call; Result holds an OUTPUT argument's value afterwards.</summary>
sealed class Arg { public string Name; public object Value; public bool Output; public object Result; }

/// <summary>
/// Runs T-SQL on one session's SQLite connection: the statements that steer (DECLARE, SET, IF,
/// BEGIN/END, WHILE, RAISERROR, EXEC, RETURN, transactions) are run here, every other statement
/// is translated into one SQLite statement, with T-SQL variables bound as SQLite parameters.
/// </summary>
sealed class Engine
{
    readonly SqliteConnection db;
    readonly string catalog;
    readonly IReply reply;
    Dictionary<string, Var> vars = NewScope();
    readonly Dictionary<string, string> attached = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Dictionary<string, string>> declared = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
    long rowcount;
    object identity;
    public int TranCount;

    static Dictionary<string, Var> NewScope() => new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);

    public Engine(SqliteConnection db, string catalog, IReply reply)
    {
        this.db = db;
        this.catalog = catalog;
        this.reply = reply;
        Functions.Register(db);
        NonQuery("PRAGMA busy_timeout=30000");
    }

    /// <summary>Runs a batch; parameters (sp_executesql's) are its variables, returned for OUTPUT ones.</summary>
    public Dictionary<string, Var> RunBatch(string sql, IEnumerable<(string name, object value)> parameters)
    {
        vars = NewScope();
        foreach (var (name, value) in parameters ?? Enumerable.Empty<(string, object)>())
            vars[name] = new Var { Value = value };
        var toks = Guard(sql, () => Tokenize(sql));
        int p = 0;
        if (p < toks.Count && (toks[0].Is("CREATE") || toks[0].Is("ALTER")))
        {
            int k = toks.Count > 1 && toks[1].Is("OR") ? 3 : 1;
            if (k < toks.Count && (toks[k].Is("PROC") || toks[k].Is("PROCEDURE")))
            {
                DefineProc(sql, toks, k + 1);
                return vars;
            }
        }
        try
        {
            while (true)
            {
                var s = Guard(sql, () => ParseOne(toks, ref p, sql));
                if (s == null) break;
                Run(s);
            }
        }
        catch (ReturnSignal) { }
        return vars;
    }

    // ---- the tokenizer ----

    public static List<Tok> Tokenize(string s)
    {
        var list = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2;
                continue;
            }
            K kind;
            string text;
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < n && !(s[i] == close && !(i + 1 < n && s[i + 1] == close))) { if (s[i] == close) i++; sb.Append(s[i++]); }
                if (i++ >= n) throw new SqlError("Unclosed quotation mark after the identifier '" + sb + "'.", 105);
                kind = K.Quoted;
                text = sb.ToString();
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                int from = i++;
                while (i < n && !(s[i] == '\'' && !(i + 1 < n && s[i + 1] == '\''))) i += s[i] == '\'' ? 2 : 1;
                if (i++ >= n) throw new SqlError("Unclosed quotation mark after the character string '" + s.Substring(from + 1) + "'.", 105);
                kind = K.Str;
                text = s.Substring(from, i - from);
            }
            else if (c == '@' || c == '#')
            {
                i++;
                if (i < n && s[i] == c) i++;
                while (i < n && IsWordChar(s[i])) i++;
                kind = c == '@' ? K.Var : K.Temp;
                text = s.Substring(start, i - start);
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                }
                kind = K.Num;
                text = s.Substring(start, i - start);
            }
            else if (char.IsLetter(c) || c == '_')
            {
                while (i < n && IsWordChar(s[i])) i++;
                kind = K.Word;
                text = s.Substring(start, i - start);
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                text = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" ? two : c.ToString();
                i += text.Length;
                kind = K.Op;
            }
            list.Add(new Tok { Kind = kind, Text = text, Pos = start, End = i });
        }
        return list;
    }

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';

    // ---- statements ----

    static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RAISERROR", "EXEC",
        "EXECUTE", "CREATE", "DROP", "ALTER", "TRUNCATE", "RETURN", "PRINT", "WHILE", "COMMIT", "ROLLBACK", "WITH"
    };

    static Stmt ParseOne(List<Tok> t, ref int p, string src)
    {
        while (p < t.Count && t[p].IsOp(";")) p++;
        if (p >= t.Count) return null;
        var first = t[p];
        if (first.Is("IF") || first.Is("WHILE"))
        {
            p++;
            var cond = Collect(t, ref p, "IF");
            var s = new IfStmt { Cond = cond, While = first.Is("WHILE"), Text = SourceOf(src, t, first, cond) };
            s.Then = ParseOne(t, ref p, src) ?? throw new SqlError("Incorrect syntax near the end of " + s.Text, 102);
            int q = p;
            while (q < t.Count && t[q].IsOp(";")) q++;
            if (!s.While && q < t.Count && t[q].Is("ELSE"))
            {
                p = q + 1;
                s.Else = ParseOne(t, ref p, src);
            }
            return s;
        }
        if (first.Is("BEGIN") && !(p + 1 < t.Count && (t[p + 1].Is("TRAN") || t[p + 1].Is("TRANSACTION"))))
        {
            var b = new Block { Text = "BEGIN" };
            p++;
            while (true)
            {
                while (p < t.Count && t[p].IsOp(";")) p++;
                if (p >= t.Count) throw new SqlError("Incorrect syntax: BEGIN without END.", 102);
                if (t[p].Is("END")) { p++; break; }
                b.Body.Add(ParseOne(t, ref p, src));
            }
            return b;
        }
        if (first.Is("END") || first.Is("ELSE"))
            throw new SqlError("Incorrect syntax near '" + first.Text + "'.", 156);
        var toks = Collect(t, ref p, first.Text.ToUpperInvariant());
        return new Simple { T = toks, Text = SourceOf(src, t, toks[0], toks) };
    }

    static string SourceOf(string src, List<Tok> all, Tok from, List<Tok> toks)
    {
        var last = toks.Count > 0 ? toks[^1] : from;
        return src.Substring(from.Pos, last.End - from.Pos).Trim();
    }

    /// <summary>
    /// The tokens of one statement: up to the next keyword that starts a statement outside
    /// parentheses and CASE, unless it continues this one (INSERT ... SELECT, UPDATE ... SET,
    /// ... UNION SELECT, WITH cte AS (...) SELECT).
    /// </summary>
    static List<Tok> Collect(List<Tok> t, ref int p, string kind)
    {
        int start = p, depth = 0, cases = 0;
        bool sawSet = false, sawBody = false;
        if (kind != "IF") p++;
        for (; p < t.Count; p++)
        {
            var k = t[p];
            if (k.IsOp("(")) depth++;
            else if (k.IsOp(")")) { if (depth == 0) break; depth--; }
            else if (k.IsOp(";") && depth == 0) break;
            else if (k.Kind == K.Word)
            {
                string u = k.Text.ToUpperInvariant();
                if (u == "CASE") cases++;
                else if (u == "END" && cases > 0) cases--;
                else if (u == "VALUES") sawBody = true;
                else if (depth == 0 && cases == 0 && Starts.Contains(u))
                {
                    var prev = p > start ? t[p - 1] : null;
                    bool go = u switch
                    {
                        "SELECT" when prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) => true,
                        "SELECT" when kind is "INSERT" or "WITH" or "CREATE" && !sawBody => sawBody = true,
                        "INSERT" or "UPDATE" or "DELETE" when kind == "WITH" && !sawBody => sawBody = true,
                        "EXEC" or "EXECUTE" when kind == "INSERT" && !sawBody => sawBody = true,
                        "SET" when kind == "UPDATE" && !sawSet => sawSet = true,
                        "WITH" => !(p + 1 < t.Count && t[p + 1].IsName && kind != "IF"),
                        _ => false
                    };
                    if (!go) break;
                }
            }
        }
        if (p == start && kind == "IF") throw new SqlError("Incorrect syntax near 'IF'.", 102);
        return t.GetRange(start, p - start);
    }

    void Run(Stmt s)
    {
        switch (s)
        {
            case Block b:
                foreach (var x in b.Body) Run(x);
                break;
            case IfStmt i when i.While:
                for (int guard = 0; Guard(i.Text, () => Truth(i.Cond)); guard++)
                {
                    if (guard > 1000000) throw new SqlError("WHILE ran away: " + i.Text);
                    Run(i.Then);
                }
                break;
            case IfStmt i:
                if (Guard(i.Text, () => Truth(i.Cond))) Run(i.Then);
                else if (i.Else != null) Run(i.Else);
                break;
            case Simple x:
                Guard(x.Text, () => { RunSimple(Plus(x.T)); return 0; });
                break;
        }
    }

    /// <summary>Errors other than RAISERROR's name the statement (once).</summary>
    static T Guard<T>(string text, Func<T> f)
    {
        try { return f(); }
        catch (Exception e) when (e is not ReturnSignal && e is not SqlError { Number: 50000 } && !e.Message.Contains(" [stand-in, in: "))
        {
            string msg = e is SqliteException se ? Regex.Replace(se.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1", RegexOptions.Singleline) : e.Message;
            if (msg.StartsWith("Must add values for the following parameters: "))
                msg = "Must declare the scalar variable \"" + msg.Substring(46).TrimEnd('.') + "\".";
            throw new SqlError(msg + " [stand-in, in: " + (text.Length > 300 ? text.Substring(0, 300) + "..." : text) + "]", e is SqlError s ? s.Number : 50001);
        }
    }

    static SqlError Unsupported(string what) => new SqlError("not supported by the SQL Server stand-in yet: " + what, 50001);

    void RunSimple(List<Tok> t)
    {
        switch (t[0].Text.ToUpperInvariant())
        {
            case "SELECT": case "WITH": Select(t); break;
            case "INSERT": Insert(t); break;
            case "UPDATE": Dml(UpdateSql(t)); break;
            case "DELETE": Dml(DeleteSql(t)); break;
            case "DECLARE": Declare(t); break;
            case "SET": Set(t); break;
            case "RAISERROR": Raiserror(t); break;
            case "EXEC": case "EXECUTE": Exec(t); break;
            case "CREATE": Create(t); break;
            case "DROP": Drop(t); break;
            case "TRUNCATE": Dml("DELETE FROM " + Tr(t.GetRange(2, t.Count - 2))); break;
            case "RETURN": throw new ReturnSignal(t.Count > 1 ? Functions.ToLong(Eval(t.GetRange(1, t.Count - 1))) : 0);
            case "PRINT": break;
            case "BEGIN": Begin(); break;
            case "COMMIT": Commit(); break;
            case "ROLLBACK": Rollback(); break;
            default: throw Unsupported("the statement " + t[0].Text);
        }
    }

    void Select(List<Tok> t)
    {
        int k = 1;
        if (k < t.Count && t[k].Is("DISTINCT")) k++;
        if (k < t.Count && t[k].Is("TOP")) k = t[k + 1].IsOp("(") ? Match(t, k + 1) + 1 : k + 2;
        if (t[0].Is("SELECT") && k + 1 < t.Count && t[k].Kind == K.Var && t[k + 1].IsOp("="))
        {
            AssignSelect(t, k);
            return;
        }
        if (t[0].Is("WITH"))
        {
            int body = Enumerable.Range(1, t.Count - 1).FirstOrDefault(i => Depth(t, i) == 0 && (t[i].Is("SELECT") || t[i].Is("INSERT") || t[i].Is("UPDATE") || t[i].Is("DELETE")));
            if (body > 0 && !t[body].Is("SELECT")) { Dml(Tr(t)); return; }
        }
        var casts = t[0].Is("SELECT") ? CastTypes(t, k) : null;
        int into = FindTop(t, "INTO", 1);
        if (into > 0)
        {
            // SELECT ... INTO #t: the new table gets the result's SQL Server types.
            int end = ChainEnd(t, into + 1);
            string name = Tr(t.GetRange(into + 1, end - into - 1));
            var (columns, values) = Query(Tr(t.Take(into).Concat(t.Skip(end)).ToList()), true, casts);
            if (columns.Any(c => c.Name.Length == 0)) throw new SqlError("An object or column name is missing or empty. For SELECT INTO statements, verify each column has a name.", 1038);
            NonQuery((t[into + 1].Kind == K.Temp ? "CREATE TEMP TABLE " : "CREATE TABLE ") + name + " ("
                + string.Join(", ", columns.Select(c => Quote(c.Name) + " " + SqliteType(c.Type))) + ")");
            declared.Clear();
            using var insert = db.CreateCommand();
            insert.CommandText = "INSERT INTO " + name + " VALUES(" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            foreach (var row in values)
            {
                insert.Parameters.Clear();
                for (int i = 0; i < row.Length; i++) insert.Parameters.AddWithValue("@p" + i, row[i] ?? DBNull.Value);
                insert.ExecuteNonQuery();
            }
            rowcount = values.Count;
            Done(values.Count, false);
            return;
        }
        var (cols, rows) = Query(Tr(t), true, casts);
        reply?.Rows(cols, rows);
        Done(rows.Count, true);
    }

    /// <summary>
    /// The types of the select list's CAST(x AS type), CONVERT(type, x), 'text' and
    /// ISNULL(x, 'text') items, by position: SQLite keeps no type for an expression, and a result
    /// without rows (TOP 0, WHERE ID = '0', read for its columns) has no values to tell it by.
    /// Null when a * makes the positions unknown.
    /// </summary>
    static List<string> CastTypes(List<Tok> t, int k)
    {
        int end = k;
        while (end < t.Count && !(Depth(t, end) == 0 && (t[end].Is("FROM") || t[end].Is("INTO") || t[end].Is("WHERE") || t[end].Is("UNION") || t[end].Is("ORDER")))) end++;
        var types = new List<string>();
        foreach (var item in SplitTop(t, k, end))
        {
            if (item.Count == 0 || item[^1].IsOp("*")) return null;
            string type = null;
            if (item.Count > 1 && (item[0].Is("CAST") || item[0].Is("CONVERT")) && item[1].IsOp("(") && Match(item, 1) >= item.Count - 3)
            {
                var args = SplitTop(item, 2, Match(item, 1));
                int at = args[0].FindLastIndex(x => x.Is("AS"));
                type = item[0].Is("CONVERT") ? TypeText(args[0]) : at > 0 ? TypeText(args[0].GetRange(at + 1, args[0].Count - at - 1)) : null;
            }
            else if (item[0].Kind == K.Str && item.Count <= 3) type = "nvarchar(4000)";
            else if (item.Count > 1 && item[0].Is("ISNULL") && item[1].IsOp("(") && Match(item, 1) >= item.Count - 3)
            {
                var args = SplitTop(item, 2, Match(item, 1));
                if (args.Count == 2 && args[1].Count == 1 && args[1][0].Kind == K.Str) type = "nvarchar(4000)";
            }
            types.Add(type);
        }
        return types;
    }

    /// <summary>
    /// A SQL Server column type for SQLite, kept as declared so that it can be reported: decimal
    /// gets REAL affinity (SQLite's NUMERIC would store 5.0 as the integer 5, and 5/2 would be 2),
    /// datetime TEXT affinity (NUMERIC would make '20240201' a number), text columns compare
    /// case-insensitively as Chinese_PRC_CI_AS does.
    /// </summary>
    static string SqliteType(string type)
    {
        var (name, size, _) = Functions.ParseType(type);
        if (name is "decimal" or "numeric" or "money" or "smallmoney") return "REAL " + type;
        if (name is "datetime" or "smalldatetime" or "date" or "datetime2") return "TEXT " + type;
        string sqlite = size == -1 ? name : type;
        return name.Contains("char") || name.Contains("text") || name == "sysname" ? sqlite + " COLLATE NOCASE" : sqlite;
    }

    /// <summary>SELECT @a = x, @b = y FROM ...: the last row's values are assigned.</summary>
    void AssignSelect(List<Tok> t, int k)
    {
        int end = k;
        while (end < t.Count && !(Depth(t, end) == 0 && (t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("GROUP") || t[end].Is("ORDER") || t[end].Is("HAVING") || t[end].Is("UNION")))) end++;
        var items = SplitTop(t, k, end);
        var q = t.Take(k).ToList();
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].Count < 3 || items[i][0].Kind != K.Var || !items[i][1].IsOp("="))
                throw new SqlError("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 141);
            if (i > 0) q.Add(new Tok { Kind = K.Op, Text = "," });
            q.AddRange(items[i].Skip(2));
        }
        q.AddRange(t.Skip(end));
        var (_, rows) = Query(Tr(q), false);
        if (rows.Count > 0)
            for (int i = 0; i < items.Count; i++) Assign(items[i][0].Text, rows[^1][i]);
        rowcount = rows.Count;
    }

    void Insert(List<Tok> t)
    {
        if (!t[1].Is("INTO")) t.Insert(1, new Tok { Kind = K.Word, Text = "INTO" });
        int end = ChainEnd(t, 2);
        if (end < t.Count && t[end].IsOp("("))   // a column list may qualify its names: (a.cInvCode, ...)
            for (int x = Match(t, end) - 2; x > end; x--)
                if (t[x].IsName && t[x + 1].IsOp(".")) t.RemoveRange(x, 2);
        var parts = NameParts(t, 2, end);
        Dml(Tr(t));
        if (rowcount > 0 && t[2].Kind != K.Temp)
        {
            string schema = parts.Count >= 3 && parts[0] != null && !parts[0].Text.Equals(catalog, StringComparison.OrdinalIgnoreCase) ? Quote(Attach(parts[0].Text)) : "main";
            string table = parts[^1].Text;
            if (Scalar("SELECT col FROM " + schema + ".__identity WHERE tbl = " + Literal(table)) is string col)
                identity = Scalar("SELECT " + Quote(col) + " FROM " + schema + "." + Quote(table) + " WHERE rowid = last_insert_rowid()");
        }
    }

    void Dml(string sql)
    {
        long n = NonQuery(sql);
        rowcount = n;
        Done(n, false);
    }

    void Done(long count, bool select) => reply?.Done(count, select);

    /// <summary>
    /// UPDATE a SET x = ... FROM T a JOIN ... WHERE ...: SQLite's UPDATE ... FROM may not name the
    /// target again, so the FROM and WHERE go into a subquery that yields the target's rowid and
    /// the new values.
    /// </summary>
    string UpdateSql(List<Tok> t)
    {
        int set = FindTop(t, "SET", 1);
        if (set < 0) throw new SqlError("Incorrect syntax near 'UPDATE'.", 102);
        int from = FindTop(t, "FROM", set);
        int where = FindTop(t, "WHERE", from > 0 ? from : set);
        var target = t.GetRange(1, set - 1);
        var assigns = SplitTop(t, set + 1, from > 0 ? from : where > 0 ? where : t.Count)
            .Select(a => { int eq = a.FindIndex(x => x.IsOp("=")); return (col: a[eq - 1], val: a.GetRange(eq + 1, a.Count - eq - 1)); }).ToList();
        string whereSql = where > 0 ? " WHERE " + Tr(t.GetRange(where + 1, t.Count - where - 1)) : "";
        if (from < 0)
            return "UPDATE " + Tr(target) + " SET " + string.Join(", ", assigns.Select(a => Tr(new List<Tok> { a.col }) + " = " + Tr(a.val))) + whereSql;
        var fromToks = t.GetRange(from + 1, (where > 0 ? where : t.Count) - from - 1);
        var item = FindFromItem(fromToks, target[^1].Text);
        if (item.table == null)
            return "UPDATE " + Tr(target) + " SET " + string.Join(", ", assigns.Select(a => Tr(new List<Tok> { a.col }) + " = " + Tr(a.val))) + " FROM " + Tr(fromToks) + whereSql;
        return "UPDATE " + Tr(item.table) + " AS __u SET " + string.Join(", ", assigns.Select((a, i) => Tr(new List<Tok> { a.col }) + " = __s.c" + i))
            + " FROM (SELECT " + Tr(item.alias) + ".rowid AS __rid" + string.Concat(assigns.Select((a, i) => ", " + Tr(a.val) + " AS c" + i))
            + " FROM " + Tr(fromToks) + whereSql + ") AS __s WHERE __u.rowid = __s.__rid";
    }

    /// <summary>DELETE [FROM] T WHERE ... and DELETE a FROM T a JOIN ... WHERE ... (through the rowid).</summary>
    string DeleteSql(List<Tok> t)
    {
        int i = t[1].Is("FROM") ? 2 : 1;
        int end = ChainEnd(t, i);
        var target = t.GetRange(i, end - i);
        int where = FindTop(t, "WHERE", end);
        string whereSql = where > 0 ? " WHERE " + Tr(t.GetRange(where + 1, t.Count - where - 1)) : "";
        if (end >= t.Count || !t[end].Is("FROM"))
            return "DELETE FROM " + Tr(target) + whereSql;
        var fromToks = t.GetRange(end + 1, (where > 0 ? where : t.Count) - end - 1);
        var item = FindFromItem(fromToks, target[^1].Text);
        if (item.table == null) item = (target, new List<Tok> { target[^1] });
        return "DELETE FROM " + Tr(item.table) + " WHERE rowid IN (SELECT " + Tr(item.alias) + ".rowid FROM " + Tr(fromToks) + whereSql + ")";
    }

    /// <summary>The FROM item whose alias (or, without one, table name) is name: its table and alias tokens.</summary>
    static (List<Tok> table, List<Tok> alias) FindFromItem(List<Tok> f, string name)
    {
        var joins = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "ON", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "FULL", "CROSS", "WHERE", "WITH" };
        for (int i = 0; i < f.Count; i++)
        {
            bool itemStart = i == 0 || (Depth(f, i) == 0 && (f[i - 1].Is("JOIN") || f[i - 1].IsOp(",")));
            if (!itemStart || !f[i].IsName && !f[i].IsOp(".")) continue;
            int end = ChainEnd(f, i);
            var table = f.GetRange(i, end - i);
            int a = end < f.Count && f[end].Is("AS") ? end + 1 : end;
            var alias = a < f.Count && (f[a].Kind == K.Quoted || f[a].Kind == K.Word && !joins.Contains(f[a].Text)) ? f[a] : null;
            if (string.Equals((alias ?? table[^1]).Text, name, StringComparison.OrdinalIgnoreCase))
                return (table, new List<Tok> { alias ?? table[^1] });
        }
        return (null, null);
    }

    void Declare(List<Tok> t)
    {
        foreach (var item in SplitTop(t, 1, t.Count))
        {
            int j = item.Count > 1 && item[1].Is("AS") ? 2 : 1;
            if (item[0].Kind != K.Var || j >= item.Count) throw new SqlError("Incorrect syntax near 'DECLARE'.", 102);
            if (item[j].Is("TABLE") || item[j].Is("CURSOR")) throw Unsupported("DECLARE " + item[0].Text + " " + item[j].Text);
            int eq = item.FindIndex(x => x.IsOp("="));
            string type = TypeText(item.GetRange(j, (eq < 0 ? item.Count : eq) - j));
            object value = eq < 0 ? null : Functions.Convert(type, Eval(item.GetRange(eq + 1, item.Count - eq - 1)), null);
            vars[item[0].Text] = new Var { Type = type, Value = value };
        }
    }

    void Set(List<Tok> t)
    {
        if (t.Count < 2 || t[1].Kind != K.Var) return;   // SET NOCOUNT ON, SET XACT_ABORT ON, ...
        if (t.Count < 4 || !t[2].IsOp("=")) throw Unsupported("SET with " + (t.Count > 2 ? t[2].Text : "nothing"));
        Assign(t[1].Text, Eval(t.GetRange(3, t.Count - 3)));
        rowcount = 1;
    }

    void Assign(string name, object value)
    {
        if (!vars.TryGetValue(name, out var v)) throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
        v.Value = v.Type == null ? value : Functions.Convert(v.Type, value, null);
    }

    void Raiserror(List<Tok> t)
    {
        if (t.Count < 2 || !t[1].IsOp("(")) throw Unsupported("RAISERROR without parentheses");
        var args = SplitTop(t, 2, Match(t, 1));
        var vals = Row("SELECT " + string.Join(", ", args.Select(Tr)));
        int next = 3;
        string msg = Regex.Replace(Functions.ToText(vals[0]) ?? "", @"%%|%[-+ #0]*(\d+|\*)?(\.(\d+|\*))?(h|l|I64)?[diosuxX]", m =>
            m.Value == "%%" ? "%" : next < vals.Length ? Functions.ToText(vals[next++]) ?? "(null)" : "(null)");
        long severity = Functions.ToLong(vals[1]);
        if (severity >= 11)
            throw new SqlError(msg, 50000, (byte)Math.Min(severity, 25), (byte)Functions.ToLong(vals[2] ?? 1L));
    }

    void Exec(List<Tok> t)
    {
        int i = 1;
        string ret = null;
        if (i + 1 < t.Count && t[i].Kind == K.Var && t[i + 1].IsOp("=")) { ret = t[i].Text; i += 2; }
        if (t[i].IsOp("("))
        {
            string sql = Functions.ToText(Eval(t.GetRange(i + 1, Match(t, i) - i - 1)));
            var saved = vars;
            try { RunBatch(sql, null); } finally { vars = saved; }
            return;
        }
        int end = ChainEnd(t, i);
        var args = new List<(Arg arg, List<Tok> expr, string target)>();
        foreach (var a in SplitTop(t, end, t.Count))
        {
            var arg = new Arg();
            var expr = a;
            if (a.Count > 2 && a[0].Kind == K.Var && a[1].IsOp("=")) { arg.Name = a[0].Text; expr = a.GetRange(2, a.Count - 2); }
            if (expr.Count > 1 && (expr[^1].Is("OUTPUT") || expr[^1].Is("OUT"))) { arg.Output = true; expr = expr.GetRange(0, expr.Count - 1); }
            args.Add((arg, expr, arg.Output && expr.Count == 1 && expr[0].Kind == K.Var ? expr[0].Text : null));
        }
        if (args.Count > 0)
        {
            var vals = Row("SELECT " + string.Join(", ", args.Select(a => Tr(a.expr))));
            for (int k = 0; k < args.Count; k++) args[k].arg.Value = vals[k];
        }
        long status = CallProc(t[end - 1].Text, args.Select(a => a.arg).ToList());
        foreach (var a in args.Where(a => a.target != null)) Assign(a.target, a.arg.Result);
        if (ret != null) Assign(ret, status);
    }

    /// <summary>Runs a stored procedure (kept in the catalog's __procs table) with its own variables.</summary>
    public long CallProc(string name, List<Arg> args)
    {
        var last = Tokenize(name);
        name = last.Count > 0 ? last[^1].Text : name;
        if (Scalar("SELECT text FROM main.__procs WHERE name = " + Literal(name)) is not string text)
            throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
        var t = Tokenize(text);
        int k = t.FindIndex(x => x.Is("PROC") || x.Is("PROCEDURE")) + 1;
        int nameEnd = ChainEnd(t, k);
        int body = FindTop(t, "AS", nameEnd);
        int pe = FindTop(t, "WITH", nameEnd);
        var defs = t.GetRange(nameEnd, (pe > 0 && pe < body ? pe : body) - nameEnd);
        if (defs.Count > 0 && defs[0].IsOp("(")) defs = defs.GetRange(1, defs.Count - 2);
        var scope = NewScope();
        var outputs = new List<(Arg, string)>();
        int position = 0;
        foreach (var d in SplitTop(defs, 0, defs.Count))
        {
            int eq = d.FindIndex(x => x.IsOp("="));
            int typeEnd = eq > 0 ? eq : d.FindIndex(x => x.Is("OUTPUT") || x.Is("OUT") || x.Is("READONLY"));
            string type = TypeText(d.GetRange(1, (typeEnd > 0 ? typeEnd : d.Count) - 1).Where(x => !x.Is("AS")).ToList());
            var arg = args.FirstOrDefault(a => string.Equals(a.Name, d[0].Text, StringComparison.OrdinalIgnoreCase))
                ?? (position < args.Count && args[position].Name == null ? args[position] : null);
            position++;
            object value;
            if (arg != null) value = arg.Value;
            else if (eq > 0) value = Eval(d.GetRange(eq + 1, d.Count - eq - 1).TakeWhile(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList());
            else throw new SqlError("Procedure or function '" + name + "' expects parameter '" + d[0].Text + "', which was not supplied.", 201);
            scope[d[0].Text] = new Var { Type = type, Value = Functions.Convert(type, value, null) };
            if (arg != null && arg.Output) outputs.Add((arg, d[0].Text));
        }
        var saved = vars;
        vars = scope;
        long status = 0;
        try
        {
            int p = body + 1;
            while (true)
            {
                var s = Guard(text, () => ParseOne(t, ref p, text));
                if (s == null) break;
                Run(s);
            }
        }
        catch (ReturnSignal r) { status = r.Status; }
        finally { vars = saved; }
        foreach (var (arg, v) in outputs) arg.Result = scope[v].Value;
        return status;
    }

    void DefineProc(string sql, List<Tok> t, int k)
    {
        int end = ChainEnd(t, k);
        using var cmd = db.CreateCommand();
        cmd.CommandText = "INSERT OR REPLACE INTO main.__procs(name, text) VALUES(@n, @t)";
        cmd.Parameters.AddWithValue("@n", t[end - 1].Text);
        cmd.Parameters.AddWithValue("@t", sql);
        cmd.ExecuteNonQuery();
    }

    void Create(List<Tok> t)
    {
        declared.Clear();
        int i = 1;
        bool unique = false;
        while (t[i].Is("UNIQUE") || t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")) unique |= t[i++].Is("UNIQUE");
        if (t[i].Is("TABLE")) CreateTable(t, i + 1);
        else if (t[i].Is("INDEX"))
        {
            int on = FindTop(t, "ON", i);
            int open = ChainEnd(t, on + 1);
            var table = t.GetRange(on + 1, open - on - 1);
            NonQuery("CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + Quote(table[^1].Text + "_" + t[i + 1].Text) + " ON " + Tr(table)
                + " (" + Tr(t.GetRange(open + 1, Match(t, open) - open - 1)) + ")");
        }
        else if (t[i].Is("VIEW")) NonQuery("CREATE VIEW " + Tr(t.GetRange(i + 1, t.Count - i - 1)));
        else throw Unsupported("CREATE " + t[i].Text);
    }

    /// <summary>
    /// CREATE TABLE keeps the SQL Server types as declared (see SqliteType); IDENTITY becomes a
    /// trigger that numbers the rows (max + increment).
    /// </summary>
    void CreateTable(List<Tok> t, int nameAt)
    {
        int open = ChainEnd(t, nameAt);
        var name = t.GetRange(nameAt, open - nameAt);
        bool temp = name[0].Kind == K.Temp;
        var defs = new List<string>();
        string identityCol = null;
        var dateCols = new List<string>();
        long seed = 1, step = 1;
        foreach (var d in SplitTop(t, open + 1, Match(t, open)))
        {
            if (d[0].Kind == K.Word && (d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK")))
            {
                int cut = Enumerable.Range(1, d.Count - 1).FirstOrDefault(x => Depth(d, x) == 0 && (d[x].Is("WITH") || d[x].Is("ON")));
                defs.Add(Tr(d.Take(cut > 0 ? cut : d.Count).Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList()));
                continue;
            }
            int typeEnd = d.Count > 2 && d[2].IsOp("(") ? Match(d, 2) + 1 : 2;
            string type = TypeText(d.GetRange(1, typeEnd - 1));
            if (Functions.ParseType(type).name is "datetime" or "smalldatetime" or "date" or "datetime2") dateCols.Add(d[0].Text);
            var rest = new List<Tok>();
            bool identity = false;
            for (int x = typeEnd; x < d.Count; x++)
            {
                if (d[x].Is("IDENTITY"))
                {
                    identity = true;
                    if (x + 1 < d.Count && d[x + 1].IsOp("("))
                    {
                        var sp = SplitTop(d, x + 2, Match(d, x + 1));
                        seed = long.Parse(sp[0][0].Text);
                        step = sp.Count > 1 ? long.Parse(sp[1][0].Text) : 1;
                        x = Match(d, x + 1);
                    }
                }
                else if (d[x].Is("COLLATE")) x++;
                else if (d[x].Is("CLUSTERED") || d[x].Is("NONCLUSTERED") || d[x].Is("ROWGUIDCOL")) { }
                else if (d[x].Is("DEFAULT") && x + 2 < d.Count && d[x + 1].Kind == K.Word && d[x + 2].IsOp("("))
                {
                    int close = Match(d, x + 2);
                    rest.Add(d[x]);
                    rest.Add(new Tok { Kind = K.Op, Text = "(" });
                    rest.AddRange(d.GetRange(x + 1, close - x));
                    rest.Add(new Tok { Kind = K.Op, Text = ")" });
                    x = close;
                }
                else rest.Add(d[x]);
            }
            if (identity)
            {
                identityCol = d[0].Text;
                for (int x = 0; x + 1 < rest.Count; x++)
                    if (rest[x].Is("NOT") && rest[x + 1].Is("NULL")) rest.RemoveRange(x, 2);
            }
            defs.Add(Quote(d[0].Text) + " " + SqliteType(type) + (rest.Count > 0 ? " " + Tr(rest) : ""));
        }
        NonQuery("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Tr(name) + " (" + string.Join(", ", defs) + ")");
        if (temp) return;
        var parts = NameParts(t, nameAt, open);
        string schema = parts.Count >= 3 && parts[0] != null && !parts[0].Text.Equals(catalog, StringComparison.OrdinalIgnoreCase) ? Quote(Attach(parts[0].Text)) : "main";
        string table = parts[^1].Text;
        if (dateCols.Count > 0)
        {
            // Datetimes are stored in one text form, whatever form was written ('2024-01-31', a
            // parameter, CONVERT(...,23)), so that they compare as SQL Server's do.
            string normalize = " FOR EACH ROW BEGIN UPDATE " + Quote(table) + " SET "
                + string.Join(", ", dateCols.Select(c => Quote(c) + " = tsql_convert('datetime', " + Quote(c) + ")")) + " WHERE rowid = NEW.rowid; END";
            NonQuery("CREATE TRIGGER " + schema + "." + Quote(table + "__dates_insert") + " AFTER INSERT ON " + Quote(table) + normalize);
            NonQuery("CREATE TRIGGER " + schema + "." + Quote(table + "__dates_update") + " AFTER UPDATE OF " + string.Join(", ", dateCols.Select(Quote)) + " ON " + Quote(table) + normalize);
        }
        if (identityCol != null)
        {
            NonQuery("INSERT OR REPLACE INTO " + schema + ".__identity VALUES(" + Literal(table) + ", " + Literal(identityCol) + ")");
            NonQuery("CREATE TRIGGER " + schema + "." + Quote(table + "__identity") + " AFTER INSERT ON " + Quote(table) + " FOR EACH ROW WHEN NEW." + Quote(identityCol)
                + " IS NULL BEGIN UPDATE " + Quote(table) + " SET " + Quote(identityCol) + " = (SELECT ifnull(max(" + Quote(identityCol) + "), " + (seed - step) + ") + " + step
                + " FROM " + Quote(table) + ") WHERE rowid = NEW.rowid; END");
        }
    }

    void Drop(List<Tok> t)
    {
        declared.Clear();
        if (t[1].Is("PROC") || t[1].Is("PROCEDURE"))
            NonQuery("DELETE FROM main.__procs WHERE name = " + Literal(t[^1].Text));
        else if (t[1].Is("TABLE") || t[1].Is("VIEW"))
            NonQuery("DROP " + Tr(t.GetRange(1, t.Count - 1)));
        else throw Unsupported("DROP " + t[1].Text);
    }

    // ---- transactions ----

    public void Begin()
    {
        if (TranCount == 0)
        {
            NonQuery("BEGIN IMMEDIATE");
            reply?.Transaction(8);
        }
        TranCount++;
    }

    public void Commit()
    {
        if (TranCount == 0) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
        if (--TranCount > 0) return;
        NonQuery("COMMIT");
        reply?.Transaction(9);
    }

    public void Rollback()
    {
        if (TranCount == 0) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
        TranCount = 0;
        if (SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0) NonQuery("ROLLBACK");
        reply?.Transaction(10);
    }

    /// <summary>After an error: SQLite may have ended the transaction itself.</summary>
    public void CheckTransaction()
    {
        if (TranCount > 0 && SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) != 0) Rollback();
    }

    /// <summary>A pooled connection reused: roll back what is open, drop the temp tables.</summary>
    public void Reset()
    {
        if (TranCount > 0) { TranCount = 0; if (SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0) NonQuery("ROLLBACK"); }
        var (_, temps) = Query("SELECT name FROM temp.sqlite_master WHERE type = 'table'", false);
        foreach (var row in temps) NonQuery("DROP TABLE temp." + Quote((string)row[0]));
    }

    // ---- running SQLite ----

    SqliteCommand Command(string sql)
    {
        var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var v in vars) cmd.Parameters.AddWithValue(v.Key.ToLowerInvariant(), v.Value.Value ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@__rowcount", rowcount);
        cmd.Parameters.AddWithValue("@__identity", identity ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@__trancount", (long)TranCount);
        return cmd;
    }

    long NonQuery(string sql)
    {
        using var cmd = Command(sql);
        return cmd.ExecuteNonQuery();
    }

    object Scalar(string sql)
    {
        using var cmd = Command(sql);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    object[] Row(string sql)
    {
        var (_, rows) = Query(sql, false);
        return rows[0];
    }

    object Eval(List<Tok> expr) => Scalar("SELECT " + Tr(expr));

    bool Truth(List<Tok> cond) => Convert.ToInt64(Scalar("SELECT CASE WHEN " + Tr(Plus(cond)) + " THEN 1 ELSE 0 END")) == 1;

    (List<Column>, List<object[]>) Query(string sql, bool typed, List<string> casts = null)
    {
        using var cmd = Command(sql);
        using var r = cmd.ExecuteReader();
        var schema = typed ? r.GetSchemaTable() : null;
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        var cols = new List<Column>();
        for (int i = 0; typed && i < r.FieldCount; i++)
        {
            var s = schema.Rows[i];
            string type = null;
            bool expr = s["IsExpression"] is true;
            if (!expr && s["BaseTableName"] is string table && table.Length > 0)
                type = DeclaredType(s["BaseCatalogName"] as string ?? "main", table, s["BaseColumnName"] as string);
            if (expr && casts != null && casts.Count == r.FieldCount) type = casts[i];
            if (type == null || !Known.Contains(Functions.ParseType(type).name)) type = TypeOfValues(rows, i);
            cols.Add(new Column(expr && s["IsAliased"] is not true ? "" : r.GetName(i), type));
        }
        return (cols, rows);
    }

    static readonly HashSet<string> Known = new HashSet<string>
    {
        "int", "bigint", "smallint", "tinyint", "bit", "float", "real", "decimal", "numeric", "money", "smallmoney", "datetime",
        "smalldatetime", "date", "datetime2", "char", "varchar", "nchar", "nvarchar", "text", "ntext", "uniqueidentifier", "sysname"
    };

    string DeclaredType(string schema, string table, string column)
    {
        string key = schema + "." + table;
        if (!declared.TryGetValue(key, out var cols))
        {
            cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var (_, rows) = Query("PRAGMA " + Quote(schema) + ".table_info(" + Quote(table) + ")", false);
            foreach (var row in rows) cols[(string)row[1]] = Regex.Replace((string)row[2], @"^(REAL|TEXT) (?=(decimal|numeric|money|smallmoney|datetime|smalldatetime|date|datetime2)\b)", "", RegexOptions.IgnoreCase);
            declared[key] = cols;
        }
        return column != null && cols.TryGetValue(column, out var type) ? type : null;
    }

    /// <summary>
    /// An expression column's type, from its values: text is nvarchar, whole numbers int (bigint
    /// when too large), other numbers decimal (SQL Server's arithmetic on the ERP's decimal
    /// columns gives decimal) with the scale the values need.
    /// </summary>
    static string TypeOfValues(List<object[]> rows, int i)
    {
        bool text = false, real = false, big = false, dates = true;
        int scale = 0;
        foreach (var row in rows)
        {
            switch (row[i])
            {
                case string s: text = true; dates &= s.Length == 23 && Functions.TryDate(s, out _); break;
                case byte[]: text = true; dates = false; break;
                case double d:
                    real = true;
                    if (Math.Abs(d) < 1e20) scale = Math.Max(scale, (decimal.GetBits((decimal)d)[3] >> 16) & 0xFF);
                    break;
                case long l: big |= l < int.MinValue || l > int.MaxValue; break;
            }
        }
        return text ? (dates ? "datetime" : "nvarchar(4000)") : real ? "decimal(38," + Math.Min(scale, 10) + ")" : big ? "bigint" : "int";
    }

    string Attach(string name)
    {
        if (name.Equals(catalog, StringComparison.OrdinalIgnoreCase)) return "main";
        if (attached.TryGetValue(name, out var schema)) return schema;
        Catalogs.Ensure(name);
        using var cmd = db.CreateCommand();
        cmd.CommandText = "ATTACH DATABASE @f AS " + Quote(name);
        cmd.Parameters.AddWithValue("@f", Catalogs.FileOf(name));
        cmd.ExecuteNonQuery();
        attached[name] = name;
        return name;
    }

    // ---- translating expressions and names ----

    /// <summary>
    /// T-SQL's + is SQLite's + or ||, by the operands' types: each chain a + b - c is rewritten as
    /// tsql_add(a, b) - c, which decides at run time.
    /// </summary>
    static List<Tok> Plus(List<Tok> t)
    {
        var o = new List<Tok>();
        int i = 0;
        while (i < t.Count)
        {
            if (CanStart(t, i)) o.AddRange(Additive(t, ref i));
            else o.Add(t[i++]);
        }
        return o;
    }

    static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "AS", "ON", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "FULL", "CROSS",
        "GROUP", "BY", "ORDER", "HAVING", "UNION", "ALL", "DISTINCT", "TOP", "INTO", "VALUES", "SET", "UPDATE", "INSERT",
        "DELETE", "WHEN", "THEN", "ELSE", "END", "IS", "IN", "EXISTS", "BETWEEN", "LIKE", "ASC", "DESC", "IF", "BEGIN",
        "DECLARE", "EXEC", "EXECUTE", "RAISERROR", "WITH", "CREATE", "TABLE", "DROP", "PROCEDURE", "PROC", "RETURN",
        "OUTPUT", "OUT", "PRINT", "WHILE", "ESCAPE", "COLLATE", "OVER", "PARTITION", "PERCENT", "TRUNCATE", "CONSTRAINT",
        "PRIMARY", "KEY", "DEFAULT", "IDENTITY", "REFERENCES", "UNIQUE", "CHECK", "FOREIGN", "INDEX", "EXCEPT", "INTERSECT"
    };

    static bool CanStart(List<Tok> t, int i)
    {
        if (i >= t.Count) return false;
        var k = t[i];
        if (k.IsOp("-") || k.IsOp("+") || k.IsOp("~")) return CanStart(t, i + 1);
        return k.Kind is K.Num or K.Str or K.Var or K.Temp or K.Quoted || k.IsOp("(")
            || k.Kind == K.Word && (!Reserved.Contains(k.Text) || (k.Is("LEFT") || k.Is("RIGHT")) && i + 1 < t.Count && t[i + 1].IsOp("("));
    }

    static List<Tok> Additive(List<Tok> t, ref int i)
    {
        var acc = Term(t, ref i);
        while (i < t.Count && (t[i].IsOp("+") || t[i].IsOp("-")) && CanStart(t, i + 1))
        {
            bool add = t[i].IsOp("+");
            i++;
            var term = Term(t, ref i);
            var next = new List<Tok>();
            if (add) { next.Add(W("tsql_add")); next.Add(Op("(")); next.AddRange(acc); next.Add(Op(",")); next.AddRange(term); next.Add(Op(")")); }
            else { next.Add(Op("(")); next.AddRange(acc); next.Add(Op(")")); next.Add(Op("-")); next.AddRange(term); }
            acc = next;
        }
        return acc;
    }

    static List<Tok> Term(List<Tok> t, ref int i)
    {
        var o = Factor(t, ref i);
        while (i < t.Count && (t[i].IsOp("*") || t[i].IsOp("/") || t[i].IsOp("%")) && CanStart(t, i + 1))
        {
            o.Add(t[i++]);
            o.AddRange(Factor(t, ref i));
        }
        return o;
    }

    static List<Tok> Factor(List<Tok> t, ref int i)
    {
        var o = new List<Tok>();
        while (t[i].IsOp("-") || t[i].IsOp("+") || t[i].IsOp("~")) o.Add(t[i++]);
        if (t[i].Is("CASE"))
        {
            int end = i + 1;
            for (int depth = 1; depth > 0; end++)
            {
                if (end >= t.Count) throw new SqlError("Incorrect syntax: CASE without END.", 102);
                if (t[end].Is("CASE")) depth++;
                else if (t[end].Is("END")) depth--;
            }
            o.Add(t[i]);
            o.AddRange(Plus(t.GetRange(i + 1, end - i - 2)));
            o.Add(t[end - 1]);
            i = end;
            return o;
        }
        if (t[i].IsOp("("))
        {
            int close = Match(t, i);
            o.Add(t[i]);
            o.AddRange(Plus(t.GetRange(i + 1, close - i - 1)));
            o.Add(t[close]);
            i = close + 1;
            return o;
        }
        o.Add(t[i++]);
        while (i + 1 < t.Count && t[i].IsOp(".") && (t[i + 1].IsName || t[i + 1].IsOp(".") || t[i + 1].IsOp("*")))
        {
            o.Add(t[i++]);
            if (t[i].IsName || t[i].IsOp("*")) o.Add(t[i++]);
        }
        if (i < t.Count && o[^1].IsName && t[i].IsOp("(") && o[^1].Kind == K.Word)
        {
            int close = Match(t, i);
            o.Add(t[i]);
            o.AddRange(Plus(t.GetRange(i + 1, close - i - 1)));
            o.Add(t[close]);
            i = close + 1;
        }
        return o;
    }

    static Tok W(string s) => new Tok { Kind = K.Word, Text = s };
    static Tok Op(string s) => new Tok { Kind = K.Op, Text = s };

    static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READUNCOMMITTED",
        "READCOMMITTED", "NOWAIT", "SERIALIZABLE", "REPEATABLEREAD", "INDEX"
    };

    string Tr(List<Tok> t)
    {
        var sb = new StringBuilder();
        Tr(t, 0, t.Count, sb);
        return sb.ToString().Trim();
    }

    /// <summary>Writes tokens a..b as SQLite; a TOP n of this level's SELECT becomes LIMIT n at its end.</summary>
    void Tr(List<Tok> t, int a, int b, StringBuilder sb)
    {
        string limit = null;
        int i = a;
        while (i < b)
        {
            var k = t[i];
            if (k.IsOp("("))
            {
                int close = Match(t, i);
                if (i + 1 < b && t[i + 1].Kind == K.Word && Hints.Contains(t[i + 1].Text) && i > a && t[i - 1].IsName) { i = close + 1; continue; }
                sb.Append(" (");
                Tr(t, i + 1, close, sb);
                sb.Append(')');
                i = close + 1;
                continue;
            }
            if (k.Kind == K.Word)
            {
                string u = k.Text.ToUpperInvariant();
                bool call = i + 1 < b && t[i + 1].IsOp("(");
                if (u == "WITH" && call && i + 2 < b && Hints.Contains(t[i + 2].Text)) { i = Match(t, i + 1) + 1; continue; }
                if (u == "SELECT")
                {
                    sb.Append(" SELECT");
                    i++;
                    if (i < b && t[i].Is("DISTINCT")) { sb.Append(" DISTINCT"); i++; }
                    if (i < b && t[i].Is("TOP"))
                    {
                        if (t[i + 1].IsOp("(")) { int close = Match(t, i + 1); limit = Tr(t.GetRange(i + 2, close - i - 2)); i = close + 1; }
                        else { limit = Tr(t.GetRange(i + 1, 1)); i += 2; }
                        if (i < b && t[i].Is("PERCENT")) throw Unsupported("TOP ... PERCENT");
                    }
                    continue;
                }
                if (call && Call(u, t, i, sb)) { i = Match(t, i + 1) + 1; continue; }
                if (i + 1 < b && t[i + 1].IsOp(".")) { i = TrName(t, i, b, sb); continue; }
                sb.Append(' ').Append(k.Text);
                i++;
                continue;
            }
            if (k.Kind is K.Quoted or K.Temp || k.IsOp(".") && i + 1 < b && t[i + 1].IsName)
            {
                i = TrName(t, i, b, sb);
                continue;
            }
            if (k.Kind == K.Var)
            {
                sb.Append(' ').Append(k.Text.ToUpperInvariant() switch
                {
                    "@@ROWCOUNT" => "@__rowcount",
                    "@@IDENTITY" => "@__identity",
                    "@@TRANCOUNT" => "@__trancount",
                    "@@ERROR" => "0",
                    _ => k.Text.ToLowerInvariant()
                });
                i++;
                continue;
            }
            if (k.Kind == K.Str && i > a && t[i - 1].Kind == K.Op && t[i - 1].Text is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">="
                && Functions.SlashDate(k.Text.Substring(1, k.Text.Length - 2).Replace("''", "'")) is string date)
            {
                // A DateTime that the client formatted into the text ('03/15/2024 10:00:00')
                // compares as the date it is, in the stored date form.
                sb.Append(' ').Append(Literal(date));
                i++;
                continue;
            }
            sb.Append(' ').Append(k.Text);
            i++;
        }
        if (limit != null) sb.Append(" LIMIT ").Append(limit);
    }

    /// <summary>The T-SQL functions that SQLite spells otherwise; false leaves the call as it is.</summary>
    bool Call(string u, List<Tok> t, int i, StringBuilder sb)
    {
        int close = Match(t, i + 1);
        var args = SplitTop(t, i + 2, close);
        switch (u)
        {
            case "ISNULL": sb.Append(" ifnull(").Append(string.Join(", ", args.Select(Tr))).Append(')'); return true;
            case "LEFT": case "RIGHT": sb.Append(" tsql_").Append(u.ToLowerInvariant()).Append('(').Append(string.Join(", ", args.Select(Tr))).Append(')'); return true;
            case "CAST":
                int at = -1;
                for (int x = 0; x < args[0].Count; x++) if (args[0][x].Is("AS") && Depth(args[0], x) == 0) at = x;
                if (at < 0) throw new SqlError("Incorrect syntax near 'CAST'.", 102);
                sb.Append(" tsql_convert(").Append(Literal(TypeText(args[0].GetRange(at + 1, args[0].Count - at - 1)))).Append(", ")
                    .Append(Tr(args[0].GetRange(0, at))).Append(')');
                return true;
            case "CONVERT":
                sb.Append(" tsql_convert(").Append(Literal(TypeText(args[0]))).Append(", ").Append(string.Join(", ", args.Skip(1).Select(Tr))).Append(')');
                return true;
            case "DATEADD": case "DATEDIFF": case "DATEPART":
                sb.Append(' ').Append(u.ToLowerInvariant()).Append('(').Append(Literal(args[0][0].Text)).Append(", ").Append(string.Join(", ", args.Skip(1).Select(Tr))).Append(')');
                return true;
            case "SCOPE_IDENTITY": case "IDENT_CURRENT": sb.Append(" @__identity"); return true;
            default: return false;
        }
    }

    /// <summary>
    /// A dotted name: db..T and db.dbo.T reach the other catalog's file (attached under its
    /// name), dbo.T is T, [x] and #x are quoted.
    /// </summary>
    int TrName(List<Tok> t, int i, int b, StringBuilder sb)
    {
        int end = ChainEnd(t, i);
        if (end > b) end = b;
        var parts = NameParts(t, i, end);
        string Part(Tok p) => p == null ? "" : p.Kind == K.Word || p.IsOp("*") ? p.Text : Quote(p.Text);
        IEnumerable<Tok> rest = parts;
        string prefix = "";
        if (parts.Count >= 3 && (parts[1] == null || parts[1].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase)))
        {
            if (parts[0] != null && !parts[0].Text.Equals(catalog, StringComparison.OrdinalIgnoreCase)) prefix = Quote(Attach(parts[0].Text)) + ".";
            rest = parts.Skip(2);
        }
        else if (parts.Count >= 2 && parts[0] != null && parts[0].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase))
            rest = parts.Skip(1);
        sb.Append(' ').Append(prefix).Append(string.Join(".", rest.Select(Part)));
        return end;
    }

    /// <summary>The parts of a dotted name in t[i..end); null for the empty part of db..T.</summary>
    static List<Tok> NameParts(List<Tok> t, int i, int end)
    {
        var parts = new List<Tok>();
        if (t[i].IsOp(".")) parts.Add(null);
        else parts.Add(t[i++]);
        while (i < end && t[i].IsOp("."))
        {
            i++;
            if (i < end && (t[i].IsName || t[i].IsOp("*"))) parts.Add(t[i++]);
            else parts.Add(null);
        }
        return parts;
    }

    /// <summary>The end of the dotted name that starts at i.</summary>
    static int ChainEnd(List<Tok> t, int i)
    {
        if (i < t.Count && t[i].IsName) i++;
        while (i < t.Count && t[i].IsOp("."))
        {
            i++;
            if (i < t.Count && (t[i].IsName || t[i].IsOp("*"))) i++;
        }
        return i;
    }

    static int Match(List<Tok> t, int open)
    {
        for (int i = open, depth = 0; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")") && --depth == 0) return i;
        }
        throw new SqlError("Incorrect syntax: '(' without ')'.", 102);
    }

    static int Depth(List<Tok> t, int at)
    {
        int depth = 0;
        for (int i = 0; i < at; i++)
            depth += t[i].IsOp("(") ? 1 : t[i].IsOp(")") ? -1 : 0;
        return depth;
    }

    static int FindTop(List<Tok> t, string word, int from)
    {
        int depth = 0;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")")) depth--;
            else if (i >= from && depth == 0 && t[i].Is(word)) return i;
        }
        return -1;
    }

    static List<List<Tok>> SplitTop(List<Tok> t, int a, int b)
    {
        var list = new List<List<Tok>>();
        var cur = new List<Tok>();
        for (int i = a, depth = 0; i < b; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")")) depth--;
            if (depth == 0 && t[i].IsOp(",")) { list.Add(cur); cur = new List<Tok>(); }
            else cur.Add(t[i]);
        }
        if (cur.Count > 0 || list.Count > 0) list.Add(cur);
        return list;
    }

    static string TypeText(List<Tok> t)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < t.Count; i++)
        {
            if (i > 0 && t[i].IsName && t[i - 1].IsName) sb.Append(' ');
            sb.Append(t[i].Text);
        }
        return sb.ToString();
    }

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    static string Literal(string s) => "'" + s.Replace("'", "''") + "'";
}
