// Stand-in for the EDI Connect API (part 2, under the same /edi/api): the documents the tax system
// holds for the company (EDI_Header rows with smer 'IN': incoming invoices, VAT notices, despatch
// and receipt advice; tests put them in), the daily routines (sales statuses and purchases per
// day, the days left to sync computed from the documents and the syncs done, kept as activities),
// downloading received documents into the ERP's EDI registry (DelovodnikEDI), accepting and
// rejecting incoming invoices (SEF and MKD forms, directly or as requests), invoices and status
// refreshes in a period, the MKD company lookup (into the ERP's partners), VAT notices, SEOP
// change requests and status refreshes, and PDFs drawn from the document the service holds.
using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Servers.Tds;

namespace Servers.Http;

public static partial class EdiConnect
{
    static void MapPrijem(RouteGroupBuilder g)
    {
        g.MapGet("/Global/SynchronizeInvoicesGetDays", (HttpRequest q) => DaniOdgovor(q, bool.TryParse(q.Query["allDays"], out var s) && s));
        g.MapGet("/Export/SynchronizeSalesGetDays", (HttpRequest q) => DaniOdgovor(q, true));
        g.MapGet("/Import/SynchronizePurchaseGetDays", (HttpRequest q) => DaniOdgovor(q, true));
        g.MapGet("/Export/GetDailySales", (HttpRequest q) => Dnevno(q, "DnevnoIzlaz", false));
        g.MapPost("/Import/GetDailySalesMKD", (HttpRequest q) => Dnevno(q, "DnevnoIzlaz", false));
        g.MapGet("/Export/RequestGetDailySales", (HttpRequest q) => Dnevno(q, "DnevnoIzlaz", true));
        foreach (var (ruta, tip) in new[] { ("GetDailyPurchase", "DnevnoUlaz"), ("GetDailyPurchaseNewInvoices", "DnevnoUlazNove"), ("GetDailyPurchaseChanges", "DnevnoUlazPromene") })
        {
            g.MapGet("/Import/" + ruta, (HttpRequest q) => Dnevno(q, tip, false));
            g.MapGet("/Import/Request" + ruta, (HttpRequest q) => Dnevno(q, tip, true));
        }
        g.MapPost("/Import/GetDailyPurchaseMKD", (HttpRequest q) => Dnevno(q, "DnevnoUlaz", false));
        g.MapGet("/Import/SynchronizePurchase", (HttpRequest q) =>
        {
            if (Konekcija(q) is not int k || Datum(q, "until_day") is not DateTime dan) return Greska(400, "Konekcija ili dan nisu zadati.");
            lock (Brava)
            {
                using var db = Store.Open();
                var greske = new List<string>();
                foreach (var d in Dani(db, k, dan).Where(d => d.Ulaz <= 0))
                    if (Sinhronizuj(db, "DnevnoUlaz", k, d.Dan, q) is string e) greske.Add(e);
                return greske.Count == 0 ? Results.Ok() : Greska(409, string.Join("\n", greske));
            }
        });

        g.MapGet("/Import/DownloadInvoice", (HttpRequest q) => NaDokumentu(q, "IN", "Faktura", q.Query["invoiceID"], (db, h) => Ishod(Preuzmi(db, h))));
        g.MapGet("/Import/RequestDownloadInvoice", (HttpRequest q) => NaDokumentu(q, "IN", "Faktura", q.Query["invoiceID"], (db, h) => Aktivnost("PreuzmiFakturu", h.Id, h.Konekcija, "", q, "Spremna")));
        g.MapPost("/Import/AcceptRejectPurchaseEF", async (HttpRequest q) => { var b = await Telo(q); return NaDokumentu(q, "IN", "Faktura", Tekst(b, "invoiceId"), (db, h) => Ishod(Odluci(db, h, b, false))); });
        g.MapPost("/Import/AcceptRejectPurchaseEFMKD", async (HttpRequest q) => { var b = await Telo(q); return NaDokumentu(q, "IN", "Faktura", Tekst(b, "euid"), (db, h) => Ishod(Odluci(db, h, b, true))); });
        g.MapPost("/Import/RequestAcceptRejectPurchaseEF", async (HttpRequest q) =>
        {
            var b = await Telo(q);
            return NaDokumentu(q, "IN", "Faktura", Tekst(b, "invoiceId"), (db, h) => Aktivnost("PrihvatiOdbij", h.Id, h.Konekcija, b.GetRawText(), q, "Spremna"));
        });
        foreach (var (smer, grupa) in new[] { ("OUT", "Export"), ("IN", "Import") })
        {
            g.MapGet($"/{grupa}/GetDocumentPDF_EF", (HttpRequest q) => NaDokumentu(q, smer, "Faktura", q.Query["invoice_id"], Pdf));
            g.MapGet($"/{grupa}/GetDocumentPDF_EFMKD", (HttpRequest q) => NaDokumentu(q, smer, "Faktura", q.Query["invoice_id"], Pdf));
            g.MapGet($"/{grupa}/GetInvoices", (HttpRequest q) => Period(q, smer, Datum(q, "date_from"), Datum(q, "date_to"), q.Query["status"], bool.TryParse(q.Query["only_new"], out var n) && n));
            g.MapPost($"/{grupa}/GetInvoicesMKD", async (HttpRequest q) => { var b = await Telo(q); return Period(q, smer, Dan(Tekst(b, "date_from")), Dan(Tekst(b, "date_to")), null, false); });
        }
        g.MapPost("/Export/RequestStatusSalesEFMKD", (HttpRequest q) => Konekcija(q) is int k
            ? Aktivnost("RefreshStatusPeriodSales", null, k, q.Query["dateFrom"] + ".." + q.Query["dateTo"], q, "Spremna") : Greska(400, "Konekcija nije zadata."));
        g.MapPost("/Import/GetCompaniesMKD", (HttpRequest q) =>
        {
            lock (Brava)
            {
                using var db = Store.Open();
                var h = Nadji(db, "smer = 'IN' AND pib = @p AND naziv IS NOT NULL", ("p", (string?)q.Query["pib"]));
                if (h == null) return Greska(404, "Kompanija sa PIB-om " + q.Query["pib"] + " nije poznata.");
                if (Exec(db, "UPDATE Partner SET naziv = @n WHERE poreski_broj = @p", ("n", h.Naziv), ("p", h.Pib)) == 0)
                    Exec(db, "INSERT INTO Partner (naziv, poreski_broj) VALUES (@n, @p)", ("n", h.Naziv), ("p", h.Pib));
                return Results.Ok();
            }
        });

        // VAT notices sent about incoming invoices: their status at the tax system goes to the ERP.
        g.MapGet("/Import/GetVATNoticesInPeriod", (HttpRequest q) =>
        {
            if (Konekcija(q) is not int k || Datum(q, "date_from") is not DateTime od || Datum(q, "date_to") is not DateTime @do || od > @do)
                return Greska(400, "Konekcija ili period nisu ispravni.");
            lock (Brava)
            {
                using var db = Store.Open();
                foreach (var h in Headeri(db, "smer = 'OUT' AND vrsta = 'Obavestenje' AND connection_id = @k AND datum BETWEEN @od AND @do", ("k", k), ("od", Tekst(od)), ("do", Tekst(@do))))
                    UpisiStatus(db, h);
                return Results.Ok();
            }
        });
        g.MapGet("/Global/GetNoticePDF_EF", (HttpRequest q) => NaDokumentu(q, q.Query["isSent"] == "true" ? "OUT" : "IN", "Obavestenje", q.Query["notice_id"], Pdf));

        // SEOP: despatch (8539) and receipt (9234) advice, sent (as requests) or received.
        foreach (var (smer, grupa, strana) in new[] { ("OUT", "Export", "Sent"), ("IN", "Import", "Received") })
            foreach (var (vrsta, ruta, id) in new[] { ("Otpremnica", "DespatchAdvice", "despatchID"), ("Prijemnica", "ReceiptAdvice", "receiptID") })
            {
                string v = smer == "OUT" ? "Zahtev" : vrsta;
                g.MapGet($"/{grupa}/GetPDF_{strana}{ruta}_SEOP", (HttpRequest q) => NaDokumentu(q, smer, v, q.Query[id], Pdf));
                g.MapGet($"/{grupa}/RefreshStatus{strana}{ruta}_SEOP", (HttpRequest q) => NaDokumentu(q, smer, v, q.Query[id], (db, h) => Ishod(OsveziSeop(db, h))));
            }
        g.MapGet("/Global/GetSupplierChanges", (HttpRequest q) => Promene(q, "OUT"));
        g.MapGet("/Global/GetCustomerChanges", (HttpRequest q) => Promene(q, "IN"));
        // The day's change requests: waiting ones are done; without only_new the outcome of those
        // done before is written to the ERP again.
        g.MapGet("/Export/GetRequests", (HttpRequest q) =>
        {
            if (Konekcija(q) is not int k || Datum(q, "date") is not DateTime dan) return Greska(400, "Konekcija ili dan nisu zadati.");
            bool samoNovi = bool.TryParse(q.Query["only_new"], out var n) && n;
            lock (Brava)
            {
                using var db = Store.Open();
                using var cmd = Cmd(db, "SELECT id, status, header_id, podatak FROM EDI_Aktivnost WHERE tip = 'ZahtevPromene' AND connection_id = @k AND substr(vreme, 1, 10) = @d ORDER BY id",
                    ("k", k), ("d", Tekst(dan)));
                var zahtevi = new List<(long Id, string Status, long Header, string Podatak)>();
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read()) zahtevi.Add((rd.GetInt64(0), rd.GetString(1), rd.GetInt64(2), rd.GetString(3)));
                foreach (var z in zahtevi)
                    if (z.Status == "Spremna") Izvrsi(db, z.Id);
                    else if (!samoNovi && z.Status == "Zavrsena" && Nadji(db, "header_id = @h", ("h", z.Header)) is Header h) IshodZahteva(db, h, z.Podatak, null);
                return Results.Ok();
            }
        });
    }

    // ---------- activities ----------

    /// <summary>The activity kinds of this part, executed now or later (ExecuteActivity).</summary>
    static string? IzvrsiPrijem(SqliteConnection db, string tip, Header? h, string podatak, int k)
    {
        if (tip.StartsWith("Dnevno")) return SinhronizujDan(db, tip, k, podatak);
        if (tip.StartsWith("RefreshStatusPeriod"))
        {
            var p = podatak.Split("..");
            foreach (var d in Headeri(db, "smer = @s AND vrsta = 'Faktura' AND connection_id = @k AND (@od = '' OR datum >= @od) AND (@do = '' OR datum <= @do)",
                ("s", tip.EndsWith("Sales") ? "OUT" : "IN"), ("k", k), ("od", p[0]), ("do", p.Length > 1 ? p[1] : "")))
                if (d.Smer == "OUT") UpisiStatus(db, d); else UpisiUDelovodnik(db, d, null);
            return null;
        }
        if (h == null) return null;
        using var b = JsonDocument.Parse(podatak.Length > 0 ? podatak : "{}");
        return tip switch
        {
            "PreuzmiFakturu" => Preuzmi(db, h),
            "PrihvatiOdbij" => Odluci(db, h, b.RootElement, false),
            "ZahtevPromene" => IshodZahteva(db, h, podatak, PromeniSeop(db, h, b.RootElement)),
            _ => null,
        };
    }

    // ---------- daily routines ----------

    sealed record DanSinh(string Dan, int Izlaz, int Ulaz, string? Kljuc);

    /// <summary>The connection's days up to 'do': days with invoices (sent or received) or syncs,
    /// how many times each direction was synced (-1: the last sync failed) and the subscription.</summary>
    static List<DanSinh> Dani(SqliteConnection db, int k, DateTime @do)
    {
        var dani = new List<string>();
        using (var cmd = Cmd(db, @"SELECT datum FROM EDI_Header WHERE connection_id = @k AND vrsta = 'Faktura' AND datum <= @do
                UNION SELECT podatak FROM EDI_Aktivnost WHERE connection_id = @k AND tip LIKE 'Dnevno%' AND podatak <= @do ORDER BY 1", ("k", k), ("do", Tekst(@do))))
        using (var rd = cmd.ExecuteReader())
            while (rd.Read()) dani.Add(rd.GetString(0));
        return dani.Select(d => new DanSinh(d, Puta(db, k, "DnevnoIzlaz", d), Puta(db, k, "DnevnoUlaz", d),
            Skalar(db, "SELECT 'SUB-' || id FROM EDI_Aktivnost WHERE connection_id = @k AND tip = 'Subscribe' AND podatak = @d ORDER BY id DESC LIMIT 1", ("k", k), ("d", d)) as string)).ToList();
    }

    static int Puta(SqliteConnection db, int k, string tip, string dan)
    {
        using var cmd = Cmd(db, "SELECT status FROM EDI_Aktivnost WHERE connection_id = @k AND tip LIKE @t || '%' AND podatak = @d AND status <> 'Spremna' ORDER BY id",
            ("k", k), ("t", tip), ("d", dan));
        using var rd = cmd.ExecuteReader();
        var st = new List<string>();
        while (rd.Read()) st.Add(rd.GetString(0));
        return st.LastOrDefault() == "Greska" ? -1 : st.Count(s => s == "Zavrsena");
    }

    static IResult DaniOdgovor(HttpRequest q, bool sviDani)
    {
        if (Konekcija(q) is not int k || Datum(q, "until_day") is not DateTime dan) return Greska(400, "Konekcija ili dan nisu zadati.");
        lock (Brava)
        {
            using var db = Store.Open();
            // Without allDays, days synced more than once both ways are left out.
            var dani = Dani(db, k, dan).Where(d => sviDani || d.Izlaz <= 1 || d.Ulaz <= 1)
                .Select(d => new { day = DateTime.ParseExact(d.Dan, "yyyy-MM-dd", CultureInfo.InvariantCulture), synced_OUT = d.Izlaz, synced_IN = d.Ulaz, subscribe_key = d.Kljuc });
            return Results.Json(dani);
        }
    }

    static IResult Dnevno(HttpRequest q, string tip, bool zahtev)
    {
        if (Konekcija(q) is not int k || Datum(q, "day") is not DateTime dan) return Greska(400, "Konekcija ili dan nisu zadati.");
        if (zahtev) return Aktivnost(tip, null, k, Tekst(dan), q, "Spremna");
        lock (Brava)
        {
            using var db = Store.Open();
            return Sinhronizuj(db, tip, k, Tekst(dan), q) is string e ? Greska(409, e) : Results.Ok();
        }
    }

    /// <summary>Syncs one day and records it (done, or failed with the reasons).</summary>
    static string? Sinhronizuj(SqliteConnection db, string tip, int k, string dan, HttpRequest q)
    {
        string? e = SinhronizujDan(db, tip, k, dan);
        NovaAktivnost(db, tip, null, k, dan, e == null ? "Zavrsena" : "Greska", q);
        return e;
    }

    /// <summary>Sales: the status of the day's sent invoices goes to the ERP. Purchases: the day's
    /// received invoices go to the EDI registry (all, only new ones or only those already there).</summary>
    static string? SinhronizujDan(SqliteConnection db, string tip, int k, string dan)
    {
        var dok = Headeri(db, "smer = @s AND vrsta = 'Faktura' AND connection_id = @k AND datum = @d ORDER BY header_id", ("s", tip == "DnevnoIzlaz" ? "OUT" : "IN"), ("k", k), ("d", dan));
        if (tip == "DnevnoIzlaz")
        {
            dok.ForEach(h => UpisiStatus(db, h));
            return null;
        }
        var greske = dok.Where(h => tip == "DnevnoUlaz" || (tip == "DnevnoUlazNove") == (Skalar(db, "SELECT id FROM DelovodnikEDI WHERE fk_header = @h", ("h", h.Id)) == null))
            .Select(h => Preuzmi(db, h)).OfType<string>().ToList();
        return greske.Count == 0 ? null : string.Join("\n", greske);
    }

    /// <summary>Invoices in a period (and of a status): sent ones get their status in the ERP,
    /// received ones go to the EDI registry (only_new: those not there yet).</summary>
    static IResult Period(HttpRequest q, string smer, DateTime? od, DateTime? @do, string? status, bool samoNove)
    {
        if (Konekcija(q) is not int k) return Greska(400, "Konekcija nije zadata.");
        if (od > @do) return Greska(400, "Period nije ispravan.");
        lock (Brava)
        {
            using var db = Store.Open();
            var greske = new List<string>();
            foreach (var h in Headeri(db, @"smer = @s AND vrsta = 'Faktura' AND connection_id = @k AND (@od IS NULL OR datum >= @od) AND (@do IS NULL OR datum <= @do)
                    AND (@st IS NULL OR status = @st) ORDER BY header_id", ("s", smer), ("k", k), ("od", Tekst(od)), ("do", Tekst(@do)), ("st", status)))
            {
                if (smer == "OUT") { if (!samoNove || Skalar(db, "SELECT osvezeno FROM EDI_Header WHERE header_id = @h", ("h", h.Id)) == null) UpisiStatus(db, h); }
                else if ((!samoNove || Skalar(db, "SELECT id FROM DelovodnikEDI WHERE fk_header = @h", ("h", h.Id)) == null) && Preuzmi(db, h) is string e) greske.Add(e);
            }
            return greske.Count == 0 ? Results.Ok() : Greska(409, string.Join("\n", greske));
        }
    }

    // ---------- received documents ----------

    /// <summary>A document of the connection by its external id (or header_id) and direction.</summary>
    static IResult NaDokumentu(HttpRequest q, string smer, string vrsta, string? idExt, Func<SqliteConnection, Header, IResult> radi)
    {
        if (Konekcija(q) is not int k) return Greska(400, "Konekcija nije zadata.");
        lock (Brava)
        {
            using var db = Store.Open();
            const string Uslov = "smer = @s AND vrsta = @v AND connection_id = @k AND ";
            var h = !string.IsNullOrEmpty(idExt) && idExt != "0" ? Nadji(db, Uslov + "id_ext = @x", ("s", smer), ("v", vrsta), ("k", k), ("x", idExt))
                : Broj(q, "header_id") is long hid ? Nadji(db, Uslov + "header_id = @h", ("s", smer), ("v", vrsta), ("k", k), ("h", hid)) : null;
            return h == null ? Greska(404, "Dokument " + (idExt ?? (string?)q.Query["header_id"]) + " nije pronađen na konekciji " + k + ".") : radi(db, h);
        }
    }

    /// <summary>Writes a received document into the ERP's EDI registry (its sender must be a
    /// partner there); a new document is seen by the company from then on.</summary>
    static string? Preuzmi(SqliteConnection db, Header h)
    {
        if (Skalar(db, "SELECT id FROM Partner WHERE poreski_broj = @p", ("p", h.Pib)) == null)
            return "Izdavalac dokumenta " + h.Broj + " (PIB " + h.Pib + ") nije u šifarniku partnera.";
        if (h.Status == "New")
        {
            Exec(db, "UPDATE EDI_Header SET status = 'Seen' WHERE header_id = @h", ("h", h.Id));
            h = h with { Status = "Seen" };
        }
        if (Skalar(db, "SELECT id FROM DelovodnikEDI WHERE fk_header = @h", ("h", h.Id)) == null)
            Exec(db, "INSERT INTO DelovodnikEDI (fk_header, id_ext, connection_id, vrsta, broj, datum, pib, naziv, iznos, vreme) VALUES (@h, @x, @k, @v, @b, @d, @p, @n, @i, GETDATE())",
                ("h", h.Id), ("x", h.IdExt), ("k", h.Konekcija), ("v", h.Vrsta), ("b", h.Broj), ("d", h.Datum), ("p", h.Pib), ("n", h.Naziv), ("i", h.Iznos));
        UpisiUDelovodnik(db, h, h.Komentar);
        return null;
    }

    static void UpisiUDelovodnik(SqliteConnection db, Header h, string? komentar)
        => Exec(db, "UPDATE DelovodnikEDI SET status = @s, fk_stranistatus = @i, komentar = IFNULL(@k, komentar) WHERE fk_header = @h",
            ("s", h.Status), ("i", Statusi.TryGetValue(h.Status, out var s) ? s.Id : null), ("k", komentar), ("h", h.Id));

    /// <summary>Accepts or rejects a received invoice that is not decided yet; a rejection needs a
    /// comment (MKD: a reason code).</summary>
    static string? Odluci(SqliteConnection db, Header h, JsonElement b, bool mkd)
    {
        bool prihvati = b.TryGetProperty("accepted", out var a) && a.ValueKind == JsonValueKind.True;
        string? komentar = Tekst(b, "comment"), razlog = Tekst(b, "rejectReasonCode");
        if (h.Status is not ("New" or "Seen")) return "Faktura " + h.IdExt + " je u statusu " + h.Status + ", odluka o njoj je već doneta.";
        if (!prihvati && string.IsNullOrEmpty(mkd ? razlog : komentar)) return mkd ? "Za odbijanje je obavezna šifra razloga." : "Za odbijanje je obavezan komentar.";
        komentar = razlog == null ? komentar : razlog + (komentar == null ? "" : ": " + komentar);
        Exec(db, "UPDATE EDI_Header SET status = @s, komentar = @k WHERE header_id = @h", ("s", prihvati ? "Approved" : "Rejected"), ("k", komentar), ("h", h.Id));
        UpisiUDelovodnik(db, h with { Status = prihvati ? "Approved" : "Rejected" }, komentar);
        return null;
    }

    static IResult Ishod(string? greska) => greska == null ? Results.Ok() : Greska(400, greska);

    // ---------- SEOP ----------

    /// <summary>Sent documents: status to the ERP's EDI row; received ones: to the EDI registry.</summary>
    static string? OsveziSeop(SqliteConnection db, Header h)
    {
        string? e = null;
        if (h.Smer == "OUT") UpisiStatus(db, h); else e = Preuzmi(db, h);
        Exec(db, "UPDATE EDI_Header SET osvezeno = GETDATE(), broj_osvezavanja = broj_osvezavanja + 1 WHERE header_id = @h", ("h", h.Id));
        return e;
    }

    /// <summary>Changes of the day's SEOP documents on one side (force_all: also those refreshed before).</summary>
    static IResult Promene(HttpRequest q, string smer)
    {
        if (Konekcija(q) is not int k || Datum(q, "day") is not DateTime dan) return Greska(400, "Konekcija ili dan nisu zadati.");
        lock (Brava)
        {
            using var db = Store.Open();
            var greske = Headeri(db, "smer = @s AND vrsta IN ('Zahtev', 'Otpremnica', 'Prijemnica') AND connection_id = @k AND datum = @d AND (@sve = 1 OR osvezeno IS NULL) ORDER BY header_id",
                ("s", smer), ("k", k), ("d", Tekst(dan)), ("sve", q.Query["force_all"] == "True")).Select(h => OsveziSeop(db, h)).OfType<string>().ToList();
            return greske.Count == 0 ? Results.Ok() : Greska(409, string.Join("\n", greske));
        }
    }

    /// <summary>A document-change request: kept as an activity on the document it changes, done
    /// when the requests are refreshed (GetRequests) or the activity is executed.</summary>
    static IResult ZahtevZaPromenu(HttpRequest q, JsonElement z, JsonElement root)
    {
        lock (Brava)
        {
            using var db = Store.Open();
            var h = Dugi(z, "fk_header") is long hid and > 0 ? Nadji(db, "header_id = @h", ("h", hid))
                : Nadji(db, "fk_dokument = @d AND fk_st_666 = @v", ("d", Dugi(z, "fk_dokument")), ("v", Dugi(z, "fk_st_666")));
            if (h == null) return Greska(404, "Dokument " + Tekst(z, "broj") + " nije poznat SEOP-u.");
            string podatak = JsonSerializer.Serialize(new { type = Dugi(z, "app_resp_type"), comment = Tekst(Redovi(root, "PodaciDokumenta").FirstOrDefault(), "komentar"),
                fk_dokument = Dugi(z, "fk_dokument"), fk_st_666 = Dugi(z, "fk_st_666"), fk_st_667 = Dugi(z, "fk_st_667") });
            NovaAktivnost(db, "ZahtevPromene", h.Id, (int)Dugi(z, "connection_id"), podatak, "Spremna", q);
            return Results.Ok();
        }
    }

    /// <summary>Type 1 reverses the document, 2 accepts and 3 rejects a received one.</summary>
    static string? PromeniSeop(SqliteConnection db, Header h, JsonElement p) => Dugi(p, "type") switch
    {
        1 => Primeni(db, h, "Storno", Tekst(p, "comment"), null),
        2 or 3 when h.Smer == "IN" => Odluci(db, h, JsonDocument.Parse(JsonSerializer.Serialize(new { accepted = Dugi(p, "type") == 2, comment = Tekst(p, "comment") })).RootElement, false),
        _ => "Zahtev " + Dugi(p, "type") + " nije dozvoljen za dokument " + h.IdExt + ".",
    };

    /// <summary>The outcome of a request goes to the requesting document's EDI row in the ERP.</summary>
    static string? IshodZahteva(SqliteConnection db, Header h, string podatak, string? greska)
    {
        using var doc = JsonDocument.Parse(podatak);
        var p = doc.RootElement;
        string status = Nadji(db, "header_id = @h", ("h", h.Id))!.Status;
        Exec(db, @"UPDATE EDIDokument SET u_toku = 0, error = @e, VremeRazmene = GETDATE(), fk_stranistatus = @i,
                status = CASE WHEN @e IS NULL THEN @st ELSE status END WHERE fk_id = @d AND fk_st_666 = @v AND fk_st_667 = @s",
            ("e", greska), ("i", Statusi[status].Id), ("st", Dugi(p, "type") == 1 ? "HubieStorno" : "HubieExportedEDI"),
            ("d", Dugi(p, "fk_dokument")), ("v", Dugi(p, "fk_st_666")), ("s", Dugi(p, "fk_st_667")));
        return greska;
    }

    // ---------- PDF ----------

    /// <summary>The document's PDF (one page drawn from what the service holds), base64 in a JSON string.</summary>
    static IResult Pdf(SqliteConnection db, Header h)
    {
        string[] redovi = [h.Vrsta + " " + h.Broj, "Datum: " + h.Datum, (h.Smer == "IN" ? "Izdavalac: " : "Primalac: ") + h.Naziv + " (PIB " + h.Pib + ")",
            "Iznos: " + h.Iznos.ToString("N2", CultureInfo.InvariantCulture), "Status: " + h.Status, "Broj na sistemu: " + h.IdExt];
        var sadrzaj = new StringBuilder("BT /F1 12 Tf 50 800 Td 18 TL");
        foreach (string r in redovi)
            sadrzaj.Append(" (").Append(Ascii(r ?? "")).Append(") '");
        sadrzaj.Append(" ET");
        string[] obj = ["<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>", "<< /Length " + sadrzaj.Length + " >>\nstream\n" + sadrzaj + "\nendstream"];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var pozicije = new List<int>();
        for (int i = 0; i < obj.Length; i++)
        {
            pozicije.Add(pdf.Length);
            pdf.Append(i + 1).Append(" 0 obj\n").Append(obj[i]).Append("\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append("xref\n0 ").Append(obj.Length + 1).Append("\n0000000000 65535 f \n");
        pozicije.ForEach(p => pdf.Append(p.ToString("D10")).Append(" 00000 n \n"));
        pdf.Append("trailer\n<< /Size ").Append(obj.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        return Results.Text(JsonSerializer.Serialize(Convert.ToBase64String(Encoding.ASCII.GetBytes(pdf.ToString()))), "application/json");
    }

    /// <summary>Text for the PDF's standard font: Serbian letters without marks, PDF escapes.</summary>
    static string Ascii(string s)
    {
        foreach (var (a, b) in new[] { ("č", "c"), ("ć", "c"), ("đ", "dj"), ("š", "s"), ("ž", "z"), ("Č", "C"), ("Ć", "C"), ("Đ", "Dj"), ("Š", "S"), ("Ž", "Z") })
            s = s.Replace(a, b);
        return new string(s.Select(c => c < 128 ? c : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }

    static string Tekst(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    static string? Tekst(DateTime? d) => d?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    static DateTime? Dan(string? s) => DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
}
