// Stand-in for the ERP database's business partner procedures (a partner's name, PIB, registration,
// VAT and company numbers).
using Servers.Tds;

namespace Servers.Procedures;

public static class Partneri
{
    public static void Register()
    {
        // One row of the partner @Fk_Partner of the company (none when unknown); @jezik_id is unused.
        Procs.Add("sp_GetPartner_NazivPIBRegBrojPDVMBR", "@sifra_preduzeca int, @jezik_id int, @Fk_Partner int",
            c => c.Query(@"SELECT id AS Id, sifra AS Sifra, naziv AS Naziv, poreski_broj AS Poreski_Broj, registarski_broj AS Registarski_Broj,
                    pdv_broj AS PDV_Broj, maticni_broj AS Maticni_Broj
                FROM Partner WHERE id = @Fk_Partner AND (sifra_preduzeca IS NULL OR sifra_preduzeca = @sifra_preduzeca)",
                "Id int, Sifra nvarchar(50), Naziv nvarchar(200), Poreski_Broj nvarchar(20), Registarski_Broj nvarchar(20), PDV_Broj nvarchar(20), Maticni_Broj nvarchar(20)"));
    }
}
