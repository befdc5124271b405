// Stand-in for the tax administration's fiscal receipt verification site (/fiskal): holds the
// receipts put in (POST /fiskal/racuni, as tests or the example do) and serves the verification
// page of a receipt (GET /fiskal/v?vl=<receipt number>), the link a receipt's QR code carries.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;

namespace Servers.Http;

/// <summary>
/// Keeps each posted receipt in a static dictionary keyed by receipt number, under a lock, so a
/// later POST with the same number replaces it and the GET page shows the latest one. The page
/// HTML-encodes text fields and totals the line amounts, each rounded to two places.
/// </summary>
public static class Fiskal
{
    static readonly Dictionary<string, JsonObject> racuni = new();

    // Amounts as on the page: 1.234,50
    static string Iznos(decimal d) => d.ToString("#,0.00", CultureInfo.InvariantCulture).Replace(",", "_").Replace(".", ",").Replace("_", ".");
    static decimal Dec(JsonNode? n) => n is JsonValue v && v.TryGetValue(out decimal d) ? d : 0;
    static string E(JsonNode? n) => WebUtility.HtmlEncode(n?.ToString() ?? "");

    public static void Map(IEndpointRouteBuilder app)
    {
        // { pib, prodavac, brojRacuna, vreme, stavke: [ { naziv, kolicina, cena } ] } -> { verifyUrl }
        app.MapPost("/fiskal/racuni", async (HttpRequest req) =>
        {
            var r = (await JsonNode.ParseAsync(req.Body))!.AsObject();
            string broj = r["brojRacuna"]?.ToString() ?? "";
            if (broj == "") return Results.Json(new { message = "brojRacuna nije zadat." }, statusCode: 400);
            lock (racuni) racuni[broj] = r;
            return Results.Json(new { verifyUrl = $"{req.Scheme}://{req.Host}/fiskal/v?vl={Uri.EscapeDataString(broj)}" });
        });

        app.MapGet("/fiskal/v", (string? vl) =>
        {
            JsonObject? r;
            lock (racuni) racuni.TryGetValue(vl ?? "", out r);
            if (r == null)
                return Results.Content("<html><body><h2>Račun nije pronađen.</h2></body></html>", "text/html; charset=utf-8", null, 404);
            var stavke = (r["stavke"] as JsonArray ?? []).Select(s => (Naziv: E(s?["naziv"]), Kol: Dec(s?["kolicina"]), Cena: Dec(s?["cena"]))).ToList();
            string redovi = string.Concat(stavke.Select(s =>
                $"<tr><td>{s.Naziv}</td><td>{Iznos(s.Kol)}</td><td>{Iznos(s.Cena)}</td><td>{Iznos(Math.Round(s.Kol * s.Cena, 2))}</td></tr>"));
            DateTime vreme = DateTime.Parse(r["vreme"]?.ToString() ?? "", CultureInfo.InvariantCulture);
            string html = $@"<html><head><meta charset=""utf-8""><title>Provera računa</title></head><body>
<h2>Status računa: proveren</h2>
<table><tr><td>PIB</td><td><span id=""pib"">{E(r["pib"])}</span></td></tr>
<tr><td>Prodavac</td><td><span id=""prodavac"">{E(r["prodavac"])}</span></td></tr>
<tr><td>Broj računa</td><td><span id=""brojRacuna"">{E(r["brojRacuna"])}</span></td></tr>
<tr><td>Vreme</td><td><span id=""vreme"">{vreme:dd.MM.yyyy. HH:mm:ss}</span></td></tr>
<tr><td>Ukupan iznos</td><td><span id=""ukupno"">{Iznos(stavke.Sum(s => Math.Round(s.Kol * s.Cena, 2)))}</span></td></tr></table>
<table id=""stavke""><tr><th>Naziv</th><th>Količina</th><th>Cena</th><th>Iznos</th></tr>{redovi}</table>
</body></html>";
            return Results.Content(html, "text/html; charset=utf-8");
        });
    }
}
