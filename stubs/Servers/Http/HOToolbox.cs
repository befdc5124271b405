// Stand-in for the head-office "HO Toolbox" API (prefix /hotoolbox/api; configuration 8966 holds
// "{http}/hotoolbox"). Global: availability, SQL text and stored procedures run in-process on the
// database stand-in (the same handlers the TDS side runs; parameters as the client's ParametriSPDto
// list), automation events and calendar tasks recorded in AutomatikaPokretanja. SEOP and
// InterneReklamacije routes run their procedures (sp_SEOP_*, sp_IR_<route>); the complaint wizard
// runs its procedures in one transaction. KursnaListaNBS imports the rates NBS published
// (NBS_Kursevi) into the company's list (KursnaLista). cenovnik stores price lists in the blob
// container stand-in. Data sets go out as {"Tables":[{TableName, Columns, Rows}]} JSON encoded
// twice (a JSON string); errors as 400 with the error text.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Tds;

namespace Servers.Http;

/// <summary>
/// Every route opens its own LocalDb for the one request and disposes it before answering. Each
/// route turns the client's parameter list into (name, value) pairs through Params and Vrednost,
/// and answers through DataSet, Answer, Content or Fail. Request bodies are read with date parsing
/// turned off, so dates arrive as strings until a route casts them.
/// </summary>
public static class HOToolbox
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var api = app.MapGroup("/hotoolbox/api");
        api.MapGet("/Global/Attention", () => Results.Ok());
        // isHO, Fk_OJ and database choose the office's database; the stand-in has one.
        api.MapPost("/Global/GetDatasetExecText", async (HttpRequest rq) => { using var db = new LocalDb(); return DataSet(db.Sql(await Body(rq))); });
        api.MapPost("/Global/ExecDataAdapterProcedure", async (HttpRequest rq, string stored_proc) =>
        {
            var p = Params(await Json(rq));
            using var db = new LocalDb();
            return DataSet(db.Proc(stored_proc, p));
        });
        api.MapPost("/Global/ExecProcedure", async (HttpRequest rq, string stored_proc) =>
        {
            var p = Params(await Json(rq));
            using var db = new LocalDb();
            return Answer(db.Proc(stored_proc, p), false);
        });
        // Body: ElementiProcedure_Dto. Answer: {"@RETVAL": {type, len, val}, "<output>": {...}} (type: SqlDbType).
        api.MapPost("/Global/ExecProcedureRetVal", async (HttpRequest rq) =>
        {
            var e = (JObject)await Json(rq);
            string name = (string)e["Procedura"]!;
            var outs = e["OutParametri"]?.Values<string>().OfType<string>().ToList() ?? [];
            using var db = new LocalDb();
            var r = db.Proc(name, Params(e["ParametriProcedure"]), outs);
            if (r.Error != null) return Fail(r.Error);
            var ret = new JObject { ["@RETVAL"] = RetVal(8, r.ReturnStatus) };
            foreach (var o in outs)
                ret[o] = RetVal(Procs.Find(name)?.Params?.Find(p => p.Name.Equals(o.TrimStart('@'), StringComparison.OrdinalIgnoreCase))?.Type.DbType ?? 12,
                    r.Outputs["@" + o.TrimStart('@')]);
            return Content(ret);
        });
        // Wakes the automation event (one of AutomatikaEvent's names).
        api.MapPost("/Global/WakeUpAuto", (string EventName) =>
        {
            using var db = new LocalDb();
            var a = new Dictionary<string, object?> { ["n"] = EventName };
            if (db.Sql("SELECT 1 FROM AutomatikaEvent WHERE naziv = @n", a).Tables[0].Rows.Count == 0)
                return Results.Text("Event " + EventName + " ne postoji.", statusCode: 404);
            db.Sql("INSERT INTO AutomatikaPokretanja (EventName, vreme) VALUES (@n, GETDATE())", a);
            return Results.Ok();
        });
        // Body: IzvrsenjeZadatkaParamDto; the task is queued (202).
        api.MapPost("/Global/IzvrsiZadatak_Kalendar", async (HttpRequest rq) =>
        {
            var a = Args((JObject)await Json(rq));
            if (a.GetValueOrDefault("fk_event") == null && a.GetValueOrDefault("guid_event") == null) return Fail("Nije zadat događaj zadatka.");
            using var db = new LocalDb();
            db.Sql(@"INSERT INTO AutomatikaPokretanja (EventName, fk_event, guid_event, fk_OJ, kor_id, vreme)
                     VALUES ('IzvrsiZadatak_Kalendar', @fk_event, @guid_event, @fk_OJ, @kor_id, GETDATE())", a);
            return Results.Accepted();
        });

        api.MapPost("/SEOP/VratiIzlazneOtpremnice", async (HttpRequest rq) =>
        {
            var p = Params(await Json(rq));
            if (int.TryParse(rq.Headers["fk_OJ"], out int oj)) p.Add(("fk_OJ", oj));
            using var db = new LocalDb();
            return DataSet(db.Proc("sp_SEOP_VratiPodatkeIzlazneOtpremnice_BO", p));
        });

        api.MapPost("/InterneReklamacije/IzvrsiOperaciju_Reklamacija", async (HttpRequest rq) => Wizard((JObject)await Json(rq)));
        // Other routes: procedure sp_IR_<route>; parameters from the ParametriSPDto list, a DTO's
        // properties or the query string.
        api.MapPost("/InterneReklamacije/{akcija}", async (HttpRequest rq, string akcija) =>
        {
            var b = await Json(rq);
            using var db = new LocalDb();
            return Answer(db.Proc("sp_IR_" + akcija, b is JObject o ? Args(o).Select(x => (x.Key, x.Value)) : Params(b)), true);
        });
        api.MapGet("/InterneReklamacije/{akcija}", (HttpRequest rq, string akcija) =>
        {
            using var db = new LocalDb();
            return Answer(db.Proc("sp_IR_" + akcija, rq.Query.Select(q => (q.Key, (object?)q.Value.ToString()))), true);
        });

        api.MapPost("/KursnaListaNBS/ImportKursnaListe", async (HttpRequest rq) =>
        {
            var z = (JObject)await Json(rq);
            var datum = ((DateTime?)z["Datum"] ?? DateTime.Today).Date;
            var a = new Dictionary<string, object?> { ["sp"] = (int?)z["SifraPreduzeca"], ["d"] = datum, ["kor"] = (int?)z["KorId"] };
            using var db = new LocalDb();
            var nbs = db.Sql("SELECT sifra_alfa, kupovni, srednji, prodajni FROM NBS_Kursevi WHERE date(datum) = date(@d) ORDER BY sifra_alfa", a).Tables[0].Rows;
            var res = new JObject { ["DatumKursneListe"] = datum, ["BrojPronadjenihValuta"] = nbs.Count,
                ["RawOdgovorNBS"] = string.Join("\n", nbs.Select(r => string.Join(";", r))) };
            if (nbs.Count == 0)
            {
                res["Uspesno"] = false;
                res["GreskaDetalji"] = $"NBS nije objavila kursnu listu za {datum:dd.MM.yyyy}.";
                return Content(res, 404);
            }
            int vec = Convert.ToInt32(db.Sql(@"SELECT COUNT(*) FROM KursnaLista k JOIN NBS_Kursevi n ON n.sifra_alfa = k.sifra_alfa AND date(n.datum) = k.datum
                                               WHERE k.sifra_preduzeca = @sp AND k.datum = date(@d)", a).Tables[0].Rows[0][0]);
            db.Sql(@"INSERT OR IGNORE INTO KursnaLista (sifra_preduzeca, datum, sifra_alfa, kupovni, srednji, prodajni, kor_id)
                     SELECT @sp, date(datum), sifra_alfa, kupovni, srednji, prodajni, @kor FROM NBS_Kursevi WHERE date(datum) = date(@d)", a);
            res["Uspesno"] = true;
            res["BrojUvezenihValuta"] = nbs.Count - vec;
            res["BrojVecPostojecihValuta"] = vec;
            res["Poruka"] = $"Uvezeno valuta: {nbs.Count - vec}, već uvezeno: {vec}.";
            return Content(res);
        });
        api.MapGet("/KursnaListaNBS/DaLiVecUvezeno", (int sifra_preduzeca, DateTime? datum) =>
        {
            using var db = new LocalDb();
            var n = db.Sql("SELECT COUNT(*) FROM KursnaLista WHERE sifra_preduzeca = @sp AND (@d IS NULL OR datum = date(@d))",
                new Dictionary<string, object?> { ["sp"] = sifra_preduzeca, ["d"] = datum }).Tables[0].Rows[0][0];
            return Content(new JObject { ["VecUvezeno"] = Convert.ToInt32(n) > 0 });
        });
        // Rates of one currency (all when SifraAlfa is empty) in the company's list between two dates.
        api.MapPost("/KursnaListaNBS/PreviewValutaPeriod", async (HttpRequest rq) =>
        {
            var z = (JObject)await Json(rq);
            var res = new JObject { ["SifraAlfa"] = z["SifraAlfa"] };
            if ((DateTime)z["DatumOd"]! > (DateTime)z["DatumDo"]!)
            {
                res["Uspesno"] = false;
                res["GreskaDetalji"] = "Datum od je posle datuma do.";
                return Content(res, 400);
            }
            using var db = new LocalDb();
            var redovi = db.Sql(@"SELECT datum, kupovni, srednji, prodajni FROM KursnaLista WHERE sifra_preduzeca = @sp
                                  AND (IFNULL(@alfa, '') = '' OR sifra_alfa = @alfa) AND datum BETWEEN date(@od) AND date(@do) ORDER BY datum, sifra_alfa",
                new Dictionary<string, object?> { ["sp"] = (int?)z["SifraPreduzeca"], ["alfa"] = (string?)z["SifraAlfa"], ["od"] = (DateTime)z["DatumOd"]!, ["do"] = (DateTime)z["DatumDo"]! })
                .Tables[0].Rows;
            res["Uspesno"] = true;
            res["Redovi"] = new JArray(redovi.Select(r => new JObject { ["Datum"] = Convert.ToDateTime(r[0]), ["Kupovni"] = Convert.ToDouble(r[1]),
                ["Srednji"] = Convert.ToDouble(r[2]), ["Prodajni"] = Convert.ToDouble(r[3]) }));
            return Content(res);
        });

        // Price lists: a JSON UploadCenovnikaRequestDto or a multipart form with the file.
        api.MapPost("/cenovnik/upload", async (HttpRequest rq) =>
        {
            var z = (JObject)await Json(rq);
            return Cenovnik(rq, (string?)z["FileName"], z["FileBytes"] is JValue { Value: string b } ? Convert.FromBase64String(b) : null, (int?)z["SifraPreduzeca"]);
        });
        api.MapPost("/cenovnik/uploadfile", async (HttpRequest rq) =>
        {
            var f = await rq.ReadFormAsync();
            using var ms = new MemoryStream();
            if (f.Files["file"] is { } file) await file.CopyToAsync(ms);
            return Cenovnik(rq, f["FileName"], ms.ToArray(), int.TryParse(f["SifraPreduzeca"], out int s) ? s : null);
        });
    }

    /// <summary>Stores the price list as blob cenovnici/{company}/{file}; Poruka is its address.</summary>
    static IResult Cenovnik(HttpRequest rq, string? ime, byte[]? sadrzaj, int? sifra)
    {
        if (string.IsNullOrEmpty(ime) || sadrzaj == null || sadrzaj.Length == 0)
            return Content(new JObject { ["Uspesno"] = false, ["StatusCode"] = 400, ["Poruka"] = "Cenovnik nije primljen.",
                ["GreskaDetalji"] = "Fajl cenovnika je prazan ili nema naziv." }, 400);
        string putanja = sifra + "/" + ime;
        Blob.Put("cenovnici", putanja, sadrzaj);
        return Content(new JObject { ["Uspesno"] = true, ["StatusCode"] = 200, ["Poruka"] = $"{rq.Scheme}://{rq.Host}/blob/cenovnici/{putanja}" });
    }

    /// <summary>Operation wizard (Operacija_Wizard_Dto): start, steps and finish procedures in one
    /// transaction; the start's output NazivFkIdNoviParam becomes the document id that the later
    /// procedures get as NazivFkIdParam. Answer: IR_RetVal_Dto (id, procedures run, document guid).</summary>
    static IResult Wizard(JObject w)
    {
        long? fk = (long?)w["Fk_Id"];
        string? fkParam = (string?)w["NazivFkIdParam"], noviParam = (string?)w["NazivFkIdNoviParam"];
        var elementi = new List<JToken?> { w["ElementiProcedureStart"] };
        if (w["Koraci"] is JArray koraci) elementi.AddRange(koraci.Select(k => k["ElementiSP"]));
        elementi.Add(w["ElementiProcedureFinish"]);
        using var db = new LocalDb();
        db.Begin();
        int izvrseno = 0;
        foreach (var e in elementi.OfType<JObject>())
        {
            var p = Params(e["ParametriProcedure"]);
            if (fk != null && fkParam != null)
            {
                p.RemoveAll(x => x.Name.TrimStart('@').Equals(fkParam.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                p.Add((fkParam, fk));
            }
            var r = db.Proc((string)e["Procedura"]!, p, e["OutParametri"]?.Values<string>().OfType<string>());
            if (r.Error != null) return Fail(r.Error);
            izvrseno++;
            if (noviParam != null && r.Outputs.GetValueOrDefault("@" + noviParam.TrimStart('@')) is { } novi) fk = Convert.ToInt64(novi);
        }
        db.Commit();
        var guid = db.Sql("SELECT pk_guid_id FROM IR_Dokument WHERE pk_id = @id", new Dictionary<string, object?> { ["id"] = fk }).Tables[0].Rows.FirstOrDefault()?[0];
        return Content(new JObject { ["ID_64"] = fk, ["ID_32"] = izvrseno, ["Name"] = guid?.ToString() });
    }

    static async Task<string> Body(HttpRequest rq) => await new StreamReader(rq.Body).ReadToEndAsync();

    static async Task<JToken> Json(HttpRequest rq)
        => JToken.ReadFrom(new JsonTextReader(new StringReader(await Body(rq))) { DateParseHandling = DateParseHandling.None });

    static Dictionary<string, object?> Args(JObject o) => o.Properties().ToDictionary(p => p.Name, p => (p.Value as JValue)?.Value, StringComparer.OrdinalIgnoreCase);

    /// <summary>The client's ParametriSPDto list as (name, value), each value from the field its SqlTip names.</summary>
    static List<(string Name, object? Value)> Params(JToken? lista)
        => lista is JArray a ? a.OfType<JObject>().Select(p => ((string)p["Naziv"]!, Vrednost(p))).ToList() : [];

    static object? Vrednost(JObject p) => (string?)p["SqlTip"] switch
    {
        "Int" => (int?)p["VrednostInt32"],
        "BigInt" => (long?)p["VrednostInt64"],
        "SmallInt" => (short?)p["VrednostInt16"],
        "TinyInt" => (byte?)p["VrednostString"],
        "DateTime" => (DateTime?)p["VrednostDateTime"],
        "Bit" => (bool?)p["VrednostBool"],
        "Decimal" => (decimal?)p["VrednostDecimal"],
        "UniqueIdentifier" => (Guid?)p["VrednostGuid"],
        "Image" => p["VrednostB64ByteArray"] is JValue { Value: string b } ? Convert.FromBase64String(b) : null,
        "Xml" => p["VrednostXML"] is JObject x ? JsonConvert.DeserializeXmlNode(x.ToString())?.OuterXml : null,
        "Structured" => p["VrednostDataTable"] is JValue { Value: string t } ? JArray.Parse(t).OfType<JObject>().Select(Args).ToList() : null,
        _ => (string?)p["VrednostString"]
    };

    static IResult Answer(LocalDb.Result r, bool tabele)
        => r.Error != null ? Fail(r.Error) : tabele && r.Tables.Count > 0 ? DataSet(r) : Results.Ok();

    /// <summary>Result sets as the client's data set JSON, encoded as a JSON string.</summary>
    static IResult DataSet(LocalDb.Result r)
    {
        if (r.Error != null) return Fail(r.Error);
        var tabele = new JArray(r.Tables.Select((t, i) => new JObject
        {
            ["TableName"] = i == 0 ? "Table" : "Table" + i,
            ["Columns"] = new JArray(t.Columns.Select(c => new JObject { ["ColumnName"] = c.Name, ["DataType"] = TipKolone(c.Type) })),
            ["Rows"] = new JArray(t.Rows.Select(red => new JObject(t.Columns.Select((c, k) => new JProperty(c.Name, red[k] == null ? JValue.CreateNull() : JToken.FromObject(red[k]!))))))
        }));
        return Results.Content(JsonConvert.SerializeObject(new JObject { ["Tables"] = tabele }.ToString(Formatting.None)), "application/json");
    }

    static string TipKolone(SqlType t) => t.Kind switch
    {
        'i' => t.Size switch { 1 => "Byte", 2 => "Int16", 4 => "Int32", _ => "Int64" },
        'b' => "Boolean", 'd' => "Decimal", 'f' => "Double", 'x' => "Byte[]", 't' or 'T' or 'D' => "DateTime", 'h' => "TimeSpan", 'g' => "Guid",
        _ => "String"
    };

    static JObject RetVal(int type, object? val) => new() { ["type"] = type, ["len"] = 0, ["val"] = val == null ? JValue.CreateNull() : JToken.FromObject(val) };

    static IResult Content(JObject o, int status = 200) => Results.Content(o.ToString(Formatting.None), "application/json", null, status);

    static IResult Fail(string text) => Results.Text(text, "text/plain", null, 400);
}
