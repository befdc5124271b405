// Stand-in for the ERP database's procedures around received e-invoices and SEOP requests: the
// start of approving an incoming invoice of the EDI registry (DelovodnikEDI, filled by the EDI
// Connect service) directly or from a liquidation level, the extra activities after the decision,
// and the data of a SEOP document-change request (application response).
using Servers.Tds;

namespace Servers.Procedures;

public static class EDIPrijem
{
    const string Izlaz = "@externalID nvarchar(100) = NULL OUTPUT, @komentar_out nvarchar(500) = NULL OUTPUT";

    public static void Register()
    {
        // The decision on a received invoice, by its header on the EDI service: recorded, and its
        // external id and the comment to send given back.
        Procs.Add("sp_ZapocniOdobravanjeEDI",
            "@sifra_preduzeca int, @jezik_id int, @daLiOdobreno bit, @komentar nvarchar(500) = NULL, @header_id bigint, @Kor_id int, " + Izlaz,
            c => Odluka(c, c.Scalar("SELECT id FROM DelovodnikEDI WHERE fk_header = @header_id"), "zaglavljem " + c.Long("header_id"), null));

        // The same from a liquidation level (1 formal, 2 arithmetic, 3 substantive check), by the
        // registry entry; also gives back its header and connection on the EDI service.
        Procs.Add("sp_ZapocniOdobravanjeEDI_Likvidatura",
            "@sifra_preduzeca int, @jezik_id int, @daLiOdobreno bit, @komentar nvarchar(500) = NULL, @nivo int, @fk_delovodnikEDI bigint, @Kor_id int, " +
            Izlaz + ", @header_id bigint = NULL OUTPUT, @connection_id int = NULL OUTPUT",
            c =>
            {
                if (c.Int("nivo") is < 1 or > 3) throw c.Fail("Nepoznat nivo likvidature " + c.Int("nivo") + ".");
                Odluka(c, c.Scalar("SELECT id FROM DelovodnikEDI WHERE id = @fk_delovodnikEDI"), "brojem " + c.Long("fk_delovodnikEDI"), c.Int("nivo"));
                c.Out("header_id", c.Scalar("SELECT fk_header FROM DelovodnikEDI WHERE id = @fk_delovodnikEDI"));
                c.Out("connection_id", c.Scalar("SELECT connection_id FROM DelovodnikEDI WHERE id = @fk_delovodnikEDI"));
            });

        // Extra activity after the decision was sent: 1 = finish the liquidation, which needs the
        // invoice accepted or rejected at the tax system.
        Procs.Add("sp_AcceptRejectDodatneAktivnosti_Likvidatura",
            "@sifra_preduzeca int, @jezik_id int, @Kor_id int, @fk_delovodnikEDI bigint, @id_aktivnosti int",
            c =>
            {
                if (c.Int("id_aktivnosti") != 1) throw c.Fail("Nepoznata dodatna aktivnost " + c.Int("id_aktivnosti") + ".");
                string? status = c.Scalar("SELECT IFNULL(status, '') FROM DelovodnikEDI WHERE id = @fk_delovodnikEDI") as string;
                if (status == null) throw c.Fail("Faktura " + c.Long("fk_delovodnikEDI") + " nije u delovodniku EDI.");
                if (status != "Approved" && status != "Rejected") throw c.Fail("Faktura nije ni prihvaćena ni odbijena na sistemu e-faktura (" + status + ").");
                c.Exec("UPDATE DelovodnikEDI SET likvidiran = 1 WHERE id = @fk_delovodnikEDI");
            });

        // A SEOP document-change request: header (document, its header and connection on the EDI
        // service, request type), document data with the comment, sender, receiver, delivery data,
        // delivery phases, the reversing document and the attached file (@Fajl, base64).
        Procs.Add("sp_Vrati_SEOP_ApplicationResponsePodaciEDI",
            "@Sifra_Preduzeca int, @Jezik_Id int, @Kor_id int, @fk_Header bigint = NULL, @fk_st_667 int, @fk_dokument bigint, @guid uniqueidentifier = NULL, " +
            "@fk_st_666_EDISistemRazmene int = NULL, @app_resp_type int, @comment nvarchar(500) = NULL, @Fajl nvarchar(max) = NULL, @DaliSamoSelect int = 0, @fk_OJ int = NULL",
            c =>
            {
                if (c.Scalar("SELECT id FROM Dokument WHERE id = @fk_dokument AND (@fk_OJ IS NULL OR fk_orgJed = @fk_OJ)") == null)
                    throw c.Fail("Dokument " + c.Long("fk_dokument") + " ne postoji.");
                c.Query(@"SELECT d.id AS fk_dokument, d.fk_st_666, @fk_st_667 AS fk_st_667, IFNULL(@guid, d.guid) AS guid, 9233 AS fk_st_706, d.broj,
                        IFNULL(e.fk_Konekcija, (SELECT k.id FROM EDIKonekcija k WHERE k.fk_st_706 = 9233 ORDER BY k.id LIMIT 1)) AS connection_id,
                        IFNULL(@fk_Header, e.fk_header) AS fk_header, @app_resp_type AS app_resp_type
                    FROM Dokument d LEFT JOIN EDIDokument e ON e.fk_id = d.id AND e.fk_st_666 = d.fk_st_666 AND e.fk_st_667 = @fk_st_667 WHERE d.id = @fk_dokument",
                    "fk_dokument bigint, fk_st_666 int, fk_st_667 int, guid uniqueidentifier, fk_st_706 int, broj nvarchar(50), connection_id int, fk_header bigint, app_resp_type int");
                c.Query("SELECT broj, datum, naziv_tip, @comment AS komentar FROM Dokument WHERE id = @fk_dokument", "datum datetime, komentar nvarchar(500)");
                c.Query("SELECT naziv, pib, maticni_broj, adresa, mesto FROM Preduzece WHERE sifra = @Sifra_Preduzeca");
                c.Query("SELECT p.naziv, p.poreski_broj AS pib, p.maticni_broj FROM Dokument d JOIN Partner p ON p.id = d.fk_partner WHERE d.id = @fk_dokument");
                c.Query("SELECT d.datum AS datum_otpreme, p.adresa, p.mesto FROM Dokument d LEFT JOIN Partner p ON p.id = d.fk_partner WHERE d.id = @fk_dokument", "datum_otpreme datetime");
                c.Result("faza nvarchar(50), datum datetime", []);
                c.Query("SELECT id AS fk_dokument, broj, datum, komentar_storno FROM Dokument WHERE fk_storniran = @fk_dokument", "datum datetime");
                c.Query("SELECT 'Prilog.pdf' AS naziv, 'application/pdf' AS mime, 'base64' AS kodiranje, @Fajl AS sadrzaj WHERE @Fajl IS NOT NULL",
                    "naziv nvarchar(200), mime nvarchar(100), kodiranje nvarchar(20), sadrzaj nvarchar(max)");
            });
    }

    /// <summary>Records the decision on registry entry 'id' (at 'nivo', null when direct) and gives
    /// back the invoice's external id and the comment.</summary>
    static void Odluka(ProcContext c, object? id, string opis, int? nivo)
    {
        if (id == null) throw c.Fail("Faktura sa " + opis + " nije u delovodniku EDI.");
        c.Exec(@"INSERT INTO DelovodnikEDIOdobrenje (fk_delovodnikEDI, nivo, odobreno, komentar, kor_id, vreme)
            VALUES (@id, @nivo, @daLiOdobreno, NULLIF(@komentar, ''), @Kor_id, GETDATE())", new { id, nivo });
        c.Out("externalID", c.Scalar("SELECT id_ext FROM DelovodnikEDI WHERE id = @id", new { id }));
        c.Out("komentar_out", string.IsNullOrEmpty(c.Str("komentar")) ? null : c.Str("komentar"));
    }
}
