// Stand-in for the head-office (HO) toolbox API's procedure routes, under /ho (configuration
// 8966 = "<http>/ho"): POST /api/Global/ExecProcedure and /api/Global/ExecDataAdapterProcedure
// with ?stored_proc=<name> and a JSON list of parameters (ParametriSPDto: Naziv and one Vrednost*
// field). They run the same procedure handlers as the SQL Server stand-in, on the same database.
// ExecProcedure answers 200 with no body; ExecDataAdapterProcedure answers the result sets as
// {"Tables":[{"TableName","Columns":[{"ColumnName","DataType"}],"Rows":[{column: value}]}]};
// a procedure error answers 400 with its message.
using System.Globalization;
using System.Text.Json;
using Servers.Tds;

namespace Servers.Http;

public static class HoToolboxProcedure
{
    public static void Map(IEndpointRouteBuilder app)
    {
        app.MapPost("/ho/api/Global/ExecProcedure", async (HttpRequest q) => Odgovor(await Pozovi(q), false));
        app.MapPost("/ho/api/Global/ExecDataAdapterProcedure", async (HttpRequest q) => Odgovor(await Pozovi(q), true));
    }

    static async Task<InProcessResult> Pozovi(HttpRequest q)
    {
        using var doc = await JsonDocument.ParseAsync(q.Body);
        var args = doc.RootElement.EnumerateArray().Select(p => (p.GetProperty("Naziv").GetString() ?? "", Vrednost(p))).ToList();
        return InProcess.Call(q.Query["stored_proc"].ToString(), args);
    }

    static IResult Odgovor(InProcessResult r, bool tabele)
    {
        if (r.Error != null) return Results.Text(r.Error, "text/plain; charset=utf-8", statusCode: 400);
        if (!tabele) return Results.Ok();
        var tables = r.Tables.Select((t, i) => new Dictionary<string, object?>
        {
            ["TableName"] = i == 0 ? "Table" : "Table" + i,
            ["Columns"] = t.Columns.Select(c => new { ColumnName = c.Name, DataType = Tip(c.Type) }).ToList(),
            ["Rows"] = t.Rows.Select(row => t.Columns.Select((c, k) => (c.Name, Json(row[k]))).ToDictionary(x => x.Name, x => x.Item2)).ToList(),
        }).ToList();
        return Results.Text(JsonSerializer.Serialize(new { Tables = tables }), "application/json");
    }

    /// <summary>The value of a ParametriSPDto: its one filled Vrednost* field.</summary>
    static object? Vrednost(JsonElement p)
    {
        foreach (var f in p.EnumerateObject())
        {
            if (!f.Name.StartsWith("Vrednost") || f.Value.ValueKind == JsonValueKind.Null) continue;
            var v = f.Value;
            return f.Name switch
            {
                "VrednostInt32" => v.GetInt32(), "VrednostInt64" => v.GetInt64(), "VrednostInt16" => v.GetInt16(),
                "VrednostDateTime" => v.GetDateTime(), "VrednostBool" => v.GetBoolean(), "VrednostDecimal" => v.GetDecimal(),
                "VrednostGuid" => v.GetGuid(), "VrednostB64ByteArray" => Convert.FromBase64String(v.GetString()!),
                "VrednostDataTable" => JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(v.GetString()!)!
                    .Select(r => r.ToDictionary(c => c.Key, c => c.Value.ValueKind == JsonValueKind.Number ? (object?)c.Value.GetDecimal() : c.Value.ToString())).ToList(),
                _ => v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(),
            };
        }
        return null;
    }

    static string Tip(SqlType t) => t.Kind switch
    {
        'i' => t.Size switch { 8 => "Int64", 2 => "Int16", 1 => "Byte", _ => "Int32" },
        'b' => "Boolean", 'd' => "Decimal", 'x' => "Byte[]", 't' or 'T' or 'D' => "DateTime", 'h' => "TimeSpan", 'g' => "Guid", _ => "String",
    };

    static object? Json(object? v) => v switch
    {
        DateTime d => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture),
        byte[] b => Convert.ToBase64String(b),
        Guid g => g.ToString(),
        _ => v,
    };
}
