// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// The TDS 7.4 wire format ([MS-TDS]): packets, PRELOGIN, LOGIN7, RPC parameter values and the reply tokens.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace MsSqlServer;

/// <summary>Wire types of result columns.</summary>
enum CT { Int1, Int2, Int4, Int8, Bit, Float, Dec, DateTime, NVarChar, VarBinary, Guid }

/// <summary>A result column; Prec/Scale for decimals, Max for (n)varchar(max) / varbinary(max).</summary>
sealed record Col(string Name, CT Type, byte Prec = 0, byte Scale = 0, bool Max = false);

/// <summary>Reads whole request messages and sends replies split into packets.</summary>
sealed class TdsPipe(Stream s)
{
    public int PacketSize = 4096;

    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var data = new MemoryStream();
        var head = new byte[8];
        byte status = 0;
        do
        {
            if (!Fill(head)) return null;
            status |= head[1];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (!Fill(body)) return null;
            data.Write(body);
        } while ((head[1] & 1) == 0);
        return (head[0], status, data.ToArray());
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = s.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    public void Send(byte[] data)
    {
        int off = 0, id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - off);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(off + n == data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            // Every reply packet carries the fixed SPID 51 in bytes 4–5, whatever the connection.
            // A real SQL Server puts the session's own server process ID there, so concurrent
            // connections to this stub all report the same session.
            p[5] = 51;
            p[6] = (byte)id++;
            data.AsSpan(off, n).CopyTo(p.AsSpan(8));
            s.Write(p);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Reads the parts of a request message.</summary>
sealed class TdsReader(byte[] d)
{
    public int Pos;
    public bool End => Pos >= d.Length;
    public byte Peek => d[Pos];
    public byte U8() => d[Pos++];
    public ushort U16() { Pos += 2; return BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(Pos - 2)); }
    public int I32() { Pos += 4; return BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos - 4)); }
    public byte[] Bytes(int n) { Pos += n; return d.AsSpan(Pos - n, n).ToArray(); }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BStr() => Str(U8());
    public string Rest() => Encoding.Unicode.GetString(d, Pos, d.Length - Pos);
    public void SkipHeaders() => Pos += BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos));

    /// <summary>One RPC parameter (the types SqlClient sends): its name and its value, made ready to bind to SQLite.</summary>
    public (string Name, object? Value) Param()
    {
        var name = BStr();
        U8();
        byte t = U8();
        if (t is 0x6A or 0x6C) return (name, Decimal());
        if (t is 0xE7 or 0xEF or 0xA7 or 0xAF) return (name, Text(t));
        if (t is 0xA5 or 0xAD) return (name, Var(U16()));
        // Only integer, bit, float, decimal, datetime, uniqueidentifier, (n)char/(n)varchar and
        // (var)binary parameters are accepted; anything else, such as date, datetime2, time or
        // money, raises error 50000. A real SQL Server accepts all of those TDS types as RPC
        // parameters.
        if (t is not (0x26 or 0x68 or 0x6D or 0x6F or 0x24))
            throw new SqlError(50000, $"The stand-in SQL Server does not take parameters of TDS type 0x{t:X2}.");
        U8();
        var b = Bytes(U8());
        return (name, b.Length == 0 ? null : t switch
        {
            0x26 => b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
            0x68 => (long)b[0],
            0x6D => b.Length == 8 ? BitConverter.ToDouble(b) : BitConverter.ToSingle(b),
            0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)).ToString(Tds.DateFormat),
            _ => (object)new Guid(b).ToString("D").ToUpperInvariant()
        });
    }

    object? Decimal()
    {
        U8();
        U8();
        byte scale = U8();
        int n = U8();
        if (n == 0) return null;
        bool negative = U8() == 0;
        var m = new BigInteger(Bytes(n - 1), isUnsigned: true);
        if (m >= BigInteger.One << 96 || scale > 28) return (negative ? -1 : 1) * (double)m / Math.Pow(10, scale);
        return Tds.Number(new decimal((int)(uint)(m & uint.MaxValue), (int)(uint)(m >> 32 & uint.MaxValue), (int)(uint)(m >> 64), negative, scale));
    }

    object? Text(byte t)
    {
        ushort max = U16();
        var collation = Bytes(5);
        var b = max == 0xFFFF ? Plp() : Var(max);
        if (b == null) return null;
        return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Tds.CodePage(collation).GetString(b);
    }

    byte[]? Var(ushort max)
    {
        if (max == 0xFFFF) return Plp();
        // A length of 0xFFFF marks a NULL value. This check only runs on the non-max path, since a
        // max length of 0xFFFF already returned through Plp above.
        int n = U16();
        return n == 0xFFFF ? null : Bytes(n);
    }

    byte[]? Plp()
    {
        Pos += 8;
        if (BinaryPrimitives.ReadUInt64LittleEndian(d.AsSpan(Pos - 8)) == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }
}

/// <summary>Builds a reply: a sequence of tokens.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    readonly BinaryWriter w;
    public TdsWriter() => w = new BinaryWriter(ms);
    public byte[] ToArray() => ms.ToArray();

    void Chars(string s) => w.Write(Encoding.Unicode.GetBytes(s));
    void BStr(string s) { w.Write((byte)s.Length); Chars(s); }

    public void Env(byte type, string now, string was)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + 2 * (now.Length + was.Length)));
        w.Write(type);
        BStr(now);
        BStr(was);
    }

    public void EnvBytes(byte type, byte[] now, byte[] was)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + now.Length + was.Length));
        w.Write(type);
        w.Write((byte)now.Length);
        w.Write(now);
        w.Write((byte)was.Length);
        w.Write(was);
    }

    public void LoginAck()
    {
        const string name = "Microsoft SQL Server";
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + 2 * name.Length));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 });
        BStr(name);
        w.Write(Tds.Version.AsSpan(0, 4));
    }

    public void Message(bool error, int number, byte cls, string text)
    {
        const string server = "stand-in";
        w.Write((byte)(error ? 0xAA : 0xAB));
        w.Write((ushort)(14 + 2 * (text.Length + server.Length)));
        w.Write(number);
        w.Write((byte)1);
        w.Write(cls);
        w.Write((ushort)text.Length);
        Chars(text);
        BStr(server);
        // The procedure name is always empty and the line number (next line) is always 1, and the
        // state byte written above is always 1. A real SQL Server reports the failing procedure,
        // line and state, so clients that read SqlError.LineNumber or State see fixed values here.
        w.Write((byte)0);
        w.Write(1);
    }

    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(cmd);
        w.Write(count);
    }

    public void ReturnStatus(int value)
    {
        w.Write((byte)0x79);
        w.Write(value);
    }

    public void Columns(IReadOnlyList<Col> cols)
    {
        w.Write((byte)0x81);
        w.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            w.Write(0u);
            w.Write((ushort)1);
            switch (c.Type)
            {
                case CT.Int1 or CT.Int2 or CT.Int4 or CT.Int8: w.Write((byte)0x26); w.Write((byte)IntSize(c.Type)); break;
                case CT.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case CT.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case CT.Dec: w.Write((byte)0x6A); w.Write(DecSize(c.Prec)); w.Write(c.Prec); w.Write(c.Scale); break;
                case CT.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                case CT.NVarChar: w.Write((byte)0xE7); w.Write((ushort)(c.Max ? 0xFFFF : 8000)); w.Write(Tds.Collation); break;
                case CT.VarBinary: w.Write((byte)0xA5); w.Write((ushort)(c.Max ? 0xFFFF : 8000)); break;
                case CT.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
            }
            BStr(c.Name);
        }
    }

    static int IntSize(CT t) => t switch { CT.Int1 => 1, CT.Int2 => 2, CT.Int4 => 4, _ => 8 };
    static byte DecSize(byte prec) => (byte)(prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17);

    /// <summary>One ROW token; the values are already converted to the columns' CLR types.</summary>
    public void Row(IReadOnlyList<Col> cols, object?[] row)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            var v = row[i];
            if (v == null)
            {
                if (c.Type is CT.NVarChar or CT.VarBinary)
                {
                    if (c.Max) w.Write(ulong.MaxValue); else w.Write((ushort)0xFFFF);
                }
                else w.Write((byte)0);
                continue;
            }
            switch (c.Type)
            {
                case CT.Int1 or CT.Int2 or CT.Int4 or CT.Int8:
                    int n = IntSize(c.Type);
                    w.Write((byte)n);
                    w.Write(BitConverter.GetBytes((long)v), 0, n);
                    break;
                case CT.Bit: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
                case CT.Float: w.Write((byte)8); w.Write((double)v); break;
                case CT.Dec:
                    var d = (decimal)v;
                    int size = DecSize(c.Prec);
                    var mag = new byte[size - 1];
                    Mantissa(d, c.Scale).ToByteArray(isUnsigned: true).AsSpan().CopyTo(mag);
                    w.Write((byte)size);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(mag);
                    break;
                case CT.DateTime:
                    var at = (DateTime)v;
                    w.Write((byte)8);
                    w.Write((at.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(at.TimeOfDay.Ticks * 3 / 100000.0));
                    break;
                case CT.NVarChar or CT.VarBinary:
                    var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    if (!c.Max) { w.Write((ushort)b.Length); w.Write(b); break; }
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                    w.Write(0);
                    break;
                case CT.Guid: w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
            }
        }
    }

    static BigInteger Mantissa(decimal d, int scale)
    {
        var b = decimal.GetBits(Math.Round(Math.Abs(d), Math.Min(scale, 28)));
        var m = (BigInteger)(uint)b[2] << 64 | (BigInteger)(uint)b[1] << 32 | (uint)b[0];
        int s = (b[3] >> 16) & 0xFF;
        return s <= scale ? m * BigInteger.Pow(10, scale - s) : m / BigInteger.Pow(10, s - scale);
    }
}

static class Tds
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    /// <summary>16.0.1000, as a SQL Server 2022 reports itself.</summary>
    public static readonly byte[] Version = [16, 0, 0x03, 0xE8, 0, 0];
    /// <summary>Polish_CI_AS: LCID 0x415, case-, kana- and width-insensitive, code page 1250.</summary>
    public static readonly byte[] Collation = [0x15, 0x04, 0xD0, 0x00, 0x00];

    static Tds() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>The code page of a varchar value: 1250 for a Polish collation, else 1252.</summary>
    public static Encoding CodePage(byte[] collation) => Encoding.GetEncoding((collation[0] | collation[1] << 8) == 0x415 ? 1250 : 1252);

    /// <summary>A decimal as SQLite keeps it: an integer when whole, else a double.</summary>
    public static object Number(decimal d) => d == decimal.Truncate(d) && d >= long.MinValue && d <= long.MaxValue ? (long)d : (object)(double)d;

    /// <summary>PRELOGIN reply: version, encryption not supported, no instance, no MARS.</summary>
    public static byte[] PreLogin()
    {
        byte[] opts = [0, 1, 2, 3, 4];
        byte[][] vals = [Version, [2], [0], [], [0]];
        var b = new List<byte>();
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            b.AddRange([opts[i], (byte)(off >> 8), (byte)off, 0, (byte)vals[i].Length]);
            off += vals[i].Length;
        }
        b.Add(0xFF);
        foreach (var v in vals) b.AddRange(v);
        return [.. b];
    }

    /// <summary>The user, password, database and packet size of a LOGIN7 message.</summary>
    public static (string User, string Password, string Database, int PacketSize) Login7(byte[] d)
    {
        int U16(int at) => d[at] | d[at + 1] << 8;
        string Str(int at) => Encoding.Unicode.GetString(d, U16(at), U16(at + 2) * 2);
        var pw = d.AsSpan(U16(44), U16(46) * 2).ToArray();
        for (int i = 0; i < pw.Length; i++)
        {
            int b = pw[i] ^ 0xA5;
            pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        return (Str(40), Encoding.Unicode.GetString(pw), Str(68), BitConverter.ToInt32(d, 8));
    }
}

/// <summary>An error to report to the client as an ERROR token.</summary>
sealed class SqlError(int number, string message, byte cls = 16) : Exception(message)
{
    public int Number => number;
    public byte Class => cls;
}
