// Stand-in for the ERP database's SEOP (e-delivery-note system) procedures that the HO Toolbox API runs.
using Servers.Tds;

namespace Servers.Procedures;

public static class Seop
{
    public static void Register()
    {
        // Outgoing delivery note @p_guid_dokumenta of the company (of office @fk_OJ when given):
        // its header, then its items. @p_jezik_id is unused.
        const string Otpremnica = @"FROM SEOP_Otpremnica o WHERE upper(o.guid_dokumenta) = upper(@p_guid_dokumenta)
                                    AND o.sifra_preduzeca = @p_sifra_preduzeca AND (@fk_OJ IS NULL OR o.fk_OJ = @fk_OJ)";
        Procs.Add("sp_SEOP_VratiPodatkeIzlazneOtpremnice_BO",
            "@p_sifra_preduzeca int, @p_jezik_id int = NULL, @p_guid_dokumenta nvarchar(36), @fk_OJ int = NULL", c =>
            {
                c.Query("SELECT o.pk_id, o.guid_dokumenta, o.fk_OJ, o.broj_dokumenta, o.datum, o.partner_pib, o.status " + Otpremnica,
                    "datum datetime");
                c.Query("SELECT s.rb, s.sifra_artikla, s.naziv, s.kolicina, s.jm FROM SEOP_OtpremnicaStavka s WHERE s.fk_otpremnica IN (SELECT o.pk_id "
                    + Otpremnica + ") ORDER BY s.rb", "kolicina decimal(18,3)");
            });
    }
}
