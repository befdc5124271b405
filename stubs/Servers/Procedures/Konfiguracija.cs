// Stand-in for the ERP database's configuration procedures (configuration rows of static items).
using Servers.Tds;

namespace Servers.Procedures;

public static class Konfiguracija
{
    public static void Register()
    {
        // Rows of StaticneStavkeKonfiguracija for one static item. Rows with sifra_preduzeca NULL
        // belong to every company. Paging: @id > 0 starts after that id ('D', down) or before it
        // ('G', up, descending); @broj > 0 limits the row count. @jezik_id and @parametar1 are unused.
        Procs.Add("sp_PageStaticneStavkeKonfiguracija",
            "@sifra_preduzeca int, @jezik_id int, @id int, @parametar1 nvarchar(4000), @smer char(1), @broj int, @FK_StaticneStavke int",
            c => c.Query(
                $@"SELECT id, parametar1, fk_StaticneStavke FROM StaticneStavkeKonfiguracija
                   WHERE fk_StaticneStavke = @FK_StaticneStavke
                     AND (sifra_preduzeca IS NULL OR sifra_preduzeca = @sifra_preduzeca)
                     AND (IFNULL(@id, 0) = 0 OR (@smer = 'G' AND id < @id) OR (@smer <> 'G' AND id > @id))
                   ORDER BY id {(c.Str("smer") == "G" ? "DESC" : "")}
                   LIMIT CASE WHEN IFNULL(@broj, 0) > 0 THEN @broj ELSE -1 END",
                "id int, parametar1 nvarchar(4000), fk_StaticneStavke int"));
    }
}
