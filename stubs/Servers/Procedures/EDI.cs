// Stand-in for the ERP database's e-invoicing (EDI) procedures: the document's EDI state and its
// changes (start of a communication, status updates, log), the data the client sends to the EDI
// Connect service (invoices, VAT records, other e-documents, VAT notices), candidate incoming
// invoices for VAT notices and creating a notice.
using Servers.Tds;

namespace Servers.Procedures;

public static class EDI
{
    // Storno state of a document as the client's StornoStatus: 0 none, 7034 reversed, 7035 reversing.
    const string StornoSql = "CASE WHEN d.fk_storniran IS NOT NULL THEN 7035 WHEN s.id IS NOT NULL THEN 7034 ELSE 0 END";

    public static void Register()
    {
        Procs.TableType("dbo.Kandidati", "fk_racun bigint");

        // One log entry of the EDI exchange.
        Procs.Add("sp_LogUpis",
            "@Tabela nvarchar(50), @fk_GUID uniqueidentifier = NULL, @ID bigint = NULL, @Analitika int = NULL, @DodatnaAnalitika int = NULL, @Aktivnost nvarchar(200), " +
            "@Opis nvarchar(4000), @DodatniPodatak nvarchar(50) = NULL, @DodatniPodatak1 nvarchar(100) = NULL, @kor_id int, @DodatniPodatak2 nvarchar(100) = NULL",
            c => c.Exec(@"INSERT INTO EDILog (Tabela, fk_GUID, ID, Analitika, DodatnaAnalitika, Aktivnost, Opis, DodatniPodatak, DodatniPodatak1, DodatniPodatak2, kor_id, vreme)
                VALUES (@Tabela, @fk_GUID, @ID, @Analitika, @DodatnaAnalitika, @Aktivnost, @Opis, @DodatniPodatak, @DodatniPodatak1, @DodatniPodatak2, @kor_id, GETDATE())"));

        // Marks the document's EDI state as "communication in progress" (u_toku) with the status
        // being attempted; the row is made when the document has none yet.
        Procs.Add("sp_ZapocniKomunikacijuEDI",
            "@Status nvarchar(50), @fk_st_666 int, @fk_st_667 int, @Fk_Id bigint, @kor_id int, @fk_GUID uniqueidentifier = NULL, @fk_st_706 int, @podatak nvarchar(100) = NULL",
            c =>
            {
                if (c.Long("Fk_Id") <= 0) throw c.Fail("Dokument nije zadat.");
                long id = Red(c, c.Long("Fk_Id"), c.Int("fk_st_666"), c.Int("fk_st_667"));
                c.Exec(@"UPDATE EDIDokument SET u_toku = 1, fk_st_706 = @fk_st_706, guid = IFNULL(@fk_GUID, guid), podatak = @podatak, kor_id = @kor_id
                    WHERE id = @id", new { id });
            });

        // Records the outcome of an exchange: status, time, header, error, foreign status, code and
        // request; ends the communication. With @fk_id_veza (storno pair) the linked document gets
        // the same status.
        Procs.Add("sp_AzuriranjeDokumentaEDI",
            "@sifra_preduzeca int, @fk_id bigint, @fk_st_666 int, @fk_st_667 int, @Status nvarchar(50), @VremeRazmene datetime, @kor_id int, @fk_Header bigint = NULL, " +
            "@error nvarchar(4000) = NULL, @fk_st_706 int, @podatak nvarchar(100) = NULL, @Code int = NULL, @JSON_Zahteva nvarchar(max) = NULL, @fk_id_veza bigint = NULL, @fk_stranistatus int = NULL",
            c =>
            {
                if (c.Long("fk_id") <= 0) throw c.Fail("Dokument nije zadat.");
                foreach (long fk in new[] { c.Long("fk_id"), c.Long("fk_id_veza") }.Where(x => x > 0))
                {
                    long id = Red(c, fk, c.Int("fk_st_666"), c.Int("fk_st_667"));
                    c.Exec(@"UPDATE EDIDokument SET status = @Status, VremeRazmene = @VremeRazmene, kor_id = @kor_id, fk_st_706 = @fk_st_706,
                        fk_header = IFNULL(@fk_Header, fk_header), error = @error, podatak = IFNULL(@podatak, podatak), Code = @Code,
                        JSON_Zahteva = @JSON_Zahteva, fk_stranistatus = IFNULL(@fk_stranistatus, fk_stranistatus),
                        fk_id_veza = CASE WHEN @veza > 0 THEN @veza ELSE fk_id_veza END, u_toku = 0 WHERE id = @id",
                        new { id, veza = fk == c.Long("fk_id") ? c.Long("fk_id_veza") : c.Long("fk_id") });
                }
            });

        // @fk_dok_EDI: the EDI row of the document when a communication with provider @fk_st_706
        // was started and its outcome never recorded (the state is not known here), else 0.
        Procs.Add("sp_GetEDIdokumentNedefinisan",
            "@sifra_preduzeca int, @fk_st_666 int, @fk_id bigint, @fk_dok_EDI bigint = NULL OUTPUT, @fk_st_706 int = NULL",
            c => c.Out("fk_dok_EDI", Convert.ToInt64(c.Scalar("SELECT IFNULL(MAX(id), 0) FROM EDIDokument WHERE fk_id = @fk_id AND fk_st_666 = @fk_st_666 AND fk_st_706 = @fk_st_706 AND u_toku = 1") ?? 0L)));

        // Contract, order and CRF flag of a document, written before it is sent.
        Procs.Add("sp_SinhronizujDodatnePodatkeSaBazom",
            "@Sifra_preduzeca int, @Jezik_id int, @kor_id int, @fk_st_666 int = NULL, @fk_id bigint = NULL, @ugovor nvarchar(100) = NULL, @narudzbenica nvarchar(100) = NULL, @IdeNaCRF bit = NULL",
            c =>
            {
                if (c.Scalar("SELECT id FROM Dokument WHERE id = @fk_id AND fk_st_666 = @fk_st_666") == null)
                    throw c.Fail("Dokument " + c.Str("fk_id") + " ne postoji.");
                c.Exec("DELETE FROM EDIDodatniPodaci WHERE fk_id = @fk_id AND fk_st_666 = @fk_st_666");
                c.Exec("INSERT INTO EDIDodatniPodaci (fk_id, fk_st_666, ugovor, narudzbenica, IdeNaCRF) VALUES (@fk_id, @fk_st_666, @ugovor, @narudzbenica, @IdeNaCRF)");
            });

        // The EDI state of a document (PodaciDokumentaEDI): keys, connection (the company's
        // connection of the provider), status, external id and header on the service, storno links
        // and, for a reversing document, the original's external id, header and (when it has none
        // of its own) status.
        Procs.Add("sp_GetPodaciDokumentaEDI",
            "@sifra_preduzeca int, @jezik_id int, @fk_id bigint, @fk_st_666 int, @fk_st_667 int, @fk_st_706 int",
            c => c.Query($@"SELECT d.id AS fk_dokument, d.fk_st_666, @fk_st_667 AS fk_st_667, IFNULL(e.fk_st_706, @fk_st_706) AS fk_st_706, d.fk_st_707,
                    d.guid AS pk_guid,
                    IFNULL(e.fk_Konekcija, (SELECT k.id FROM EDIKonekcija k WHERE k.fk_st_706 = IFNULL(e.fk_st_706, @fk_st_706)
                        AND (k.sifra_preduzeca IS NULL OR k.sifra_preduzeca = @sifra_preduzeca) ORDER BY k.id LIMIT 1)) AS fk_Konekcija,
                    CASE WHEN d.fk_storniran IS NOT NULL THEN IFNULL(eo.status, e.status) ELSE e.status END AS status_ext,
                    h.id_ext AS IDext, e.fk_header, {StornoSql} AS storno,
                    d.fk_storniran AS fk_dokument_storniran, s.id AS fk_dokument_stornirajuci,
                    ho.id_ext AS IDext_izvorni, eo.fk_header AS fk_header_izvorni,
                    IFNULL(d.komentar_storno, s.komentar_storno) AS komentar_storno, d.zaEvidenciju, d.datum AS datum_dok, d.fk_tip, d.naziv_tip, d.fk_orgJed
                FROM Dokument d
                LEFT JOIN EDIDokument e ON e.fk_id = d.id AND e.fk_st_666 = d.fk_st_666 AND e.fk_st_667 = @fk_st_667
                LEFT JOIN EDI_Header h ON h.header_id = e.fk_header
                LEFT JOIN Dokument s ON s.fk_storniran = d.id
                LEFT JOIN EDIDokument eo ON eo.fk_id = d.fk_storniran AND eo.fk_st_666 = d.fk_st_666 AND eo.fk_st_667 = @fk_st_667
                LEFT JOIN EDI_Header ho ON ho.header_id = eo.fk_header
                WHERE d.id = @fk_id AND d.fk_st_666 = @fk_st_666",
                "fk_dokument bigint, fk_st_666 int, fk_st_667 int, fk_st_706 int, fk_st_707 int, pk_guid uniqueidentifier, fk_Konekcija int, status_ext nvarchar(50), " +
                "IDext nvarchar(50), fk_header bigint, storno int, fk_dokument_storniran bigint, fk_dokument_stornirajuci bigint, IDext_izvorni nvarchar(50), " +
                "fk_header_izvorni bigint, komentar_storno nvarchar(500), zaEvidenciju nvarchar(10), datum_dok datetime, fk_tip int, naziv_tip nvarchar(100), fk_orgJed int"));

        // The data of a document for the EDI Connect service, one result set per part (header,
        // document, sender, receiver, delivery place, payment, tax recap, items, item discounts,
        // final-invoice extension, linked documents, attachments). @DaliSamoSelect is not used.
        Procs.Add("sp_VratiDokumentPodaciEDI",
            "@Sifra_Preduzeca int, @Jezik_Id int, @fk_dokument bigint, @fk_EDI_format_706 int, @nazivReporta nvarchar(200) = NULL, @fk_st_666_EDISistemRazmene int = NULL, @DaliSamoSelect int = 0",
            c =>
            {
                var args = new { id = c.Long("fk_dokument") };
                if (c.Scalar("SELECT id FROM Dokument WHERE id = @id", args) == null)
                    throw c.Fail("Dokument " + c.Long("fk_dokument") + " ne postoji.");
                c.Query($@"SELECT d.id AS fk_dokument, d.fk_st_666, d.guid, @fk_EDI_format_706 AS fk_st_706, d.broj, {StornoSql} AS storno,
                        (SELECT k.id FROM EDIKonekcija k WHERE k.fk_st_706 = @fk_EDI_format_706 AND (k.sifra_preduzeca IS NULL OR k.sifra_preduzeca = @Sifra_Preduzeca) ORDER BY k.id LIMIT 1) AS connection_id
                    FROM Dokument d LEFT JOIN Dokument s ON s.fk_storniran = d.id WHERE d.id = @id",
                    "fk_dokument bigint, fk_st_666 int, guid uniqueidentifier, fk_st_706 int, broj nvarchar(50), storno int, connection_id int", args);
                c.Query(@"SELECT d.broj, d.datum, d.naziv_tip, d.napomena, p.ugovor, p.narudzbenica, p.IdeNaCRF, d.komentar_storno,
                        (SELECT ROUND(SUM(kolicina * cena - rabat), 2) FROM DokumentStavka WHERE fk_dokument = d.id) AS osnovica,
                        (SELECT ROUND(SUM((kolicina * cena - rabat) * pdv_stopa / 100.0), 2) FROM DokumentStavka WHERE fk_dokument = d.id) AS pdv
                    FROM Dokument d LEFT JOIN EDIDodatniPodaci p ON p.fk_id = d.id AND p.fk_st_666 = d.fk_st_666 WHERE d.id = @id",
                    "broj nvarchar(50), datum datetime, naziv_tip nvarchar(100), napomena nvarchar(500), ugovor nvarchar(100), narudzbenica nvarchar(100), IdeNaCRF bit, komentar_storno nvarchar(500), osnovica decimal(18,2), pdv decimal(18,2)", args);
                c.Query("SELECT naziv, pib, maticni_broj, adresa, mesto, racun FROM Preduzece WHERE sifra = @Sifra_Preduzeca");
                c.Query("SELECT p.naziv, p.poreski_broj AS pib, p.maticni_broj, p.adresa, p.mesto, p.jbkjs FROM Dokument d JOIN Partner p ON p.id = d.fk_partner WHERE d.id = @id", null, args);
                c.Query("SELECT p.adresa, p.mesto FROM Dokument d JOIN Partner p ON p.id = d.fk_partner WHERE d.id = @id", null, args);
                c.Query(@"SELECT '30' AS sifra_placanja, (SELECT racun FROM Preduzece WHERE sifra = @Sifra_Preduzeca) AS racun,
                        ROUND(SUM((kolicina * cena - rabat) * (1 + pdv_stopa / 100.0)), 2) AS iznos FROM DokumentStavka WHERE fk_dokument = @id",
                    "sifra_placanja nvarchar(10), racun nvarchar(50), iznos decimal(18,2)", args);
                c.Query(@"SELECT pdv_stopa, ROUND(SUM(kolicina * cena - rabat), 2) AS osnovica, ROUND(SUM((kolicina * cena - rabat) * pdv_stopa / 100.0), 2) AS pdv
                    FROM DokumentStavka WHERE fk_dokument = @id GROUP BY pdv_stopa ORDER BY pdv_stopa",
                    "pdv_stopa decimal(5,2), osnovica decimal(18,2), pdv decimal(18,2)", args);
                c.Query("SELECT rb, naziv, jm, kolicina, cena, rabat, pdv_stopa, ROUND(kolicina * cena - rabat, 2) AS iznos FROM DokumentStavka WHERE fk_dokument = @id ORDER BY rb",
                    "rb int, naziv nvarchar(200), jm nvarchar(10), kolicina decimal(18,3), cena decimal(18,2), rabat decimal(18,2), pdv_stopa decimal(5,2), iznos decimal(18,2)", args);
                c.Query("SELECT rb, rabat FROM DokumentStavka WHERE fk_dokument = @id AND rabat > 0 ORDER BY rb", "rb int, rabat decimal(18,2)", args);
                c.Result("fk_avans bigint, iznos decimal(18,2)", []);
                c.Query(@"SELECT o.id AS fk_dokument, o.broj, o.datum, h.id_ext AS IDext FROM Dokument d JOIN Dokument o ON o.id = d.fk_storniran
                    LEFT JOIN EDIDokument e ON e.fk_id = o.id AND e.fk_st_666 = o.fk_st_666 LEFT JOIN EDI_Header h ON h.header_id = e.fk_header WHERE d.id = @id",
                    "fk_dokument bigint, broj nvarchar(50), datum datetime, IDext nvarchar(50)", args);
                c.Query(@"SELECT naziv, mime, 'base64' AS kodiranje, sadrzaj FROM DokumentPrilog WHERE fk_dokument = @id
                    AND vreme = (SELECT MAX(vreme) FROM DokumentPrilog WHERE fk_dokument = @id) LIMIT 1", "naziv nvarchar(200), mime nvarchar(100), kodiranje nvarchar(20), sadrzaj nvarchar(max)", args);
            });

        // A VAT summary record (8448): header, basic data and amounts (with fee, without fee,
        // advances); the V2 layout splits them into eight parts.
        Procs.Add("sp_VratiEvidencijaPodaciEDI", "@Sifra_Preduzeca int, @Jezik_Id int, @kor_id int, @fk_evidencija bigint", c => Evidencija(c, false));
        Procs.Add("sp_VratiEvidencijaV2PodaciEDI", "@Sifra_Preduzeca int, @Jezik_Id int, @kor_id int, @fk_evidencija bigint", c => Evidencija(c, true));

        // An EPP record (8846): header, basic data and lines.
        Procs.Add("sp_VratiEPPPodaciEDI", "@Sifra_Preduzeca int, @Jezik_Id int, @fk_evidencija bigint", c =>
        {
            Zaglavlje(c, "Evidencija", 8846, c.Long("fk_evidencija"), 7592);
            c.Query("SELECT broj, period_od, period_do, osnovica, pdv FROM Evidencija WHERE id = @fk_evidencija",
                "broj nvarchar(50), period_od datetime, period_do datetime, osnovica decimal(18,2), pdv decimal(18,2)");
            c.Query("SELECT rb, opis, osnovica, pdv FROM EvidencijaStavka WHERE fk_evidencija = @fk_evidencija ORDER BY rb", "rb int, opis nvarchar(200), osnovica decimal(18,2), pdv decimal(18,2)");
        });

        // Another e-document (8919): header and sending parameters.
        Procs.Add("sp_VratiEDokumentOstaloPodaciEDI", "@Sifra_Preduzeca int, @Jezik_Id int, @kor_id int, @fk_evidencija bigint, @fk_st_706 int", c =>
        {
            Zaglavlje(c, "EDokumentOstalo", 8919, c.Long("fk_evidencija"), c.Int("fk_st_706"));
            c.Query("SELECT e.broj, e.naziv, e.datum, p.naziv AS primalac, p.poreski_broj AS pib FROM EDokumentOstalo e LEFT JOIN Partner p ON p.id = e.fk_partner WHERE e.id = @fk_evidencija",
                "broj nvarchar(50), naziv nvarchar(200), datum datetime, primalac nvarchar(200), pib nvarchar(20)");
        });

        // A VAT notice (8919 with an incoming invoice): header, notice data, sender (the company),
        // receiver (the invoice's supplier) and the invoice it refers to.
        Procs.Add("sp_Vrati_eDokumentPodaciObavestenjaEDI", "@Sifra_Preduzeca int, @Jezik_Id int, @kor_id int, @fk_eDokument bigint, @DaliSamoSelect int = 0", c =>
        {
            Zaglavlje(c, "EDokumentOstalo", 8919, c.Long("fk_eDokument"), 7592);
            c.Query("SELECT broj, datum, Porez, Komentar, Izvor, Osnova, TipIzvornogDokumenta, PeriodDatumOd, PeriodDatumDo FROM EDokumentOstalo WHERE id = @fk_eDokument",
                "broj nvarchar(50), datum datetime, Porez decimal(18,2), Komentar nvarchar(500), Izvor int, Osnova int, TipIzvornogDokumenta int, PeriodDatumOd datetime, PeriodDatumDo datetime");
            c.Query("SELECT naziv, pib, maticni_broj, adresa, mesto FROM Preduzece WHERE sifra = @Sifra_Preduzeca");
            c.Query("SELECT p.naziv, p.poreski_broj AS pib, p.maticni_broj, p.adresa, p.mesto FROM EDokumentOstalo e JOIN UlaznaFaktura u ON u.id = e.fk_racun JOIN Partner p ON p.id = u.fk_partner WHERE e.id = @fk_eDokument");
            c.Query("SELECT u.broj, u.datum, u.fk_header_IN FROM EDokumentOstalo e JOIN UlaznaFaktura u ON u.id = e.fk_racun WHERE e.id = @fk_eDokument",
                "broj nvarchar(50), datum datetime, fk_header_IN bigint");
        });

        // The candidate incoming invoices (@Kandidati) with whether each may get a VAT notice
        // (a positive tax and no notice yet; razlog 1 = no tax, 2 = has a notice) and their notices.
        Procs.Add("sp_VratiRacuneKandidate_Obavestenja", "@sifra_preduzeca int, @jezik_id int, @kor_id int, @Kandidati dbo.Kandidati READONLY", c =>
        {
            var ids = c.Rows("Kandidati").Select(r => Convert.ToInt64(r.Values.First())).ToList();
            string lista = ids.Count == 0 ? "NULL" : string.Join(",", ids);
            c.Query($@"SELECT u.id AS fk_racun,
                    CASE WHEN IFNULL(u.Porez, 0) > 0 AND NOT EXISTS (SELECT 1 FROM EDokumentOstalo o WHERE o.fk_racun = u.id) THEN 1 ELSE 0 END AS da_li_kandidat,
                    CASE WHEN IFNULL(u.Porez, 0) <= 0 THEN 1 WHEN EXISTS (SELECT 1 FROM EDokumentOstalo o WHERE o.fk_racun = u.id) THEN 2 ELSE 0 END AS razlog,
                    u.BrojEvidencije, u.DatumEvidencije, u.fk_pg, u.fk_partner, p.id AS sifra_partner, p.naziv AS naziv_partner,
                    u.LikvidiranCeo, u.LikvidiranTrans, u.TransCnt, u.LikTransCnt, u.fk_header_IN, u.Porez
                FROM UlaznaFaktura u LEFT JOIN Partner p ON p.id = u.fk_partner WHERE u.id IN ({lista}) ORDER BY u.id",
                "fk_racun bigint, da_li_kandidat bit, razlog int, BrojEvidencije bigint, DatumEvidencije datetime, fk_pg int, fk_partner int, sifra_partner int, " +
                "naziv_partner nvarchar(200), LikvidiranCeo bit, LikvidiranTrans bit, TransCnt int, LikTransCnt int, fk_header_IN bigint, Porez decimal(18,2)");
            c.Query($@"SELECT o.fk_racun, o.fk_st_666, o.fk_st_645, o.fk_id, o.id AS fk_Obavestenje, o.broj AS Broj_Obavestenje, o.fk_header_IN AS fk_Header_UlazneFakture,
                    u.broj AS BrojUlazneFakture, u.datum AS DatumUlazneFakture, u.fk_pg, o.Porez, o.Komentar, o.Izvor, o.Osnova, o.TipIzvornogDokumenta,
                    o.PeriodDatumOd, o.PeriodDatumDo, NULL AS StornoDatum, e.fk_header AS fk_header_out, e.fk_stranistatus AS fk_statusEDI, e.status AS StatusEDI
                FROM EDokumentOstalo o JOIN UlaznaFaktura u ON u.id = o.fk_racun
                LEFT JOIN EDIDokument e ON e.fk_id = o.id AND e.fk_st_666 = 8919 AND e.fk_st_667 = 6120
                WHERE o.fk_racun IN ({lista}) ORDER BY o.id",
                "fk_racun bigint, fk_st_666 int, fk_st_645 int, fk_id bigint, fk_Obavestenje bigint, Broj_Obavestenje nvarchar(50), fk_Header_UlazneFakture bigint, " +
                "BrojUlazneFakture nvarchar(50), DatumUlazneFakture datetime, fk_pg int, Porez decimal(18,2), Komentar nvarchar(500), Izvor int, Osnova int, " +
                "TipIzvornogDokumenta int, PeriodDatumOd datetime, PeriodDatumDo datetime, StornoDatum datetime, fk_header_out bigint, fk_statusEDI int, StatusEDI nvarchar(50)");
        });

        // Creates a VAT notice for the incoming invoice of @fk_header_IN; @fk_edokument = its id.
        // A notice with the same basis for the invoice already exists: return status 1, nothing made.
        Procs.Add("sp_KreirajObavestenje",
            "@sifra_preduzeca int, @jezik_id int, @Kor_id int, @fk_header_IN bigint = NULL, @Porez decimal(18,2) = NULL, @Komentar nvarchar(500) = NULL, @Izvor int, @Osnova int, " +
            "@TipIzvornogDokumenta int, @fk_edokument bigint = NULL OUTPUT, @fk_St_666 int, @fk_st_645 int, @fk_id bigint",
            c =>
            {
                object? racun = c.Scalar("SELECT id FROM UlaznaFaktura WHERE fk_header_IN = @fk_header_IN");
                if (racun == null) throw c.Fail("Ulazna faktura za zaglavlje " + c.Str("fk_header_IN") + " ne postoji.");
                if (c.Dec("Porez") <= 0) throw c.Fail("Porez obaveštenja mora biti veći od nule.");
                if (c.Scalar("SELECT id FROM EDokumentOstalo WHERE fk_racun = @racun AND Osnova = @Osnova", new { racun }) != null)
                {
                    c.Out("fk_edokument", 0L);
                    c.ReturnStatus = 1;
                    return;
                }
                c.Exec(@"INSERT INTO EDokumentOstalo (naziv, datum, fk_st_706, fk_racun, fk_header_IN, Porez, Komentar, Izvor, Osnova, TipIzvornogDokumenta, fk_st_666, fk_st_645, fk_id, kor_id)
                    VALUES ('Obaveštenje o PDV', GETDATE(), 7592, @racun, @fk_header_IN, @Porez, @Komentar, @Izvor, @Osnova, @TipIzvornogDokumenta, @fk_St_666, @fk_st_645, @fk_id, @Kor_id)", new { racun });
                long id = Convert.ToInt64(c.Scalar("SELECT last_insert_rowid()"));
                c.Exec("UPDATE EDokumentOstalo SET broj = 'OB-' || @id WHERE id = @id", new { id });
                c.Out("fk_edokument", id);
            });
    }

    /// <summary>The document's EDI row (made when missing).</summary>
    static long Red(ProcContext c, long fk_id, int fk_st_666, int fk_st_667)
    {
        var k = new { fk = fk_id, v = fk_st_666, s = fk_st_667 };
        object? id = c.Scalar("SELECT id FROM EDIDokument WHERE fk_id = @fk AND fk_st_666 = @v AND fk_st_667 = @s", k);
        if (id != null) return Convert.ToInt64(id);
        c.Exec("INSERT INTO EDIDokument (fk_id, fk_st_666, fk_st_667, fk_Konekcija) VALUES (@fk, @v, @s, (SELECT id FROM EDIKonekcija ORDER BY id LIMIT 1))", k);
        return Convert.ToInt64(c.Scalar("SELECT last_insert_rowid()"));
    }

    /// <summary>Header part of a record for the service: kind, id, provider, number, connection.</summary>
    static void Zaglavlje(ProcContext c, string tabela, int fk_st_666, long id, int fk_st_706)
    {
        if (c.Scalar($"SELECT id FROM {tabela} WHERE id = @id", new { id }) == null)
            throw c.Fail("Zapis " + id + " (" + fk_st_666 + ") ne postoji.");
        c.Query($@"SELECT id AS fk_dokument, {fk_st_666} AS fk_st_666, NULL AS guid, {fk_st_706} AS fk_st_706, broj, 0 AS storno,
                (SELECT k.id FROM EDIKonekcija k WHERE k.fk_st_706 = {fk_st_706} ORDER BY k.id LIMIT 1) AS connection_id
            FROM {tabela} WHERE id = @id",
            "fk_dokument bigint, fk_st_666 int, guid uniqueidentifier, fk_st_706 int, broj nvarchar(50), storno int, connection_id int", new { id });
    }

    static void Evidencija(ProcContext c, bool v2)
    {
        Zaglavlje(c, "Evidencija", 8448, c.Long("fk_evidencija"), 7592);
        c.Query("SELECT broj, period_od, period_do FROM Evidencija WHERE id = @fk_evidencija", "broj nvarchar(50), period_od datetime, period_do datetime");
        string[] delovi = v2 ? ["osnovica - avans", "avans", "osnovica_bez_naknade", "osnovica", "0", "0"] : ["osnovica", "osnovica_bez_naknade", "avans"];
        foreach (string izraz in delovi)
            c.Query($"SELECT {izraz} AS osnovica, ROUND(({izraz}) * pdv / CASE WHEN osnovica = 0 THEN 1 ELSE osnovica END, 2) AS pdv FROM Evidencija WHERE id = @fk_evidencija",
                "osnovica decimal(18,2), pdv decimal(18,2)");
    }
}
