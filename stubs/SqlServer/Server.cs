// Stand-in for Microsoft SQL Server (see README, "Stand-ins"): a TDS endpoint on 127.0.0.1:1433,
// where SqlClient goes for "(local)", "localhost" and "127.0.0.1". Each database is one SQLite
// file, <name>.mdf, in the data folder named on the command line; master is made there at the
// first start. A script <name>.sql named after the folder creates database <name> from its
// GO-separated batches when the folder has no such database yet.
//   dotnet bin/SqlServer/SqlServer.dll <datafolder> [<name>.sql ...]
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace SqlServer;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: SqlServer <datafolder> [<database>.sql ...]");
            return 2;
        }
        var server = new Server(Path.GetFullPath(args[0]));
        try
        {
            foreach (string script in args.Skip(1))
                server.Load(script);
        }
        catch (SqlError e)
        {
            Console.Error.WriteLine("SqlServer: " + e.Message);
            return 1;
        }
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:1433, data in " + server.Folder);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(new Session(server, client).Run) { IsBackground = true }.Start();
        }
    }
}

/// <summary>The data folder: one SQLite file per database.</summary>
class Server
{
    public readonly string Folder;
    readonly object sync = new();

    public Server(string folder)
    {
        Folder = folder;
        Directory.CreateDirectory(folder);
        if (FileOf("master") == null)
            Create("master");
    }

    public string FileOf(string name) =>
        Directory.GetFiles(Folder, "*.mdf").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));

    public List<string> Names() =>
        Directory.GetFiles(Folder, "*.mdf").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

    public void Create(string name)
    {
        lock (sync)
        {
            if (FileOf(name) != null)
                throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            using var c = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Folder, name + ".mdf") + ";Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            // identity columns with their T-SQL type, and the text of functions and procedures
            cmd.CommandText = "CREATE TABLE tsql_identity(tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT);" +
                "CREATE TABLE tsql_modules(name TEXT COLLATE NOCASE PRIMARY KEY, kind TEXT, text TEXT)";
            cmd.ExecuteNonQuery();
        }
    }

    public void Drop(string name)
    {
        lock (sync)
        {
            string file = FileOf(name) ?? throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
            File.Delete(file);
        }
    }

    /// <summary>Creates the database that a script is named after from its batches, unless it is there.</summary>
    public void Load(string script)
    {
        string name = Path.GetFileNameWithoutExtension(script);
        if (FileOf(name) != null)
            return;
        Create(name);
        var session = new Session(this, (TcpClient)null);
        session.Use(name, false);
        foreach (string batch in Session.SplitGo(File.ReadAllText(script)))
            session.ExecuteBatch(batch, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase));
        session.CloseDatabase();
        Console.WriteLine("SqlServer: database " + name + " created from " + script);
    }
}

/// <summary>A T-SQL variable or parameter: its declared type and its value as SQLite keeps it.</summary>
class Variable
{
    public SqlType Type;
    public object Value;

    public Variable(SqlType type, object value)
    {
        Type = type;
        Set(value);
    }

    /// <summary>Assigns a value converted to the declared type, as T-SQL does.</summary>
    public void Set(object value)
    {
        value = Values.ToSqlite(value);
        if (value == null || Type == null)
            Value = value;
        else if (Type.Name is "bigint" or "int" or "smallint" or "tinyint")
            Value = Values.ToLong(value);
        else if (Type.Name == "bit")
            Value = Values.ToLong(value) != 0 ? 1L : 0L;
        else if (Type.Name is "float" or "real" or "decimal" or "numeric")
            Value = Convert.ToDouble(value, Values.Invariant);
        else if (Type.IsText)
        {
            string s = Values.ToText(value);
            Value = Type.Length > 0 && s.Length > Type.Length ? s[..Type.Length] : s;
        }
        else
            Value = value;
    }
}

/// <summary>Conversions between client values, SQLite values and T-SQL text.</summary>
static class Values
{
    public static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    /// <summary>The value as SQLite stores it: long, double, string, byte[] or null.</summary>
    public static object ToSqlite(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        int or short or byte or sbyte or ushort or uint => Convert.ToInt64(v),
        float f => (double)f,
        decimal m => m == decimal.Truncate(m) && Math.Abs(m) < long.MaxValue ? (long)m : (double)m,
        DateTime d => d.ToString(DateFormat, Invariant),
        _ => v,
    };

    public static long ToLong(object v) => v switch
    {
        long l => l,
        double d => (long)d,
        string s => s.Trim().Length == 0 ? 0 : long.TryParse(s.Trim(), NumberStyles.Integer, Invariant, out long l) ? l
            : (long)double.Parse(s.Trim(), Invariant),
        _ => Convert.ToInt64(v, Invariant),
    };

    public static string ToText(object v) => v switch
    {
        null or DBNull => null,
        string s => s,
        double d => d.ToString("R", Invariant),
        DateTime d => d.ToString(DateFormat, Invariant),
        _ => Convert.ToString(v, Invariant),
    };

    public static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d,
        string s => DateTime.Parse(s, Invariant),
        _ => new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Invariant)),
    };
}
