// Stand-in for the electronic shelf label servers: Solum (/solum), Hanshow PriSmart (/hanshow) and
// TelsaTo (/telsato). Each keeps the articles it was sent per store, answers with a status computed
// from the request, and lists what it holds (GET) for tests.
using System.Text.Json.Nodes;

namespace Servers.Http;

/// <summary>
/// Everything sent is kept in static dictionaries for the life of the process, each locked on
/// itself while it is read or written. An article sent again with the same id for the same store
/// replaces the earlier copy, so the GET lists show the latest version of each article once.
/// </summary>
public static class Etikete
{
    // store -> article id -> article, per server
    static readonly Dictionary<string, Dictionary<string, JsonNode>> solum = new(), hanshow = new(), telsato = new();
    static readonly Dictionary<string, List<JsonObject>> hanshowPaketi = new();
    static readonly Dictionary<string, (string Store, int Broj)> telsatoZahtevi = new();

    static string Tekst(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : n?.ToJsonString() ?? "";

    static int Sacuvaj(Dictionary<string, Dictionary<string, JsonNode>> server, string store, IEnumerable<(string Id, JsonNode Artikal)> artikli)
    {
        lock (server)
        {
            if (!server.TryGetValue(store, out var s)) server[store] = s = new();
            int n = 0;
            foreach (var (id, a) in artikli) { s[id] = a.DeepClone(); n++; }
            return n;
        }
    }

    static IResult Lista(Dictionary<string, Dictionary<string, JsonNode>> server, string store)
    {
        lock (server)
            return Results.Json(server.TryGetValue(store, out var s) ? s.Values.ToList() : []);
    }

    public static void Map(IEndpointRouteBuilder app)
    {
        // Solum: { "dataList": [ { stationCode, id, name, data } ] } -> { responseCode, responseMessage }.
        app.MapPost("/solum/articles", async (HttpRequest req) =>
        {
            var lista = (await JsonNode.ParseAsync(req.Body))?["dataList"] as JsonArray;
            if (lista == null || lista.Count == 0)
                return Results.Json(new { responseCode = "400", responseMessage = "Nema artikala (dataList)." }, statusCode: 400);
            if (lista.Any(a => Tekst(a?["id"]) == "" || Tekst(a?["stationCode"]) == ""))
                return Results.Json(new { responseCode = "400", responseMessage = "Artikal bez id ili stationCode." }, statusCode: 400);
            var poProdavnici = lista.GroupBy(a => Tekst(a!["stationCode"]));
            int n = poProdavnici.Sum(g => Sacuvaj(solum, g.Key, g.Select(a => (Tekst(a!["id"]), a!))));
            return Results.Json(new { responseCode = "200", responseMessage = $"Primljeno {n} artikala ({string.Join(", ", poProdavnici.Select(g => g.Key))})." });
        });
        app.MapGet("/solum/articles", (string store) => Lista(solum, store));

        // Hanshow PriSmart: { customerStoreCode, storeCode, batchNo, callbackUrl, items: [ { sku, ... } ] } -> { message }.
        app.MapPost("/hanshow", async (HttpRequest req) =>
        {
            var zahtev = await JsonNode.ParseAsync(req.Body) as JsonObject;
            string store = Tekst(zahtev?["storeCode"]);
            var items = zahtev?["items"] as JsonArray;
            if (store == "" || items == null || items.Count == 0 || items.Any(a => Tekst(a?["sku"]) == ""))
                return Results.Json(new { message = store == "" ? "storeCode nije zadat." : "Nema artikala ili artikal nema sku." }, statusCode: 400);
            int n = Sacuvaj(hanshow, store, items.Select(a => (Tekst(a!["sku"]), a!)));
            lock (hanshowPaketi)
            {
                if (!hanshowPaketi.TryGetValue(store, out var p)) hanshowPaketi[store] = p = new();
                p.Add(new JsonObject { ["batchNo"] = zahtev!["batchNo"]?.DeepClone(), ["count"] = n });
            }
            return Results.Json(new { message = $"Primljeno {n} artikala za prodavnicu {store}." });
        });
        app.MapGet("/hanshow/items", (string store) => Lista(hanshow, store));
        app.MapGet("/hanshow/batches", (string store) => { lock (hanshowPaketi) return Results.Json(hanshowPaketi.GetValueOrDefault(store) ?? []); });

        // TelsaTo: POST /telsato/items { store, items: [ { itemId, ... } ] } (basic authentication) -> { requestId };
        // GET /telsato/requests/{id} -> { requestId, status, items }.
        app.MapPost("/telsato/items", async (HttpRequest req) =>
        {
            if (!req.Headers.Authorization.ToString().StartsWith("Basic "))
                return Results.Json(new { message = "Potrebna je prijava." }, statusCode: 401);
            var zahtev = await JsonNode.ParseAsync(req.Body);
            string store = Tekst(zahtev?["store"]);
            var items = zahtev?["items"] as JsonArray;
            if (items == null || items.Count == 0 || items.Any(a => Tekst(a?["itemId"]) == ""))
                return Results.Json(new { message = "Nema artikala ili artikal nema itemId." }, statusCode: 400);
            int n = Sacuvaj(telsato, store, items.Select(a => (Tekst(a!["itemId"]), a!)));
            string id = Guid.NewGuid().ToString("N");
            lock (telsatoZahtevi) telsatoZahtevi[id] = (store, n);
            return Results.Json(new { requestId = id });
        });
        app.MapGet("/telsato/requests/{id}", (string id) =>
        {
            lock (telsatoZahtevi)
                return telsatoZahtevi.TryGetValue(id, out var z)
                    ? Results.Json(new { requestId = id, status = "FINISHED", items = z.Broj })
                    : Results.Json(new { message = $"Zahtev {id} ne postoji." }, statusCode: 404);
        });
        app.MapGet("/telsato/items", (string store) => Lista(telsato, store));
    }
}
