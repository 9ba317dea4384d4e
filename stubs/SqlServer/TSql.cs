// Stand-in for Microsoft SQL Server: the T-SQL batches that the suite sends. Control flow
// (IF/ELSE, BEGIN/END, WHILE, RETURN), variables (DECLARE, SET, SELECT @v = ...), USE,
// CREATE/DROP DATABASE, EXEC of the system procedures the suite calls, and functions made with
// CREATE FUNCTION run here; each query goes to SQLite as Translate.cs rewrites it. CREATE
// PROCEDURE is kept; nothing in the suite runs a procedure.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServer;

enum T { Word, Name, Var, Str, Num, Op }

/// <summary>A token: a bare word, a [bracketed] or "quoted" name, a @variable, a string, a number or an operator.</summary>
record struct Tok(T Kind, string Text, int Pos, int End)
{
    public bool Is(string word) => Kind == T.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Kind == T.Op && Text == op;
    public bool IsName => Kind is T.Word or T.Name;
}

abstract class Stmt { }
class Simple : Stmt { public List<Tok> T; public string Source; }
class Block : Stmt { public List<Stmt> Body; }
class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
class WhileStmt : Stmt { public List<Tok> Cond; public Stmt Body; }

class ReturnSignal : Exception { public object Value; }

partial class Session
{
    SqliteConnection db;
    public string Database;
    int transactionId;
    bool inTransaction;
    object lastIdentity;
    int quiet;

    #region lexer and parser
    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "insert", "update", "delete", "if", "while", "begin", "end", "else", "declare", "set", "use", "create",
        "drop", "grant", "exec", "execute", "return",
    };

    public static List<Tok> Lex(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                for (i++; i < s.Length; i++)
                {
                    if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i++; } else break; }
                    else sb.Append(s[i]);
                }
                i++;
                list.Add(new Tok(T.Name, sb.ToString(), start, i));
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                var sb = new StringBuilder();
                for (i = s.IndexOf('\'', i) + 1; i < s.Length; i++)
                {
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i++; } else break; }
                    else sb.Append(s[i]);
                }
                i++;
                list.Add(new Tok(T.Str, sb.ToString(), start, i));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    for (i += 2; i < s.Length && char.IsDigit(s[i]); i++) { }
                list.Add(new Tok(T.Num, s[start..i], start, i));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$'); i++) { }
                list.Add(new Tok(c == '@' ? T.Var : T.Word, s[start..i], start, i));
                continue;
            }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            string op = two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" ? two : c.ToString();
            i += op.Length;
            list.Add(new Tok(T.Op, op, start, i));
        }
        return list;
    }

    /// <summary>Splits a script at lines that hold only GO, as the client tools do.</summary>
    public static IEnumerable<string> SplitGo(string script) =>
        Regex.Split(script, @"^[ \t]*go[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0);

    static List<Stmt> ParseList(List<Tok> t, string src, ref int i, bool untilEnd)
    {
        var list = new List<Stmt>();
        while (i < t.Count)
        {
            if (t[i].IsOp(";")) { i++; continue; }
            if (untilEnd && t[i].Is("end")) { i++; return list; }
            list.Add(ParseStatement(t, src, ref i));
        }
        if (untilEnd)
            throw new SqlError(102, "Incorrect syntax near the end of the batch: END is missing.");
        return list;
    }

    static Stmt ParseStatement(List<Tok> t, string src, ref int i)
    {
        Tok k = t[i];
        if (k.Is("begin"))
        {
            i++;
            return new Block { Body = ParseList(t, src, ref i, true) };
        }
        if (k.Is("if") || k.Is("while"))
        {
            int s = ++i;
            SkipTo(t, ref i, null);
            var cond = t.GetRange(s, i - s);
            if (i >= t.Count)
                throw new SqlError(102, "Incorrect syntax near '" + k.Text + "'.");
            Stmt body = ParseStatement(t, src, ref i);
            if (k.Is("while"))
                return new WhileStmt { Cond = cond, Body = body };
            while (i < t.Count && t[i].IsOp(";")) i++;
            Stmt other = null;
            if (i < t.Count && t[i].Is("else"))
            {
                i++;
                other = ParseStatement(t, src, ref i);
            }
            return new IfStmt { Cond = cond, Then = body, Else = other };
        }
        if (k.Is("else") || k.Is("end"))
            throw new SqlError(156, "Incorrect syntax near the keyword '" + k.Text.ToUpperInvariant() + "'.");
        int start = i++;
        // SQL Server rejects CREATE VIEW, FUNCTION or PROCEDURE when it is not first in its batch
        // (error 111); here the statements before it run, and the object takes the rest of the
        // batch.
        if (k.Is("create") && i < t.Count && (t[i].Is("view") || t[i].Is("function") || t[i].Is("procedure") || t[i].Is("proc")))
            i = t.Count; // these take the rest of the batch
        else
            SkipTo(t, ref i, k);
        return new Simple { T = t.GetRange(start, i - start), Source = src[t[start].Pos..t[i - 1].End] };
    }

    /// <summary>Moves to the token that starts the next statement: a statement keyword outside
    /// parentheses and CASE, other than those that belong to the statement begun by first.</summary>
    static void SkipTo(List<Tok> t, ref int i, Tok? first)
    {
        int depth = 0, cases = 0;
        bool values = false, set = false;
        for (; i < t.Count; i++)
        {
            Tok x = t[i];
            if (x.IsOp("(")) { depth++; continue; }
            if (x.IsOp(")")) { depth--; continue; }
            if (depth > 0) continue;
            if (x.IsOp(";")) return;
            if (x.Is("case")) cases++;
            else if (x.Is("end") && cases > 0) { cases--; continue; }
            if (first is Tok f && f.Is("grant"))
            {
                if (x.Is("to")) { i += 2; return; }
                continue;
            }
            if (x.Kind != T.Word || !Starts.Contains(x.Text))
            {
                values |= x.Is("values");
                continue;
            }
            if (first is Tok g)
            {
                if (g.Is("update") && x.Is("set") && !set) { set = true; continue; }
                if (g.Is("insert") && x.Is("select") && !values) continue;
            }
            return;
        }
    }
    #endregion

    #region executing
    public void ExecuteBatch(string text, Dictionary<string, Variable> vars)
    {
        List<Tok> t = Lex(text);
        int i = 0;
        foreach (Stmt s in ParseList(t, text, ref i, false))
        {
            // A SqlError from any statement leaves this loop and ends the batch, while SQL Server
            // goes on to the next statement after many statement-level errors.
            try
            {
                Execute(s, vars);
            }
            catch (ReturnSignal)
            {
                break;
            }
        }
    }

    void Execute(Stmt s, Dictionary<string, Variable> vars)
    {
        switch (s)
        {
            case Block b:
                foreach (Stmt x in b.Body)
                    Execute(x, vars);
                break;
            case IfStmt c:
                if (Truth(c.Cond, vars)) Execute(c.Then, vars);
                else if (c.Else != null) Execute(c.Else, vars);
                break;
            case WhileStmt w:
                while (Truth(w.Cond, vars))
                    Execute(w.Body, vars);
                break;
            case Simple x:
                Statement(x, vars);
                break;
        }
    }

    void Statement(Simple s, Dictionary<string, Variable> vars)
    {
        List<Tok> t = s.T;
        string first = t[0].Text.ToLowerInvariant();
        switch (first)
        {
            case "select": Select(t, vars); break;
            case "insert": case "update": case "delete": Change(t, vars); break;
            case "declare": Declare(t, vars); break;
            case "set": Set(t, vars); break;
            case "use": Use(t[1].Text, true); break;
            case "create": Create(s); break;
            case "drop": DropObject(t); break;
            case "exec": case "execute": Exec(t); break;
            case "return":
                throw new ReturnSignal { Value = t.Count > 1 ? Eval(t.GetRange(1, t.Count - 1), vars) : null };
            // GRANT is accepted and does nothing, so no permission is ever kept.
            case "grant": break;
            // A statement led by any other word, such as the TRY of BEGIN TRY, ends here with
            // error 156, while SQL Server runs TRY...CATCH.
            default: throw new SqlError(156, "Incorrect syntax near the keyword '" + t[0].Text + "'.");
        }
    }

    void Declare(List<Tok> t, Dictionary<string, Variable> vars)
    {
        foreach (var part in Split(t, 1, t.Count))
        {
            int i = part.Start;
            string name = t[i++].Text;
            if (t[i].Is("as")) i++;
            int typeStart = i;
            i++;
            if (i < part.End && t[i].IsOp("(")) i = Close(t, i) + 1;
            var v = new Variable(SqlType.Parse(Text(t, typeStart, i)), null);
            vars[name] = v;
            if (i < part.End && t[i].IsOp("="))
                v.Set(Eval(t.GetRange(i + 1, part.End - i - 1), vars));
        }
    }

    void Set(List<Tok> t, Dictionary<string, Variable> vars)
    {
        if (t[1].Kind != T.Var)
            return; // SET QUOTED_IDENTIFIER and SET ANSI_NULLS change nothing here
        // The token after the variable is taken to be '=', and the lexer splits += into two
        // operators, so SQL Server's compound SET @v += 1 is not read as such here.
        Var(t[1].Text, vars).Set(Eval(t.GetRange(3, t.Count - 3), vars));
    }

    static Variable Var(string name, Dictionary<string, Variable> vars) =>
        vars.TryGetValue(name, out Variable v) ? v : throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");

    object Eval(List<Tok> expr, Dictionary<string, Variable> vars)
    {
        Query q = Run("SELECT " + Translate(expr, 0, expr.Count), vars);
        return q.Rows.Count > 0 ? q.Rows[0][0] : null;
    }

    bool Truth(List<Tok> cond, Dictionary<string, Variable> vars) =>
        Values.ToLong(Run("SELECT CASE WHEN " + Translate(cond, 0, cond.Count) + " THEN 1 ELSE 0 END", vars).Rows[0][0]) == 1;

    void Select(List<Tok> t, Dictionary<string, Variable> vars)
    {
        var items = SelectItems(t, out int itemsStart, out int itemsEnd);
        if (items.Count > 0 && t[items[0].Start].Kind == T.Var && items[0].End > items[0].Start + 1 && t[items[0].Start + 1].IsOp("="))
        {
            // SELECT @a = x, @b = y FROM ...: each row assigns, so the last one stays
            var q = new List<Tok>(t.GetRange(0, itemsStart));
            for (int n = 0; n < items.Count; n++)
            {
                if (n > 0) q.Add(new Tok(T.Op, ",", 0, 0));
                q.AddRange(t.GetRange(items[n].Start + 2, items[n].End - items[n].Start - 2));
            }
            q.AddRange(t.Skip(itemsEnd));
            Query r = Run(Translate(q, 0, q.Count), vars);
            foreach (object[] row in r.Rows)
                for (int n = 0; n < items.Count; n++)
                    Var(t[items[n].Start].Text, vars).Set(row[n]);
            if (quiet == 0) StatementDone(0xC1, r.Rows.Count);
            return;
        }
        Query result = Run(Translate(t, 0, t.Count), vars);
        if (quiet > 0)
            return;
        var set = new ResultSet { Rows = result.Rows };
        bool hinted = items.Count == result.Names.Length && !items.Any(p => Enumerable.Range(p.Start, p.End - p.Start).Any(k => t[k].IsOp("*") && (k == p.Start || t[k - 1].IsOp("."))));
        for (int c = 0; c < result.Names.Length; c++)
        {
            set.Names.Add(hinted ? ColumnName(t, items[c]) : result.Names[c]);
            set.Types.Add((hinted ? Hint(t, items[c], vars) : null) ?? ColumnType(result, c));
        }
        Result(set);
        StatementDone(0xC1, result.Rows.Count);
    }

    /// <summary>The select list: its items at depth 0, between SELECT [DISTINCT] [TOP n] and FROM.</summary>
    static List<(int Start, int End)> SelectItems(List<Tok> t, out int start, out int end)
    {
        start = 1;
        if (start < t.Count && (t[start].Is("distinct") || t[start].Is("all"))) start++;
        if (start < t.Count && t[start].Is("top")) start += t[start + 1].IsOp("(") ? Close(t, start + 1) - start + 1 : 2;
        end = start;
        int depth = 0;
        for (; end < t.Count; end++)
        {
            if (t[end].IsOp("(")) depth++;
            else if (t[end].IsOp(")")) depth--;
            else if (depth == 0 && (t[end].Is("from") || t[end].Is("where") || t[end].Is("order") || t[end].Is("group"))) break;
        }
        return Split(t, start, end);
    }

    /// <summary>The name a column gets: its alias, the column it names, or "" for an expression.</summary>
    static string ColumnName(List<Tok> t, (int Start, int End) item)
    {
        Tok last = t[item.End - 1];
        if (!last.IsName || last.Is("end")) return "";
        if (item.End - item.Start == 1) return last.Text;
        Tok before = t[item.End - 2];
        return before.Is("as") || before.IsOp(".") || IsAliasAfter(before) ? last.Text : "";
    }

    static bool IsAliasAfter(Tok before) => before.IsName && !Keywords.Contains(before.Text) || before.IsOp(")") || before.Kind is T.Str or T.Num or T.Var;

    void Change(List<Tok> t, Dictionary<string, Variable> vars)
    {
        Query q = Run(Translate(t, 0, t.Count), vars);
        if (t[0].Is("insert"))
        {
            int i = t[1].Is("into") ? 2 : 1;
            string table = NameChain(t, ref i).Last();
            if (IdentityType(table, null) != null)
                lastIdentity = q.LastRowid;
        }
        if (quiet == 0)
            StatementDone(t[0].Is("insert") ? 0xC3 : t[0].Is("update") ? 0xC5 : 0xC4, q.Changes);
    }

    /// <summary>USE: this session's queries go to another database's file from now on.</summary>
    public void Use(string name, bool tell)
    {
        string file = server.FileOf(name) ?? throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
        string old = Database;
        CloseDatabase();
        db = new SqliteConnection("Data Source=" + file + ";Mode=ReadWrite;Pooling=False");
        db.Open();
        Database = Path.GetFileNameWithoutExtension(file);
        raw.sqlite3_busy_timeout(db.Handle, 30000);
        RegisterFunctions();
        if (tell && quiet == 0)
            EnvChange(1, Database, old ?? "");
    }

    public void CloseDatabase()
    {
        if (inTransaction)
            Rollback();
        db?.Dispose();
        db = null;
    }

    void Reset(bool transaction)
    {
        if (inTransaction && transaction)
            Rollback();
        if (!string.Equals(Database, loginDatabase, StringComparison.OrdinalIgnoreCase))
            Use(loginDatabase, false);
        lastIdentity = null;
        Sized(0xE3, () => { B(18); B(0); B(0); });
    }

    void Begin()
    {
        Exec("BEGIN");
        inTransaction = true;
        transactionId++;
    }

    void Commit()
    {
        if (!inTransaction) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        inTransaction = false;
        Exec("COMMIT");
    }

    void Rollback()
    {
        if (!inTransaction) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        inTransaction = false;
        Exec("ROLLBACK");
    }

    void Create(Simple s)
    {
        List<Tok> t = s.T;
        int i = 1;
        if (t[i].Is("database"))
        {
            server.Create(t[2].Text);
            return;
        }
        if (t[i].Is("table"))
        {
            CreateTable(t);
            return;
        }
        if (t[i].Is("unique") || t[i].Is("clustered") || t[i].Is("nonclustered") || t[i].Is("index"))
        {
            var sql = new StringBuilder("CREATE ");
            // CLUSTERED and NONCLUSTERED are only passed over, and everything after the column
            // list, such as INCLUDE, WHERE or WITH, is dropped, so each index is a plain SQLite
            // one.
            for (; !t[i].Is("index"); i++)
                if (t[i].Is("unique")) sql.Append("UNIQUE ");
            i++;
            sql.Append("INDEX \"" + t[i++].Text + "\" ON ");
            i++;
            string table = NameChain(t, ref i).Last();
            int close = Close(t, i);
            sql.Append("\"" + table + "\"(" + Translate(t, i + 1, close) + ")");
            Exec(sql.ToString());
            return;
        }
        if (t[i].Is("view"))
        {
            i++;
            string name = NameChain(t, ref i).Last();
            Exec("CREATE VIEW \"" + name + "\" AS " + Translate(t, i + 1, t.Count));
            return;
        }
        // FUNCTION and PROCEDURE are kept as written; a function runs from there
        i++;
        string module = NameChain(t, ref i).Last();
        Exec("INSERT INTO tsql_modules(name, kind, text) VALUES('" + module.Replace("'", "''") + "', '" + t[1].Text.ToLowerInvariant() + "', '" + s.Source.Replace("'", "''") + "')");
        if (t[1].Is("function"))
            RegisterModule(module, s.Source);
    }

    void DropObject(List<Tok> t)
    {
        int i = 2;
        string name = NameChain(t, ref i).Last();
        switch (t[1].Text.ToLowerInvariant())
        {
            case "database":
                if (string.Equals(name, Database, StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
                server.Drop(name);
                break;
            case "table":
                Exec("DROP TABLE \"" + name + "\"");
                Exec("DELETE FROM tsql_identity WHERE tbl = '" + name.Replace("'", "''") + "'");
                break;
            default:
                // DROP VIEW, FUNCTION, PROCEDURE or INDEX ends here, though SQL Server carries
                // them out.
                throw new SqlError(156, "The stand-in does not drop a " + t[1].Text + ".");
        }
    }

    /// <summary>EXEC of the system procedures the suite calls.</summary>
    void Exec(List<Tok> t)
    {
        int i = 1;
        string name = NameChain(t, ref i).Last();
        switch (name.ToLowerInvariant())
        {
            case "sp_grantlogin": case "sp_grantdbaccess":
                return; // Windows logins and database users are not kept: every login may enter
            case "sp_databases":
            {
                var r = new ResultSet { Names = { "DATABASE_NAME", "DATABASE_SIZE", "REMARKS" }, Types = { new SqlType("sysname", 128), SqlType.Int, new SqlType("varchar", 254) } };
                foreach (string d in server.Names())
                    r.Rows.Add(new object[] { d, new FileInfo(server.FileOf(d)).Length / 1024, null });
                Result(r);
                StatementDone(0xC1, r.Rows.Count);
                return;
            }
            case "sp_helpfile":
            {
                var r = new ResultSet { Names = { "name", "fileid", "filename", "filegroup", "size", "maxsize", "growth", "usage" } };
                r.Types.AddRange(new[] { new SqlType("sysname", 128), new SqlType("smallint"), new SqlType("nchar", 260), new SqlType("sysname", 128),
                    new SqlType("nvarchar", 18), new SqlType("nvarchar", 18), new SqlType("nvarchar", 18), new SqlType("varchar", 9) });
                string file = server.FileOf(Database);
                // A single data-file row with fixed maxsize and growth is returned; SQL Server's
                // sp_helpfile also lists the log file and reports each file's real settings.
                r.Rows.Add(new object[] { Database, 1L, file, "PRIMARY", new FileInfo(file).Length / 1024 + " KB", "Unlimited", "10%", "data only" });
                Result(r);
                StatementDone(0xC1, r.Rows.Count);
                return;
            }
        }
        // EXEC of a procedure made with CREATE PROCEDURE also ends here, because this method never
        // reads tsql_modules.
        throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
    }

    /// <summary>Registers a function made with CREATE FUNCTION as a SQLite function that runs its body.</summary>
    void RegisterModule(string name, string text)
    {
        List<Tok> t = Lex(text);
        int i = 2;
        NameChain(t, ref i);
        int close = Close(t, i);
        var pars = new List<(string, SqlType)>();
        foreach (var (s, e) in Split(t, i + 1, close))
        {
            int k = s + 1;
            if (t[k].Is("as")) k++;
            pars.Add((t[s].Text, SqlType.Parse(Text(t, k, e))));
        }
        int body = close + 2; // RETURNS
        int typeStart = body;
        while (!t[body].Is("as")) body++;
        SqlType returns = SqlType.Parse(Text(t, typeStart, body));
        body++;
        Stmt statement = ParseStatement(t, text, ref body);
        moduleTypes[name] = returns;
        db.CreateFunction(name, (object[] args) =>
        {
            var local = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            for (int n = 0; n < pars.Count; n++)
                local[pars[n].Item1] = new Variable(pars[n].Item2, n < args.Length ? args[n] : null);
            quiet++;
            try
            {
                Execute(statement, local);
                // A body that finishes without RETURN yields null here; SQL Server refuses such a
                // scalar function at CREATE time.
                return null;
            }
            catch (ReturnSignal r)
            {
                return new Variable(returns, r.Value).Value;
            }
            finally
            {
                quiet--;
            }
        });
    }
    #endregion

    #region helpers
    /// <summary>Index of the ')' that closes the '(' at open.</summary>
    static int Close(List<Tok> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")") && --depth == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: a parenthesis is not closed.");
    }

    /// <summary>Ranges between the commas at depth 0 in [from, to).</summary>
    static List<(int Start, int End)> Split(List<Tok> t, int from, int to)
    {
        var parts = new List<(int, int)>();
        int depth = 0, start = from;
        for (int i = from; i < to; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")")) depth--;
            else if (depth == 0 && t[i].IsOp(","))
            {
                if (i > start) parts.Add((start, i));
                start = i + 1;
            }
        }
        if (to > start) parts.Add((start, to));
        return parts;
    }

    static string Text(List<Tok> t, int from, int to) => string.Concat(t.Skip(from).Take(to - from).Select(x => x.Text));

    /// <summary>Reads a dotted name (db.dbo.table, [dbo].[x], db..table) from i; dbo and empty parts are left out.</summary>
    static List<string> NameChain(List<Tok> t, ref int i)
    {
        var parts = new List<string>();
        while (i < t.Count)
        {
            if (t[i].IsName) parts.Add(t[i++].Text);
            if (i < t.Count && t[i].IsOp(".") && i + 1 < t.Count && !t[i + 1].IsOp("*")) { i++; continue; }
            break;
        }
        parts.RemoveAll(p => p.Equals("dbo", StringComparison.OrdinalIgnoreCase));
        if (parts.Count == 0)
            throw new SqlError(102, "Incorrect syntax: a name is missing.");
        return parts;
    }

    static Dictionary<string, SqlType> ParseDeclarations(string text)
    {
        var vars = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
        if (text == null) return vars;
        List<Tok> t = Lex(text);
        foreach (var (s, e) in Split(t, 0, t.Count))
        {
            int k = s + 1, end = e;
            if (t[end - 1].Is("output") || t[end - 1].Is("out")) end--;
            vars[t[s].Text] = SqlType.Parse(Text(t, k, end));
        }
        return vars;
    }
    #endregion
}
