// Stand-in for SQL Server for the LanbeTro service tests/runs: a TDS endpoint that hands each stored
// procedure call on to the MariaDB procedure of the same name and sends its result sets back.
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

// Accepts TDS connections on the loopback address, one background thread each, where a Session
// answers prelogin and login and runs each RPC request as a MariaDB procedure call, re-encoding
// its result sets as TDS tokens. Login opens the MariaDB connection that later requests use, and
// each reply is buffered whole before it is sent.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14333");
string mariaDb = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_MARIADB")
    ?? "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, mariaDb).Run()) { IsBackground = true }.Start();
}

// Result column: TDS type, max length, precision and scale (DECIMALN).
record Col(byte Type, int Len, byte Prec = 0, byte Scale = 0);

class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS (code page 1252)
    static readonly Encoding Ansi = Encoding.GetEncoding(1252), Uni = Encoding.Unicode;
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string mariaDb;
    MySqlConnection db;
    int packetSize = 4096;

    public Session(TcpClient client, string mariaDb)
    {
        this.client = client;
        net = client.GetStream();
        this.mariaDb = mariaDb;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, d) = Receive();
                var w = new BinaryWriter(new MemoryStream());
                switch (type)
                {
                    case 0x12: // PRELOGIN: VERSION, ENCRYPTION = NOT_SUP
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                        break;
                    case 0x10:
                        // Login succeeds whenever MariaDB accepts the connection; unlike SQL
                        // Server, the user name and password in the login packet are never
                        // checked.
                        if (!Login(d, w)) { Send(w); return; }
                        break;
                    case 0x03:
                        Rpc(d, w);
                        break;
                    case 0x06: // attention
                        Done(w, 0xFD, 0x20, 0, 0);
                        break;
                    // Unlike SQL Server, the batch text is never run: any SQL batch, and any other
                    // unknown message type, gets an empty success reply with no result sets.
                    default: // SQL batch: nothing to run here
                        Console.Error.WriteLine("batch ignored: " + Uni.GetString(d, BitConverter.ToInt32(d, 0), d.Length - BitConverter.ToInt32(d, 0)));
                        Done(w, 0xFD, 0, 0, 0);
                        break;
                }
                Send(w);
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException) { }
        finally
        {
            db?.Dispose();
            client.Close();
        }
    }

    (int, byte[]) Receive()
    {
        var body = new MemoryStream();
        var h = new byte[8];
        do
        {
            net.ReadExactly(h);
            var b = new byte[(h[2] << 8 | h[3]) - 8];
            net.ReadExactly(b);
            body.Write(b);
        } while ((h[1] & 1) == 0); // EOM
        return (h[0], body.ToArray());
    }

    void Send(BinaryWriter w)
    {
        var data = ((MemoryStream)w.BaseStream).ToArray();
        int chunk = packetSize - 8;
        byte id = 1;
        for (int off = 0; off == 0 || off < data.Length; off += chunk)
        {
            int n = Math.Min(chunk, data.Length - off);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8);
            p[3] = (byte)(n + 8);
            p[6] = id++;
            Array.Copy(data, off, p, 8, n);
            net.Write(p);
        }
    }

    bool Login(byte[] d, BinaryWriter w)
    {
        int size = BitConverter.ToInt32(d, 8);
        if (size >= 512 && size <= 32767) packetSize = size;
        string database = Uni.GetString(d, BitConverter.ToUInt16(d, 68), BitConverter.ToUInt16(d, 70) * 2);
        try
        {
            var csb = new MySqlConnectionStringBuilder(mariaDb) { GuidFormat = MySqlGuidFormat.None };
            if (database != "") csb.Database = database;
            db = new MySqlConnection(csb.ConnectionString);
            db.Open();
        }
        catch (Exception e)
        {
            Error(w, 18456, 14, "Login failed: " + e.Message, "");
            Done(w, 0xFD, 2, 0, 0);
            return false;
        }
        Token(w, 0xE3, t => { t.Write((byte)1); BVar(t, database); BVar(t, "master"); });
        Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
        Token(w, 0xE3, t => { t.Write((byte)4); BVar(t, packetSize.ToString()); BVar(t, "4096"); });
        Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVar(t, "MariaDB"); t.Write(new byte[] { 16, 0, 0, 0 }); });
        Done(w, 0xFD, 0, 0, 0);
        return true;
    }

    void Rpc(byte[] d, BinaryWriter w)
    {
        string proc = "";
        try
        {
            int pos = BitConverter.ToInt32(d, 0), n = BitConverter.ToUInt16(d, pos); // skip ALL_HEADERS
            pos += 2;
            // Procedures given by ID, as SQL Server clients do for built-ins such as
            // sp_executesql, are not run as built-ins here: the ID becomes a "#" name that is
            // looked up in MariaDB like any other.
            proc = n == 0xFFFF ? "#" + BitConverter.ToUInt16(d, pos) : Uni.GetString(d, pos, n * 2);
            pos += (n == 0xFFFF ? 2 : n * 2) + 2; // name or ProcID, option flags
            // Unlike SQL Server, database and schema parts of the name are dropped, so the
            // procedure is always looked up in the current MariaDB database.
            proc = proc.Split('.').Last().Trim('[', ']');
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (pos < d.Length && d[pos] < 0x80) // up to the end or a batch separator
            {
                n = d[pos++];
                string name = Uni.GetString(d, pos, n * 2);
                pos += n * 2 + 1; // name, status flags
                values[name.TrimStart('@')] = ReadValue(d, ref pos) ?? DBNull.Value;
            }

            if (db.State != ConnectionState.Open) { db.Close(); db.Open(); }
            var names = new List<string>();
            using (var q = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE()"
                + " AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", db))
            {
                q.Parameters.AddWithValue("@name", proc);
                using var r = q.ExecuteReader();
                while (r.Read()) names.Add(r.GetString(0));
            }
            using var cmd = new MySqlCommand("CALL `" + proc.Replace("`", "``") + "`(" + string.Join(", ", names.Select((_, i) => "@p" + i)) + ")", db);
            for (int i = 0; i < names.Count; i++)
            {
                string key = names[i].StartsWith("p_", StringComparison.OrdinalIgnoreCase) ? names[i].Substring(2) : names[i];
                // Unlike SQL Server, a parameter the call lacks is passed as NULL rather than
                // getting its default or an error, and a parameter the procedure lacks is dropped
                // silently.
                cmd.Parameters.AddWithValue("@p" + i, values.TryGetValue(key, out var v) ? v : DBNull.Value);
            }

            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var schema = reader.GetColumnSchema();
                var cols = schema.Select(Column).ToArray();
                w.Write((byte)0x81); // COLMETADATA
                w.Write((ushort)cols.Length);
                for (int i = 0; i < cols.Length; i++)
                {
                    w.Write(0);
                    w.Write((ushort)9); // nullable, updateable unknown
                    w.Write(cols[i].Type);
                    if (cols[i].Type is 0xE7 or 0xA5) w.Write((ushort)cols[i].Len); else w.Write((byte)cols[i].Len);
                    if (cols[i].Type == 0xE7) w.Write(Collation);
                    if (cols[i].Type == 0x6A) { w.Write(cols[i].Prec); w.Write(cols[i].Scale); }
                    BVar(w, schema[i].ColumnName);
                }
                long rows = 0;
                var row = new object[cols.Length];
                while (reader.Read())
                {
                    reader.GetValues(row);
                    w.Write((byte)0xD1); // ROW
                    for (int i = 0; i < cols.Length; i++) WriteValue(w, cols[i], row[i]);
                    rows++;
                }
                Done(w, 0xFF, 0x11, 0xC1, rows); // DONEINPROC: more, count; SELECT
            } while (reader.NextResult());
            reader.Close();
            // The return status is always 0 and output parameters are never sent back, unlike SQL
            // Server, which returns the procedure's RETURN value and a RETURNVALUE token per
            // output parameter.
            w.Write((byte)0x79); // RETURNSTATUS
            w.Write(0);
            Done(w, 0xFE, 0x10, 0xE0, Math.Max(0, reader.RecordsAffected));
        }
        catch (Exception e)
        {
            var me = e as MySqlException;
            Console.Error.WriteLine(proc + ": " + e.Message);
            // Error numbers are MariaDB's, not SQL Server's, except that a SIGNAL or a non-MariaDB
            // failure is reported as 50000, the number SQL Server gives ad hoc RAISERROR messages.
            Error(w, me == null || me.Number == 1644 ? 50000 : me.Number, 16, e.Message, proc); // 1644: SIGNAL
            Done(w, 0xFE, 2, 0xE0, 0);
        }
    }

    static Col Column(DbColumn c)
    {
        var t = c.DataType;
        if (t == typeof(bool)) return new(0x68, 1); // BITN
        if (t == typeof(byte)) return new(0x26, 1); // INTN
        if (t == typeof(sbyte) || t == typeof(short)) return new(0x26, 2);
        if (t == typeof(ushort) || t == typeof(int)) return new(0x26, 4);
        if (t == typeof(uint) || t == typeof(long)) return new(0x26, 8);
        if (t == typeof(ulong) || t == typeof(decimal)) // DECIMALN
        {
            int p = Math.Clamp(c.NumericPrecision ?? 38, 1, 38);
            return new(0x6A, 17, (byte)p, (byte)Math.Min(c.NumericScale ?? 0, p));
        }
        if (t == typeof(float)) return new(0x6D, 4); // FLTN
        if (t == typeof(double)) return new(0x6D, 8);
        if (t == typeof(DateTime)) return new(0x6F, 8); // DATETIMN
        if (t == typeof(byte[])) return new(0xA5, 0xFFFF); // VARBINARY(MAX)
        return new(0xE7, t == typeof(string) && c.ColumnSize > 4000 ? 0xFFFF : 8000); // NVARCHAR(4000) or NVARCHAR(MAX)
    }

    static void WriteValue(BinaryWriter w, Col c, object v)
    {
        if (v is DBNull) v = null;
        if (c.Type == 0xE7 && c.Len == 8000)
        {
            var b = v == null ? null : Uni.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            w.Write((ushort)(b == null ? 0xFFFF : b.Length));
            if (b != null) w.Write(b);
        }
        else if (c.Type is 0xE7 or 0xA5) // PLP: total length, one chunk, terminator
        {
            var b = v == null ? null : v as byte[] ?? Uni.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            w.Write(b == null ? ulong.MaxValue : (ulong)b.Length);
            if (b == null) return;
            if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
            w.Write(0);
        }
        else if (v == null) w.Write((byte)0);
        else
        {
            w.Write((byte)c.Len);
            switch (c.Type)
            {
                case 0x68: w.Write(Convert.ToBoolean(v)); break;
                case 0x26:
                    long l = Convert.ToInt64(v);
                    if (c.Len == 1) w.Write((byte)l); else if (c.Len == 2) w.Write((short)l); else if (c.Len == 4) w.Write((int)l); else w.Write(l);
                    break;
                case 0x6D: if (c.Len == 4) w.Write(Convert.ToSingle(v)); else w.Write(Convert.ToDouble(v)); break;
                case 0x6F: // days since 1900, 1/300 s since midnight
                    var dt = (DateTime)v;
                    int days = (dt.Date - Epoch).Days, ticks = (int)(dt.TimeOfDay.Ticks / 10000.0 * 0.3 + 0.5);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    w.Write(days);
                    w.Write(ticks);
                    break;
                case 0x6A: // sign, magnitude of value * 10^scale in 16 bytes
                    var dec = Convert.ToDecimal(v);
                    w.Write((byte)(dec < 0 ? 0 : 1));
                    var m = BigInteger.Parse(Math.Abs(dec).ToString("F" + c.Scale, CultureInfo.InvariantCulture).Replace(".", "")).ToByteArray();
                    Array.Resize(ref m, 16);
                    w.Write(m);
                    break;
            }
        }
    }

    static object ReadValue(byte[] d, ref int pos)
    {
        byte t = d[pos++];
        int len = t switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x7A or 0x3A => 4, 0x7F or 0x3E or 0x3C or 0x3D => 8, _ => 0 };
        if (len > 0) // fixed-length type: read as its nullable form
            t = t switch { 0x32 => 0x68, 0x3B or 0x3E => 0x6D, 0x3C or 0x7A => 0x6E, 0x3D or 0x3A => 0x6F, _ => 0x26 };
        else if (t is 0x26 or 0x68 or 0x6D or 0x6E or 0x6F) // INTN, BITN, FLTN, MONEYN, DATETIMN
        {
            len = d[pos + 1];
            pos += 2;
        }
        else if (t is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD) // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
        {
            int max = BitConverter.ToUInt16(d, pos);
            pos += t is 0xA5 or 0xAD ? 2 : 7; // max length, collation
            byte[] b = null;
            if (max == 0xFFFF) // PLP
            {
                ulong total = BitConverter.ToUInt64(d, pos);
                pos += 8;
                if (total != ulong.MaxValue)
                {
                    var ms = new MemoryStream();
                    for (int n; (n = BitConverter.ToInt32(d, pos)) != 0; pos += 4 + n) ms.Write(d, pos + 4, n);
                    pos += 4;
                    b = ms.ToArray();
                }
            }
            else
            {
                len = BitConverter.ToUInt16(d, pos);
                pos += 2;
                if (len != 0xFFFF) { b = d[pos..(pos + len)]; pos += len; }
            }
            return b == null || t is 0xA5 or 0xAD ? b : (t is 0xE7 or 0xEF ? Uni : Ansi).GetString(b);
        }
        else if (t is 0x23 or 0x63) // TEXT, NTEXT: max length, collation, length, data
        {
            len = BitConverter.ToInt32(d, pos + 9);
            pos += 13;
            if (len < 0) return null;
            pos += len;
            return (t == 0x23 ? Ansi : Uni).GetString(d, pos - len, len);
        }
        else throw new NotSupportedException("parameter type 0x" + t.ToString("X2"));

        if (len == 0) return null;
        var v = d[pos..(pos + len)];
        pos += len;
        switch (t)
        {
            case 0x68: return v[0] != 0;
            case 0x6D: return len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
            case 0x6E: return (len == 4 ? BitConverter.ToInt32(v) : (long)BitConverter.ToInt32(v) << 32 | BitConverter.ToUInt32(v, 4)) / 10000m;
            case 0x6F:
                return len == 4 ? Epoch.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                    : Epoch.AddDays(BitConverter.ToInt32(v)).AddMilliseconds((int)(BitConverter.ToUInt32(v, 4) / 0.3 + 0.5));
            default: return len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v) : len == 4 ? (object)BitConverter.ToInt32(v) : BitConverter.ToInt64(v);
        }
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        body(new BinaryWriter(ms));
        w.Write(token);
        w.Write((ushort)ms.Length);
        w.Write(ms.ToArray());
    }

    static void BVar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Uni.GetBytes(s));
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort cmd, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write(cmd);
        w.Write(rows);
    }

    static void Error(BinaryWriter w, int number, byte cls, string msg, string proc) => Token(w, 0xAA, t =>
    {
        t.Write(number);
        t.Write((byte)1); // state
        t.Write(cls);
        t.Write((ushort)msg.Length);
        t.Write(Uni.GetBytes(msg));
        BVar(t, "localhost");
        BVar(t, proc);
        t.Write(1); // line
    });
}
