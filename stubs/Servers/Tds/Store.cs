// Stand-in for the SQL Server database itself: one SQLite file shared by all TDS connections,
// with a few T-SQL functions (GETDATE, NEWID, LEN, ...) and value conversion for SQLite.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Servers.Tds;

public static class Store
{
    public static string Path = "";
    const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    public static SqliteConnection Open()
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path, Pooling = false, DefaultTimeout = 30 }.ToString());
        c.Open();
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;";
            cmd.ExecuteNonQuery();
        }
        c.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
        c.CreateFunction("sysdatetime", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
        c.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture));
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        c.CreateFunction("len", (string? s) => s?.TrimEnd().Length, isDeterministic: true);
        return c;
    }

    /// <summary>CLR value from the client -> value stored in SQLite (dates as text, GUIDs as upper-case text).</summary>
    public static object ToSqlite(object? v) => v switch
    {
        null or DBNull => DBNull.Value,
        DateTime d => d.ToString(DateFormat, CultureInfo.InvariantCulture),
        DateTimeOffset o => o.DateTime.ToString(DateFormat, CultureInfo.InvariantCulture),
        TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
        Guid g => g.ToString().ToUpperInvariant(),
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        byte or short or int => Convert.ToInt64(v, CultureInfo.InvariantCulture),
        float f => (double)f,
        char ch => ch.ToString(),
        byte[] => v,
        System.Collections.IList => throw new ProcError("A table-valued parameter cannot be used as a scalar value."),
        _ => v
    };

    /// <summary>Runs a T-SQL/SQLite script (seed files) statement by statement.</summary>
    public static void RunScript(string sql, string source)
    {
        using var c = Open();
        foreach (var stmt in Batch.Split(sql).Where(s => !Batch.IsControl(s)))
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = Batch.Translate(stmt);
            try { cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw new InvalidOperationException($"{source}: {e.Message}\n  in: {stmt}"); }
        }
    }
}
