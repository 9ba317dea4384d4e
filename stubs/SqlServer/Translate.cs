// Stand-in for Microsoft SQL Server: turns the T-SQL of one statement into SQLite's dialect
// ([names], dbo., N'...', TOP n, WITH (NOLOCK), string +, CAST/CONVERT, ISNULL, SUBSTRING,
// sysfiles and sysobjects), translates CREATE TABLE (IDENTITY, computed columns, keys), runs the
// result on the database's SQLite file and gives each result column its T-SQL type.
using System.Text;
using SQLitePCL;

namespace SqlServer;

/// <summary>What one SQLite statement gave: columns with their declared types and origins, rows, changes.</summary>
class Query
{
    public string[] Names, Declared, Tables, Origins;
    public List<object[]> Rows = new();
    public int Changes;
    public long LastRowid;
}

partial class Session
{
    readonly Dictionary<string, SqlType> moduleTypes = new(StringComparer.OrdinalIgnoreCase);

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "from", "where", "and", "or", "not", "in", "is", "like", "between", "as", "on", "then", "else", "when",
        "case", "end", "join", "inner", "left", "right", "outer", "full", "cross", "group", "order", "by", "having", "union",
        "all", "distinct", "into", "values", "set", "exists", "asc", "desc", "escape", "update", "insert", "delete",
    };

    record struct Unit(string Sql, bool Operand);

    #region translation
    /// <summary>SQLite text for the tokens [from, to) of one statement or expression.</summary>
    string Translate(List<Tok> t, int from, int to)
    {
        var u = new List<Unit>();
        string limit = null;
        for (int i = from; i < to; i++)
        {
            Tok k = t[i];
            if (k.IsOp("("))
            {
                int close = Close(t, i);
                u.Add(new Unit("(" + Translate(t, i + 1, close) + ")", true));
                i = close;
            }
            else if (k.Is("top") && u.Count > 0 && (u[^1].Sql.Equals("select", StringComparison.OrdinalIgnoreCase) || u[^1].Sql.Equals("distinct", StringComparison.OrdinalIgnoreCase)))
            {
                if (t[i + 1].IsOp("(")) { int close = Close(t, i + 1); limit = Translate(t, i + 2, close); i = close; }
                else limit = t[++i].Text;
            }
            else if (k.Is("with") && i + 2 < to && t[i + 1].IsOp("(") && t[i + 2].Is("nolock"))
                i = Close(t, i + 1);
            else if (k.IsName && !Keywords.Contains(k.Text) || k.Kind == T.Name)
            {
                int start = i;
                List<string> chain = NameChain(t, ref i);
                string last = chain[^1].ToLowerInvariant();
                if (i < to && t[i].IsOp("(") && t[i - 1].Kind == T.Word)
                {
                    int close = Close(t, i);
                    u.Add(new Unit(Function(chain[^1], t, i + 1, close), true));
                    i = close;
                    continue;
                }
                i--;
                if (last is "sysfiles" or "sysobjects")
                    u.Add(new Unit(SystemTable(last, chain.Count > 1 ? chain[0] : Database), true));
                else if (chain.Count == 1 && k.Kind == T.Word && i == start)
                    u.Add(new Unit(chain[0], true));
                else
                {
                    string sql = string.Join(".", chain.Select(Quote));
                    if (i + 2 < to && t[i + 1].IsOp(".") && t[i + 2].IsOp("*")) { sql += ".*"; i += 2; }
                    u.Add(new Unit(sql, true));
                }
            }
            else if (k.Kind == T.Word)
                u.Add(new Unit(k.Text, false));
            else if (k.Kind == T.Var)
                u.Add(new Unit(VarSql(k.Text), true));
            else if (k.Kind == T.Str)
                u.Add(new Unit("'" + k.Text.Replace("'", "''") + "'", true));
            else
                u.Add(new Unit(k.Text, k.Kind == T.Num));
        }
        Plus(u);
        string s = string.Join(" ", u.Select(x => x.Sql));
        return limit == null ? s : s + " LIMIT " + limit;
    }

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    static string VarSql(string name) => name.Equals("@@identity", StringComparison.OrdinalIgnoreCase) ? "scope_identity()" : name.ToLowerInvariant();

    /// <summary>T-SQL's + joins strings: a + b becomes tsql_add(a, b), with * / % binding tighter.</summary>
    static void Plus(List<Unit> u)
    {
        static bool Mul(Unit x) => !x.Operand && x.Sql is "*" or "/" or "%";
        for (int i = 1; i < u.Count - 1; i++)
        {
            if (u[i].Operand || u[i].Sql != "+" || !u[i - 1].Operand)
                continue;
            int l = i - 1;
            while (l >= 2 && Mul(u[l - 1]) && u[l - 2].Operand) l -= 2;
            int r = i + 1;
            if (!u[r].Operand && u[r].Sql == "-" && r + 1 < u.Count) r++;
            if (!u[r].Operand) continue;
            while (r + 2 < u.Count && Mul(u[r + 1]) && u[r + 2].Operand) r += 2;
            // a joined string compares without case, as SQL Server's default collation does
            string sql = "(tsql_add(" + string.Join(" ", u.Skip(l).Take(i - l).Select(x => x.Sql)) + ", " + string.Join(" ", u.Skip(i + 1).Take(r - i).Select(x => x.Sql)) + ") COLLATE NOCASE)";
            u.RemoveRange(l, r - l + 1);
            u.Insert(l, new Unit(sql, true));
            i = l;
        }
    }

    string Function(string name, List<Tok> t, int from, int to)
    {
        var args = Split(t, from, to);
        string Arg(int n) => Translate(t, args[n].Start, args[n].End);
        switch (name.ToLowerInvariant())
        {
            case "cast":
            {
                int a = from;
                while (!t[a].Is("as")) a++;
                return Cast(Translate(t, from, a), SqlType.Parse(Text(t, a + 1, to)));
            }
            case "convert":
                return Cast(Arg(1), SqlType.Parse(Text(t, args[0].Start, args[0].End)));
            case "isnull":
                // ifnull returns the second argument's value unchanged. SQL Server's ISNULL
                // converts the result to the first argument's type and can truncate it.
                return "ifnull(" + Arg(0) + ", " + Arg(1) + ")";
            case "substring":
                return "substr(" + Translate(t, from, to) + ")";
            default:
                return name + "(" + Translate(t, from, to) + ")";
        }
    }

    /// <summary>
    /// Only bit, the integer types and text types are converted. Any other target, such as datetime
    /// or decimal, passes the value through unchanged, whereas SQL Server converts it or raises a
    /// conversion error.
    /// </summary>
    static string Cast(string sql, SqlType type) => type.Name switch
    {
        "bit" => "tsql_bit(" + sql + ")",
        "bigint" or "int" or "smallint" or "tinyint" => "CAST(" + sql + " AS INTEGER)",
        _ when type.IsText => type.Length > 0 ? "substr(CAST(" + sql + " AS TEXT), 1, " + type.Length + ")" : "CAST(" + sql + " AS TEXT)",
        _ => sql,
    };

    /// <summary>sysfiles (a database's files) and sysobjects (its tables and views) as subqueries.</summary>
    string SystemTable(string name, string database)
    {
        if (name == "sysobjects")
            return "(SELECT rowid AS id, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, 1 AS uid, 0 AS parent_obj " +
                "FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE 'tsql%') sysobjects";
        string file = server.FileOf(database) ?? throw new SqlError(911, "Database '" + database + "' does not exist.");
        string db = Path.GetFileNameWithoutExtension(file);
        // Always one data row with fixed maxsize, growth and status values. SQL Server's sysfiles
        // has a row for each file of the database, including its log.
        return "(SELECT 1 AS fileid, 1 AS groupid, " + new FileInfo(file).Length / 8192 + " AS size, -1 AS maxsize, 10 AS growth, 2 AS status, 0 AS perf, '" +
            db.Replace("'", "''") + "' AS name, '" + file.Replace("'", "''") + "' AS filename) sysfiles";
    }
    #endregion

    #region CREATE TABLE
    /// <summary>CREATE TABLE: an IDENTITY column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT
    /// (another primary key then becomes UNIQUE), a computed column a VIRTUAL generated one, text
    /// columns compare without case; the T-SQL type of identity columns is kept in tsql_identity.</summary>
    void CreateTable(List<Tok> t)
    {
        int i = 2;
        string table = NameChain(t, ref i).Last();
        int close = Close(t, i);
        var columns = new List<string>();
        var types = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
        var constraints = new List<string>();
        List<string> primary = null;
        string identity = null;
        foreach (var (s, e) in Split(t, i + 1, close))
        {
            int k = s;
            if (t[k].Is("constraint")) k += 2;
            if (t[k].Is("primary") || t[k].Is("unique"))
            {
                bool pk = t[k].Is("primary");
                while (!t[k].IsOp("(")) k++;
                var names = Split(t, k + 1, Close(t, k)).Select(p => t[p.Start].Text).ToList();
                if (pk) primary = names; else constraints.Add("UNIQUE (" + string.Join(", ", names.Select(Quote)) + ")");
                continue;
            }
            // FOREIGN KEY and CHECK constraints are dropped here, so this table never enforces
            // them, unlike SQL Server.
            if (t[k].Is("foreign") || t[k].Is("check"))
                continue;
            string name = t[k++].Text;
            if (t[k].Is("as"))
            {
                int end = e;
                if (t[end - 1].Is("persisted")) end--;
                SqlType computed = ComputedType(t, k + 1, end, types);
                types[name] = computed;
                columns.Add(Quote(name) + " " + computed + " AS (" + Translate(t, k + 1, end) + ") VIRTUAL");
                continue;
            }
            int typeStart = k++;
            if (k < e && t[k].IsOp("(")) k = Close(t, k) + 1;
            SqlType type = SqlType.Parse(Text(t, typeStart, k));
            types[name] = type;
            var column = new StringBuilder(Quote(name) + " " + type);
            bool isIdentity = false;
            for (; k < e; k++)
            {
                if (t[k].Is("identity"))
                {
                    isIdentity = true;
                    // The seed and increment of IDENTITY(seed, increment) are skipped, so
                    // numbering follows SQLite's AUTOINCREMENT from 1 by 1. SQL Server honours
                    // both values.
                    if (k + 1 < e && t[k + 1].IsOp("(")) k = Close(t, k + 1);
                }
                else if (t[k].Is("not") && t[k + 1].Is("null")) { column.Append(" NOT NULL"); k++; }
                else if (t[k].Is("primary")) { primary = new List<string> { name }; k++; }
                else if (t[k].Is("unique")) column.Append(" UNIQUE");
                else if (t[k].Is("default"))
                {
                    int d = ++k;
                    if (t[k].IsOp("(")) k = Close(t, k);
                    else if (t[k].IsOp("-")) k++;
                    column.Append(" DEFAULT (" + Translate(t, d, k + 1) + ")");
                }
                else if (t[k].Is("constraint") || t[k].Is("collate")) k++;
            }
            if (isIdentity)
            {
                identity = name;
                columns.Add(Quote(name) + " INTEGER PRIMARY KEY AUTOINCREMENT");
            }
            else
                columns.Add(column + (type.IsText ? " COLLATE NOCASE" : ""));
        }
        if (primary != null && !(identity != null && primary.Count == 1 && primary[0].Equals(identity, StringComparison.OrdinalIgnoreCase)))
            constraints.Add((identity != null ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", primary.Select(Quote)) + ")");
        Exec("CREATE TABLE " + Quote(table) + " (" + string.Join(", ", columns.Concat(constraints)) + ")");
        if (identity != null)
            Exec("INSERT INTO tsql_identity(tbl, col, type) VALUES('" + table.Replace("'", "''") + "', '" + identity.Replace("'", "''") + "', '" + types[identity] + "')");
    }

    /// <summary>The type of a computed column: CONVERT's or CAST's, a named column's, or int for LEN.</summary>
    static SqlType ComputedType(List<Tok> t, int from, int to, Dictionary<string, SqlType> types)
    {
        while (t[from].IsOp("(") && Close(t, from) == to - 1) { from++; to--; }
        if (to - from == 1 && types.TryGetValue(t[from].Text, out SqlType named)) return named;
        if (t[from].Is("convert")) return SqlType.Parse(Text(t, from + 2, Split(t, from + 2, Close(t, from + 1))[0].End));
        if (t[from].Is("cast")) { int a = from; while (!t[a].Is("as")) a++; return SqlType.Parse(Text(t, a + 1, Close(t, from + 1))); }
        if (t[from].Is("len") || t[from].Is("datalength")) return SqlType.Int;
        return SqlType.NVarChar;
    }
    #endregion

    #region SQLite
    /// <summary>Runs one SQLite statement with the variables it names bound.</summary>
    Query Run(string sql, Dictionary<string, Variable> vars)
    {
        sqlite3 h = db.Handle;
        if (raw.sqlite3_prepare_v2(h, sql, out sqlite3_stmt st) != raw.SQLITE_OK)
            throw SqliteError(raw.sqlite3_errmsg(h).utf8_to_string());
        try
        {
            for (int p = 1; p <= raw.sqlite3_bind_parameter_count(st); p++)
            {
                string name = raw.sqlite3_bind_parameter_name(st, p).utf8_to_string();
                object v = Var(name, vars).Value;
                int rc = v switch
                {
                    null => raw.sqlite3_bind_null(st, p),
                    long l => raw.sqlite3_bind_int64(st, p, l),
                    double d => raw.sqlite3_bind_double(st, p, d),
                    _ => raw.sqlite3_bind_text(st, p, Values.ToText(v)),
                };
            }
            int n = raw.sqlite3_column_count(st);
            var q = new Query { Names = new string[n], Declared = new string[n], Tables = new string[n], Origins = new string[n] };
            for (int c = 0; c < n; c++)
            {
                q.Names[c] = raw.sqlite3_column_name(st, c).utf8_to_string();
                q.Declared[c] = raw.sqlite3_column_decltype(st, c).utf8_to_string();
                q.Tables[c] = raw.sqlite3_column_table_name(st, c).utf8_to_string();
                q.Origins[c] = raw.sqlite3_column_origin_name(st, c).utf8_to_string();
            }
            int step;
            while ((step = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int c = 0; c < n; c++)
                    row[c] = raw.sqlite3_column_type(st, c) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, c),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, c),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, c).utf8_to_string(),
                        _ => null,
                    };
                q.Rows.Add(row);
            }
            if (step != raw.SQLITE_DONE)
                throw SqliteError(raw.sqlite3_errmsg(h).utf8_to_string());
            q.Changes = raw.sqlite3_changes(h);
            q.LastRowid = raw.sqlite3_last_insert_rowid(h);
            return q;
        }
        finally
        {
            raw.sqlite3_finalize(st);
        }
    }

    void Exec(string sql) => Run(sql, new());

    /// <summary>SQLite's errors in the words and numbers SQL Server uses for them.</summary>
    static SqlError SqliteError(string message)
    {
        string Tail(string prefix) => message[prefix.Length..].Trim();
        if (message.StartsWith("no such table:")) return new SqlError(208, "Invalid object name '" + Tail("no such table:") + "'.");
        if (message.StartsWith("no such column:")) return new SqlError(207, "Invalid column name '" + Tail("no such column:") + "'.");
        if (message.StartsWith("no such function:")) return new SqlError(195, "'" + Tail("no such function:") + "' is not a recognized built-in function name.");
        if (message.StartsWith("UNIQUE constraint failed:")) return new SqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key (" + Tail("UNIQUE constraint failed:") + ").");
        if (message.StartsWith("NOT NULL constraint failed:")) return new SqlError(515, "Cannot insert the value NULL into column '" + Tail("NOT NULL constraint failed:") + "'; column does not allow nulls.");
        if (message.StartsWith("table") && message.EndsWith("already exists")) return new SqlError(2714, "There is already an object named '" + message[6..^15].Trim('"', ' ') + "' in the database.");
        return new SqlError(50000, message);
    }

    static string SqliteMessage(Microsoft.Data.Sqlite.SqliteException e) => SqliteError(e.Message.Replace("SQLite Error " + e.SqliteErrorCode + ": ", "").Trim('\'', '.')).Message;

    object Scalar(string sql, params object[] args)
    {
        var vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        for (int n = 0; n < args.Length; n++) vars["@a" + n] = new Variable(null, args[n]);
        Query q = Run(sql, vars);
        return q.Rows.Count > 0 ? q.Rows[0][0] : null;
    }

    /// <summary>The built-in functions that SQLite lacks or names otherwise, and this database's
    /// functions made with CREATE FUNCTION.</summary>
    void RegisterFunctions()
    {
        // getdate() gives text in Values.DateFormat, where SQL Server returns a datetime value.
        db.CreateFunction("getdate", () => DateTime.Now.ToString(Values.DateFormat, Values.Invariant));
        db.CreateFunction("scope_identity", () => lastIdentity);
        // Before a table's first insert, sqlite_sequence has no row for it, so this gives null.
        // SQL Server's IDENT_CURRENT gives the identity seed in that case.
        db.CreateFunction("ident_current", (string table) => Scalar("SELECT seq FROM sqlite_sequence WHERE name = @a0 COLLATE NOCASE", table));
        db.CreateFunction("object_id", (string name) =>
        {
            int i = 0;
            string last = NameChain(Lex(name), ref i).Last();
            return Scalar("SELECT rowid FROM sqlite_master WHERE type IN ('table', 'view') AND name = @a0 COLLATE NOCASE", last);
        });
        // An unknown property name gives 0 here, where SQL Server's OBJECTPROPERTY gives NULL.
        db.CreateFunction("objectproperty", (object id, string property) =>
        {
            string type = (string)Scalar("SELECT type FROM sqlite_master WHERE rowid = @a0", id);
            return type == null ? null : (object)(property.ToLowerInvariant() switch
            {
                "isusertable" => type == "table" ? 1L : 0L,
                "isview" => type == "view" ? 1L : 0L,
                _ => 0L,
            });
        });
        // A string plus a number is joined as text here. SQL Server instead converts the string to
        // the number's type, so '1' + 1 gives 2 and 'a' + 1 fails.
        db.CreateFunction("tsql_add", (object a, object b) =>
            a == null || b == null ? null : a is string || b is string ? Values.ToText(a) + Values.ToText(b)
            : a is double || b is double ? Convert.ToDouble(a) + Convert.ToDouble(b) : (object)((long)a + (long)b), isDeterministic: true);
        db.CreateFunction("tsql_bit", (object a) => a == null ? null : (object)(a is string s && bool.TryParse(s, out bool b) ? (b ? 1L : 0L) : Convert.ToDouble(a, Values.Invariant) != 0 ? 1L : 0L), isDeterministic: true);
        db.CreateFunction("len", (object a) => a == null ? null : (object)(long)Values.ToText(a).TrimEnd(' ').Length, isDeterministic: true);
        // DATALENGTH here gives a string's character count and 8 for any other value. SQL Server
        // counts bytes, so an nvarchar character is 2 and an int is 4.
        db.CreateFunction("datalength", (object a) => a switch { null => null, string s => (long)s.Length, _ => (object)8L }, isDeterministic: true);
        db.CreateFunction("charindex", (object[] a) =>
        {
            if (a[0] == null || a[1] == null) return null;
            int start = a.Length > 2 && a[2] != null ? Math.Max((int)Values.ToLong(a[2]) - 1, 0) : 0;
            string within = Values.ToText(a[1]);
            return start > within.Length ? 0L : (object)(long)(within.IndexOf(Values.ToText(a[0]), start, StringComparison.OrdinalIgnoreCase) + 1);
        }, isDeterministic: true);
        db.CreateFunction("str", (object[] a) =>
        {
            if (a[0] == null) return null;
            int length = a.Length > 1 ? (int)Values.ToLong(a[1]) : 10, decimals = a.Length > 2 ? (int)Values.ToLong(a[2]) : 0;
            string s = Math.Round(Convert.ToDouble(a[0], Values.Invariant), decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, Values.Invariant);
            return s.Length > length ? new string('*', length) : (object)s.PadLeft(length);
        }, isDeterministic: true);
        moduleTypes.Clear();
        foreach (object[] m in Run("SELECT name, text FROM tsql_modules WHERE kind = 'function'", new()).Rows)
            RegisterModule((string)m[0], (string)m[1]);
    }
    #endregion

    #region types of result columns
    /// <summary>The T-SQL type of an identity column, or null when the table has none (col null: any).</summary>
    SqlType IdentityType(string table, string column)
    {
        object type = Scalar("SELECT type FROM tsql_identity WHERE tbl = @a0 AND (@a1 IS NULL OR col = @a1)", table, column);
        return type == null ? null : SqlType.Parse((string)type);
    }

    /// <summary>A column's type from its declaration, else from its values.</summary>
    SqlType ColumnType(Query q, int c)
    {
        string declared = q.Declared[c];
        if (declared != null && !declared.Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
            return SqlType.Parse(declared);
        if (declared != null && q.Tables[c] != null)
            return IdentityType(q.Tables[c], q.Origins[c]) ?? SqlType.BigInt;
        var values = q.Rows.Select(r => r[c]).Where(v => v != null).ToList();
        if (values.Count == 0) return SqlType.NVarChar;
        if (values.All(v => v is long)) return values.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? SqlType.Int : SqlType.BigInt;
        if (values.All(v => v is long or double)) return SqlType.Float;
        return SqlType.NVarChar;
    }

    /// <summary>The type T-SQL gives a select item whose form tells it: a variable, COUNT, the
    /// identity functions, CAST/CONVERT, LEN and friends, a function made with CREATE FUNCTION.</summary>
    SqlType Hint(List<Tok> t, (int Start, int End) item, Dictionary<string, Variable> vars)
    {
        int s = item.Start, e = item.End;
        if (e - s >= 3 && t[e - 2].Is("as")) e -= 2;
        else if (e - s >= 2 && t[e - 1].IsName && !t[e - 1].Is("end") && IsAliasAfter(t[e - 2])) e--;
        if (e - s == 1)
        {
            Tok x = t[s];
            // Every @@ variable except @@identity is typed int here, though SQL Server gives some
            // of them, such as @@VERSION, a text type.
            if (x.Kind == T.Var) return x.Text.StartsWith("@@") ? (x.Text.Equals("@@identity", StringComparison.OrdinalIgnoreCase) ? SqlType.Numeric : SqlType.Int) : Var(x.Text, vars).Type;
            if (x.Kind == T.Str) return new SqlType("varchar", Math.Max(x.Text.Length, 1));
            // A literal with a decimal point is typed float here, where SQL Server types 1.5 as
            // numeric(2,1).
            if (x.Kind == T.Num) return x.Text.Contains('.') ? SqlType.Float : long.Parse(x.Text) <= int.MaxValue ? SqlType.Int : SqlType.BigInt;
            return null;
        }
        int f = s;
        if (t[f].IsName) NameChain(t, ref f);
        if (f >= e || !t[f].IsOp("(") || Close(t, f) != e - 1) return null;
        string name = t[f - 1].Text.ToLowerInvariant();
        switch (name)
        {
            case "count": return SqlType.Int;
            case "count_big": return SqlType.BigInt;
            case "scope_identity": case "ident_current": return SqlType.Numeric;
            case "len": case "datalength": case "charindex": return SqlType.Int;
            case "getdate": return SqlType.DateTime;
            case "str": case "ltrim": case "rtrim": case "lower": case "upper": case "substring": case "replace": return SqlType.NVarChar;
            case "cast": { int a = f; while (!t[a].Is("as")) a++; return SqlType.Parse(Text(t, a + 1, e - 1)); }
            case "convert": return SqlType.Parse(Text(t, f + 1, Split(t, f + 1, e - 1)[0].End));
            default: return moduleTypes.GetValueOrDefault(name);
        }
    }
    #endregion
}
