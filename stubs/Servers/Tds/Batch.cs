// Stand-in for SQL Server's T-SQL batch execution: splits a batch into statements, handles the
// T-SQL-only statements (SET, BEGIN TRAN/COMMIT/ROLLBACK, EXEC, PRINT, RAISERROR, USE), translates
// the rest to SQLite and sends result sets / DONE row counts.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Servers.Tds;

public static class Batch
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    const RegexOptions IS = I | RegexOptions.Singleline;

    /// <summary>Runs a batch. top: a client SQL batch (DONE tokens, final DONE); otherwise inside a
    /// procedure / sp_executesql (DONEINPROC tokens, errors thrown as ProcError).</summary>
    public static void Run(TdsConnection cn, Resp resp, string sql, IDictionary<string, object?>? args, CancellationToken ct, bool top)
    {
        int doneTok = top ? 0xFD : 0xFF;
        (int st, int cmd, long n)? pending = null;
        void Emit() { if (pending is var (s, c, n)) resp.Done(doneTok, s | 1, c, n); pending = null; }
        foreach (var stmt in Split(sql))
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var r = Statement(cn, resp, stmt, args, ct, top);
                if (r != null) { Emit(); pending = r; }
            }
            catch (ProcError e) when (top)
            {
                Emit(); resp.Error(e.Number, 1, e.Class, e.Message); pending = (2, 0, 0);
                // Any error with class above 10 ends the batch here, so later statements never
                // run, unlike SQL Server, where a RAISERROR of severity 11 to 16 and most
                // statement errors end only that statement.
                if (e.Class > 10) break;
            }
            catch (SqliteException e)
            {
                var (num, msg) = MapError(e);
                if (!top) { Emit(); throw new ProcError(msg, num); }
                Emit(); resp.Error(num, 1, 16, msg); pending = (2, 0, 0);
                // Every SQLite error stops the rest of the batch here, while SQL Server continues
                // with the next statement after statement-level errors such as duplicate keys or
                // NULL violations, unless XACT_ABORT is on.
                break;
            }
        }
        if (top) { var (s, c, n) = pending ?? (0, 0, 0); resp.Done(doneTok, s, c, n); }
        else Emit();
    }

    static readonly Regex SetOpt = new(@"^SET\s+(NOCOUNT\s+(?<nc>ON|OFF)|[\w ,]+\s+(ON|OFF)|TRANSACTION\s+ISOLATION\s+LEVEL\s+[\w ]+|(DATEFORMAT|LANGUAGE|DATEFIRST|LOCK_TIMEOUT|TEXTSIZE|DEADLOCK_PRIORITY)\s+\S+)$", I);
    static readonly Regex BeginRe = new(@"^BEGIN\s+TRAN(SACTION)?(\s+\w+)?$", I);
    static readonly Regex EndRe = new(@"^(?<v>COMMIT|ROLLBACK)(\s+(TRAN|TRANSACTION|WORK))?(\s+(?<n>\w+))?$", I);
    static readonly Regex SaveRe = new(@"^SAVE\s+TRAN(SACTION)?\s+(?<n>\w+)$", I);
    static readonly Regex UseRe = new(@"^USE\s+\[?(?<db>\w+)\]?$", I);
    static readonly Regex PrintRe = new(@"^PRINT\s+(?<e>.+)$", IS);
    static readonly Regex RaiseRe = new(@"^RAISERROR\s*\(\s*N?'(?<m>(?:[^']|'')*)'\s*,\s*(?<c>\d+)\s*,\s*(?<s>\d+)", IS);
    static readonly Regex ExecRe = new(@"^EXEC(UTE)?\s+(@\w+\s*=\s*)?(?<p>[\w.\[\]]+)\s*(?<a>.*)$", IS);

    /// <summary>SET options and transaction statements (skipped by seed scripts).</summary>
    public static bool IsControl(string stmt) => SetOpt.IsMatch(stmt) || BeginRe.IsMatch(stmt) || EndRe.IsMatch(stmt) || UseRe.IsMatch(stmt);

    /// <summary>Runs one statement; returns the DONE status/command/count for it (null: no DONE).</summary>
    static (int, int, long)? Statement(TdsConnection cn, Resp resp, string stmt, IDictionary<string, object?>? args, CancellationToken ct, bool top)
    {
        Match m;
        if ((m = SetOpt.Match(stmt)).Success)
        {
            // Only NOCOUNT has an effect here; the other matched SET options, such as XACT_ABORT,
            // DATEFORMAT or isolation levels, are accepted and ignored, whereas SQL Server applies
            // them to the session.
            if (m.Groups["nc"].Success) cn.NoCount = m.Groups["nc"].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
            return null;
        }
        if (BeginRe.IsMatch(stmt)) { cn.Begin(resp); return null; }
        if ((m = EndRe.Match(stmt)).Success) { cn.Commit(resp, m.Groups["v"].Value.Equals("COMMIT", StringComparison.OrdinalIgnoreCase), m.Groups["n"].Value); return null; }
        if ((m = SaveRe.Match(stmt)).Success) { cn.Save(resp, m.Groups["n"].Value); return null; }
        // The database name is never checked and only the ENVCHANGE name changes, unlike SQL
        // Server, which rejects a database that does not exist.
        if ((m = UseRe.Match(stmt)).Success) { resp.EnvS(1, m.Groups["db"].Value, cn.Database); cn.Database = m.Groups["db"].Value; return null; }
        if ((m = RaiseRe.Match(stmt)).Success)
        {
            int cls = int.Parse(m.Groups["c"].Value), state = int.Parse(m.Groups["s"].Value);
            string msg = m.Groups["m"].Value.Replace("''", "'");
            // The given state is not kept, since the error is later sent with state 1, and
            // printf-style arguments after the state are never substituted into the message,
            // unlike SQL Server's RAISERROR.
            if (cls > 10) throw new ProcError(msg, 50000, cls);
            resp.Info(50000, state, cls, msg); resp.Flush();
            return null;
        }
        if ((m = PrintRe.Match(stmt)).Success)
        {
            using var pc = Command(cn, "SELECT " + m.Groups["e"].Value, args);
            resp.Info(0, 1, 0, Convert.ToString(pc.ExecuteScalar(), CultureInfo.InvariantCulture) ?? ""); resp.Flush();
            return null;
        }
        if ((m = ExecRe.Match(stmt)).Success)
        {
            Rpc.Call(cn, resp, m.Groups["p"].Value, ExecArgs(m.Groups["a"].Value, args), ct, true);
            return null;
        }
        using var cmd = Command(cn, stmt, args);
        using var rd = cmd.ExecuteReader();
        if (rd.FieldCount > 0) return (0x10, 0xC1, SendReader(resp, cn.Db, rd, null, ct));
        string verb = stmt.TrimStart().Split(' ', '\r', '\n', '\t')[0].ToUpperInvariant();
        int code = verb switch { "INSERT" or "REPLACE" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        return code == 0 || cn.NoCount ? (0, code, 0) : (0x10, code, Math.Max(rd.RecordsAffected, 0));
    }

    /// <summary>A SQLite command for T-SQL-ish text: translated, in the connection's transaction,
    /// with @names bound from args (looked up case-insensitively).</summary>
    public static SqliteCommand Command(TdsConnection cn, string sql, IDictionary<string, object?>? args)
    {
        var cmd = cn.Db.CreateCommand();
        cmd.Transaction = cn.Tx;
        cmd.CommandText = Regex.Replace(Translate(sql), @"@@TRANCOUNT\b", cn.TranCount.ToString(CultureInfo.InvariantCulture), I);
        if (args != null)
            foreach (var name in Regex.Matches(cmd.CommandText, @"@\w+").Select(x => x.Value).Distinct())
                if (args.TryGetValue(name[1..], out var v) && !cmd.Parameters.Contains(name))
                    cmd.Parameters.AddWithValue(name, Store.ToSqlite(v));
        return cmd;
    }

    /// <summary>Sends what a SQLite reader returns as one result set (without the DONE token); column types come from
    /// 'types' ("col type, ..."), else the declared SQLite column types, else the values.</summary>
    public static long SendReader(Resp resp, SqliteConnection db, SqliteDataReader rd, string? types, CancellationToken ct)
    {
        int n = rd.FieldCount;
        var decl = DeclTypes(db, rd);
        var rows = new List<object?[]>();
        while (rd.Read())
        {
            ct.ThrowIfCancellationRequested();
            var v = new object?[n];
            for (int i = 0; i < n; i++) v[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
            rows.Add(v);
        }
        var given = types == null ? [] : Procs.Columns(types).ToDictionary(c => c.Name, c => c.Type, StringComparer.OrdinalIgnoreCase);
        var cols = new List<(string, SqlType)>();
        for (int i = 0; i < n; i++)
        {
            string name = rd.GetName(i);
            cols.Add((name, given.TryGetValue(name, out var t) ? Fit(t, rows, i, false) : Fit(Infer(decl[i], rows, i), rows, i, true)));
        }
        resp.Result(cols, rows, ct);
        return rows.Count;
    }

    /// <summary>Full declared types ("DECIMAL(18,2)") of columns that come straight from a table; null for expressions.</summary>
    static string?[] DeclTypes(SqliteConnection db, SqliteDataReader rd)
    {
        var res = new string?[rd.FieldCount];
        try
        {
            var st = rd.GetSchemaTable();
            for (int i = 0; i < res.Length; i++)
                if (st.Rows[i]["BaseTableName"] is string tb && tb != "" && st.Rows[i]["BaseColumnName"] is string col && col != "" &&
                    SQLitePCL.raw.sqlite3_table_column_metadata(db.Handle, null, tb, col, out var type, out _, out _, out _, out _) == 0)
                    res[i] = type;
        }
        catch (Exception e) when (e is not OperationCanceledException) { }
        return res;
    }

    static SqlType Infer(string? decl, List<object?[]> rows, int i)
    {
        var d = decl?.Trim().ToUpperInvariant();
        var t = d switch
        {
            null or "" => null, "INTEGER" => SqlType.Parse("int"), "REAL" => SqlType.Parse("float"), "TEXT" => SqlType.Parse("nvarchar(max)"),
            "BLOB" => SqlType.Parse("varbinary(max)"), "NUMERIC" => SqlType.Parse("decimal(38,10)"),
            _ => SqlType.TryParse(d)
        };
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        if (t != null && t.Kind == 's' && (!d!.Contains('(') || vals.Any(v => (v as string ?? "").Length > t.Size))) t.Size = -1;
        if (t != null && t.Kind != 'v') return t;
        if (vals.Count == 0) return SqlType.Parse("int");
        if (vals.All(v => v is long)) return SqlType.Parse("int");
        if (vals.All(v => v is long or double)) return SqlType.Parse("float");
        if (vals.All(v => v is byte[])) return SqlType.Parse("varbinary(max)");
        return SqlType.Parse("nvarchar(max)");
    }

    /// <summary>Converts column i of all rows to the type; inferred types are widened on failure.</summary>
    public static SqlType Fit(SqlType t, List<object?[]> rows, int i, bool widen)
    {
        var orig = rows.Select(r => r[i]).ToArray();
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                for (int k = 0; k < rows.Count; k++) rows[k][i] = t.Conv(orig[k]);
                return t;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                if (!widen || attempt > 2) throw new InvalidOperationException($"Column {i + 1}: cannot convert a value to {t}: {e.Message}");
                t = t.Kind == 'i' && t.Size < 8 ? SqlType.Parse("bigint") : t.Kind == 'd' && t.Prec < 38 ? SqlType.Parse($"decimal(38,{t.Scale})")
                    : t.Kind == 's' ? SqlType.Parse("nvarchar(max)") : SqlType.Parse("nvarchar(max)");
                if (orig.Any(v => v is string s && s.Length > 4000)) t.Size = -1;
            }
        }
    }

    static (int, string) MapError(SqliteException e)
    {
        var msg = Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline) is { Success: true } mm ? mm.Groups[1].Value : e.Message;
        Match m;
        if ((m = Regex.Match(msg, @"no such table: (\S+)")).Success) return (208, $"Invalid object name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(msg, @"no such column: (\S+)")).Success) return (207, $"Invalid column name '{m.Groups[1].Value}'.");
        // Every SQLite UNIQUE failure becomes error 2627 with PRIMARY KEY wording, whereas SQL
        // Server words unique-constraint violations as UNIQUE KEY.
        if (msg.Contains("UNIQUE constraint failed")) return (2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key. " + msg);
        if ((m = Regex.Match(msg, @"NOT NULL constraint failed: (\S+)")).Success) return (515, $"Cannot insert the value NULL into column '{m.Groups[1].Value}'; column does not allow nulls.");
        if (msg.Contains("FOREIGN KEY")) return (547, "The statement conflicted with a FOREIGN KEY constraint. " + msg);
        return (msg.Contains("syntax error") ? 102 : 50000, msg);
    }

    // ---------- EXEC arguments ----------
    static readonly Regex ArgRe = new(@"^(?:(?<n>@\w+)\s*=\s*)?(?<v>N?'(?:[^']|'')*'|[^\s]+)(?<o>\s+OUT(PUT)?)?$", IS);

    static List<RpcParam> ExecArgs(string text, IDictionary<string, object?>? vars)
    {
        var list = new List<RpcParam>();
        foreach (var a in SplitTop(text, ','))
        {
            var m = ArgRe.Match(a.Trim());
            if (!m.Success) throw new ProcError("Incorrect syntax near '" + a.Trim() + "'.", 102);
            string v = m.Groups["v"].Value;
            object? val;
            if (v.StartsWith('\'') || v.StartsWith("N'", StringComparison.OrdinalIgnoreCase)) val = v[(v.IndexOf('\'') + 1)..^1].Replace("''", "'");
            else if (v.Equals("NULL", StringComparison.OrdinalIgnoreCase) || v.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase)) val = null;
            else if (v.StartsWith('@')) val = vars != null && vars.TryGetValue(v[1..], out var x) ? x : null;
            else if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var iv)) val = iv;
            else if (long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lv)) val = lv;
            else if (decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var dv)) val = dv;
            else val = v;
            var type = SqlType.Parse(val switch { int => "int", long => "bigint", decimal => "decimal(38,10)", _ => "nvarchar(max)" });
            list.Add(new RpcParam(m.Groups["n"].Value, m.Groups["o"].Success ? 1 : 0, type, val));
        }
        return list;
    }

    static IEnumerable<string> SplitTop(string s, char sep)
    {
        var sb = new StringBuilder(); bool q = false; int depth = 0;
        foreach (char c in s)
        {
            if (c == '\'') q = !q;
            if (!q && c == '(') depth++;
            if (!q && c == ')') depth--;
            if (!q && depth == 0 && c == sep) { yield return sb.ToString(); sb.Clear(); continue; }
            sb.Append(c);
        }
        if (sb.ToString().Trim().Length > 0) yield return sb.ToString();
    }

    // ---------- splitting ----------
    static readonly Regex GoLine = new(@"\G[ \t]*GO[ \t]*(?=\r?\n|$)", I);
    static readonly Regex CtlLine = new(@"\G[ \t]*(?<s>SET\s+NOCOUNT\s+(ON|OFF)|SET\s+[\w ,]+\s+(ON|OFF)|SET\s+TRANSACTION\s+ISOLATION\s+LEVEL\s+[\w ]+|BEGIN\s+TRAN(SACTION)?|COMMIT(\s+TRAN(SACTION)?)?|ROLLBACK(\s+TRAN(SACTION)?(\s+\w+)?)?|SAVE\s+TRAN(SACTION)?\s+\w+)[ \t]*(?=\r?\n|$)", I);
    static readonly Regex StartLine = new(@"\G[ \t]*(?<k>INSERT|UPDATE|DELETE|EXEC|EXECUTE|PRINT|RAISERROR|CREATE|DROP|ALTER|TRUNCATE|SELECT)\b", I);
    static readonly Regex Continues = new(@"(\bUNION|\bALL|\bEXCEPT|\bINTERSECT|\bAS|\(|,|\bTHEN|\bELSE)\s*$", I);

    /// <summary>Splits at ';', GO lines and, for batches written without ';', before lines that
    /// start a new statement (a plain heuristic). Comments are dropped.</summary>
    public static List<string> Split(string sql)
    {
        var list = new List<string>();
        var sb = new StringBuilder();
        int depth = 0;
        void Add() { var s = sb.ToString().Trim(); if (s.Length > 0) list.Add(s); sb.Clear(); depth = 0; }
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (i == 0 || sql[i - 1] == '\n')
            {
                Match m;
                // GO is treated as a separator inside the batch text, unlike SQL Server, which
                // does not accept GO and leaves splitting on it to client tools.
                if ((m = GoLine.Match(sql, i)).Success) { Add(); i += m.Length - 1; continue; }
                if ((m = CtlLine.Match(sql, i)).Success) { Add(); list.Add(m.Groups["s"].Value.Trim()); i += m.Length - 1; continue; }
                if (depth == 0 && (m = StartLine.Match(sql, i)).Success && sb.ToString().Trim().Length > 0)
                {
                    var cur = sb.ToString().Trim();
                    bool select = m.Groups["k"].Value.Equals("SELECT", StringComparison.OrdinalIgnoreCase);
                    bool keep = Continues.IsMatch(cur) || (select && Regex.IsMatch(cur, @"^(INSERT|CREATE|WITH)\b", I)) || Regex.IsMatch(cur, @"^CREATE\s+TRIGGER\b", I);
                    if (!keep) Add();
                }
            }
            if (c is '\'' or '"' or '[')
            {
                char close = c == '[' ? ']' : c;
                int e = i + 1;
                while (e < sql.Length && !(sql[e] == close && !(e + 1 < sql.Length && sql[e + 1] == close && c != '['))) e += sql[e] == close ? 2 : 1;
                sb.Append(sql, i, Math.Min(e + 1, sql.Length) - i); i = e; continue;
            }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i + 1 < sql.Length && sql[i + 1] != '\n') i++; continue; }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? sql.Length : e + 1; sb.Append(' '); continue; }
            if (c == '(') depth++;
            if (c == ')') depth--;
            if (c == ';' && !Regex.IsMatch(sb.ToString(), @"^\s*CREATE\s+TRIGGER\b(?!.*\bEND\s*$)", IS)) { Add(); continue; }
            sb.Append(c);
        }
        Add();
        return list;
    }

    // ---------- T-SQL -> SQLite ----------
    static readonly (Regex re, string rep)[] Rules =
    [
        (new(@"(\[?\w+\]?\s*\.\s*)?\[?dbo\]?\s*\.\s*(?=[\w\[""])", I), ""),
        (new(@"\bWITH\s*\(\s*NOLOCK\s*\)", I), ""),
        (new(@"\bISNULL\s*\(", I), "IFNULL("),
        (new(@"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", I), "last_insert_rowid()"),
        (new(@"@@ROWCOUNT\b", I), "changes()"),
        (new(@"\(\s*MAX\s*\)", I), "(-1)"),
        (new(@"\bIDENTITY\b\s*(\(\s*\d+\s*,\s*\d+\s*\))?", I), ""),
        (new(@"\bINT(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY\b", I), "INTEGER$1 PRIMARY KEY"),
        (new(@"\b(NON)?CLUSTERED\b", I), ""),
    ];
    static readonly Regex TopRe = new(@"^(\s*SELECT\s+(DISTINCT\s+)?)TOP\s*(\(\s*(?<n>\d+|@\w+)\s*\)|(?<n>\d+))", I);
    static readonly Regex NPrefix = new(@"(^|[^\w@#$])N$", I);

    public static string Translate(string s)
    {
        var sb = new StringBuilder();
        int i = 0;
        while (i < s.Length)
        {
            int q = s.IndexOf('\'', i);
            string code = q < 0 ? s[i..] : s[i..q];
            foreach (var (re, rep) in Rules) code = re.Replace(code, rep);
            if (q >= 0 && NPrefix.IsMatch(code)) code = code[..^1];
            sb.Append(code);
            if (q < 0) break;
            int e = q + 1;
            while (e < s.Length && !(s[e] == '\'' && !(e + 1 < s.Length && s[e + 1] == '\''))) e += s[e] == '\'' ? 2 : 1;
            e = Math.Min(e, s.Length - 1);
            sb.Append(s, q, e - q + 1);
            i = e + 1;
        }
        var r = sb.ToString();
        var top = TopRe.Match(r);
        if (top.Success) r = top.Groups[1].Value + r[top.Length..].TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups["n"].Value;
        return r;
    }
}
