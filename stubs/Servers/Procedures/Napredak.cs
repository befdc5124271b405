// Stand-in for the ERP database's long-running "host" procedures that report progress to the
// client as INFO messages "cur~^total" (read by EpH_SQL_For_BackGroundWorker) and can be cancelled.
using Servers.Tds;

namespace Servers.Procedures;

public static class Napredak
{
    public static void Register()
    {
        Procs.TableType("dbo.ListaId", "id int");

        // Works through the ids of @stavke (or 1..@broj when no rows are given): per item it waits
        // @kasnjenje_ms, inserts a row into ObradjeneStavke and sends "i~^total~^" ("0~^total~^" first;
        // the closing delimiter keeps "cur~^total" readable where a client repeats the message text
        // after a newline, as Mono's SqlClient does).
        // Ends with two result sets, the items (redni_broj, id, obradjeno) and the total (ukupno),
        // and @obradjeno = items done.
        Procs.Add("sp_ObradiStavkeSaNapretkom",
            "@stavke dbo.ListaId READONLY, @broj int = 0, @kasnjenje_ms int = 20, @obradjeno int = NULL OUTPUT",
            c =>
            {
                var ids = c.Rows("stavke").Select(r => r.Values.FirstOrDefault()).ToList();
                if (ids.Count == 0) ids = Enumerable.Range(1, c.Int("broj")).Select(i => (object?)i).ToList();
                int total = ids.Count, delay = c.Int("kasnjenje_ms", 20);
                c.Info($"0~^{total}~^");
                var done = new List<object?[]>();
                for (int i = 0; i < total; i++)
                {
                    c.Delay(delay);
                    c.Exec("INSERT INTO ObradjeneStavke (id, obradjeno) VALUES (@id, GETDATE())", new { id = ids[i] });
                    done.Add([i + 1, ids[i], DateTime.Now]);
                    c.Info($"{i + 1}~^{total}~^");
                }
                c.Out("obradjeno", total);
                c.Result("redni_broj int, id int, obradjeno datetime", done);
                c.Result("ukupno int", [[total]]);
            });
    }
}
