// Stand-in for the EDI Connect API (e-invoicing service between the ERP and the tax system), under
// /edi (configuration 8013 = "<http>/edi"; the client appends "/api/..."). It keeps what it is
// given in its own tables of the database stand-in, as the real service keeps its EDI database:
// EDI_Header (one row per document sent: external id, kind, status at the tax system) and
// EDI_Aktivnost (requests done later, traffic data, subscriptions). Status refreshes write the
// tax system's status into the ERP's EDIDokument rows, as the service does. Answers are computed
// from the request and that state: ExportDataDto for uploads, InvoiceStatusDto for the status,
// a double-encoded {"ActivityID":n} for the request routes. The received documents, daily syncs,
// PDFs and SEOP routes are in EdiConnectPrijem.cs.
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Servers.Tds;

namespace Servers.Http;

public static partial class EdiConnect
{
    /// <summary>
    /// Serves the e-invoicing routes over the database opened by Store.Open. Every route that
    /// touches it takes the single Brava lock and opens its own connection, so documents and
    /// activities change one request at a time. Uploads check the posted JSON tables and then
    /// insert a Sent header whose external id is 100000 plus its row id. Change routes find the
    /// document through Dokument, which also requires the caller's connection_id to match, and
    /// Primeni applies the change only from the statuses Dozvoljeno lists. Request routes only
    /// record a Spremna activity, which ExecuteActivity or ExecuteAllActivities later run through
    /// Izvrsi, ending it as Zavrsena or Greska.
    /// </summary>
    static readonly object Brava = new();

    // Status at the tax system -> its id there and the exchange status the ERP records.
    static readonly Dictionary<string, (int Id, string Hubie)> Statusi = new()
    {
        ["New"] = (1, "HubieExportedEDI"), ["Sent"] = (2, "HubieExportedEDI"), ["Seen"] = (3, "HubieExportedEDI"), ["Approved"] = (4, "HubieExportedEDI"),
        ["Rejected"] = (5, "HubieExportedEDI"), ["Cancelled"] = (6, "HubieStorno"), ["Storno"] = (7, "HubieStorno"),
        ["Deleted"] = (8, "Delete"), ["Annulled"] = (9, "HubieStorno"),
    };

    // Which statuses a document may leave for each action.
    static readonly Dictionary<string, string[]> Dozvoljeno = new()
    {
        ["Deleted"] = ["Sent", "Seen"], ["Cancelled"] = ["Sent", "Seen"],
        ["Storno"] = ["Sent", "Seen", "Approved"], ["Annulled"] = ["Sent", "Seen", "Approved", "Rejected"],
    };

    // A document of the service: sent (Smer OUT) or received (IN), with its date, partner and amount.
    sealed record Header(long Id, string IdExt, string Status, long FkDokument, int Fk666, int Konekcija,
        string Vrsta, string Smer, string? Datum, string? Pib, string? Naziv, decimal Iznos, string? Broj, string? Komentar);

    public static void Map(IEndpointRouteBuilder app)
    {
        var g = app.MapGroup("/edi/api");
        g.MapGet("/Global/Attention", () => Results.Ok());
        g.MapGet("/Global/RefreshConfig", (HttpRequest q) => Konekcija(q) is int k
            ? Zabelezi("RefreshConfig", null, k, "", q) : Greska(400, "Konekcija nije zadata."));
        g.MapGet("/Global/GetStatusEDI", GetStatusEDI);
        g.MapPost("/Global/SendTrafficData", (HttpRequest q) =>
            Datum(q, "date_from") is DateTime od && Datum(q, "date_to") is DateTime @do && od <= @do
                ? Zabelezi("TrafficData", null, null, q.Query["date_from"] + ".." + q.Query["date_to"], q) : Greska(400, "Period nije ispravan."));
        g.MapPost("/Global/SendTrafficDataControl", (HttpRequest q) =>
            Broj(q, "month") is >= 1 and <= 12 && Broj(q, "year") is > 2000
                ? Zabelezi("TrafficDataControl", null, null, q.Query["month"] + "/" + q.Query["year"], q) : Greska(400, "Mesec ili godina nisu ispravni."));
        g.MapGet("/Global/ExecuteAllActivities", (HttpRequest q) =>
        {
            lock (Brava)
            {
                using var db = Store.Open();
                var ids = Lista(db, "SELECT id FROM EDI_Aktivnost WHERE status = 'Spremna' ORDER BY id");
                var greske = ids.Select(id => Izvrsi(db, id)).Where(e => e != null).ToList();
                return greske.Count == 0 ? Results.Ok() : Greska(409, string.Join("\n", greske));
            }
        });
        g.MapGet("/Global/ExecuteActivity", (HttpRequest q) =>
        {
            lock (Brava)
            {
                using var db = Store.Open();
                long id = Broj(q, "activity_id") ?? 0;
                string? st = Skalar(db, "SELECT status FROM EDI_Aktivnost WHERE id = @id", ("id", id)) as string;
                if (st == null) return Greska(404, "Aktivnost " + id + " ne postoji.");
                if (st != "Spremna") return Greska(409, "Aktivnost " + id + " je već izvršena.");
                return Izvrsi(db, id) is string e ? Greska(409, e) : Results.Ok();
            }
        });
        g.MapPost("/Global/ForceFinishActivities", async (HttpRequest q) =>
        {
            var ids = await JsonSerializer.DeserializeAsync<List<long>>(q.Body) ?? [];
            lock (Brava)
            {
                using var db = Store.Open();
                var nema = ids.Where(id => Skalar(db, "SELECT id FROM EDI_Aktivnost WHERE id = @id", ("id", id)) == null).ToList();
                if (nema.Count > 0) return Greska(404, "Aktivnosti ne postoje: " + string.Join(", ", nema));
                foreach (long id in ids)
                    Exec(db, "UPDATE EDI_Aktivnost SET status = 'Zavrsena', zavrseno = GETDATE() WHERE id = @id", ("id", id));
                return Results.Ok();
            }
        });
        g.MapPost("/Global/SubscribeForNotifications", (HttpRequest q) => Konekcija(q) is int k
            ? Aktivnost("Subscribe", null, k, DateTime.Today.ToString("yyyy-MM-dd"), q, "Zavrsena") : Greska(400, "Konekcija nije zadata."));

        g.MapPost("/Export/UploadInvoice", UploadInvoice);
        g.MapPost("/Export/UploadRequest", UploadRequest);

        g.MapDelete("/Export/DeleteSalesEF", (HttpRequest q) => Promena(q, q.Query["invoiceID"], "Deleted", null));
        g.MapPost("/Export/CancelSalesEF", async (HttpRequest q) => { var b = await Telo(q); return Promena(q, Tekst(b, "invoiceId"), "Cancelled", Tekst(b, "cancelComments")); });
        g.MapPost("/Export/StornolSalesEF", async (HttpRequest q) =>
        {
            var b = await Telo(q);
            return Promena(q, Tekst(b, "invoiceId"), "Storno", Tekst(b, "stornoComment"), Tekst(b, "stornoNumber"));
        });
        g.MapPost("/Export/FullCancelSalesEF", async (HttpRequest q) => { var b = await Telo(q); return Promena(q, Tekst(b, "invoiceId"), "Annulled", Tekst(b, "cancelComments")); });
        g.MapDelete("/Export/RequestDeleteSalesEF", (HttpRequest q) => Zahtev(q, q.Query["invoiceID"], "Deleted", null));
        g.MapPost("/Export/RequestCancelSalesEF", async (HttpRequest q) => { var b = await Telo(q); return Zahtev(q, Tekst(b, "invoiceId"), "Cancelled", b); });
        g.MapPost("/Export/RequestStornolSalesEF", async (HttpRequest q) => { var b = await Telo(q); return Zahtev(q, Tekst(b, "invoiceId"), "Storno", b); });

        foreach (string smer in new[] { "Export", "Import" })
        {
            foreach (var (ruta, id) in new[] { ("SalesEF", "invoiceID"), ("VatRecordEF", "recordID"), ("GroupVatRecordEF", "recordID"), ("PurchaseEF", "invoiceID") })
            {
                g.MapGet($"/{smer}/RefreshStatus{ruta}", (HttpRequest q) => Osvezi(q, q.Query[id]));
                g.MapGet($"/{smer}/RequestStatus{ruta}", (HttpRequest q) => Zahtev(q, q.Query[id], "RefreshStatus", null));
            }
            g.MapPost($"/{smer}/RequestCurrentStatusEFMKD", (HttpRequest q) => Osvezi(q, q.Query["euid"]));
        }
        g.MapPost("/Import/RequestStatusPurchaseEFMKD", (HttpRequest q) => Konekcija(q) is int k
            ? Aktivnost("RefreshStatusPeriod", null, k, q.Query["dateFrom"] + ".." + q.Query["dateTo"], q, "Spremna") : Greska(400, "Konekcija nije zadata."));
        MapPrijem(g);
    }

    // ---------- routes ----------

    static IResult GetStatusEDI(HttpRequest q)
    {
        lock (Brava)
        {
            using var db = Store.Open();
            var h = Nadji(db, "fk_dokument = @d AND fk_st_666 = @v AND (@g IS NULL OR guid IS NULL OR UPPER(guid) = UPPER(@g))",
                ("d", Broj(q, "invoice_id") ?? 0), ("v", Broj(q, "idSt666") ?? 0), ("g", (string?)q.Query["invoice_guid"]));
            if (h == null)
                return Results.Text(JsonSerializer.Serialize(JsonSerializer.Serialize(new { isError = true, error = "Dokument " + q.Query["invoice_id"] + " nije poznat EDI servisu." })),
                    "application/json", statusCode: 404);
            var s = Statusi[h.Status];
            return Results.Text(JsonSerializer.Serialize(new { isError = false, error = (string?)null, StatusExt = s.Hubie, StatusID = s.Id, HeaderID = h.Id }), "application/json");
        }
    }

    /// <summary>Takes a document (invoice, VAT record, e-document, VAT notice) as the data set the
    /// client formed; the kind comes from Zaglavlje.fk_st_666. A document that lacks what the tax
    /// system needs is refused (400 with the reason); one already sent is refused too.</summary>
    static async Task<IResult> UploadInvoice(HttpRequest q)
    {
        string telo = await new StreamReader(q.Body).ReadToEndAsync();
        using var doc = JsonDocument.Parse(telo);
        var root = doc.RootElement;
        if (!Redovi(root, "Zaglavlje").Any()) return Odbij("Nedostaje zaglavlje dokumenta.");
        var z = Redovi(root, "Zaglavlje").First();
        long fk = Dugi(z, "fk_dokument");
        int v = (int)Dugi(z, "fk_st_666"), k = (int)Dugi(z, "connection_id");
        string vrsta = v switch { 8448 => "Evidencija", 8846 => "EPP", 8919 => Redovi(root, "VezanaDokumenta").Any() ? "Obavestenje" : "EDokument", _ => "Faktura" };
        if (k <= 0) return Odbij("Konekcija nije zadata.");
        if (vrsta == "Faktura")
        {
            if (!Redovi(root, "Primalac").Any(r => Tekst(r, "pib") is { Length: > 0 })) return Odbij("Kupac nema PIB.");
            if (!Redovi(root, "Stavke").Any()) return Odbij("Dokument nema stavki.");
            if (!Redovi(root, "Attachmenti").Any(r => Tekst(r, "mime") == "application/pdf")) return Odbij("Nedostaje PDF prilog dokumenta.");
        }
        if (vrsta == "Obavestenje" && !Redovi(root, "VezanaDokumenta").Any(r => Dugi(r, "fk_header_IN") > 0))
            return Odbij("Obaveštenje nema ulaznu fakturu.");
        lock (Brava)
        {
            using var db = Store.Open();
            var bio = Nadji(db, "fk_dokument = @d AND fk_st_666 = @v AND status <> 'Deleted'", ("d", fk), ("v", v));
            if (bio != null) return Odbij("Dokument je već poslat (" + bio.IdExt + ").");
            long id = Upisi(db, vrsta, fk, v, Tekst(z, "guid"), k, Tekst(z, "broj"), telo, q);
            // The tax system's status of the new document goes to the ERP's EDI row (opened by the
            // client before the upload).
            Exec(db, "UPDATE EDIDokument SET fk_stranistatus = @s WHERE fk_id = @d AND fk_st_666 = @v AND fk_st_667 = 6120", ("s", Statusi["Sent"].Id), ("d", fk), ("v", v));
            return Results.Text(JsonSerializer.Serialize(new { header_id = id, error = (string?)null }), "application/json");
        }
    }

    /// <summary>Takes a request document (provider 9233): kept as received, nothing returned. A
    /// document-change request (app_resp_type in the header) is kept as an activity instead.</summary>
    static async Task<IResult> UploadRequest(HttpRequest q)
    {
        string telo = await new StreamReader(q.Body).ReadToEndAsync();
        using var doc = JsonDocument.Parse(telo);
        if (!Redovi(doc.RootElement, "Zaglavlje").Any()) return Greska(400, "Nedostaje zaglavlje zahteva.");
        var z = Redovi(doc.RootElement, "Zaglavlje").First();
        if (Tekst(z, "app_resp_type") != null) return ZahtevZaPromenu(q, z, doc.RootElement);
        if (!Redovi(doc.RootElement, "Stavke").Any()) return Greska(400, "Zahtev nema stavki.");
        lock (Brava)
        {
            using var db = Store.Open();
            long id = Upisi(db, "Zahtev", Dugi(z, "fk_dokument"), (int)Dugi(z, "fk_st_666"), Tekst(z, "guid"), (int)Dugi(z, "connection_id"), Tekst(z, "broj"), telo, q);
            // The document's header and connection go to the ERP's EDI row, as for invoices.
            Exec(db, "UPDATE EDIDokument SET fk_header = @h, fk_Konekcija = @k, fk_stranistatus = @s WHERE fk_id = @d AND fk_st_666 = @v AND fk_st_667 = 6120",
                ("h", id), ("k", Dugi(z, "connection_id")), ("s", Statusi["Sent"].Id), ("d", Dugi(z, "fk_dokument")), ("v", Dugi(z, "fk_st_666")));
            return Results.Ok();
        }
    }

    /// <summary>Delete, cancel, storno or annul a document now.</summary>
    static IResult Promena(HttpRequest q, string? idExt, string cilj, string? komentar, string? stornoBroj = null)
    {
        lock (Brava)
        {
            using var db = Store.Open();
            var (h, greska) = Dokument(db, q, idExt);
            if (h == null) return greska!;
            return Primeni(db, h, cilj, komentar, stornoBroj) is string e ? Greska(400, e) : Results.Ok();
        }
    }

    /// <summary>The same as a request: checked now, done when the activity is executed.</summary>
    static IResult Zahtev(HttpRequest q, string? idExt, string cilj, JsonElement? telo)
    {
        lock (Brava)
        {
            using var db = Store.Open();
            var (h, greska) = Dokument(db, q, idExt);
            if (h == null) return greska!;
            return Aktivnost(cilj, h.Id, h.Konekcija, telo?.GetRawText() ?? "", q, "Spremna");
        }
    }

    /// <summary>Refreshes a document's status: the tax system's status goes to the ERP's EDI row.</summary>
    static IResult Osvezi(HttpRequest q, string? idExt)
    {
        lock (Brava)
        {
            using var db = Store.Open();
            var (h, greska) = Dokument(db, q, idExt);
            if (h == null) return greska!;
            UpisiStatus(db, h);
            Exec(db, "UPDATE EDI_Header SET osvezeno = GETDATE(), broj_osvezavanja = broj_osvezavanja + 1, verzija = IFNULL(@ver, verzija) WHERE header_id = @h",
                ("h", h.Id), ("ver", (string?)q.Query["version"]));
            return Results.Ok();
        }
    }

    // ---------- state ----------

    static (Header?, IResult?) Dokument(SqliteConnection db, HttpRequest q, string? idExt)
    {
        if (Konekcija(q) is not int k) return (null, Greska(400, "Konekcija nije zadata."));
        var h = !string.IsNullOrEmpty(idExt) && idExt != "0" ? Nadji(db, "id_ext = @x", ("x", idExt))
            : Broj(q, "header_id") is long hid ? Nadji(db, "header_id = @h", ("h", hid)) : null;
        if (h == null || h.Konekcija != k) return (null, Greska(404, "Dokument " + idExt + " nije pronađen na konekciji " + k + "."));
        return (h, null);
    }

    static string? Primeni(SqliteConnection db, Header h, string cilj, string? komentar, string? stornoBroj)
    {
        if (!Dozvoljeno[cilj].Contains(h.Status)) return "Dokument " + h.IdExt + " u statusu " + h.Status + " ne može preći u " + cilj + ".";
        Exec(db, "UPDATE EDI_Header SET status = @s, komentar = IFNULL(@k, komentar), storno_broj = IFNULL(@b, storno_broj) WHERE header_id = @h",
            ("s", cilj), ("k", komentar), ("b", stornoBroj), ("h", h.Id));
        return null;
    }

    static string? Izvrsi(SqliteConnection db, long id)
    {
        using var cmd = Cmd(db, "SELECT tip, header_id, podatak, IFNULL(connection_id, 0) FROM EDI_Aktivnost WHERE id = @id", ("id", id));
        using var rd = cmd.ExecuteReader();
        rd.Read();
        string tip = rd.GetString(0);
        long? hid = rd.IsDBNull(1) ? null : rd.GetInt64(1);
        string podatak = rd.IsDBNull(2) ? "" : rd.GetString(2);
        int k = rd.GetInt32(3);
        rd.Close();
        var h = hid is long x ? Nadji(db, "header_id = @h", ("h", x)) : null;
        string? greska = null;
        if (h != null && Dozvoljeno.ContainsKey(tip))
        {
            JsonElement? b = podatak.Length > 0 ? JsonDocument.Parse(podatak).RootElement : null;
            greska = Primeni(db, h, tip, b is JsonElement e ? Tekst(e, tip == "Storno" ? "stornoComment" : "cancelComments") : null, b is JsonElement s ? Tekst(s, "stornoNumber") : null);
        }
        else if (h != null && tip == "RefreshStatus")
            UpisiStatus(db, h);
        else
            greska = IzvrsiPrijem(db, tip, h, podatak, k);
        Exec(db, "UPDATE EDI_Aktivnost SET status = @s, zavrseno = GETDATE() WHERE id = @id", ("s", greska == null ? "Zavrsena" : "Greska"), ("id", id));
        return greska;
    }

    static void UpisiStatus(SqliteConnection db, Header h)
        => Exec(db, "UPDATE EDIDokument SET fk_stranistatus = @s, VremeRazmene = GETDATE() WHERE fk_header = @h", ("s", Statusi[h.Status].Id), ("h", h.Id));

    static long Upisi(SqliteConnection db, string vrsta, long fk, int v, string? guid, int k, string? broj, string telo, HttpRequest q)
    {
        Exec(db, @"INSERT INTO EDI_Header (vrsta, fk_dokument, fk_st_666, guid, connection_id, broj, status, sadrzaj, kor_id, vreme)
            VALUES (@vrsta, @fk, @v, @g, @k, @b, 'Sent', @t, @u, GETDATE())",
            ("vrsta", vrsta), ("fk", fk), ("v", v), ("g", guid), ("k", k), ("b", broj), ("t", telo), ("u", Broj(q, "user_id")));
        long id = Convert.ToInt64(Skalar(db, "SELECT last_insert_rowid()"));
        // Date, receiver and amount of the document as the tax system shows them.
        using var doc = JsonDocument.Parse(telo);
        var pd = Redovi(doc.RootElement, "PodaciDokumenta").FirstOrDefault();
        var pr = Redovi(doc.RootElement, "Primalac").FirstOrDefault();
        string? iznos = Tekst(Redovi(doc.RootElement, "NaciniPlacanja").FirstOrDefault(), "iznos") ?? Tekst(pd, "Porez") ?? Tekst(pd, "pdv");
        Exec(db, "UPDATE EDI_Header SET id_ext = @x, datum = @d, pib = @p, naziv = @n, iznos = @i WHERE header_id = @h", ("x", (100000 + id).ToString(CultureInfo.InvariantCulture)),
            ("d", Tekst(pd, "datum") is { Length: >= 10 } d ? d[..10] : DateTime.Today.ToString("yyyy-MM-dd")), ("p", Tekst(pr, "pib")), ("n", Tekst(pr, "naziv")),
            ("i", decimal.TryParse(iznos, NumberStyles.Number, CultureInfo.InvariantCulture, out var m) ? m : null), ("h", id));
        return id;
    }

    static IResult Aktivnost(string tip, long? header, int? k, string podatak, HttpRequest q, string status)
    {
        lock (Brava)
        {
            using var db = Store.Open();
            long id = NovaAktivnost(db, tip, header, k, podatak, status, q);
            return Results.Text(JsonSerializer.Serialize(JsonSerializer.Serialize(new { ActivityID = id })), "application/json");
        }
    }

    static IResult Zabelezi(string tip, long? header, int? k, string podatak, HttpRequest q)
    {
        Aktivnost(tip, header, k, podatak, q, "Zavrsena");
        return Results.Ok();
    }

    static long NovaAktivnost(SqliteConnection db, string tip, long? header, int? k, string podatak, string status, HttpRequest q)
    {
        Exec(db, "INSERT INTO EDI_Aktivnost (tip, header_id, connection_id, podatak, status, kor_id, vreme) VALUES (@t, @h, @k, @p, @s, @u, GETDATE())",
            ("t", tip), ("h", header), ("k", k), ("p", podatak), ("s", status), ("u", Broj(q, "user_id")));
        return Convert.ToInt64(Skalar(db, "SELECT last_insert_rowid()"));
    }

    static Header? Nadji(SqliteConnection db, string uslov, params (string, object?)[] p)
        => Headeri(db, uslov + " ORDER BY header_id DESC LIMIT 1", p).FirstOrDefault();

    static List<Header> Headeri(SqliteConnection db, string uslov, params (string, object?)[] p)
    {
        using var cmd = Cmd(db, @"SELECT header_id, id_ext, status, IFNULL(fk_dokument, 0), IFNULL(fk_st_666, 0), IFNULL(connection_id, 0), IFNULL(vrsta, ''), IFNULL(smer, 'OUT'),
            datum, pib, naziv, IFNULL(iznos, 0), broj, komentar FROM EDI_Header WHERE " + uslov, p);
        using var rd = cmd.ExecuteReader();
        var l = new List<Header>();
        string? S(int i) => rd.IsDBNull(i) ? null : rd.GetString(i);
        while (rd.Read())
            l.Add(new Header(rd.GetInt64(0), rd.GetString(1), rd.GetString(2), rd.GetInt64(3), rd.GetInt32(4), rd.GetInt32(5), rd.GetString(6), rd.GetString(7),
                S(8), S(9), S(10), rd.GetDecimal(11), S(12), S(13)));
        return l;
    }

    // ---------- helpers ----------

    static IResult Greska(int kod, string tekst) => Results.Text(tekst, "text/plain; charset=utf-8", statusCode: kod);
    static IResult Odbij(string tekst) => Results.Text(JsonSerializer.Serialize(new { header_id = (long?)null, error = tekst }), "application/json", statusCode: 400);

    static int? Konekcija(HttpRequest q) => Broj(q, "connection_id") is long k && k > 0 ? (int)k : null;
    static long? Broj(HttpRequest q, string n) => long.TryParse(q.Query[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
    static DateTime? Datum(HttpRequest q, string n) => DateTime.TryParseExact(q.Query[n], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    static async Task<JsonElement> Telo(HttpRequest q) => (await JsonDocument.ParseAsync(q.Body)).RootElement;

    static IEnumerable<JsonElement> Redovi(JsonElement root, string tabela)
        => root.TryGetProperty(tabela, out var t) && t.ValueKind == JsonValueKind.Array ? t.EnumerateArray() : [];

    static string? Tekst(JsonElement e, string n)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(n, out var v) && v.ValueKind != JsonValueKind.Null
            ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;

    static long Dugi(JsonElement e, string n) => long.TryParse(Tekst(e, n), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

    static SqliteCommand Cmd(SqliteConnection db, string sql, params (string, object?)[] p)
    {
        var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in p) cmd.Parameters.AddWithValue("@" + n, Store.ToSqlite(v));
        return cmd;
    }

    static int Exec(SqliteConnection db, string sql, params (string, object?)[] p) { using var c = Cmd(db, sql, p); return c.ExecuteNonQuery(); }
    static object? Skalar(SqliteConnection db, string sql, params (string, object?)[] p) { using var c = Cmd(db, sql, p); var v = c.ExecuteScalar(); return v is DBNull ? null : v; }
    static List<long> Lista(SqliteConnection db, string sql) { using var c = Cmd(db, sql); using var rd = c.ExecuteReader(); var l = new List<long>(); while (rd.Read()) l.Add(rd.GetInt64(0)); return l; }
}
