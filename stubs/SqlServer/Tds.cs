// Stand-in for Microsoft SQL Server: the TDS side of one client connection (MS-TDS). PRELOGIN
// without encryption, LOGIN7 with a SQL login or Integrated Security (the NTLM exchange is
// answered and accepted unchecked), SQL batches, RPC sp_executesql with typed parameters and
// output values, and the transaction manager requests. The T-SQL goes to Session (TSql.cs).
using System.Net.Sockets;
using System.Text;

namespace SqlServer;

/// <summary>An error that goes back to the client as an ERROR token.</summary>
class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

/// <summary>A T-SQL type: its name ("bigint", "nvarchar") and its length, precision and scale.</summary>
record SqlType(string Name, int Length = 0, int Scale = 0)
{
    public static readonly SqlType Int = new("int"), BigInt = new("bigint"), NVarChar = new("nvarchar", 4000),
        Float = new("float"), DateTime = new("datetime"), Numeric = new("numeric", 38);

    public bool IsText => Name is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "xml";

    /// <summary>Reads a type as T-SQL writes it: "nvarchar(100)", "int", "decimal(18,2)".</summary>
    public static SqlType Parse(string text)
    {
        string name = text, args = "";
        int p = text.IndexOf('(');
        if (p >= 0) { name = text[..p]; args = text[(p + 1)..].TrimEnd(')', ' '); }
        name = name.Trim().Trim('[', ']').ToLowerInvariant();
        string[] a = args.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        int len = a.Length > 0 ? (a[0].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(a[0])) : 0;
        int scale = a.Length > 1 ? int.Parse(a[1]) : 0;
        return new SqlType(name, len, scale);
    }

    public override string ToString() => Length == 0 ? Name : Length < 0 ? Name + "(max)" : Name + "(" + Length + (Scale > 0 ? "," + Scale : "") + ")";
}

/// <summary>A result set about to be sent: its columns and rows.</summary>
class ResultSet
{
    public List<string> Names = new();
    public List<SqlType> Types = new();
    public List<object[]> Rows = new();
}

partial class Session
{
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly Server server;
    int packetSize = 4096;
    byte[] tdsVersion = { 0x74, 0, 0, 4 };
    string loginDatabase = "master";
    MemoryStream output = new();
    int lastDone = -1;
    bool inProc;

    /// <summary>
    /// Every text column, every output parameter and the login ENVCHANGE carry this one fixed
    /// collation, where SQL Server reports the collation of the column or database in use.
    /// </summary>
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public Session(Server server, TcpClient client)
    {
        this.server = server;
        this.client = client;
        stream = client?.GetStream();
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out byte[] data))
            {
                if ((status & 0x18) != 0)
                    Reset((status & 0x10) == 0);
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: SqlBatch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: TransactionRequest(data); break;
                    case 0x06: Done(0xFD, 0x20, 0, 0); Send(); break;
                    default: throw new IOException("unknown TDS message type " + type);
                }
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("SqlServer: connection closed after " + ex);
        }
        finally
        {
            CloseDatabase();
            client.Close();
        }
    }

    #region packets
    bool ReadMessage(out byte type, out byte status, out byte[] data)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = status = 0;
        bool first = true;
        while (true)
        {
            if (!ReadFully(header))
            {
                data = null;
                return false;
            }
            if (first)
            {
                type = header[0];
                status = header[1];
                first = false;
            }
            int length = (header[2] << 8) | header[3];
            byte[] body = new byte[length - 8];
            if (!ReadFully(body))
                throw new IOException("connection closed");
            message.Write(body);
            if ((header[1] & 0x01) != 0)
                break;
        }
        data = message.ToArray();
        return true;
    }

    bool ReadFully(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0)
                return false;
            read += n;
        }
        return true;
    }

    /// <summary>Sends what was written as tabular result packets.</summary>
    void Send()
    {
        if (lastDone >= 0)
        {
            output.GetBuffer()[lastDone] &= 0xFE; // the last DONE says no more follows
            lastDone = -1;
        }
        byte[] all = output.ToArray();
        output = new MemoryStream();
        int max = packetSize - 8, id = 1;
        for (int at = 0; at < all.Length || at == 0; at += max)
        {
            int n = Math.Min(max, all.Length - at);
            bool last = at + n >= all.Length;
            byte[] packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = (byte)id++;
            Array.Copy(all, at, packet, 8, n);
            stream.Write(packet);
            if (last)
                break;
        }
    }
    #endregion

    #region writing tokens
    void B(int b) => output.WriteByte((byte)b);
    void U16(int v) { B(v); B(v >> 8); }
    void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)((v >> 16) & 0xFFFF)); }
    void U64(long v) { U32(v & 0xFFFFFFFF); U32(v >>> 32); }
    void Bytes(byte[] b) => output.Write(b);
    void BVarChar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void USVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose body starts with its USHORT length.</summary>
    void Sized(int token, Action body)
    {
        B(token);
        long at = output.Position;
        U16(0);
        body();
        long end = output.Position;
        output.Position = at;
        U16((int)(end - at - 2));
        output.Position = end;
    }

    void EnvChange(int type, string newValue, string oldValue) =>
        Sized(0xE3, () => { B(type); BVarChar(newValue); BVarChar(oldValue); });

    void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue) =>
        Sized(0xE3, () => { B(type); B(newValue.Length); Bytes(newValue); B(oldValue.Length); Bytes(oldValue); });

    void Message(int token, int number, int cls, string text) => Sized(token, () =>
    {
        U32(number);
        B(1);
        B(cls);
        USVarChar(text);
        BVarChar("SqlServer");
        BVarChar("");
        U32(1);
    });

    public void Error(int number, string text) => Message(0xAA, number, 16, text);

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); status 0x10 carries a row count.</summary>
    void Done(int token, int status, int command, long count)
    {
        B(token);
        lastDone = (int)output.Position;
        U16(status | 0x01);
        U16(command);
        U64(count);
    }

    /// <summary>Ends one statement: 0xC1 select, 0xC3 insert, 0xC4 delete, 0xC5 update.</summary>
    public void StatementDone(int command, long count) => Done(inProc ? 0xFF : 0xFD, count >= 0 ? 0x10 : 0, command, Math.Max(count, 0));

    static bool IsFixed(SqlType t) => t.Name is "bigint" or "int" or "smallint" or "tinyint" or "bit" or "float" or "real" or "datetime" or "smalldatetime" or "decimal" or "numeric";

    /// <summary>TYPE_INFO: INTN, BITN, FLTN, DATETIMN, DECIMALN, or NVARCHAR for all text.</summary>
    void TypeInfo(SqlType t, bool plp)
    {
        switch (t.Name)
        {
            case "bigint": B(0x26); B(8); break;
            case "int": B(0x26); B(4); break;
            case "smallint": B(0x26); B(2); break;
            case "tinyint": B(0x26); B(1); break;
            case "bit": B(0x68); B(1); break;
            case "float": case "real": B(0x6D); B(8); break;
            case "datetime": case "smalldatetime": B(0x6F); B(8); break;
            case "decimal": case "numeric": B(0x6A); B(17); B(t.Length == 0 ? 18 : t.Length); B(t.Scale); break;
            default: B(0xE7); U16(plp ? 0xFFFF : 8000); Bytes(Collation); break;
        }
    }

    void Value(SqlType t, object v, bool plp)
    {
        if (v is DBNull)
            v = null;
        switch (t.Name)
        {
            case "bigint": case "int": case "smallint": case "tinyint":
            {
                int size = t.Name == "bigint" ? 8 : t.Name == "int" ? 4 : t.Name == "smallint" ? 2 : 1;
                if (v == null) { B(0); return; }
                long n = Values.ToLong(v);
                B(size);
                for (int i = 0; i < size; i++)
                    B((int)(n >> (8 * i)));
                return;
            }
            case "bit":
                if (v == null) B(0); else { B(1); B(Values.ToLong(v) != 0 ? 1 : 0); }
                return;
            case "float": case "real":
                if (v == null) B(0); else { B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v, Values.Invariant))); }
                return;
            case "datetime": case "smalldatetime":
            {
                if (v == null) { B(0); return; }
                DateTime d = Values.ToDateTime(v);
                B(8);
                U32((d.Date - new DateTime(1900, 1, 1)).Days);
                U32((long)Math.Round((d - d.Date).TotalMilliseconds * 0.3));
                return;
            }
            case "decimal": case "numeric":
            {
                if (v == null) { B(0); return; }
                decimal m = Math.Round(Convert.ToDecimal(v, Values.Invariant), t.Scale) * (decimal)Math.Pow(10, t.Scale);
                int[] bits = decimal.GetBits(decimal.Truncate(m));
                B(17);
                B(m < 0 ? 0 : 1);
                U32((uint)bits[0]); U32((uint)bits[1]); U32((uint)bits[2]); U32(0);
                return;
            }
        }
        byte[] data = v == null ? null : Encoding.Unicode.GetBytes(Values.ToText(v));
        if (!plp)
        {
            if (data == null) U16(0xFFFF); else { U16(data.Length); Bytes(data); }
        }
        else if (data == null)
            U64(-1);
        else
        {
            U64(data.Length);
            if (data.Length > 0) { U32(data.Length); Bytes(data); }
            U32(0);
        }
    }

    /// <summary>Text goes as nvarchar(max) when it is declared so, is text/ntext, or is longer than 4000.</summary>
    static bool NeedsPlp(SqlType t, IEnumerable<object> values) =>
        !IsFixed(t) && (t.Length < 0 || t.Name is "text" or "ntext" || values.Any(v => v != null && v is not DBNull && Values.ToText(v).Length > 4000));

    /// <summary>Writes COLMETADATA and the ROW tokens of a result set.</summary>
    public void Result(ResultSet r)
    {
        bool[] plp = new bool[r.Names.Count];
        B(0x81);
        U16(r.Names.Count);
        for (int c = 0; c < r.Names.Count; c++)
        {
            plp[c] = NeedsPlp(r.Types[c], r.Rows.Select(row => row[c]));
            U32(0);
            U16(0x09);
            TypeInfo(r.Types[c], plp[c]);
            BVarChar(r.Names[c]);
        }
        foreach (object[] row in r.Rows)
        {
            B(0xD1);
            for (int c = 0; c < row.Length; c++)
                Value(r.Types[c], row[c], plp[c]);
        }
    }
    #endregion

    #region login
    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off)
        byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int at = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            B(i); B(at >> 8); B(at); B(0); B(options[i].Length);
            at += options[i].Length;
        }
        B(0xFF);
        foreach (byte[] o in options)
            Bytes(o);
        Send();
    }

    /// <summary>
    /// The user name and password in LOGIN7 are never read, so any SQL login is accepted, where SQL
    /// Server rejects bad credentials with error 18456.
    /// </summary>
    void Login(byte[] d)
    {
        string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), 2 * BitConverter.ToUInt16(d, at + 2));
        Array.Copy(d, 4, tdsVersion, 0, 4);
        Array.Reverse(tdsVersion);
        packetSize = Math.Clamp((int)BitConverter.ToUInt32(d, 8), 512, 32767);
        string database = Field(68);
        if ((d[25] & 0x80) != 0)
        {
            // Integrated Security: answer the client's NTLM NEGOTIATE (bare or inside SPNEGO) with a
            // CHALLENGE and take the AUTHENTICATE that follows without checking it.
            byte[] sspi = new byte[BitConverter.ToUInt16(d, 80)];
            Array.Copy(d, BitConverter.ToUInt16(d, 78), sspi, 0, sspi.Length);
            byte[] challenge = Ntlm.Challenge(sspi);
            Sized(0xED, () => Bytes(challenge));
            Send();
            if (!ReadMessage(out byte type, out _, out _) || type != 0x11)
                throw new IOException("no SSPI answer");
        }
        loginDatabase = database.Length > 0 ? database : "master";
        try
        {
            Use(loginDatabase, false);
        }
        catch (SqlError e)
        {
            Message(0xAA, 4060, 11, "Cannot open database \"" + loginDatabase + "\" requested by the login. The login failed.");
            Done(0xFD, 0x02, 0, 0);
            Send();
            throw new IOException(e.Message);
        }
        EnvChange(1, Database, "master");
        EnvChangeBytes(7, Collation, Array.Empty<byte>());
        EnvChange(2, "us_english", "");
        Sized(0xAD, () =>
        {
            B(1);
            Bytes(tdsVersion);
            BVarChar("Microsoft SQL Server");
            B(11); B(0); B(0); B(0);
        });
        EnvChange(4, packetSize.ToString(), "4096");
        Done(0xFD, 0, 0, 0);
        Send();
    }
    #endregion

    #region requests
    /// <summary>Skips ALL_HEADERS (transaction descriptor and friends) at the start of a request.</summary>
    static int SkipHeaders(byte[] d) => d.Length >= 4 && BitConverter.ToUInt32(d, 0) <= d.Length && BitConverter.ToUInt32(d, 0) >= 4 ? (int)BitConverter.ToUInt32(d, 0) : 0;

    void SqlBatch(byte[] d)
    {
        int at = SkipHeaders(d);
        string text = Encoding.Unicode.GetString(d, at, d.Length - at);
        inProc = false;
        if (Run(() => ExecuteBatch(text, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase))) && lastDone < 0)
            Done(0xFD, 0, 0, 0);
        Send();
    }

    /// <summary>Runs a batch; an error ends it and goes to the client as ERROR and DONE(error).</summary>
    bool Run(Action batch)
    {
        try
        {
            batch();
            return true;
        }
        catch (Exception ex) when (ex is not IOException)
        {
            // Any failure that is not a SqlError goes out as number 50000 at class 16, with SQLite
            // errors reworded by SqliteMessage, where SQL Server sends the engine's own error
            // number and severity.
            Error(ex is SqlError e ? e.Number : 50000, ex is Microsoft.Data.Sqlite.SqliteException s ? SqliteMessage(s) : ex.Message);
            Done(inProc ? 0xFE : 0xFD, 0x02, 0, 0);
            return false;
        }
    }

    void Rpc(byte[] d)
    {
        int at = SkipHeaders(d);
        int nameLength = BitConverter.ToUInt16(d, at);
        at += 2;
        string proc;
        if (nameLength == 0xFFFF)
        {
            int id = BitConverter.ToUInt16(d, at);
            at += 2;
            proc = id == 10 ? "sp_executesql" : "#" + id;
        }
        else
        {
            proc = Encoding.Unicode.GetString(d, at, nameLength * 2);
            at += nameLength * 2;
        }
        at += 2; // option flags
        var args = new List<(string Name, bool Output, SqlType Type, object Value)>();
        while (at < d.Length && d[at] != 0xFF && d[at] != 0x80 && d[at] != 0xFE)
        {
            string name = Encoding.Unicode.GetString(d, at + 1, d[at] * 2);
            at += 1 + d[at] * 2;
            bool output = (d[at++] & 0x01) != 0;
            var (type, value) = ReadParameter(d, ref at);
            args.Add((name, output, type, value));
        }
        inProc = true;
        var vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        bool ok = Run(() =>
        {
            // Only sp_executesql runs here; every other name, including system procedures that SQL
            // Server provides, ends in error 2812.
            if (proc != "sp_executesql")
                throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
            Dictionary<string, SqlType> declared = args.Count > 1 ? ParseDeclarations(Values.ToText(args[1].Value)) : new();
            for (int i = 2; i < args.Count; i++)
                vars[args[i].Name] = new Variable(declared.GetValueOrDefault(args[i].Name) ?? args[i].Type, Values.ToSqlite(args[i].Value));
            ExecuteBatch(Values.ToText(args[0].Value), vars);
        });
        if (ok)
        {
            B(0x79);
            U32(0);
            for (int i = 0; i < args.Count; i++)
            {
                if (!args[i].Output)
                    continue;
                Variable v = vars[args[i].Name];
                object value = v.Value;
                bool plp = NeedsPlp(args[i].Type, new[] { value });
                B(0xAC);
                U16(i);
                BVarChar(args[i].Name);
                B(1);
                U32(0);
                U16(0x09);
                TypeInfo(args[i].Type, plp);
                Value(args[i].Type, value, plp);
            }
            Done(0xFE, 0, 0, 0);
        }
        Send();
    }

    /// <summary>Reads one RPC parameter's TYPE_INFO and value: the INTN, BITN, FLTN and DATETIMN
    /// numbers and the NVARCHAR and VARCHAR strings that the suite's parameters are sent as.</summary>
    static (SqlType, object) ReadParameter(byte[] d, ref int at)
    {
        byte t = d[at++];
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
            {
                int max = d[at++];
                int len = d[at++];
                byte[] v = d[at..(at + len)];
                at += len;
                SqlType type = t switch
                {
                    0x26 => max == 8 ? SqlType.BigInt : max == 4 ? SqlType.Int : max == 2 ? new SqlType("smallint") : new SqlType("tinyint"),
                    0x68 => new SqlType("bit"),
                    0x6D => SqlType.Float,
                    _ => SqlType.DateTime,
                };
                if (len == 0)
                    return (type, null);
                object value = t switch
                {
                    0x26 => len == 8 ? BitConverter.ToInt64(v) : len == 4 ? BitConverter.ToInt32(v) : len == 2 ? BitConverter.ToInt16(v) : (long)v[0],
                    0x68 => (long)v[0],
                    0x6D => len == 8 ? BitConverter.ToDouble(v) : BitConverter.ToSingle(v),
                    _ => len == 8
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2)),
                };
                return (type, value);
            }
            case 0xE7: case 0xA7:
            {
                int max = BitConverter.ToUInt16(d, at);
                at += 7; // maximum length and collation
                byte[] v = null;
                if (max == 0xFFFF)
                {
                    long total = BitConverter.ToInt64(d, at);
                    at += 8;
                    if (total != -1)
                    {
                        var chunks = new MemoryStream();
                        for (int n; (n = BitConverter.ToInt32(d, at)) != 0; at += 4 + n)
                            chunks.Write(d, at + 4, n);
                        at += 4;
                        v = chunks.ToArray();
                    }
                }
                else
                {
                    int len = BitConverter.ToUInt16(d, at);
                    at += 2;
                    if (len != 0xFFFF) { v = d[at..(at + len)]; at += len; }
                }
                bool unicode = t == 0xE7;
                var type = new SqlType(unicode ? "nvarchar" : "varchar", max == 0xFFFF ? -1 : unicode ? max / 2 : max);
                return (type, v == null ? null : unicode ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v));
            }
            default:
                throw new SqlError(8016, "The stand-in does not take parameters of TDS type 0x" + t.ToString("X2") + ".");
        }
    }

    /// <summary>TM_BEGIN_XACT (5), TM_COMMIT_XACT (7) and TM_ROLLBACK_XACT (8).</summary>
    void TransactionRequest(byte[] d)
    {
        int at = SkipHeaders(d);
        int request = BitConverter.ToUInt16(d, at);
        byte[] descriptor = BitConverter.GetBytes((long)transactionId);
        inProc = false;
        Run(() =>
        {
            switch (request)
            {
                case 5:
                    Begin();
                    EnvChangeBytes(8, BitConverter.GetBytes((long)transactionId), Array.Empty<byte>());
                    break;
                case 7:
                case 8:
                    if (request == 7) Commit(); else Rollback();
                    EnvChangeBytes(request == 7 ? 9 : 10, Array.Empty<byte>(), descriptor);
                    // "begin a new one" after the commit or rollback
                    int nameLength = d[at + 2];
                    if ((d[at + 3 + nameLength * 2] & 0x01) != 0)
                    {
                        Begin();
                        EnvChangeBytes(8, BitConverter.GetBytes((long)transactionId), Array.Empty<byte>());
                    }
                    break;
                default:
                    // Only begin, commit and rollback are answered; other transaction manager
                    // requests that SQL Server takes, such as save points or enlisting in a
                    // distributed transaction, end in error 3902 here.
                    throw new SqlError(3902, "The stand-in does not take transaction request " + request + ".");
            }
            Done(0xFD, 0, 0, 0);
        });
        Send();
    }
    #endregion
}
