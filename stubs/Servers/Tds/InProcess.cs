// Stand-in for a server-side caller of the database's procedures (the head-office toolbox service
// runs them for its clients): runs a registered procedure in this process on its own SQLite
// connection and reads its response back into result sets, the return status and errors.
namespace Servers.Tds;

public sealed record InProcessTable(List<(string Name, SqlType Type)> Columns, List<object?[]> Rows);

public sealed record InProcessResult(List<InProcessTable> Tables, int ReturnStatus, string? Error);

public static class InProcess
{
    /// <summary>Runs the procedure with the named arguments (names with or without '@').</summary>
    public static InProcessResult Call(string procedure, IEnumerable<(string Name, object? Value)> args)
    {
        var ms = new MemoryStream();
        var cn = new TdsConnection(null, ms) { Db = Store.Open(), Database = "Hubie" };
        try
        {
            var ps = args.Select(a => new RpcParam(a.Name.StartsWith('@') ? a.Name : "@" + a.Name, 0, SqlType.Parse("nvarchar(max)"), a.Value)).ToList();
            var resp = new Resp(cn);
            Rpc.Call(cn, resp, procedure, ps, CancellationToken.None, false);
            resp.End();
        }
        finally { cn.Db.Dispose(); }
        return Read(ms.ToArray());
    }

    /// <summary>Reads the token stream (TDS packets) that a response wrote.</summary>
    static InProcessResult Read(byte[] packets)
    {
        var body = new MemoryStream();
        for (int p = 0; p + 8 <= packets.Length;)
        {
            int len = packets[p + 2] << 8 | packets[p + 3];
            body.Write(packets, p + 8, len - 8);
            p += len;
        }
        var r = new R(body.ToArray());
        var tables = new List<InProcessTable>();
        InProcessTable? cur = null;
        int status = 0;
        string? error = null;
        while (r.Left > 0)
        {
            int tok = r.U8();
            switch (tok)
            {
                case 0x81: // COLMETADATA
                    int n = r.U16();
                    var cols = new List<(string, SqlType)>();
                    for (int i = 0; i < n; i++) { r.I32(); r.U16(); var t = SqlType.ReadInfo(r); cols.Add((r.BStr(), t)); }
                    cur = new InProcessTable(cols, []);
                    tables.Add(cur);
                    break;
                case 0xD1: // ROW
                    cur!.Rows.Add(cur.Columns.Select(c => c.Type.ReadValue(r)).ToArray());
                    break;
                case 0xAA: case 0xAB: // ERROR / INFO
                    int l = r.U16(), end = r.P + l;
                    r.I32(); r.U8(); int cls = r.U8(); string msg = r.UsStr();
                    if (tok == 0xAA && cls > 10) error ??= msg;
                    r.P = end;
                    break;
                case 0xE3: r.P += r.U16(); break; // ENVCHANGE
                case 0x79: status = r.I32(); break; // RETURNSTATUS
                case 0xFD: case 0xFE: case 0xFF: r.P += 12; break; // DONE*
                default: throw new InvalidOperationException($"Unexpected TDS token 0x{tok:X2}.");
            }
        }
        return new InProcessResult(tables, status, error);
    }
}
