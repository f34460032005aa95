/*
 * Acts as a SQL Server endpoint for one TCP client. Run reads each request message, which may span
 * several packets, and clears the shared reply writer w. It then dispatches on the message type;
 * the handler writes TDS tokens into w, and Send splits them into reply packets. Login sets db and
 * engine, so a batch, RPC or transaction request that arrives before a successful login has no
 * engine to run on. inRpc picks the DONE token that the engine's row counts use.
 */
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// One client connection: reads TDS requests (PRELOGIN, LOGIN7, SQL batch, RPC, transaction
/// manager, attention) and answers each with one reply message.
/// </summary>
sealed class Session : IReply
{
    static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };   // Chinese_PRC_CI_AS
    static readonly Encoding Gbk = Encoding.GetEncoding(936);

    readonly TcpClient client;
    readonly Stream net;
    readonly int spid;
    int packetSize = 4096;
    MemoryStream buffer;
    BinaryWriter w;
    SqliteConnection db;
    Engine engine;
    bool inRpc;
    long tranId;

    public Session(TcpClient client, int spid)
    {
        this.client = client;
        net = client.GetStream();
        this.spid = spid;
    }

    public void Run()
    {
        try
        {
            while (Read(out byte type, out byte status, out byte[] body))
            {
                buffer = new MemoryStream();
                w = new BinaryWriter(buffer, Encoding.Unicode);
                if ((status & 0x08) != 0) engine?.Reset();
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(body); break;
                    case 0x01: Batch(body); break;
                    case 0x03: Rpc(body); break;
                    case 0x0E: TransactionRequest(body); break;
                    case 0x06: Done(0xFD, 0x20, 0, 0); break;
                    default: throw new InvalidDataException("TDS request type " + type);
                }
                Send();
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine("session " + spid + ": " + e); }
        finally
        {
            db?.Dispose();
            client.Close();
        }
    }

    bool Read(out byte type, out byte status, out byte[] body)
    {
        var all = new MemoryStream();
        var header = new byte[8];
        type = status = 0;
        body = null;
        bool first = true;
        while (true)
        {
            int got = 0;
            while (got < 8)
            {
                int n = net.Read(header, got, 8 - got);
                if (n == 0) { if (got == 0 && first) return false; throw new EndOfStreamException(); }
                got += n;
            }
            if (first) { type = header[0]; status = header[1]; first = false; }
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(payload);
            all.Write(payload);
            if ((header[1] & 0x01) != 0) break;
        }
        body = all.ToArray();
        return true;
    }

    /// <summary>The reply as one message: packets of the negotiated size, EOM on the last.</summary>
    void Send()
    {
        var data = buffer.ToArray();
        int chunk = packetSize - 8, id = 1;
        for (int off = 0; off < data.Length || off == 0; off += chunk)
        {
            int len = Math.Min(chunk, data.Length - off);
            bool last = off + len >= data.Length;
            var packet = new byte[len + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((len + 8) >> 8);
            packet[3] = (byte)(len + 8);
            packet[4] = (byte)(spid >> 8);
            packet[5] = (byte)spid;
            packet[6] = (byte)id++;
            Array.Copy(data, off, packet, 8, len);
            net.Write(packet);
            if (last) break;
        }
        net.Flush();
    }

    // ---- login ----

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported: no TLS), INSTOPT, THREADID, MARS; then the values.
        byte[] table = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF };
        w.Write(table);
        w.Write(new byte[] { 0x0C, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 });
    }

    void Login(byte[] b)
    {
        packetSize = Math.Clamp(BitConverter.ToInt32(b, 8), 512, 32767);
        // Credentials in the login record are never read or checked, unlike SQL Server, which
        // authenticates the login; only the packet size and database name are used.
        string database = Encoding.Unicode.GetString(b, BitConverter.ToUInt16(b, 68), BitConverter.ToUInt16(b, 70) * 2);
        // An empty database name opens master here, where SQL Server would use the login's default
        // database.
        string catalog = database.Length == 0 ? "master" : database;
        try
        {
            Catalogs.Ensure(catalog);
            db = Catalogs.Open(catalog);
            db.Open();
            engine = new Engine(db, catalog, this);
        }
        catch (Exception e)
        {
            Error(e is SqlError ? e : new SqlError("Cannot open database \"" + catalog + "\" requested by the login: " + e.Message, 4060));
            Done(0xFD, 0x02, 0, 0);
            return;
        }
        EnvChange(1, Text(catalog), Text("master"));
        EnvChange(7, Bytes(Collation), new byte[] { 0 });
        var ack = new MemoryStream();
        var a = new BinaryWriter(ack, Encoding.Unicode);
        a.Write((byte)1);
        a.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        a.Write((byte)"Microsoft SQL Server".Length);
        a.Write("Microsoft SQL Server".ToCharArray());
        a.Write(new byte[] { 0x0C, 0x00, 0x07, 0xD0 });
        w.Write((byte)0xAD);
        w.Write((ushort)ack.Length);
        w.Write(ack.ToArray());
        EnvChange(4, Text(packetSize.ToString(CultureInfo.InvariantCulture)), Text("4096"));
        Done(0xFD, 0, 0, 0);
    }

    // ---- requests ----

    void Batch(byte[] b)
    {
        inRpc = false;
        int headers = BitConverter.ToInt32(b, 0);
        string sql = Encoding.Unicode.GetString(b, headers, b.Length - headers);
        try
        {
            engine.RunBatch(sql, null);
            Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            Error(e);
            Done(0xFD, 0x02, 0, 0);
        }
    }

    sealed class Param
    {
        public string Name;
        public bool Output;
        public byte[] TypeInfo;
        public Column Type;
        public object Value;
    }

    void Rpc(byte[] b)
    {
        inRpc = true;
        int p = BitConverter.ToInt32(b, 0);
        ushort nameLength = BitConverter.ToUInt16(b, p);
        p += 2;
        string proc = null;
        int procId = 0;
        if (nameLength == 0xFFFF) { procId = BitConverter.ToUInt16(b, p); p += 2; }
        else { proc = Encoding.Unicode.GetString(b, p, nameLength * 2); p += nameLength * 2; }
        p += 2;
        var ps = new List<Param>();
        try
        {
            while (p < b.Length && b[p] != 0x80 && b[p] != 0xFF && b[p] != 0xFE) ps.Add(ReadParam(b, ref p));
            long status = 0;
            if (procId == 10)
            {
                var vars = engine.RunBatch((string)ps[0].Value, ps.Skip(2).Select(x => (x.Name, x.Value)));
                foreach (var x in ps.Skip(2).Where(x => x.Output)) x.Value = vars[x.Name].Value;
            }
            else if (proc != null)
            {
                var args = ps.Select(x => new Arg { Name = x.Name.Length > 0 ? x.Name : null, Value = x.Value, Output = x.Output }).ToList();
                status = engine.CallProc(proc, args);
                for (int i = 0; i < ps.Count; i++) if (ps[i].Output) ps[i].Value = args[i].Result;
            }
            else throw new SqlError("RPC procedure id " + procId + " is not supported by the SQL Server stand-in.", 50001);
            w.Write((byte)0x79);
            w.Write((int)status);
            for (int i = 0; i < ps.Count; i++)
            {
                if (!ps[i].Output) continue;
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                BVarChar(ps[i].Name);
                w.Write((byte)0x01);
                w.Write(0u);
                w.Write((ushort)0);
                w.Write(ps[i].TypeInfo);
                WriteValue(w, ps[i].Type, Tds(ps[i].Type, null, 0), ps[i].Value);
            }
            Done(0xFE, 0, 0, 0);
        }
        catch (Exception e)
        {
            Error(e);
            Done(0xFE, 0x02, 0, 0);
        }
    }

    Param ReadParam(byte[] b, ref int p)
    {
        var x = new Param();
        int nameLength = b[p++];
        x.Name = Encoding.Unicode.GetString(b, p, nameLength * 2);
        p += nameLength * 2;
        x.Output = (b[p++] & 0x01) != 0;
        int typeAt = p;
        byte type = b[p++];
        int len;
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                int size = b[p++];
                x.TypeInfo = b[typeAt..p];
                x.Type = new Column(x.Name, type switch
                {
                    0x26 => size switch { 1 => "tinyint", 2 => "smallint", 8 => "bigint", _ => "int" },
                    0x68 => "bit",
                    0x6D => "float",
                    0x6F => "datetime",
                    0x6E => "money",
                    _ => "uniqueidentifier"
                });
                len = b[p++];
                if (len > 0) x.Value = type switch
                {
                    0x26 => len switch { 1 => (long)b[p], 2 => BitConverter.ToInt16(b, p), 4 => BitConverter.ToInt32(b, p), _ => BitConverter.ToInt64(b, p) },
                    0x68 => (long)b[p],
                    0x6D => len == 4 ? BitConverter.ToSingle(b, p) : BitConverter.ToDouble(b, p),
                    0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, p)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, p + 4) * 10 / 3.0))
                        .ToString(Functions.DateFormat, CultureInfo.InvariantCulture),
                    0x6E => (len == 4 ? BitConverter.ToInt32(b, p) : ((long)BitConverter.ToInt32(b, p) << 32 | BitConverter.ToUInt32(b, p + 4))) / 10000.0,
                    _ => new Guid(b.AsSpan(p, 16)).ToString().ToUpperInvariant()
                };
                p += len;
                break;
            case 0x6A: case 0x6C:
                p += 3;
                x.TypeInfo = b[typeAt..p];
                byte decimalScale = b[p - 1];
                x.Type = new Column(x.Name, "decimal(" + b[p - 2] + "," + decimalScale + ")");
                len = b[p++];
                if (len > 0)
                {
                    var mag = new byte[16];
                    Array.Copy(b, p + 1, mag, 0, len - 1);
                    var d = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), b[p] == 0, decimalScale);
                    x.Value = (double)d;
                }
                p += len;
                break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                int max = BitConverter.ToUInt16(b, p);
                p += 2;
                bool text = type is not (0xA5 or 0xAD);
                if (text) p += 5;
                x.TypeInfo = b[typeAt..p];
                bool unicode = type is 0xE7 or 0xEF;
                x.Type = new Column(x.Name, (unicode ? "nvarchar(" : text ? "varchar(" : "varbinary(") + (max == 0xFFFF ? "max" : (unicode ? max / 2 : max).ToString(CultureInfo.InvariantCulture)) + ")");
                byte[] bytes = null;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(b, p);
                    p += 8;
                    if (total != ulong.MaxValue)
                    {
                        var ms = new MemoryStream();
                        for (uint chunk; (chunk = BitConverter.ToUInt32(b, p)) != 0; p += (int)chunk) { p += 4; ms.Write(b, p, (int)chunk); }
                        p += 4;
                        bytes = ms.ToArray();
                    }
                }
                else
                {
                    len = BitConverter.ToUInt16(b, p);
                    p += 2;
                    if (len != 0xFFFF) { bytes = b[p..(p + len)]; p += len; }
                }
                if (bytes != null) x.Value = !text ? bytes : unicode ? Encoding.Unicode.GetString(bytes) : Gbk.GetString(bytes);
                break;
            case 0x63: case 0x23: case 0x22:   // ntext, text, image: LONGLEN sizes
                p += 4 + (type == 0x22 ? 0 : 5);
                x.TypeInfo = b[typeAt..p];
                x.Type = new Column(x.Name, type == 0x63 ? "nvarchar(max)" : type == 0x23 ? "varchar(max)" : "varbinary(max)");
                len = BitConverter.ToInt32(b, p);
                p += 4;
                if (len >= 0) { x.Value = type == 0x63 ? Encoding.Unicode.GetString(b, p, len) : type == 0x23 ? Gbk.GetString(b, p, len) : b[p..(p + len)]; p += len; }
                break;
            // Parameter types not listed above are refused here, for example date, time, datetime2
            // and table-valued parameters, all of which SQL Server accepts.
            default:
                throw new SqlError("Parameter " + x.Name + ": TDS type 0x" + type.ToString("X2") + " is not supported by the SQL Server stand-in.", 50001);
        }
        return x;
    }

    void TransactionRequest(byte[] b)
    {
        int p = BitConverter.ToInt32(b, 0);
        int request = BitConverter.ToUInt16(b, p);
        p += 2;
        try
        {
            switch (request)
            {
                case 5:
                    engine.Begin();
                    break;
                case 7: case 8:
                    p += 1 + b[p] * 2;
                    bool beginAgain = p < b.Length && (b[p] & 0x01) != 0;
                    if (request == 7) { engine.TranCount = Math.Min(engine.TranCount, 1); engine.Commit(); }
                    else engine.Rollback();
                    if (beginAgain) engine.Begin();
                    break;
                // Only begin, commit and rollback are handled; SQL Server also serves savepoint
                // and other transaction manager requests. The isolation level and transaction name
                // sent with a begin request are ignored.
                default:
                    throw new SqlError("Transaction manager request " + request + " is not supported by the SQL Server stand-in.", 50001);
            }
            Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            Error(e);
            Done(0xFD, 0x02, 0, 0);
        }
    }

    // ---- IReply ----

    public void Done(long count, bool select) =>
        Done((byte)(inRpc ? 0xFF : 0xFD), 0x11, (ushort)(select ? 0xC1 : 0xC5), (ulong)Math.Max(0, count));

    public void Transaction(int change)
    {
        var id = BitConverter.GetBytes(change == 8 ? ++tranId : tranId);
        if (change == 8) EnvChange(8, Bytes(id), new byte[] { 0 });
        else EnvChange((byte)change, new byte[] { 0 }, Bytes(id));
    }

    /// <summary>A result set: COLMETADATA and the rows, written aside first so that a value that does not convert leaves nothing half written.</summary>
    public void Rows(List<Column> columns, List<object[]> rows)
    {
        var ms = new MemoryStream();
        var o = new BinaryWriter(ms, Encoding.Unicode);
        var tds = columns.Select((c, i) => Tds(c, rows, i)).ToList();
        o.Write((byte)0x81);
        o.Write((ushort)columns.Count);
        for (int i = 0; i < columns.Count; i++)
        {
            o.Write(0u);
            o.Write((ushort)0x0009);
            o.Write(tds[i].info);
            o.Write((byte)columns[i].Name.Length);
            o.Write(columns[i].Name.ToCharArray());
        }
        foreach (var row in rows)
        {
            o.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++) WriteValue(o, columns[i], tds[i], row[i]);
        }
        w.Write(ms.ToArray());
    }

    // ---- values ----

    /// <summary>A column's TDS type info (and for text, the maximum length: 0xFFFF sends PLP).</summary>
    static (byte[] info, int max) Tds(Column c, List<object[]> rows, int i)
    {
        var (name, size, scale) = Functions.ParseType(c.Type);
        switch (name)
        {
            case "int": return (new byte[] { 0x26, 4 }, 4);
            case "bigint": return (new byte[] { 0x26, 8 }, 8);
            case "smallint": return (new byte[] { 0x26, 2 }, 2);
            case "tinyint": return (new byte[] { 0x26, 1 }, 1);
            case "bit": return (new byte[] { 0x68, 1 }, 1);
            case "float": case "real": return (new byte[] { 0x6D, 8 }, 8);
            // These types are all reported as datetime, and real as 8-byte float, unlike SQL
            // Server, which sends date, datetime2, smalldatetime and real with their own TDS
            // types.
            case "datetime": case "smalldatetime": case "date": case "datetime2": return (new byte[] { 0x6F, 8 }, 8);
            // Money and smallmoney go out as decimal, not as SQL Server's money type.
            case "decimal": case "numeric": case "money": case "smallmoney":
                int precision = Math.Clamp(size, 1, 38);
                return (new byte[] { 0x6A, DecimalLength(precision), (byte)precision, (byte)Math.Min(scale, precision) }, 0);
        }
        bool unicode = name is not ("varchar" or "char" or "text");
        int max = size <= 0 ? 8000 : Math.Min(8000, unicode ? size * 2 : size);
        foreach (var row in rows ?? new List<object[]>())
        {
            if (row[i] == null) continue;
            int bytes = (unicode ? Encoding.Unicode : Gbk).GetByteCount(Functions.ToText(row[i]));
            if (bytes > 8000) { max = 0xFFFF; break; }
            if (bytes > max) max = 8000;
        }
        if (size == -1 && rows == null) max = 0xFFFF;
        var info = new byte[] { (byte)(unicode ? 0xE7 : 0xA7), (byte)max, (byte)(max >> 8) }.Concat(Collation).ToArray();
        return (info, max);
    }

    static byte DecimalLength(int precision) => (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);

    static void WriteValue(BinaryWriter o, Column c, (byte[] info, int max) tds, object v)
    {
        byte type = tds.info[0];
        if (v == null)
        {
            if (type is 0xE7 or 0xA7) { if (tds.max == 0xFFFF) o.Write(ulong.MaxValue); else o.Write((ushort)0xFFFF); }
            else o.Write((byte)0);
            return;
        }
        switch (type)
        {
            case 0x26:
                long l = Functions.ToLong(v);
                o.Write(tds.info[1]);
                if (tds.info[1] == 1) o.Write((byte)l);
                else if (tds.info[1] == 2) o.Write((short)l);
                else if (tds.info[1] == 4) o.Write(checked((int)l));
                else o.Write(l);
                break;
            case 0x68:
                o.Write((byte)1);
                o.Write((byte)(v is string s && bool.TryParse(s, out bool bl) ? (bl ? 1 : 0) : Functions.ToDouble(v) != 0 ? 1 : 0));
                break;
            case 0x6D:
                o.Write((byte)8);
                o.Write(Functions.ToDouble(v));
                break;
            case 0x6F:
                var d = Functions.ToDate(v);
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks / (double)TimeSpan.TicksPerSecond * 300);
                int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                if (ticks >= 25920000) { days++; ticks = 0; }
                o.Write((byte)8);
                o.Write(days);
                o.Write((uint)ticks);
                break;
            case 0x6A:
                int scale = tds.info[3];
                decimal m = Math.Round(v is long lv ? lv : (decimal)Functions.ToDouble(v), scale, MidpointRounding.AwayFromZero);
                decimal whole = decimal.Truncate(Math.Abs(m) * Pow10(scale));
                var bits = decimal.GetBits(whole);
                var mag = new byte[16];
                Buffer.BlockCopy(bits, 0, mag, 0, 12);
                o.Write(tds.info[1]);
                o.Write((byte)(m < 0 ? 0 : 1));
                o.Write(mag, 0, tds.info[1] - 1);
                break;
            default:
                byte[] bytes = (type == 0xE7 ? Encoding.Unicode : Gbk).GetBytes(Functions.ToText(v));
                if (tds.max == 0xFFFF)
                {
                    o.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { o.Write((uint)bytes.Length); o.Write(bytes); }
                    o.Write(0u);
                }
                else
                {
                    o.Write((ushort)bytes.Length);
                    o.Write(bytes);
                }
                break;
        }
    }

    static decimal Pow10(int n)
    {
        decimal p = 1;
        for (int i = 0; i < n; i++) p *= 10;
        return p;
    }

    // ---- tokens ----

    void Done(byte token, ushort status, ushort command, ulong count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    void Error(Exception e)
    {
        var se = e as SqlError ?? new SqlError("SQL Server stand-in internal error: " + e.Message, 50001);
        if (se.Number != 50000 && e is not SqlError) Console.Error.WriteLine("session " + spid + ": " + e);
        string msg = se.Message.Length > 4000 ? se.Message.Substring(0, 4000) : se.Message;
        const string server = "STANDIN";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        w.Write(se.Number);
        w.Write(se.State);
        w.Write(se.Class);
        w.Write((ushort)msg.Length);
        w.Write(msg.ToCharArray());
        BVarChar(server);
        BVarChar("");
        // The error's line number is always 1 and its procedure name empty, where SQL Server
        // reports the actual batch line and procedure.
        w.Write(1);
        engine?.CheckTransaction();
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    /// <summary>B_VARCHAR bytes: a char count, then UTF-16.</summary>
    static byte[] Text(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
    /// <summary>B_VARBYTE bytes.</summary>
    static byte[] Bytes(byte[] b) => new[] { (byte)b.Length }.Concat(b).ToArray();

    void BVarChar(string s)
    {
        w.Write((byte)s.Length);
        w.Write(s.ToCharArray());
    }
}
