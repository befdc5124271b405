// Stand-in for SQL Server's side of the TDS wire format ([MS-TDS]): byte reader/writer and the
// SQL types (declared types, incoming TYPE_INFO of RPC parameters, values on the wire).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace Servers.Tds;

/// <summary>
/// Reads and writes TDS bytes for the stub server. W appends little-endian numbers and UTF-16
/// strings to a growing stream. R walks a received byte array with a moving position. SqlType turns
/// a type declaration or an incoming TYPE_INFO into a single type that can convert, write and read
/// values. Incoming parameters go through ReadInfo and then ReadValue. Result values go through
/// Conv, then WriteInfo and WriteValue.
/// </summary>
public class W
{
    public readonly MemoryStream S = new();
    public int Pos => (int)S.Length;
    public void U8(int v) => S.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); S.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); S.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => S.Write(b);
    public void Str(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BStr(string? s) { s ??= ""; U8(s.Length); Str(s); }
    public void UsStr(string s) { U16(s.Length); Str(s); }
    /// <summary>Writes a 2-byte token length placeholder; call the returned action after the token body.</summary>
    public Action Len16() { int at = Pos; U16(0); return () => { var b = S.GetBuffer(); int n = Pos - at - 2; b[at] = (byte)n; b[at + 1] = (byte)(n >> 8); }; }
}

public sealed class R(byte[] b, int p = 0)
{
    public int P = p;
    public int Left => b.Length - P;
    public byte Peek => b[P];
    public byte U8() => b[P++];
    public int U16() { int v = b[P] | b[P + 1] << 8; P += 2; return v; }
    public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P)); P += 4; return v; }
    public long I64() { long v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(P)); P += 8; return v; }
    public byte[] Take(int n) { var r = b.AsSpan(P, n).ToArray(); P += n; return r; }
    public string Str(int chars) { var s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }
    public string BStr() => Str(U8());
    public string UsStr() => Str(U16());
}

/// <summary>A SQL type: parsed from a declaration ("nvarchar(50)", "decimal(18,2)", "dbo.ListaId")
/// or from an incoming TYPE_INFO. Always written to the client in one normalized wire form.</summary>
public sealed class SqlType
{
    public string Name = "int";      // normalized T-SQL name
    public int Size;                 // chars or bytes, -1 = max
    public byte Prec, Scale;
    public char Kind;                // i int, b bit, d decimal, f float, s string, x binary, t datetime, T datetime2, D date, h time, g guid, v table
    public int DbType;               // System.Data.SqlDbType value (for DeriveParameters)
    public string? TableType;        // for table-valued parameters
    public List<(string Name, SqlType Type)>? Columns;
    // incoming wire info
    byte tds; bool plp; List<int>? colFlags;

    static readonly Dictionary<string, (char k, int db, int size)> Known = new(StringComparer.OrdinalIgnoreCase)
    {
        ["int"] = ('i', 8, 4), ["integer"] = ('i', 8, 4), ["bigint"] = ('i', 0, 8), ["smallint"] = ('i', 16, 2), ["tinyint"] = ('i', 20, 1),
        ["bit"] = ('b', 2, 1), ["boolean"] = ('b', 2, 1), ["decimal"] = ('d', 5, 0), ["numeric"] = ('d', 5, 0), ["money"] = ('d', 9, 0), ["smallmoney"] = ('d', 17, 0),
        ["float"] = ('f', 6, 8), ["real"] = ('f', 13, 4), ["double"] = ('f', 6, 8),
        ["nvarchar"] = ('s', 12, 4000), ["varchar"] = ('s', 22, 8000), ["nchar"] = ('s', 10, 1), ["char"] = ('s', 3, 1), ["text"] = ('s', 18, -1),
        ["ntext"] = ('s', 11, -1), ["sysname"] = ('s', 12, 128), ["xml"] = ('s', 25, -1), ["sql_variant"] = ('s', 23, -1),
        ["varbinary"] = ('x', 21, 8000), ["binary"] = ('x', 1, 1), ["image"] = ('x', 7, -1), ["blob"] = ('x', 21, -1), ["timestamp"] = ('x', 19, 8), ["rowversion"] = ('x', 19, 8),
        ["datetime"] = ('t', 4, 8), ["smalldatetime"] = ('t', 15, 8), ["datetime2"] = ('T', 33, 7), ["datetimeoffset"] = ('T', 34, 7), ["date"] = ('D', 31, 3),
        ["time"] = ('h', 32, 7), ["uniqueidentifier"] = ('g', 14, 16),
    };

    public static SqlType Parse(string decl) => TryParse(decl) ?? throw new ArgumentException("Unknown SQL type: " + decl);

    public static SqlType? TryParse(string? decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        decl = decl.Trim();
        int paren = decl.IndexOf('(');
        string name = (paren < 0 ? decl : decl[..paren]).Trim().Trim('[', ']');
        string[] args = paren < 0 ? [] : decl[(paren + 1)..].TrimEnd(')', ' ').Split(',', StringSplitOptions.TrimEntries);
        if (!Known.TryGetValue(name, out var k))
        {
            var cols = Procs.FindTableType(name);
            return cols == null ? null : new SqlType { Name = "table", Kind = 'v', DbType = 30, TableType = Procs.Key(name), Columns = cols };
        }
        var t = new SqlType { Name = name.ToLowerInvariant(), Kind = k.k, DbType = k.db, Size = k.size };
        int A(int i, int def) => args.Length > i && int.TryParse(args[i], out var v) ? v : def;
        switch (t.Kind)
        {
            case 's': case 'x':
                if (args.Length > 0) t.Size = args[0].Equals("max", StringComparison.OrdinalIgnoreCase) || A(0, -1) <= 0 ? -1 : A(0, -1);
                break;
            case 'd':
                (t.Prec, t.Scale) = t.DbType == 9 ? ((byte)19, (byte)4) : t.DbType == 17 ? ((byte)10, (byte)4) : ((byte)A(0, 18), (byte)A(1, 0));
                break;
            case 'T': case 'h': t.Scale = (byte)A(0, 7); break;
        }
        if (t.Name == "integer") t.Name = "int";
        return t;
    }

    public override string ToString() => Kind switch
    {
        's' or 'x' when Name is not ("xml" or "text" or "ntext" or "image" or "sql_variant" or "timestamp" or "rowversion") => $"{Name}({(Size < 0 ? "max" : Size)})", 'd' => $"{Name}({Prec},{Scale})", 'v' => TableType!, _ => Name
    };

    // ---------- writing (server -> client) ----------
    bool WirePlp => (Kind == 's' && (Size < 0 || Size > 4000)) || (Kind == 'x' && (Size < 0 || Size > 8000));
    static int DecLen(int p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;
    int TimeLen => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
    /// <summary>
    /// Every nvarchar column sent to the client carries this one collation, whereas SQL Server
    /// sends each column's own collation.
    /// </summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS

    public void WriteInfo(W w)
    {
        switch (Kind)
        {
            case 'i': w.U8(0x26); w.U8(Size); break;
            case 'b': w.U8(0x68); w.U8(1); break;
            // money and smallmoney go out here as decimal(19,4) and decimal(10,4), unlike SQL
            // Server, which sends them as MONEYN.
            case 'd': w.U8(0x6A); w.U8(DecLen(Prec)); w.U8(Prec); w.U8(Scale); break;
            case 'f': w.U8(0x6D); w.U8(Size == 4 ? 4 : 8); break;
            // Every string type, including varchar, char, text, ntext and xml, goes out as
            // nvarchar, or as nvarchar(max) above 4000 characters. SQL Server instead sends
            // varchar, char, text and xml in their own wire types.
            case 's': w.U8(0xE7); w.U16(WirePlp ? 0xFFFF : Size * 2); w.Bytes(Collation); break;
            // binary, image, timestamp and rowversion all go out as varbinary, whereas SQL Server
            // sends binary and timestamp as BIGBINARY and image as IMAGE.
            case 'x': w.U8(0xA5); w.U16(WirePlp ? 0xFFFF : Size); break;
            // smalldatetime goes out as an 8-byte datetime, while SQL Server sends it with length
            // 4.
            case 't': w.U8(0x6F); w.U8(8); break;
            // datetimeoffset goes out as datetime2, and WriteValue writes no offset for it. SQL
            // Server sends it as DATETIMEOFFSETN with the offset.
            case 'T': w.U8(0x2A); w.U8(Scale); break;
            case 'D': w.U8(0x28); break;
            case 'h': w.U8(0x29); w.U8(Scale); break;
            case 'g': w.U8(0x24); w.U8(16); break;
            default: throw new NotSupportedException("Cannot send type " + this);
        }
    }

    /// <summary>Converts a value (SQLite or CLR) to the CLR type written for this SQL type. Throws if impossible.</summary>
    public object? Conv(object? v)
    {
        if (v is null or DBNull) return null;
        var ci = CultureInfo.InvariantCulture;
        switch (Kind)
        {
            case 'i': return Size switch { 1 => Convert.ToByte(v, ci), 2 => Convert.ToInt16(v, ci), 4 => Convert.ToInt32(v, ci), _ => (object)Convert.ToInt64(v, ci) };
            case 'b': return v is string sb ? sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, ci);
            case 'd':
                var d = Math.Round(v is string sd ? decimal.Parse(sd, NumberStyles.Float, ci) : Convert.ToDecimal(v, ci), Scale, MidpointRounding.AwayFromZero);
                if (Prec - Scale < 29 && Math.Abs(d) >= Pow10(Prec - Scale)) throw new OverflowException();
                return d;
            case 'f': return Size == 4 ? Convert.ToSingle(v, ci) : (object)Convert.ToDouble(v, ci);
            case 's':
                var s = v switch { string x => x, DateTime dt => dt.ToString("yyyy-MM-dd HH:mm:ss.fff", ci), bool bo => bo ? "1" : "0",
                    byte[] bytes => Encoding.UTF8.GetString(bytes), _ => Convert.ToString(v, ci)! };
                return Size > 0 && s.Length > Size ? s[..Size] : s;
            case 'x': return v is byte[] bb ? bb : v is string sx ? Encoding.UTF8.GetBytes(sx) : v is Guid gx ? gx.ToByteArray() : throw new InvalidCastException();
            case 't': case 'T': case 'D':
                if (v is DateTimeOffset dto) return dto.DateTime;
                if (v is string st) return DateTime.Parse(st, ci, DateTimeStyles.AllowWhiteSpaces);
                if (v is long or double or int) throw new InvalidCastException("numeric date");
                return Convert.ToDateTime(v, ci);
            case 'h': return v is TimeSpan ts ? ts : v is DateTime dth ? dth.TimeOfDay : TimeSpan.Parse(Convert.ToString(v, ci)!, ci);
            case 'g': return v is Guid g ? g : v is byte[] gb ? new Guid(gb) : Guid.Parse(Convert.ToString(v, ci)!);
        }
        throw new NotSupportedException("Cannot convert to " + this);
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

    /// <summary>Writes a value already passed through Conv.</summary>
    public void WriteValue(W w, object? v)
    {
        if (v == null)
        {
            if (WirePlp) w.I64(-1); else if (Kind is 's' or 'x') w.U16(0xFFFF); else w.U8(0);
            return;
        }
        switch (Kind)
        {
            case 'i': w.U8(Size); long l = Convert.ToInt64(v); for (int i = 0; i < Size; i++) w.U8((int)(l >> (8 * i))); break;
            case 'b': w.U8(1); w.U8((bool)v ? 1 : 0); break;
            case 'd':
                var d = (decimal)v; int len = DecLen(Prec);
                var digits = Math.Abs(d).ToString("F" + Scale, CultureInfo.InvariantCulture).Replace(".", "");
                var mag = BigInteger.Parse(digits).ToByteArray(isUnsigned: true);
                if (mag.Length > len - 1) throw new OverflowException("decimal too large for precision " + Prec);
                w.U8(len); w.U8(d < 0 ? 0 : 1); w.Bytes(mag); for (int i = mag.Length; i < len - 1; i++) w.U8(0);
                break;
            case 'f': if (Size == 4) { w.U8(4); w.I32(BitConverter.SingleToInt32Bits((float)v)); } else { w.U8(8); w.I64(BitConverter.DoubleToInt64Bits((double)v)); } break;
            case 's': Blob(w, Encoding.Unicode.GetBytes((string)v)); break;
            case 'x': Blob(w, (byte[])v); break;
            case 't':
                var dt = (DateTime)v; int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300 / 1e7);
                if (t300 >= 300L * 86400) { days++; t300 = 0; }
                w.U8(8); w.I32(days); w.I32((int)t300); break;
            case 'T': var d2 = (DateTime)v; w.U8(TimeLen + 3); Time(w, d2.TimeOfDay); Date(w, d2); break;
            case 'D': w.U8(3); Date(w, (DateTime)v); break;
            case 'h': w.U8(TimeLen); Time(w, (TimeSpan)v); break;
            case 'g': w.U8(16); w.Bytes(((Guid)v).ToByteArray()); break;
        }
    }

    void Blob(W w, byte[] b)
    {
        if (!WirePlp) { w.U16(b.Length); w.Bytes(b); return; }
        w.I64(b.Length);
        if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
        w.I32(0);
    }
    void Time(W w, TimeSpan t) { long u = t.Ticks; for (int i = Scale; i < 7; i++) u /= 10; for (int i = 0; i < TimeLen; i++) w.U8((int)(u >> (8 * i))); }
    static void Date(W w, DateTime d) { int days = (d.Date - DateTime.MinValue).Days; w.U8(days); w.U8(days >> 8); w.U8(days >> 16); }

    // ---------- reading incoming TYPE_INFO and values (RPC parameters, TVP columns) ----------
    public static SqlType ReadInfo(R r)
    {
        byte code = r.U8();
        var t = new SqlType { tds = code };
        SqlType K(string decl) { var k = Parse(decl); k.tds = code; k.plp = t.plp; return k; }
        switch (code)
        {
            case 0x30: return K("tinyint");
            case 0x32: return K("bit");
            case 0x34: return K("smallint");
            case 0x38: return K("int");
            case 0x7F: return K("bigint");
            case 0x3B: return K("real");
            case 0x3E: return K("float");
            case 0x3C: return K("money");
            case 0x7A: return K("smallmoney");
            case 0x3A: return K("smalldatetime");
            case 0x3D: return K("datetime");
            case 0x1F: return K("int");
            case 0x28: return K("date");
            case 0x26: return K(r.U8() switch { 1 => "tinyint", 2 => "smallint", 8 => "bigint", _ => "int" });
            case 0x68: r.U8(); return K("bit");
            case 0x6D: return K(r.U8() == 4 ? "real" : "float");
            case 0x6E: return K(r.U8() == 4 ? "smallmoney" : "money");
            case 0x6F: return K(r.U8() == 4 ? "smalldatetime" : "datetime");
            case 0x24: r.U8(); return K("uniqueidentifier");
            case 0x6A: case 0x6C: case 0x37: case 0x3F: r.U8(); return K($"decimal({r.U8()},{r.U8()})");
            case 0x29: return K($"time({r.U8()})");
            case 0x2A: return K($"datetime2({r.U8()})");
            case 0x2B: return K($"datetimeoffset({r.U8()})");
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
            {
                int max = r.U16(); t.plp = max == 0xFFFF;
                if (code is 0xA7 or 0xAF or 0xE7 or 0xEF) r.Take(5);
                string n = code switch { 0xA5 => "varbinary", 0xAD => "binary", 0xA7 => "varchar", 0xAF => "char", 0xE7 => "nvarchar", _ => "nchar" };
                int size = t.plp ? -1 : code is 0xE7 or 0xEF ? max / 2 : max;
                return K($"{n}({(size < 0 ? "max" : size.ToString())})");
            }
            case 0x22: case 0x23: case 0x63:
                r.I32(); if (code != 0x22) r.Take(5);
                return K(code == 0x22 ? "image" : code == 0x23 ? "text" : "ntext");
            case 0xF1:
                // An XML schema collection named in the parameter info is read past and never
                // checked here, while SQL Server validates typed xml against it.
                if (r.U8() != 0) { r.BStr(); r.BStr(); r.UsStr(); }
                t.plp = true; return K("xml");
            case 0x62: r.I32(); return K("sql_variant");
            case 0xF3: return ReadTvpInfo(r);
        }
        // Any other type code, such as a CLR user-defined type, throws here, while SQL Server
        // accepts such parameters.
        throw new NotSupportedException($"TDS type 0x{code:X2} is not supported by the stand-in");
    }

    static SqlType ReadTvpInfo(R r)
    {
        r.BStr(); string schema = r.BStr(), name = r.BStr();
        string full = string.IsNullOrEmpty(schema) ? name : schema + "." + name;
        var declared = Procs.FindTableType(full);
        var t = new SqlType { tds = 0xF3, Name = "table", Kind = 'v', DbType = 30, TableType = Procs.Key(full), Columns = [], colFlags = [] };
        int n = r.U16();
        if (n != 0xFFFF)
            for (int i = 0; i < n; i++)
            {
                r.I32(); int flags = r.U16(); var ct = ReadInfo(r); string cn = r.BStr();
                if (cn == "") cn = declared != null && i < declared.Count ? declared[i].Name : "c" + (i + 1);
                t.Columns.Add((cn, ct)); t.colFlags.Add(flags);
            }
        while (r.Peek != 0)
        {
            byte tok = r.U8(); int cnt = r.U16();
            r.Take(cnt * (tok == 0x10 ? 3 : 2)); // TVP_ORDER_UNIQUE / TVP_COLUMN_ORDERING
        }
        r.U8();
        return t;
    }

    public object? ReadValue(R r)
    {
        var ci = CultureInfo.InvariantCulture;
        switch (tds)
        {
            case 0x1F: return null;
            case 0x30: return r.U8();
            case 0x32: return r.U8() != 0;
            case 0x34: return (short)r.U16();
            case 0x38: return r.I32();
            case 0x7F: return r.I64();
            case 0x3B: return BitConverter.Int32BitsToSingle(r.I32());
            case 0x3E: return BitConverter.Int64BitsToDouble(r.I64());
            case 0x3C: case 0x7A: case 0x3A: case 0x3D: return Fixed(r, tds is 0x3C or 0x3D ? 8 : 4);
            case 0xF3: return ReadTvpRows(r);
            case 0xF1: var x = ReadBytes(r, true); return x == null ? null : Encoding.Unicode.GetString(x).TrimStart('\uFEFF');
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
            {
                var b = ReadBytes(r, plp);
                if (b == null) return null;
                return tds switch { 0xA5 or 0xAD => b, 0xA7 or 0xAF => Encoding.Latin1.GetString(b), _ => Encoding.Unicode.GetString(b) };
            }
            case 0x22: case 0x23: case 0x63:
            {
                int len = r.I32(); if (len < 0) return null;
                var b = r.Take(len);
                return tds == 0x22 ? b : tds == 0x23 ? Encoding.Latin1.GetString(b) : Encoding.Unicode.GetString(b);
            }
            // A non-null sql_variant parameter throws here, while SQL Server accepts it.
            case 0x62: { int len = r.I32(); if (len == 0) return null; r.Take(len); throw new NotSupportedException("sql_variant parameters are not supported"); }
        }
        int n = r.U8();
        if (n == 0) return null;
        switch (tds)
        {
            case 0x26: return n switch { 1 => r.U8(), 2 => (short)r.U16(), 4 => r.I32(), _ => (object)r.I64() };
            case 0x68: return r.U8() != 0;
            case 0x6D: return n == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble(r.I64());
            case 0x6E: case 0x6F: return Fixed(r, n);
            case 0x24: return new Guid(r.Take(16));
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
            {
                bool pos = r.U8() == 1; var mag = new BigInteger(r.Take(n - 1), isUnsigned: true).ToString(ci).PadLeft(Scale + 1, '0');
                var txt = Scale == 0 ? mag : mag[..^Scale] + "." + mag[^Scale..];
                return decimal.Parse((pos ? "" : "-") + txt, ci);
            }
            case 0x28: return DateTime.MinValue.AddDays(Int3(r));
            case 0x29: return ReadTime(r, n);
            case 0x2A: { var t = ReadTime(r, n - 3); return DateTime.MinValue.AddDays(Int3(r)).Add(t); }
            case 0x2B:
            {
                var t = ReadTime(r, n - 5); var d = DateTime.MinValue.AddDays(Int3(r)).Add(t); int off = (short)r.U16();
                return new DateTimeOffset(d.AddMinutes(off), TimeSpan.FromMinutes(off));
            }
        }
        throw new NotSupportedException($"TDS type 0x{tds:X2}");
    }

    /// <summary>money/smallmoney and datetime/smalldatetime values of n bytes.</summary>
    object Fixed(R r, int n)
    {
        if (Kind == 'd') return n == 4 ? r.I32() / 10000m : (((long)r.I32() << 32) | (uint)r.I32()) / 10000m;
        if (n == 4) return new DateTime(1900, 1, 1).AddDays(r.U16()).AddMinutes(r.U16());
        int days = r.I32(); long t300 = (uint)r.I32();
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(t300 * 1e7 / 300));
    }

    static int Int3(R r) => r.U8() | r.U8() << 8 | r.U8() << 16;
    TimeSpan ReadTime(R r, int n) { long u = 0; for (int i = 0; i < n; i++) u |= (long)r.U8() << (8 * i); for (int i = Scale; i < 7; i++) u *= 10; return TimeSpan.FromTicks(u); }

    static byte[]? ReadBytes(R r, bool plp)
    {
        if (!plp) { int n = r.U16(); return n == 0xFFFF ? null : r.Take(n); }
        long total = r.I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int c; (c = r.I32()) != 0;) ms.Write(r.Take(c));
        return ms.ToArray();
    }

    List<Dictionary<string, object?>> ReadTvpRows(R r)
    {
        var rows = new List<Dictionary<string, object?>>();
        while (r.U8() == 0x01)
        {
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < Columns!.Count; i++)
                row[Columns[i].Name] = (colFlags![i] & 0x200) != 0 ? null : Columns[i].Type.ReadValue(r);
            rows.Add(row);
        }
        return rows;
    }
}
