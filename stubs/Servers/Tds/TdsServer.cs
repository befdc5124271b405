// Stand-in for Microsoft SQL Server's network side: a TDS listener on 127.0.0.1 that answers
// PRELOGIN/LOGIN7, SQL batches, RPC calls, transaction manager requests and attention (cancel).
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace Servers.Tds;

public sealed class TdsServer
{
    readonly TcpListener listener;
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
    public TdsServer(int port) { listener = new TcpListener(IPAddress.Loopback, port); listener.Start(); }

    public async Task Run(CancellationToken stop)
    {
        try
        {
            while (!stop.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(stop);
                _ = Task.Run(() => new TdsConnection(client).Run());
            }
        }
        catch (OperationCanceledException) { }
        finally { listener.Stop(); }
    }
}

/// <summary>One client connection: its own SQLite connection and transaction. Without a client
/// (Local) it serves in-process calls and sends nothing.</summary>
public sealed class TdsConnection(TcpClient? client)
{
    readonly Stream? net = client?.GetStream();
    readonly object writeLock = new();
    int packetSize = 4096, packetId;
    volatile bool attentionAcked;
    static long nextTx;

    public SqliteConnection Db = null!;
    public SqliteTransaction? Tx;
    public int TranCount;
    public long TxId;
    public bool NoCount;
    public string Database = "master";

    public static TdsConnection Local() => new(null) { Db = Store.Open(), Database = "Hubie" };

    public async Task Run()
    {
        Task? current = null;
        CancellationTokenSource? cts = null;
        try
        {
            client!.NoDelay = true;
            while (true)
            {
                var (type, status, data) = await ReadMessage();
                if (type < 0) break;
                if (type == 6) // ATTENTION
                {
                    cts?.Cancel();
                    if (current != null) await current;
                    if (!attentionAcked) { var r = new Resp(this); r.Done(0xFD, 0x20, 0, 0); r.End(); }
                    attentionAcked = true;
                    continue;
                }
                if (current != null) await current;
                attentionAcked = false;
                switch (type)
                {
                    case 18: PreLogin(); break;
                    case 16: Login(data); break;
                    case 1: case 3: case 14:
                        cts = new CancellationTokenSource();
                        var token = cts.Token;
                        current = Task.Factory.StartNew(() => Execute(type, status, data, token), TaskCreationOptions.LongRunning);
                        break;
                    default:
                        var e = new Resp(this); e.Error(0, 1, 20, $"Unsupported TDS packet type {type}."); e.Done(0xFD, 2, 0, 0); e.End(); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine("TDS connection failed: " + e); }
        finally
        {
            cts?.Cancel(); // client gone: stop a running handler
            if (current != null) try { await current; } catch { }
            try { Tx?.Rollback(); } catch { }
            Db?.Dispose();
            client!.Dispose();
        }
    }

    async Task<(int type, int status, byte[] data)> ReadMessage()
    {
        var head = new byte[8];
        var body = new MemoryStream();
        int type = -1, status = 0;
        while (true)
        {
            try { await net!.ReadExactlyAsync(head); } catch (EndOfStreamException) { return (-1, 0, []); }
            int len = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2));
            var part = new byte[len - 8];
            await net!.ReadExactlyAsync(part);
            if (type < 0) { type = head[0]; status = head[1]; }
            body.Write(part);
            if ((head[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    internal void Send(byte[] buf, int len, bool eom)
    {
        if (net == null) return;
        lock (writeLock)
        {
            int off = 0, max = packetSize - 8;
            do
            {
                int n = Math.Min(max, len - off);
                bool last = off + n >= len;
                var head = new byte[8];
                head[0] = 4; head[1] = (byte)(eom && last ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(head.AsSpan(2), (ushort)(n + 8));
                head[5] = 51; head[6] = (byte)++packetId;
                net.Write(head); net.Write(buf, off, n);
                off += n;
            } while (off < len);
            net.Flush();
        }
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator
        byte[][] opts = [[16, 0, 0x07, 0xD0, 0, 0], [2], [0], [], [0]];
        var w = new W();
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.U8(i); w.U8(off >> 8); w.U8(off); w.U8(0); w.U8(opts[i].Length); off += opts[i].Length;
        }
        w.U8(0xFF);
        foreach (var o in opts) w.Bytes(o);
        Send(w.S.GetBuffer(), w.Pos, true);
    }

    void Login(byte[] d)
    {
        var r = new R(d);
        int requested = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        // No credentials are read or checked, so every LOGIN7 is accepted, unlike SQL Server,
        // which rejects bad logins with error 18456.
        string Field(int at) { int o = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), n = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2)); r.P = o; return r.Str(n); }
        string db = Field(68);
        // The requested database is taken as given, with no check that it exists.
        Database = db == "" ? "master" : db;
        Db = Store.Open();
        var w = new Resp(this);
        w.EnvS(1, Database, "master");
        w.EnvB(7, SqlType.Collation, []);
        w.EnvS(2, "us_english", "");
        var end = w.Token(0xAD);
        w.U8(1); w.Bytes([0x74, 0, 0, 4]); w.BStr("Microsoft SQL Server"); w.Bytes([16, 0, 0x07, 0xD0]);
        end();
        int size = requested is >= 512 and <= 32767 ? requested : 4096;
        w.EnvS(4, size.ToString(), packetSize.ToString());
        w.Done(0xFD, 0, 0, 0);
        w.End();
        packetSize = size;
    }

    void Execute(int type, int status, byte[] data, CancellationToken ct)
    {
        var resp = new Resp(this);
        try
        {
            // A reset here only rolls back the transaction (for the 0x08 flag) and clears NOCOUNT,
            // while SQL Server's connection reset also restores the other SET options, the
            // database and session objects such as temp tables.
            if ((status & 0x18) != 0) { ResetSession((status & 0x08) != 0); resp.EnvB(18, [], []); }
            var r = new R(data);
            if (r.Left >= 4) { int h = r.I32(); r.P = h >= 4 && h <= data.Length ? h : 0; } // ALL_HEADERS
            switch (type)
            {
                case 1: Batch.Run(this, resp, r.Str(r.Left / 2), null, ct, true); break;
                case 3: Rpc.Run(this, resp, r, ct); break;
                case 14: TransactionRequest(resp, r); break;
            }
            resp.End();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            resp.Done(0xFD, 0x20, 0, 0);
            attentionAcked = true;
            resp.End();
        }
        catch (Exception e) when (e is not IOException and not ObjectDisposedException)
        {
            Console.Error.WriteLine("TDS request failed: " + e);
            resp.Error(50000, 1, 16, e.Message);
            resp.Done(0xFD, 2, 0, 0);
            resp.End();
        }
    }

    void ResetSession(bool rollback)
    {
        if (rollback && Tx != null) { Tx.Rollback(); Tx = null; TranCount = 0; }
        NoCount = false;
    }

    void TransactionRequest(Resp resp, R r)
    {
        int kind = r.U16();
        switch (kind)
        {
            case 5: Begin(resp); break;                                     // TM_BEGIN_XACT
            case 7: case 8:                                                 // TM_COMMIT_XACT / TM_ROLLBACK_XACT
                string name = r.Left > 0 ? TmName(r) : "";
                Commit(resp, kind == 7, name);
                if (r.Left > 0 && (r.U8() & 1) != 0) Begin(resp);
                break;
            case 9: Save(resp, TmName(r)); break;                           // TM_SAVE_XACT
            // Requests other than begin, commit, rollback and save, such as distributed
            // transaction requests, get an error here instead of being carried out.
            default: resp.Error(50000, 1, 16, $"Transaction manager request {kind} is not supported by the stand-in."); resp.Done(0xFD, 2, 0, 0); return;
        }
        resp.Done(0xFD, 0, 0, 0);
    }

    static string TmName(R r) => r.Str(r.U8() / 2); // transaction names carry their length in bytes

    public void Begin(Resp resp)
    {
        if (TranCount++ > 0) return;
        Tx = Db.BeginTransaction(deferred: true);
        TxId = Interlocked.Increment(ref nextTx);
        resp.EnvB(8, BitConverter.GetBytes(TxId), []);
    }

    /// <summary>COMMIT / ROLLBACK; a rollback with a savepoint name only goes back to that savepoint.</summary>
    public void Commit(Resp resp, bool commit, string savepoint = "")
    {
        if (TranCount == 0 || Tx == null) { resp.Error(3902, 1, 16, $"The {(commit ? "COMMIT" : "ROLLBACK")} TRANSACTION request has no corresponding BEGIN TRANSACTION."); return; }
        // A named ROLLBACK always goes back to a savepoint of that name, while SQL Server rolls
        // back the whole transaction when the name is that of the outer BEGIN TRAN, whose name
        // this stub ignores.
        if (!commit && savepoint != "") { Tx.Rollback(savepoint); return; }
        if (commit && --TranCount > 0) return;
        if (commit) Tx.Commit(); else Tx.Rollback();
        Tx.Dispose(); Tx = null; TranCount = 0;
        resp.EnvB(commit ? 9 : 10, [], BitConverter.GetBytes(TxId));
    }

    public void Save(Resp resp, string name)
    {
        if (Tx == null) resp.Error(628, 1, 16, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        else Tx.Save(name);
    }
}

/// <summary>Response token stream. Flush() sends what is buffered at once (used for INFO messages).
/// With Captured set (in-process calls) result sets and errors are also collected there.</summary>
public sealed class Resp(TdsConnection conn) : W
{
    public LocalDb.Result? Captured;

    public Action Token(int token) { U8(token); return Len16(); }
    public void Done(int token, int status, int cmd, long count) { U8(token); U16(status); U16(cmd); I64(count); }
    public void EnvS(int type, string nv, string ov) { var e = Token(0xE3); U8(type); BStr(nv); BStr(ov); e(); }
    public void EnvB(int type, byte[] nv, byte[] ov) { var e = Token(0xE3); U8(type); U8(nv.Length); Bytes(nv); U8(ov.Length); Bytes(ov); e(); }
    public void Error(int number, int state, int cls, string text, string proc = "", int line = 1) => Message(0xAA, number, state, cls, text, proc, line);
    public void Info(int number, int state, int cls, string text, string proc = "", int line = 1) => Message(0xAB, number, state, cls, text, proc, line);
    void Message(int tok, int number, int state, int cls, string text, string proc, int line)
    {
        if (tok == 0xAA) Captured?.Errors.Add(text);
        var e = Token(tok); I32(number); U8(state); U8(cls); UsStr(text); BStr("TDSSTUB"); BStr(proc); I32(line); e();
    }

    /// <summary>COLMETADATA and ROWs of one result set (values already converted with SqlType.Conv);
    /// the caller writes the DONE/DONEINPROC with the row count.</summary>
    public void Result(IList<(string Name, SqlType Type)> cols, IEnumerable<object?[]> rows, CancellationToken ct)
    {
        if (Captured != null) { var list = rows.ToList(); Captured.Tables.Add((cols.ToList(), list)); rows = list; }
        U8(0x81); U16(cols.Count);
        foreach (var (name, type) in cols) { I32(0); U16(0x0001); type.WriteInfo(this); BStr(name); }
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            U8(0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(this, row[i]);
            if (Pos > 64 * 1024) Flush();
        }
    }

    public void Flush() { if (Pos > 0) { conn.Send(S.GetBuffer(), Pos, false); S.SetLength(0); } }
    public void End() { conn.Send(S.GetBuffer(), Pos, true); S.SetLength(0); }
}
