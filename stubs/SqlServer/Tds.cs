// Stand-in for Microsoft SQL Server (for this project's tests and local runs), not the real server.
// TDS wire protocol as SqlClient speaks it: packets, PRELOGIN, LOGIN7, SQL batches, RPC, result tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public enum CT { Int, Big, Flt, Bit, Dt, Dec, Str, Max }

public sealed class ResultSet { public string[] Names, Decls; public List<object[]> Rows = new(); }

public sealed class RpcParam { public string Name; public byte Status, Type, Scale; public int MaxLen; public object Value; }

/// <summary>Collects the tokens of one reply; DONE tokens get the MORE bit except the last.</summary>
public sealed class TdsOut
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream ms = new();
    readonly List<int> dones = new();
    public bool InProc;

    public void B(int b) => ms.WriteByte((byte)b);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void Ucs(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { B(s.Length); Ucs(s); }

    public void Done(int status, int cmd, long count, int token = 0)
    {
        dones.Add((int)ms.Position);
        B(token != 0 ? token : InProc ? 0xFF : 0xFD); U16(status); U16(cmd); I64(count);
    }

    public void Error(int number, string msg, byte cls)
    {
        const string srv = "STANDIN";
        B(0xAA); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + srv.Length * 2 + 1 + 4);
        // The ERROR token carries a fixed state, server name and line number 1, whereas SQL Server
        // gives the real state and the line of the batch that failed.
        I32(number); B(1); B(cls); U16(msg.Length); Ucs(msg); BVar(srv); B(0); I32(1);
    }

    public void EnvChange(int type, string now, string old)
    {
        B(0xE3); U16(1 + 1 + now.Length * 2 + 1 + old.Length * 2); B(type); BVar(now); BVar(old);
    }

    public void TypeInfo(CT t, int scale)
    {
        switch (t)
        {
            case CT.Int: B(0x26); B(4); break;
            case CT.Big: B(0x26); B(8); break;
            case CT.Flt: B(0x6D); B(8); break;
            case CT.Bit: B(0x68); B(1); break;
            case CT.Dt: B(0x6F); B(8); break;
            case CT.Dec: B(0x6A); B(17); B(38); B(scale); break;
            // Every text column gets the same Unicode string type and fixed collation whatever its
            // declared type, where SQL Server reports the column's real type.
            default: B(0xE7); U16(t == CT.Max ? 0xFFFF : 8000); Bytes(Collation); break;
        }
    }

    public void Value(CT t, int scale, object v)
    {
        if (v == null)
        {
            if (t == CT.Str) U16(0xFFFF); else if (t == CT.Max) I64(-1); else B(0);
            return;
        }
        switch (t)
        {
            case CT.Int: B(4); I32(Convert.ToInt32(v)); break;
            case CT.Big: B(8); I64(Convert.ToInt64(v)); break;
            case CT.Flt: B(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
            case CT.Bit: B(1); B(Convert.ToInt64(v) != 0 ? 1 : 0); break;
            case CT.Dt:
                var d = v as DateTime? ?? Funcs.ParseIso(v).Value;
                B(8); I32((d.Date - new DateTime(1900, 1, 1)).Days); I32((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)); break;
            case CT.Dec:
                var m = new BigInteger(Math.Round(Convert.ToDecimal(v) * (decimal)Math.Pow(10, scale)));
                B(17); B(m.Sign < 0 ? 0 : 1);
                var mb = new byte[16]; BigInteger.Abs(m).TryWriteBytes(mb, out _, isUnsigned: true); Bytes(mb); break;
            case CT.Max:
                var pb = Encoding.Unicode.GetBytes(Funcs.Text(v)); I64(pb.Length);
                if (pb.Length > 0) { I32(pb.Length); Bytes(pb); }
                I32(0); break;
            default: var sb = Encoding.Unicode.GetBytes(Funcs.Text(v)); U16(sb.Length); Bytes(sb); break;
        }
    }

    public void Rows(ResultSet rs)
    {
        int n = rs.Names.Length; var types = new (CT t, int s)[n];
        for (int i = 0; i < n; i++) types[i] = Pick(rs.Decls[i], rs.Rows.Select(r => r[i]).Where(v => v != null).ToList());
        B(0x81); U16(n);
        for (int i = 0; i < n; i++)
        {
            I32(0); U16(0x0001 | 0x0008); TypeInfo(types[i].t, types[i].s);
            // Names containing a space, parenthesis or quote are sent empty, so an alias such as
            // "Full Name" reaches the client without its name, unlike SQL Server.
            var name = rs.Names[i].IndexOfAny(new[] { ' ', '(', '\'' }) >= 0 ? "" : rs.Names[i]; BVar(name);
        }
        foreach (var r in rs.Rows) { B(0xD1); for (int i = 0; i < n; i++) Value(types[i].t, types[i].s, r[i]); }
    }

    /// <summary>Result column type: the declared type where the values fit it, otherwise what the values are.</summary>
    static (CT, int) Pick(string decl, List<object> vals)
    {
        var d = (decl ?? "").ToUpperInvariant();
        bool allLong = vals.All(v => v is long), allNum = vals.All(v => v is long or double);
        bool fits32 = allLong && vals.All(v => (long)v is >= int.MinValue and <= int.MaxValue);
        // The reported type follows the values: an INT column holding a non-integer value is sent
        // as float or text, whereas SQL Server always reports the declared type.
        if (d.Contains("INT") && allLong) return (d.Contains("BIG") || !fits32 ? CT.Big : CT.Int, 0);
        if (d == "BIT" && allLong) return (CT.Bit, 0);
        if ((d.Contains("NUMERIC") || d.Contains("DECIMAL") || d.Contains("MONEY")) && allNum)
        {
            var p = d.Split('(', ',', ')');
            return (CT.Dec, p.Length > 2 && int.TryParse(p[2], out var s) ? s : d.Contains("MONEY") ? 4 : 0);
        }
        if ((d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUB")) && allNum) return (CT.Flt, 0);
        if ((d.Contains("DATE") || d.Contains("TIME")) && vals.All(v => Funcs.ParseIso(v) != null)) return (CT.Dt, 0);
        bool max = vals.Any(v => v is string s && s.Length > 4000);
        if (TSql.TypeKind(d) == 'T' || vals.Count == 0) return (max ? CT.Max : CT.Str, 0);
        if (allLong) return (fits32 ? CT.Int : CT.Big, 0);
        if (allNum) return (CT.Flt, 0);
        if (vals.All(v => v is string s && s.Length >= 19 && Funcs.ParseIso(s) != null)) return (CT.Dt, 0);
        return (max ? CT.Max : CT.Str, 0);
    }

    public byte[] Raw() => ms.ToArray();

    public byte[] Finish()
    {
        if (dones.Count == 0) Done(0, 0, 0);
        var buf = ms.ToArray();
        foreach (var p in dones.Take(dones.Count - 1)) buf[p + 1] |= 0x01;
        return buf;
    }
}

public static class Tds
{
    public static void Serve(TcpClient client, string dbFile)
    {
        Session s = null; int packetSize = 4096;
        try
        {
            using var st = client.GetStream();
            while (Read(st) is var (type, status, data) && data != null)
            {
                byte[] reply;
                if (type == 0x12) reply = PreLogin();
                else if (type == 0x10)
                {
                    // Login reads only the packet size and database name; the user name and
                    // password are never checked and any database name is accepted, unlike SQL
                    // Server, which rejects a failed login.
                    int want = BitConverter.ToInt32(data, 8);
                    packetSize = want == 0 ? 4096 : Math.Clamp(want, 512, 32767);
                    s ??= new Session(dbFile);
                    int dbOff = BitConverter.ToUInt16(data, 68), dbLen = BitConverter.ToUInt16(data, 70);
                    var db = dbLen > 0 ? Encoding.Unicode.GetString(data, dbOff, dbLen * 2) : "master";
                    var o = new TdsOut();
                    o.EnvChange(1, db, "master");
                    o.B(0xE3); o.U16(1 + 1 + 5 + 1); o.B(7); o.B(5); o.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); o.B(0);
                    o.EnvChange(4, packetSize.ToString(), "4096");
                    const string prog = "Microsoft SQL Server";
                    o.B(0xAD); o.U16(1 + 4 + 1 + prog.Length * 2 + 4); o.B(1); o.Bytes(new byte[] { 0x74, 0, 0, 4 }); o.BVar(prog); o.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
                    o.Done(0, 0, 0); reply = o.Finish();
                }
                else if (type is 0x01 or 0x03 && s != null)
                {
                    if ((status & 0x18) != 0) s.Reset();
                    reply = type == 0x01 ? s.SqlBatch(Encoding.Unicode.GetString(data, Headers(data), data.Length - Headers(data))) : s.Rpc(ParseRpc(data));
                }
                else { var o = new TdsOut(); o.Done(type == 0x06 ? 0x20 : 0, 0, 0); reply = o.Finish(); }
                Write(st, reply, packetSize);
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { s?.Dispose(); client.Dispose(); }
    }

    static (byte, byte, byte[]) Read(Stream st)
    {
        var msg = new MemoryStream(); var h = new byte[8]; byte type = 0, status = 0;
        while (true)
        {
            if (!Fill(st, h)) return (0, 0, null);
            if (msg.Length == 0) { type = h[0]; status = h[1]; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2)) - 8];
            if (!Fill(st, body)) return (0, 0, null);
            msg.Write(body);
            if ((h[1] & 0x01) != 0) return (type, status, msg.ToArray());
        }
    }

    static bool Fill(Stream st, byte[] b)
    {
        for (int n = 0; n < b.Length;) { int r = st.Read(b, n, b.Length - n); if (r <= 0) return false; n += r; }
        return true;
    }

    static void Write(Stream st, byte[] data, int size)
    {
        int off = 0; byte id = 1;
        do
        {
            int n = Math.Min(size - 8, data.Length - off);
            var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8)); p[5] = 51; p[6] = id++;
            Array.Copy(data, off, p, 8, n); st.Write(p); off += n;
        } while (off < data.Length);
    }

    static byte[] PreLogin()
    {
        var o = new TdsOut();
        byte[][] opts = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 }; int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++) { o.B(ids[i]); o.B(off >> 8); o.B(off & 0xFF); o.B(0); o.B(opts[i].Length); off += opts[i].Length; }
        o.B(0xFF);
        foreach (var b in opts) o.Bytes(b);
        return o.Raw();
    }

    static int Headers(byte[] d) => d.Length >= 4 && BitConverter.ToInt32(d, 0) is int n && n >= 4 && n <= d.Length && n < 1024 ? n : 0;

    static List<(string, List<RpcParam>)> ParseRpc(byte[] d)
    {
        var r = new List<(string, List<RpcParam>)>(); int p = Headers(d);
        while (p < d.Length)
        {
            int len = BitConverter.ToUInt16(d, p); p += 2; string name;
            if (len == 0xFFFF) { int id = BitConverter.ToUInt16(d, p); p += 2; name = id == 10 ? "sp_executesql" : "#proc" + id; }
            else { name = Encoding.Unicode.GetString(d, p, len * 2); p += len * 2; }
            p += 2;
            var ps = new List<RpcParam>();
            while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF && d[p] != 0xFE)
            {
                var x = new RpcParam(); int nl = d[p++];
                x.Name = Encoding.Unicode.GetString(d, p, nl * 2); p += nl * 2; x.Status = d[p++];
                x.Value = ReadValue(d, ref p, x); ps.Add(x);
            }
            r.Add((name, ps));
            if (p < d.Length) p++;
        }
        return r;
    }

    static object ReadValue(byte[] d, ref int p, RpcParam x)
    {
        byte t = x.Type = d[p++]; int len;
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                x.MaxLen = d[p++]; len = d[p++]; p += len; if (len == 0) return null;
                var s = d.AsSpan(p - len, len);
                return t switch
                {
                    0x26 => len == 1 ? s[0] : len == 2 ? BitConverter.ToInt16(s) : len == 4 ? BitConverter.ToInt32(s) : BitConverter.ToInt64(s),
                    0x68 => s[0] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(s) : BitConverter.ToDouble(s),
                    0x6E => len == 4 ? BitConverter.ToInt32(s) / 10000m : ((long)BitConverter.ToInt32(s) << 32 | BitConverter.ToUInt32(s[4..])) / 10000m,
                    0x6F => len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(s)).AddMinutes(BitConverter.ToUInt16(s[2..]))
                                     : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(s)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(s[4..]) / 0.3)),
                    _ => new Guid(s).ToString()
                };
            case 0x6A: case 0x6C:
                x.MaxLen = d[p++]; p++; x.Scale = d[p++]; len = d[p++]; p += len; if (len == 0) return null;
                var mag = new BigInteger(d.AsSpan(p - len + 1, len - 1), isUnsigned: true);
                return (decimal)mag / (decimal)Math.Pow(10, x.Scale) * (d[p - len] == 0 ? -1 : 1);
            case 0x23: case 0x63:
                x.MaxLen = BitConverter.ToInt32(d, p); p += 9;
                len = BitConverter.ToInt32(d, p); p += 4; if (len < 0) return null; p += len;
                return (t == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(d, p - len, len);
            default:
                x.MaxLen = BitConverter.ToUInt16(d, p); p += 2;
                bool text = t is 0xA7 or 0xAF or 0xE7 or 0xEF; if (text) p += 5;
                byte[] raw;
                if (x.MaxLen == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(d, p); p += 8; if (total == ulong.MaxValue) return null;
                    var ms = new MemoryStream();
                    for (int c; (c = BitConverter.ToInt32(d, p)) != 0; p += 4 + c) ms.Write(d, p + 4, c);
                    p += 4; raw = ms.ToArray();
                }
                else { len = BitConverter.ToUInt16(d, p); p += 2; if (len == 0xFFFF) return null; raw = d[p..(p + len)]; p += len; }
                return !text ? raw : (t is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(raw);
        }
    }

    public static (CT, int) OutType(RpcParam p) => p.Type switch
    {
        0x26 => (p.MaxLen == 8 ? CT.Big : CT.Int, 0), 0x68 => (CT.Bit, 0), 0x6D => (CT.Flt, 0), 0x6F => (CT.Dt, 0),
        0x6A or 0x6C or 0x6E => (CT.Dec, p.Type == 0x6E ? 4 : p.Scale), _ => (CT.Str, 0)
    };

    public static string SqlType(RpcParam p) => p.Type switch
    {
        0x26 => p.MaxLen == 8 ? "BIGINT" : "INT", 0x68 => "BIT", 0x6D => "FLOAT", 0x6F => "DATETIME", 0x6A or 0x6C or 0x6E => "NUMERIC", 0xA7 or 0xAF or 0xE7 or 0xEF or 0x23 or 0x63 => "NVARCHAR", _ => ""
    };
}
