// Stand-in for the ERP database's connection procedures (EDI / Azure blob storage connections):
// a connection's id by its code and its parameters.
using Servers.Tds;

namespace Servers.Procedures;

public static class Konekcije
{
    public static void Register()
    {
        // Called as a procedure (SqlCommandBuilder.DeriveParameters): the return value is the id of
        // the connection with code @sifra_konekcije, 0 when there is none.
        Procs.Add("fn_GetIdKonekcije", "@sifra_konekcije int",
            c => c.ReturnStatus = Convert.ToInt32(c.Scalar("SELECT id FROM Konekcija WHERE sifra = @sifra_konekcije") ?? 0));

        // Parameters of connection @fk_Konekcija in group @fk_st_708: Fk_Stat_Stavke says which
        // parameter a row holds, Podatak its value. @Sort 1 orders by Fk_Stat_Stavke, otherwise by id;
        // @sifra_preduzeca and @jezik_id are unused.
        Procs.Add("sp_VratiParametreKonekcije", "@sifra_preduzeca int, @jezik_id int, @fk_Konekcija int, @fk_st_708 int, @Sort int = 0",
            c => c.Query($@"SELECT id, Fk_Stat_Stavke, Podatak FROM KonekcijaParametar
                            WHERE fk_Konekcija = @fk_Konekcija AND fk_st_708 = @fk_st_708
                            ORDER BY {(c.Int("Sort") == 1 ? "Fk_Stat_Stavke" : "id")}",
                "id int, Fk_Stat_Stavke int, Podatak nvarchar(4000)"));
    }
}
