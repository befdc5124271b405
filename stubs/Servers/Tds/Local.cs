// In-process use of the SQL Server stand-in by the HTTP stand-ins (e.g. the HO Toolbox API, whose
// routes run stored procedures and SQL text): a connection of its own without TDS, on which the
// registered procedure handlers and T-SQL batches run; result sets, OUTPUT values, the return
// status and error messages are collected instead of sent.
namespace Servers.Tds;

public sealed class LocalDb : IDisposable
{
    public sealed class Result
    {
        public List<(List<(string Name, SqlType Type)> Columns, List<object?[]> Rows)> Tables { get; } = [];
        public Dictionary<string, object?> Outputs { get; } = new(StringComparer.OrdinalIgnoreCase);
        public int ReturnStatus { get; set; }
        public List<string> Errors { get; } = [];
        public string? Error => Errors.Count == 0 ? null : string.Join("\n", Errors);
    }

    readonly TdsConnection cn = TdsConnection.Local();
    static readonly SqlType AnyType = SqlType.Parse("nvarchar(max)");

    /// <summary>Runs a procedure with (name, value) arguments; names in 'outputs' are OUTPUT parameters.</summary>
    public Result Proc(string name, IEnumerable<(string Name, object? Value)> args, IEnumerable<string>? outputs = null)
    {
        var r = new Result();
        var outs = new HashSet<string>((outputs ?? []).Select(o => "@" + o.TrimStart('@')), StringComparer.OrdinalIgnoreCase);
        var ps = args.Select(a => new RpcParam("@" + a.Name.TrimStart('@'), outs.Contains("@" + a.Name.TrimStart('@')) ? 1 : 0, AnyType, a.Value)).ToList();
        ps.AddRange(outs.Where(o => !ps.Any(p => p.Name.Equals(o, StringComparison.OrdinalIgnoreCase))).Select(o => new RpcParam(o, 1, AnyType, null)));
        var c = Rpc.Call(cn, new Resp(cn) { Captured = r }, name, ps, CancellationToken.None, false);
        if (c == null) return r;
        r.ReturnStatus = c.ReturnStatus;
        foreach (var p in ps.Where(p => (p.Status & 1) != 0)) r.Outputs[p.Name] = c.OutputFor(p).Item2;
        return r;
    }

    /// <summary>Runs T-SQL text; @names are bound from args.</summary>
    public Result Sql(string text, IDictionary<string, object?>? args = null)
    {
        var r = new Result();
        Batch.Run(cn, new Resp(cn) { Captured = r }, text, args, CancellationToken.None, true);
        return r;
    }

    public void Begin() => cn.Tx = cn.Db.BeginTransaction();
    public void Commit() { cn.Tx?.Commit(); cn.Tx = null; }

    public void Dispose()
    {
        cn.Tx?.Rollback();
        cn.Db.Dispose();
    }
}
