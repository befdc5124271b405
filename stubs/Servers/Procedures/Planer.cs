// Stand-in for the ERP database's planner procedures: the check whether the user has something
// scheduled now (calendar notifier) and the extra data of a planned task.
using Servers.Tds;

namespace Servers.Procedures;

public static class Planer
{
    public static void Register()
    {
        // One row (PodigniFormuKalendar bit, Poruka nvarchar): 1 and the first event's time and name
        // when the user has unfinished events today that have not ended by @zaDatumVreme (or now).
        Procs.Add("sp_ProveraDaLiImaNestoZakazano_ZadatakEvent",
            "@sifra_preduzeca int, @jezik_id int, @kor_id int, @zaDatumVreme datetime = NULL",
            c =>
            {
                DateTime sada = c.Date("zaDatumVreme") ?? DateTime.Now;
                var dogadjaji = new List<(DateTime Start, string Naziv)>();
                using (var cmd = c.Cmd(@"SELECT Start, NazivEventa FROM ZadatakEvent
                    WHERE kor_id = @kor_id AND IFNULL(Zavrsen, 0) = 0 AND (sifra_preduzeca IS NULL OR sifra_preduzeca = @sifra_preduzeca)
                      AND Start >= @odDana AND Start < @doDana AND [End] >= @sada ORDER BY Start",
                    new { odDana = sada.Date, doDana = sada.Date.AddDays(1), sada }))
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read()) dogadjaji.Add((DateTime.Parse(rd.GetString(0)), rd.IsDBNull(1) ? "" : rd.GetString(1)));
                string poruka = dogadjaji.Count == 0 ? "" : dogadjaji[0].Start.ToString("HH:mm") + " " + dogadjaji[0].Naziv
                    + (dogadjaji.Count > 1 ? " (+" + (dogadjaji.Count - 1) + ")" : "");
                c.Result("PodigniFormuKalendar bit, Poruka nvarchar(400)", [[dogadjaji.Count > 0, poruka]]);
            });

        // The extra data rows of a task, found by its event or its specification:
        // t1_int_0 task type, t1_int_1 part, t1_int_2 key, t1_nvarchar0/1 code and name,
        // t1_int_3 / t1_nvarchar2 the warehouse type (static item 22) and its name.
        Procs.Add("sp_GetDodatniPodaciZadatak_Tabela",
            "@sifra_preduzeca int, @jezik_id int, @kor_id int, @Fk_Event bigint = NULL, @Fk_ZadatakSpecifikacija bigint = NULL",
            c => c.Query(@"SELECT s.tip AS t1_int_0, d.deo AS t1_int_1, d.fk AS t1_int_2, d.sifra AS t1_nvarchar0, d.naziv AS t1_nvarchar1,
                    d.fk_st_22 AS t1_int_3, d.naziv_fk_st_22 AS t1_nvarchar2
                FROM ZadatakSpecifikacija s JOIN ZadatakDodatniPodatak d ON d.fk_ZadatakSpecifikacija = s.id
                WHERE s.id = IFNULL(@Fk_ZadatakSpecifikacija, (SELECT fk_ZadatakSpecifikacija FROM ZadatakEvent WHERE id = @Fk_Event))
                ORDER BY d.deo",
                "t1_int_0 int, t1_int_1 int, t1_int_2 int, t1_nvarchar0 nvarchar(50), t1_nvarchar1 nvarchar(200), t1_int_3 int, t1_nvarchar2 nvarchar(200)"));
    }
}
