// Stand-in for the e-shop's web service (/eshop): confirming a suborder ready for delivery (the
// first format, basic authentication, reply envelope with RawData; and the B2B format with a flat
// reply) and recalculating the delivery cost of a suborder. Keeps the confirmed suborders; a
// suborder is confirmed once, and its delivery cost cannot change after that.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers.Http;

public static class EShop
{
    static readonly Dictionary<string, JsonNode> potvrde = new();
    static readonly JsonSerializerOptions kakoJeste = new();

    static int Broj(JsonNode? n) => n is JsonValue v && v.TryGetValue(out int i) ? i : 0;
    static decimal Iznos(JsonNode? n) => n is JsonValue v && v.TryGetValue(out decimal d) ? d : 0;

    // The first format's envelope: { RawData: "<inner JSON>" }; the inner JSON lists its messages
    // when OK and holds one message object on an error.
    static IResult Koverta(int status, string poruka, int httpStatus = 200)
    {
        object poruke = status == 200 ? new[] { new { message = poruka } } : new { message = poruka };
        string unutra = JsonSerializer.Serialize(new { responseData = new { status, lang_id = "sr", locale = "sr-RS", messages = poruke } });
        return Results.Json(new { RawData = unutra }, kakoJeste, statusCode: httpStatus);
    }

    static IResult B2B(int status, string? greska, object? dodatno = null)
    {
        var o = JsonSerializer.SerializeToNode(dodatno ?? new { }, kakoJeste)!.AsObject();
        o["StatusCode"] = status;
        o["ErrorMessage"] = greska;
        return Results.Json(o, kakoJeste, statusCode: status);
    }

    static string? Potvrdi(string kljuc, JsonNode zahtev)
    {
        lock (potvrde)
        {
            if (potvrde.ContainsKey(kljuc)) return "Podnarudžbina " + kljuc + " je već potvrđena.";
            potvrde[kljuc] = zahtev;
            return null;
        }
    }

    public static void Map(IEndpointRouteBuilder app)
    {
        app.MapPost("/eshop", async (HttpRequest req) =>
        {
            string auth = req.Headers.Authorization.ToString();
            string[] korisnik = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2) : [];
            if (korisnik.Length != 2 || korisnik[0] == "" || korisnik[1] == "")
                return Koverta(401, "Neispravni pristupni podaci.", 401);
            var z = (await JsonNode.ParseAsync(req.Body))!;
            int shop = Broj(z["shop_id"]), suborder = Broj(z["suborder_id"]);
            int proizvoda = (z["products"] as JsonArray)?.Count ?? 0;
            if (suborder == 0 || proizvoda == 0)
                return Koverta(400, "Podnarudžbina i proizvodi moraju biti zadati.");
            string? greska = Potvrdi(shop + "/" + suborder, z);
            return greska != null ? Koverta(409, greska)
                : Koverta(200, $"Podnarudžbina {suborder} potvrđena: {proizvoda} proizvoda, paketa {z["total_packages"]}.");
        });

        app.MapPost("/eshop/ConfirmSuborderReadyForDeliveryB2B", async (HttpRequest req) =>
        {
            var z = (await JsonNode.ParseAsync(req.Body))!;
            int magacin = Broj(z["NopWarehouseId"]), suborder = Broj(z["NopSuborderId"]);
            if (suborder == 0 || (z["Artikli"] as JsonArray)?.Count is null or 0)
                return B2B(400, "Podnarudžbina i artikli moraju biti zadati.");
            string? greska = Potvrdi(magacin + "/" + suborder, z);
            return greska != null ? B2B(409, greska) : B2B(200, null);
        });

        // Delivery: free from a total of 10000, otherwise 300 plus 20 per piece.
        app.MapPost("/eshop/RecalculateDeliveryCostB2B", async (HttpRequest req) =>
        {
            var z = (await JsonNode.ParseAsync(req.Body))!;
            int magacin = Broj(z["NopWarehouseId"]), suborder = Broj(z["NopSuborderId"]);
            var artikli = z["Artikli"] as JsonArray;
            if (suborder == 0 || artikli == null || artikli.Count == 0)
                return B2B(400, "Podnarudžbina i artikli moraju biti zadati.");
            lock (potvrde)
                if (potvrde.ContainsKey(magacin + "/" + suborder))
                    return B2B(409, "Podnarudžbina " + magacin + "/" + suborder + " je već potvrđena, trošak dostave se ne menja.");
            int komada = artikli.Sum(a => Broj(a?["Kolicina"]));
            decimal cena = Iznos(z["Total"]) >= 10000 ? 0 : 300 + 20 * komada;
            return B2B(200, null, new { NopWarehouseId = magacin, NopSuborderId = suborder, OrderArtikal = new { GalromexSifra = "DOSTAVA", Kolicina = 1, Cena = cena } });
        });

        // The confirmed suborders ("shop/suborder" -> the request as received), for tests.
        app.MapGet("/eshop/potvrde", () => { lock (potvrde) return Results.Json(potvrde, kakoJeste); });
    }
}
