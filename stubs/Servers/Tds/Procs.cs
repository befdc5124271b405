// Stand-in for SQL Server's stored procedures and table types: a registry name -> handler, the
// context a handler works with, and the system procedures the client itself calls
// (sp_executesql, sp_procedure_params_100_managed behind SqlCommandBuilder.DeriveParameters).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Servers.Tds;

/// <summary>An error raised by a handler: sent to the client as an ERROR token (class 16 by default).</summary>
public sealed class ProcError(string message, int number = 50000, int cls = 16) : Exception(message)
{
    public int Number { get; } = number;
    public int Class { get; } = cls;
}

public sealed record ProcParam(string Name, SqlType Type, bool Output, bool HasDefault, object? Default);

public sealed class Proc(string name, List<ProcParam>? pars, Action<ProcContext> body)
{
    public string Name { get; } = name;
    /// <summary>Declared parameters; null = accept any parameters (no checks, none reported to DeriveParameters).</summary>
    public List<ProcParam>? Params { get; } = pars;
    public Action<ProcContext> Body { get; } = body;
}

public static class Procs
{
    static readonly Dictionary<string, Proc> procs = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, List<(string Name, SqlType Type)>> tableTypes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Registers a procedure. parameters: T-SQL style list, e.g.
    /// "@id int, @naziv nvarchar(50) = NULL, @ukupno int OUTPUT, @stavke dbo.ListaId READONLY";
    /// null accepts any parameters.</summary>
    public static void Add(string name, string? parameters, Action<ProcContext> body)
        => procs[Key(name)] = new Proc(Key(name), parameters == null ? null : ParseParams(parameters), body);

    /// <summary>Registers a user-defined table type (for table-valued parameters), e.g. ("dbo.ListaId", "id int").</summary>
    public static void TableType(string name, string columns) => tableTypes[Key(name)] = Columns(columns);

    public static Proc? Find(string name) => procs.GetValueOrDefault(Key(name));
    public static List<(string Name, SqlType Type)>? FindTableType(string name) => tableTypes.GetValueOrDefault(Key(name));

    /// <summary>"[Hubie].[dbo].[sp_X]" -> "sp_X".</summary>
    public static string Key(string name)
    {
        var parts = Regex.Matches(name, @"\[(?:[^\]]|\]\])*\]|""[^""]*""|[^.\s]+").Select(m => m.Value.Trim('[', ']', '"')).ToList();
        return parts.Count == 0 ? name : parts[^1];
    }

    /// <summary>"id int, naziv nvarchar(50)" -> columns.</summary>
    public static List<(string Name, SqlType Type)> Columns(string decl)
        => SplitDecl(decl).Select(c => c.Trim()).Where(c => c.Length > 0).Select(c =>
        {
            var m = Regex.Match(c, @"^\[?(?<n>[\w ]+?)\]?\s+(?<t>.+)$");
            if (!m.Success) throw new ArgumentException("Bad column declaration: " + c);
            return (m.Groups["n"].Value, SqlType.Parse(m.Groups["t"].Value));
        }).ToList();

    static readonly Regex ParamRe = new(@"^@?(?<n>\w+)\s+(?:AS\s+)?(?<t>[\w.\[\]]+(?:\s*\([^)]*\))?)(?:\s*=\s*(?<d>N?'(?:[^']|'')*'|\S+))?(?<o>\s+(?:OUTPUT|OUT))?(?:\s+READONLY)?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    static List<ProcParam> ParseParams(string decl) => SplitDecl(decl).Select(p => p.Trim()).Where(p => p.Length > 0).Select(p =>
    {
        var m = ParamRe.Match(p);
        if (!m.Success) throw new ArgumentException("Bad parameter declaration: " + p);
        string t = m.Groups["t"].Value;
        var type = SqlType.TryParse(t) ?? new SqlType { Name = "table", Kind = 'v', DbType = 30, TableType = Key(t), Columns = FindTableType(t) };
        object? def = null;
        if (m.Groups["d"].Success)
        {
            var d = m.Groups["d"].Value;
            def = d.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : d.Contains('\'') ? d[(d.IndexOf('\'') + 1)..^1].Replace("''", "'")
                : decimal.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out var dv) ? type.Conv(dv) : d;
        }
        return new ProcParam(m.Groups["n"].Value, type, m.Groups["o"].Success, m.Groups["d"].Success || type.Kind == 'v', def);
    }).ToList();

    static IEnumerable<string> SplitDecl(string s)
    {
        int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')') depth--;
            else if (s[i] == ',' && depth == 0) { yield return s[start..i]; start = i + 1; }
        }
        yield return s[start..];
    }

    /// <summary>Calls every static Register() in namespace Servers.Procedures (one class per area).</summary>
    public static void Discover()
    {
        foreach (var t in typeof(Procs).Assembly.GetTypes().Where(t => t.Namespace == "Servers.Procedures").OrderBy(t => t.Name))
            t.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
    }

    // ---------- system procedures the client calls by itself ----------
    internal static readonly Proc ExecuteSql = new("sp_executesql", null, c =>
    {
        if (c.Params.Count == 0) throw new ProcError("Procedure expects parameter '@statement', which was not supplied.", 201);
        var args = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in c.Params.Skip(2)) args[p.Name.TrimStart('@')] = p.Value;
        Batch.Run(c.Connection, c.Resp, Convert.ToString(c.Params[0].Value) ?? "", args, c.Ct, false);
    });

    internal static readonly Proc ProcedureParams = new("sp_procedure_params_100_managed", null, c =>
    {
        string name = c.Params.FirstOrDefault(p => p.Name.Equals("@procedure_name", StringComparison.OrdinalIgnoreCase))?.Value as string ?? "";
        var rows = new List<object?[]>();
        var target = Find(name);
        if (target != null)
        {
            rows.Add(["@RETURN_VALUE", 4, 8, null, null, null, null, null, null, null, null, null, null]);
            foreach (var p in target.Params ?? [])
            {
                var t = p.Type;
                bool tbl = t.Kind == 'v', len = t.Kind is 's' or 'x', dec = t.Kind == 'd', time = t.Kind is 'T' or 'h';
                rows.Add(["@" + p.Name, p.Output ? 2 : 1, t.DbType, len ? t.Size : null, dec ? t.Prec : null, dec ? t.Scale : null,
                    tbl ? c.Connection.Database : null, tbl ? "dbo" : null, tbl ? t.TableType : t.Name, null, null, null, time ? (int)t.Scale : null]);
            }
        }
        c.Result("PARAMETER_NAME nvarchar(128), PARAMETER_TYPE smallint, MANAGED_DATA_TYPE smallint, CHARACTER_MAXIMUM_LENGTH int, " +
            "NUMERIC_PRECISION smallint, NUMERIC_SCALE smallint, TYPE_CATALOG_NAME nvarchar(128), TYPE_SCHEMA_NAME nvarchar(128), TYPE_NAME nvarchar(128), " +
            "XML_CATALOGNAME nvarchar(128), XML_SCHEMANAME nvarchar(128), XML_SCHEMACOLLECTIONNAME nvarchar(128), SS_DATETIME_PRECISION int", rows);
    });
}

/// <summary>What a procedure handler gets: arguments, the connection's SQLite connection and
/// transaction, a cancellation token, and ways to answer the client.</summary>
public sealed class ProcContext
{
    internal ProcContext(TdsConnection cn, Resp resp, Proc proc, List<RpcParam> ps, CancellationToken ct)
    { Connection = cn; Resp = resp; Proc = proc; Params = ps; Ct = ct; }

    internal readonly TdsConnection Connection;
    internal readonly Resp Resp;
    internal readonly Proc Proc;
    readonly Dictionary<string, object?> outs = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Parameters as sent by the client (names with '@').</summary>
    public List<RpcParam> Params { get; }
    /// <summary>Arguments by name without '@' (case-insensitive); NULL is null; a table-valued
    /// parameter is a List&lt;Dictionary&lt;string, object?&gt;&gt; of rows; declared defaults filled in.</summary>
    public Dictionary<string, object?> Args { get; } = new(StringComparer.OrdinalIgnoreCase);
    public SqliteConnection Db => Connection.Db;
    /// <summary>The client's open transaction, if any (commands made with Cmd() use it already).</summary>
    public SqliteTransaction? Tx => Connection.Tx;
    /// <summary>Cancelled when the client sends an attention (SqlCommand.Cancel).</summary>
    public CancellationToken Ct { get; }
    /// <summary>The procedure's return status (RETURN n); the client's ReturnValue parameter gets it.</summary>
    public int ReturnStatus { get; set; }
    /// <summary>True after Error(...) or a failure: DONEPROC carries the error flag.</summary>
    public bool Failed { get; private set; }
    public string Name => Proc.Name;

    public object? this[string name] => Args.TryGetValue(name.TrimStart('@'), out var v) ? v : null;
    public int Int(string name, int def = 0) => this[name] is { } v ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : def;
    public long Long(string name, long def = 0) => this[name] is { } v ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : def;
    public decimal Dec(string name, decimal def = 0) => this[name] is { } v ? Convert.ToDecimal(v, CultureInfo.InvariantCulture) : def;
    public bool Bool(string name) => this[name] is { } v && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
    public string? Str(string name) => this[name] is { } v ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
    public DateTime? Date(string name) => this[name] is { } v ? Convert.ToDateTime(v, CultureInfo.InvariantCulture) : null;
    /// <summary>Rows of a table-valued parameter (empty if NULL / not given).</summary>
    public List<Dictionary<string, object?>> Rows(string name) => this[name] as List<Dictionary<string, object?>> ?? [];

    /// <summary>Sets an OUTPUT parameter's value (sent after the procedure ends).</summary>
    public void Out(string name, object? value) => outs[name.TrimStart('@')] = value;

    /// <summary>Sends an INFO message (class 0) to the client right away: SqlConnection.InfoMessage.</summary>
    public void Info(string message)
    {
        Ct.ThrowIfCancellationRequested();
        Resp.Info(50000, 1, 0, message, Name);
        Resp.Flush();
    }

    /// <summary>Sends an ERROR token and goes on (like RAISERROR(msg, 16, 1)); see also Fail.</summary>
    public void Error(string message, int number = 50000, int cls = 16)
    {
        Resp.Error(number, 1, cls, message, Name);
        Resp.Flush();
        if (cls > 10) Failed = true;
    }

    /// <summary>For "throw c.Fail(...)": ends the procedure with an error message.</summary>
    public ProcError Fail(string message, int number = 50000) => new(message, number);

    /// <summary>Waits, throwing OperationCanceledException when the client cancels.</summary>
    public void Delay(int ms) { Ct.WaitHandle.WaitOne(ms); Ct.ThrowIfCancellationRequested(); }

    /// <summary>A SQLite command (T-SQL niceties translated) in the current transaction; @names are
    /// bound from 'args' (anonymous object or dictionary) and then from Args.</summary>
    public SqliteCommand Cmd(string sql, object? args = null)
    {
        var all = new Dictionary<string, object?>(Args, StringComparer.OrdinalIgnoreCase);
        foreach (var (k, v) in ToDict(args)) all[k.TrimStart('@')] = v;
        return Batch.Command(Connection, sql, all);
    }
    public int Exec(string sql, object? args = null) { using var cmd = Cmd(sql, args); return cmd.ExecuteNonQuery(); }
    public object? Scalar(string sql, object? args = null) { using var cmd = Cmd(sql, args); var v = cmd.ExecuteScalar(); return v is DBNull ? null : v; }

    /// <summary>Runs a SQLite query and sends its rows as a result set. types: optional
    /// "col type, ..." for columns whose SQLite type is not enough (expressions, dates).</summary>
    public long Query(string sql, string? types = null, object? args = null)
    {
        using var cmd = Cmd(sql, args);
        using var rd = cmd.ExecuteReader();
        long n = Batch.SendReader(Resp, Db, rd, types, Ct);
        Resp.Done(0xFF, 0x11, 0xC1, n);
        return n;
    }

    /// <summary>Sends built rows as a result set: columns "id int, naziv nvarchar(50)".</summary>
    public void Result(string columns, IEnumerable<object?[]> rows)
    {
        var cols = Procs.Columns(columns);
        var list = rows.Select(r => (object?[])r.Clone()).ToList();
        for (int i = 0; i < cols.Count; i++) Batch.Fit(cols[i].Type, list, i, false);
        Resp.Result(cols, list, Ct);
        Resp.Done(0xFF, 0x11, 0xC1, list.Count);
    }

    /// <summary>Runs T-SQL text through the batch engine (its result sets go to the client).</summary>
    public void Sql(string tsql, object? args = null)
    {
        var all = new Dictionary<string, object?>(Args, StringComparer.OrdinalIgnoreCase);
        foreach (var (k, v) in ToDict(args)) all[k.TrimStart('@')] = v;
        Batch.Run(Connection, Resp, tsql, all, Ct, false);
    }

    static IEnumerable<(string, object?)> ToDict(object? args) => args switch
    {
        null => [],
        IDictionary d => d.Keys.Cast<object>().Select(k => (k.ToString()!, d[k])),
        _ => args.GetType().GetProperties().Select(p => (p.Name, p.GetValue(args)))
    };

    /// <summary>Fills Args from the client's parameters; returns an error text or null.</summary>
    internal string? BindArgs()
    {
        var decl = Proc.Params;
        for (int i = 0; i < Params.Count; i++)
        {
            var p = Params[i];
            string name = p.Name.TrimStart('@');
            if (decl != null)
            {
                var d = name == "" ? (i < decl.Count ? decl[i] : null) : decl.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (d == null) return name == "" ? $"Procedure or function {Name} has too many arguments specified." : $"@{name} is not a parameter for procedure {Name}.";
                name = d.Name;
            }
            Args[name] = p.Value is DBNull ? null : p.Value;
        }
        foreach (var d in decl ?? [])
            if (!Args.ContainsKey(d.Name))
            {
                if (!d.HasDefault && !d.Output) return $"Procedure or function '{Name}' expects parameter '@{d.Name}', which was not supplied.";
                Args[d.Name] = d.Type.Kind == 'v' ? new List<Dictionary<string, object?>>() : d.Default;
            }
        return null;
    }

    /// <summary>Type and value to send back for an OUTPUT parameter.</summary>
    internal (SqlType, object?) OutputFor(RpcParam p)
    {
        string name = p.Name.TrimStart('@');
        var d = Proc.Params?.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (d != null) name = d.Name;
        var type = d != null && d.Type.Kind != 'v' ? d.Type : p.Type;
        return (type, outs.TryGetValue(name, out var v) ? v : Args.GetValueOrDefault(name));
    }
}
