// Stand-in for the ERP database's internal-complaint procedures (sp_IR_*), run by the HO Toolbox
// API's InterneReklamacije routes: receipts (fk_st_448 2487), complaints on a receipt (2489) and
// answers to a locked complaint (2488), their items, follow-up documents, mails and cancellation.
using Servers.Tds;

namespace Servers.Procedures;

public static class InterneReklamacije
{
    const int Prijem = 2487, Odgovor = 2488, Reklamacija = 2489;
    const string Kljuc = "@sifra_preduzeca int, @jezik_id int = NULL, @kor_id int = NULL, @fk_id bigint";
    const string Zaglavlje = @"SELECT d.pk_id, d.pk_guid_id, d.fk_st_448, d.fk_veza, d.datum, d.napomena, d.zakljucan, d.storniran,
                               (SELECT COUNT(*) FROM IR_Stavka s WHERE s.fk_dokument = d.pk_id) AS broj_stavki FROM IR_Dokument d";
    const string ZaglavljeTipovi = "pk_id bigint, fk_st_448 int, fk_veza bigint, datum datetime, zakljucan bit, storniran bit, broj_stavki int";
    const string StavkaTipovi = "pk_id bigint, kolicina decimal(18,3)";

    public static void Register()
    {
        foreach (var (mnozina, jednina, vrsta) in new[] { ("Prijeme", "Prijema", Prijem), ("Odgovore", "Odgovora", Odgovor), ("Reklamacije", "Reklamacije", Reklamacija) })
        {
            // Documents of the kind for the company, newest first. @p_jezik_id, @kor_id and @Prikaz
            // (the host's view) are unused.
            Procs.Add("sp_IR_Vrati" + mnozina, "@p_sifra_preduzeca int, @p_jezik_id int = NULL, @kor_id int = NULL, @Prikaz int = NULL",
                c => c.Query(Zaglavlje + " WHERE d.fk_st_448 = @vrsta AND d.sifra_preduzeca = @p_sifra_preduzeca ORDER BY d.pk_id DESC",
                    ZaglavljeTipovi, new { vrsta }));

            // Document @fk_id of the kind: its header, then its items.
            Procs.Add("sp_IR_Detalji" + jednina, Kljuc, c =>
            {
                const string Dok = " d.pk_id = @fk_id AND d.fk_st_448 = @vrsta AND d.sifra_preduzeca = @sifra_preduzeca";
                c.Query(Zaglavlje + " WHERE" + Dok, ZaglavljeTipovi, new { vrsta });
                c.Query("SELECT s.pk_id, s.sifra_artikla, s.kolicina, s.opis FROM IR_Stavka s JOIN IR_Dokument d ON d.pk_id = s.fk_dokument WHERE"
                    + Dok + " ORDER BY s.pk_id", StavkaTipovi, new { vrsta });
            });
        }

        // Items of complaint @fk_id whose article is not on the complaint's receipt.
        Procs.Add("sp_IR_VratiArtikalNijeNaPrijemu", Kljuc, c => c.Query(
            @"SELECT s.pk_id, s.sifra_artikla, s.kolicina, s.opis FROM IR_Stavka s JOIN IR_Dokument d ON d.pk_id = s.fk_dokument
              WHERE d.pk_id = @fk_id AND d.sifra_preduzeca = @sifra_preduzeca
                AND s.sifra_artikla NOT IN (SELECT p.sifra_artikla FROM IR_Stavka p WHERE p.fk_dokument = d.fk_veza)
              ORDER BY s.pk_id", StavkaTipovi));

        // Steps of an operation on an answer or a complaint, for the operation wizard: operation 1
        // creates one (header, a step per item, lock), operation 2 locks one. The procedures named
        // take fk_st_448 as given here. @fk_st_891 and @kor_id are unused.
        foreach (var (naziv, vrsta) in new[] { ("Odgovor", Odgovor), ("Reklamacija", Reklamacija) })
            Procs.Add("sp_IR_GetOperacijaPodaci_" + naziv, "@p_kljuc_operacije int, @fk_st_891 int = NULL, @kor_id int = NULL", c =>
                c.Result("redosled int, uloga nvarchar(10), procedura nvarchar(100), fk_st_448 int", c.Int("p_kljuc_operacije") switch
                {
                    1 => [[1, "Start", "sp_IR_KreirajZaglavlje", vrsta], [2, "Korak", "sp_IR_DodajStavku", vrsta], [3, "Finish", "sp_IR_Zakljuci", vrsta]],
                    2 => [[1, "Finish", "sp_IR_Zakljuci", vrsta]],
                    _ => throw c.Fail("Nepoznata operacija " + c.Str("p_kljuc_operacije") + ".")
                }));

        // New document of kind @fk_st_448 linked to @fk_veza (a complaint to a receipt, an answer to
        // a locked complaint) of the company; @fk_id_novi = its id.
        Procs.Add("sp_IR_KreirajZaglavlje",
            "@sifra_preduzeca int, @kor_id int, @fk_st_448 int, @fk_veza bigint, @napomena nvarchar(4000) = NULL, @fk_id_novi bigint = NULL OUTPUT", c =>
            {
                int vrsta = c.Int("fk_st_448");
                int veza = vrsta == Reklamacija ? Prijem : vrsta == Odgovor ? Reklamacija : throw c.Fail("Nepoznata vrsta dokumenta " + vrsta + ".");
                if (c.Scalar(@"SELECT 1 FROM IR_Dokument WHERE pk_id = @fk_veza AND fk_st_448 = @veza AND sifra_preduzeca = @sifra_preduzeca
                               AND storniran = 0 AND (@veza <> 2489 OR zakljucan = 1)", new { veza }) == null)
                    throw c.Fail("Vezani dokument ne postoji, storniran je ili nije zaključan.");
                c.Exec(@"INSERT INTO IR_Dokument (pk_guid_id, fk_st_448, fk_veza, sifra_preduzeca, kor_id, datum, napomena)
                         VALUES (NEWID(), @fk_st_448, @fk_veza, @sifra_preduzeca, @kor_id, GETDATE(), @napomena)");
                c.Out("fk_id_novi", c.Scalar("SELECT last_insert_rowid()"));
            });

        // An item of an open (not locked, not cancelled) document.
        Procs.Add("sp_IR_DodajStavku", "@fk_id bigint, @sifra_artikla nvarchar(50), @kolicina decimal(18,3), @opis nvarchar(4000) = NULL", c =>
        {
            Otvoren(c);
            c.Exec("INSERT INTO IR_Stavka (fk_dokument, sifra_artikla, kolicina, opis) VALUES (@fk_id, @sifra_artikla, @kolicina, @opis)");
        });

        // Locks an open document that has items.
        Procs.Add("sp_IR_Zakljuci", "@fk_id bigint", c =>
        {
            Otvoren(c);
            if (c.Scalar("SELECT 1 FROM IR_Stavka WHERE fk_dokument = @fk_id") == null) throw c.Fail("Dokument nema stavki.");
            c.Exec("UPDATE IR_Dokument SET zakljucan = 1 WHERE pk_id = @fk_id");
        });

        // A follow-up document (@vrsta, e.g. a return note) of locked document @fk_id; returns it.
        Procs.Add("sp_IR_KreirajPosledicnaDokumenta", "@sifra_preduzeca int, @kor_id int = NULL, @fk_id bigint, @vrsta nvarchar(50)", c =>
        {
            if (c.Scalar("SELECT 1 FROM IR_Dokument WHERE pk_id = @fk_id AND sifra_preduzeca = @sifra_preduzeca AND zakljucan = 1 AND storniran = 0") == null)
                throw c.Fail("Posledični dokument se pravi samo za zaključen dokument.");
            c.Exec("INSERT INTO IR_PosledicniDokument (fk_dokument, guid_dokumenta, vrsta, datum) VALUES (@fk_id, NEWID(), @vrsta, GETDATE())");
            c.Query("SELECT pk_id, fk_dokument, guid_dokumenta, vrsta, datum FROM IR_PosledicniDokument WHERE pk_id = last_insert_rowid()",
                "pk_id bigint, fk_dokument bigint, datum datetime");
        });

        // Follow-up documents of document @fk_id / @guid_id of kind @fk_st_448.
        Procs.Add("sp_IR_VratiReklamacijaPosledicnaDokumenta",
            "@sifra_preduzeca int, @jezik_id int = NULL, @kor_id int = NULL, @fk_st_448 int, @fk_id bigint, @guid_id nvarchar(36)", c => c.Query(
            @"SELECT p.pk_id, p.guid_dokumenta, p.vrsta, p.datum FROM IR_PosledicniDokument p JOIN IR_Dokument d ON d.pk_id = p.fk_dokument
              WHERE d.pk_id = @fk_id AND d.pk_guid_id = @guid_id AND d.fk_st_448 = @fk_st_448 AND d.sifra_preduzeca = @sifra_preduzeca
              ORDER BY p.pk_id", "pk_id bigint, datum datetime"));

        // Documents that follow-up document @guid_dokumenta belongs to (only of kind @fk_st_448 and
        // only document @guid_id when given).
        Procs.Add("sp_IR_VratiPovezanaDokumenta",
            "@sifra_preduzeca int, @jezik_id int = NULL, @kor_id int = NULL, @fk_st_448 int = NULL, @guid_id nvarchar(36) = NULL, @guid_dokumenta nvarchar(36)",
            c => c.Query(Zaglavlje + @" JOIN IR_PosledicniDokument p ON p.fk_dokument = d.pk_id
                         WHERE p.guid_dokumenta = @guid_dokumenta AND d.sifra_preduzeca = @sifra_preduzeca
                           AND (@fk_st_448 IS NULL OR d.fk_st_448 = @fk_st_448) AND (@guid_id IS NULL OR d.pk_guid_id = @guid_id)", ZaglavljeTipovi));

        // Cancels document @fk_id / @guid of kind @fk_st_448.
        Procs.Add("sp_IR_Storniranje",
            "@sifra_preduzeca int, @jezik_id int = NULL, @kor_id int = NULL, @guid nvarchar(36), @fk_id bigint, @fk_st_448 int", c =>
            {
                if (c.Exec(@"UPDATE IR_Dokument SET storniran = 1 WHERE pk_id = @fk_id AND pk_guid_id = @guid AND fk_st_448 = @fk_st_448
                             AND sifra_preduzeca = @sifra_preduzeca AND storniran = 0") == 0)
                    throw c.Fail("Dokument ne postoji ili je već storniran.");
            });

        // Records the mail about document @Fk_Id (the locked / answer flags as the client sends them).
        Procs.Add("sp_IR_SlanjeMaila", "@sifra_preduzeca int, @jezik_id int = NULL, @kor_id int, @DaLiZakljucan bit, @DaLiOdgovor bit, @Fk_Id bigint", c =>
        {
            if (c.Scalar("SELECT 1 FROM IR_Dokument WHERE pk_id = @Fk_Id AND sifra_preduzeca = @sifra_preduzeca") == null)
                throw c.Fail("Dokument ne postoji.");
            c.Exec("INSERT INTO IR_Mail (fk_dokument, kor_id, zakljucan, odgovor, poslato) VALUES (@Fk_Id, @kor_id, @DaLiZakljucan, @DaLiOdgovor, GETDATE())");
        });
    }

    static void Otvoren(ProcContext c)
    {
        if (c.Scalar("SELECT zakljucan FROM IR_Dokument WHERE pk_id = @fk_id AND storniran = 0") is not long z || z != 0)
            throw c.Fail("Dokument ne postoji, zaključan je ili storniran.");
    }
}
