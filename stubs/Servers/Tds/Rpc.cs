// Stand-in for SQL Server's RPC execution: parses RPC requests (stored procedure calls from
// SqlCommand with CommandType.StoredProcedure, sp_executesql for parameterized text) and runs the
// registered procedure handlers, the DeriveParameters metadata procedure and sp_executesql.
namespace Servers.Tds;

/// <summary>
/// Reads each call of an RPC request in turn, naming well-known procedure IDs, then runs the
/// matching handler and writes error tokens, the return status, OUTPUT values and a DONEPROC whose
/// status marks failure and whether more calls follow.
/// </summary>
public sealed record RpcParam(string Name, int Status, SqlType Type, object? Value);

public static class Rpc
{
    public static void Run(TdsConnection cn, Resp resp, R r, CancellationToken ct)
    {
        while (r.Left > 0)
        {
            int nameLen = r.U16();
            string name = nameLen != 0xFFFF ? r.Str(nameLen) : r.U16() switch
            {
                10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", var id => "procid " + id
            };
            // The option flags are read and discarded, so options such as WITH RECOMPILE change
            // nothing here, unlike SQL Server, which honours them.
            r.U16(); // option flags
            var ps = new List<RpcParam>();
            while (r.Left > 0 && r.Peek is not (0x80 or 0xFE or 0xFF))
            {
                string pn = r.BStr();
                int status = r.U8();
                var type = SqlType.ReadInfo(r);
                ps.Add(new RpcParam(pn, status, type, type.ReadValue(r)));
            }
            if (r.Left > 0) r.U8(); // batch separator
            Call(cn, resp, name, ps, ct, r.Left > 0);
        }
    }

    /// <summary>Runs one procedure and writes its tokens, ending with DONEPROC; returns its context
    /// (null for an unknown procedure).</summary>
    public static ProcContext? Call(TdsConnection cn, Resp resp, string name, List<RpcParam> ps, CancellationToken ct, bool more)
    {
        string key = Procs.Key(name);
        var proc = key.ToLowerInvariant() switch
        {
            "sp_executesql" => Procs.ExecuteSql,
            "sp_procedure_params_100_managed" or "sp_procedure_params_managed" => Procs.ProcedureParams,
            _ => Procs.Find(key)
        };
        bool failed = false;
        ProcContext? c = null;
        if (proc == null)
        {
            resp.Error(2812, 62, 16, $"Could not find stored procedure '{name}'.");
            failed = true;
        }
        else
        {
            c = new ProcContext(cn, resp, proc, ps, ct);
            bool threw = false;
            try
            {
                string? bad = c.BindArgs();
                if (bad != null) throw new ProcError(bad, bad.Contains("expects") ? 201 : 8145);
                proc.Body(c);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception e)
            {
                var pe = e as ProcError;
                resp.Error(pe?.Number ?? 50000, 1, pe?.Class ?? 16, e.Message, proc.Name);
                if (pe == null) Console.Error.WriteLine($"Procedure {proc.Name} failed: {e}");
                threw = true;
            }
            failed = threw || c.Failed;
            resp.U8(0x79); resp.I32(c.ReturnStatus); // RETURNSTATUS
            for (int i = 0; i < ps.Count; i++)
            {
                if ((ps[i].Status & 1) == 0) continue;
                var (type, value) = c.OutputFor(ps[i]);
                object? v;
                try { v = type.Conv(value); } catch { v = null; }
                resp.U8(0xAC); resp.U16(i); resp.BStr(ps[i].Name); resp.U8(1); resp.I32(0); resp.U16(1);
                type.WriteInfo(resp); type.WriteValue(resp, v);
            }
        }
        resp.Done(0xFE, (failed ? 2 : 0) | (more ? 1 : 0), 0xE0, 0);
        return c;
    }
}
