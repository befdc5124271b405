/*
 * Runs integration tests against the database of the shared ServersFixture. They read per-company
 * rows of StaticneStavkeKonfiguracija, parse the working-hours range kept under key 9378, and run
 * stored procedures through EpH_SQL_For_BackGroundWorker and its BackgroundWorker extension. Each
 * test seeds rows with srv.Sql and then calls the static helpers, which connect on their own. The
 * procedure tests cover table-valued and output parameters and numbers passed under a foreign
 * culture. They also cover errors returned as text instead of exceptions, cancellation through the
 * SqlCommand handed back by ref, and server progress messages relayed as worker progress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// Classes in the xUnit collection "Servers" share one ServersFixture instance and do not run
    /// in parallel with each other.
    /// </summary>
    [Collection("Servers")]
    public class StaticConfigurationTests
    {
        private readonly ServersFixture srv;
        public StaticConfigurationTests(ServersFixture srv) { this.srv = srv; }

        [Fact]
        public void ReadsTheItemsConfigurationRowsForTheActiveCompany()
        {
            // Two rows belong to key 8013 of company 1, one to 8013 of company 2, and one to key
            // 9999 of company 1.
            srv.Sql("INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (501, 8013, N'http://127.0.0.1:1/edi', 1);"
                + "INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (502, 8013, N'drugi', 1);"
                + "INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (503, 8013, N'druga firma', 2);"
                + "INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (504, 9999, N'42', 1);");

            var lista = EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(8013);
            // Only company 1's rows for 8013 come back, in the order 501, 502; the company 2 row
            // is filtered out and parametar1 is exposed as Naziv.
            Assert.Equal(new[] { "http://127.0.0.1:1/edi", "drugi" }, lista.ConvertAll(p => p.Naziv));
            Assert.Equal(501, lista[0].ID);
            Assert.Equal(8013, ((EpH_ParametarKonfiguracijeSS)lista[0]).Fk_staticneStavke);
            // The string getter returns parametar1 of the first matching row, not the second one.
            Assert.Equal("http://127.0.0.1:1/edi", EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(8013));
            // The int getter parses parametar1, so the text "42" becomes 42.
            Assert.Equal(42, EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaInt(9999));

            // No rows: an empty list, 0 and "".
            Assert.Empty(EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(1));
            Assert.Equal(0, EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaInt(1));
            Assert.Equal("", EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(1));
        }

        [Fact]
        public void WorkingHoursComeFromConfiguration9378()
        {
            // The range is stored as start and end in HHmm joined by "~^"; the row has a NULL
            // company and is still found.
            srv.Sql("INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (601, 9378, N'0730~^1600', NULL)");
            TimeSpan od, doo;
            Assert.True(EpH_TimeRangeParser.EpH_TryParseTimeRange(out od, out doo));
            Assert.Equal(new TimeSpan(7, 30, 0), od);
            Assert.Equal(new TimeSpan(16, 0, 0), doo);
            // The formatted form is "HH:mm - HH:mm".
            Assert.Equal("07:30 - 16:00", EpH_TimeRangeParser.EpH_ParseAndFormat());
            // The time of day is placed on DateTime's first day, so 16:00 becomes year 1, January
            // 1 at 16:00.
            Assert.Equal(new DateTime(1, 1, 1, 16, 0, 0), EpH_TimeRangeParser.EpH_TimeSpanToCalendarDateTime(doo));

            // The value is read once; the other forms are set where the class keeps it.
            FieldInfo f = typeof(EpH_TimeRangeParser).GetField("KONFIGURISANO_RADNO_VREME", BindingFlags.Static | BindingFlags.NonPublic);
            // try/finally puts the valid value back, so later tests in the collection still see a
            // configured range.
            try
            {
                // The rejected forms are, in order: empty, missing separator, start after end,
                // equal start and end, minute 60, a non-digit, and hour 24; each leaves od at
                // TimeSpan.Zero and makes the formatter return "".
                foreach (string los in new[] { "", "0730-1600", "2000~^0700", "0800~^0800", "0760~^1600", "07x0~^1600", "0700~^2400" })
                {
                    f.SetValue(null, los);
                    Assert.False(EpH_TimeRangeParser.EpH_TryParseTimeRange(out od, out doo), los);
                    Assert.Equal(TimeSpan.Zero, od);
                    Assert.Equal("", EpH_TimeRangeParser.EpH_ParseAndFormat());
                }
            }
            finally { f.SetValue(null, "0730~^1600"); }
        }
    }

    [Collection("Servers")]
    public class ProcedureRunnerTests
    {
        private readonly ServersFixture srv;
        public ProcedureRunnerTests(ServersFixture srv) { this.srv = srv; }

        private static DataTable ListaId(params int[] ids)
        {
            var dt = new DataTable("ListaId");
            dt.Columns.Add("id", typeof(int));
            foreach (int id in ids) dt.Rows.Add(id);
            return dt;
        }

        [Fact]
        public void RunsAProcedureWithTableParameterAndReadsTablesAndOutputs()
        {
            string error = "";
            // The list names the output parameters to read back; OUTPUT_VALUE is filled after the
            // call.
            var outs = new List<EpH_OutputParameter> { new EpH_OutputParameter { PARAMETER_NAME = "@obradjeno" } };
            SqlCommand cmd = null;
            // Parameters are an n×2 array of name and value; a DataTable value goes as a
            // table-valued parameter, and @obradjeno is sent as 0 and returned as 2, the number of
            // items; cmd receives the command that was run.
            DataSet ds = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_ObradiStavkeSaNapretkom",
                new object[,] { { "@stavke", ListaId(5, 7) }, { "@kasnjenje_ms", 0 }, { "@obradjeno", 0 } },
                false, true, "", ref outs, ref error, ref cmd);
            Assert.Equal("", error);
            // The procedure returns two result sets: the item rows, then one summary row with
            // ukupno.
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(new object[] { 5, 7 }, new[] { ds.Tables[0].Rows[0]["id"], ds.Tables[0].Rows[1]["id"] });
            Assert.Equal(2, ds.Tables[1].Rows[0]["ukupno"]);
            Assert.Equal(2, Convert.ToInt32(outs[0].OUTPUT_VALUE));

            var jedan = new EpH_OutputParameter { PARAMETER_NAME = "@obradjeno" };
            // This overload takes a single EpH_OutputParameter by ref instead of a list; with
            // @broj 3 the output becomes 3.
            ds = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_ObradiStavkeSaNapretkom",
                new object[,] { { "@broj", 3 }, { "@kasnjenje_ms", 0 }, { "@obradjeno", 0 } }, false, true, "Hubie", ref jedan, ref error);
            Assert.Equal(3, Convert.ToInt32(jedan.OUTPUT_VALUE));

            // The shortest overload reads no outputs; @broj 4 yields four item rows.
            ds = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_ObradiStavkeSaNapretkom",
                new object[,] { { "@broj", 4 }, { "@kasnjenje_ms", 0 } }, false, true, null, ref error);
            Assert.Equal(4, ds.Tables[0].Rows.Count);

            // A double value under a culture with a decimal comma reaches the procedure as a number.
            srv.Sql("INSERT INTO IR_Dokument (pk_id, pk_guid_id, fk_st_448, sifra_preduzeca, kor_id, datum) VALUES (7101, N'D-7101', 2487, 1, 1, '2026-03-01')");
            // sr-Latn-RS formats 2.5 as "2,5", so a text conversion would not give 2.5; the
            // finally block restores the thread's culture even if the call throws.
            var kultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("sr-Latn-RS");
            try
            {
                EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_IR_DodajStavku",
                    new object[,] { { "@fk_id", 7101L }, { "@sifra_artikla", "A1" }, { "@kolicina", 2.5 } }, false, true, "", ref error);
            }
            finally { Thread.CurrentThread.CurrentCulture = kultura; }
            Assert.Equal("", error);
            // Reads the stored quantity back on a separate connection and expects exactly 2.5.
            using (var cn = new SqlConnection(Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
            using (var upit = new SqlCommand("SELECT kolicina FROM IR_Stavka WHERE fk_dokument = 7101", cn))
            {
                cn.Open();
                Assert.Equal(2.5m, Convert.ToDecimal(upit.ExecuteScalar()));
            }
        }

        [Fact]
        public void ErrorsComeBackAsTextAndShownWhenAsked()
        {
            string error = "";
            // With the first flag true, the error is also added to PorukaDlg.Poruke with the
            // prefix "GRESKA: "; the DataSet is empty, not null.
            DataSet ds = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_NePostoji", new object[,] { { "@a", 1 } }, true, true, "", ref error);
            Assert.Contains("Could not find stored procedure 'sp_NePostoji'", error);
            Assert.Empty(ds.Tables);
            Assert.Contains("GRESKA: " + error, Albeno.Windows.Controls.HubieDialogs.PorukaDlg.Poruke);

            error = "";
            // An unknown parameter name is passed to the server, and the server's error text comes
            // back.
            EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_ObradiStavkeSaNapretkom", new object[,] { { "@nepoznat", 1 } }, false, true, "", ref error);
            Assert.NotEqual("", error);

            error = "";
            // A parameter array with no rows is refused before any server call, with a fixed
            // message.
            EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_ObradiStavkeSaNapretkom", new object[0, 2], false, true, "", ref error);
            Assert.Equal("Nije popunjena lista parametara", error);
            // error is not reset before this call, yet it ends up holding only the new message, so
            // the text is overwritten rather than appended.
            EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci(" ", new object[,] { { "@a", 1 } }, false, true, "", ref error);
            Assert.Equal("Nije definisana procedura", error);
        }

        /// <summary>
        /// The command sits in a field of a captured object so the lambda on the other thread can
        /// pass it by ref, which a captured local cannot be, and the test thread can then see it.
        /// </summary>
        private class Drzac { public SqlCommand Cmd; }

        [Fact]
        public void CancelledRunGivesTheCancelMessage()
        {
            string error = "";
            var drzac = new Drzac();
            var outs = new List<EpH_OutputParameter>();
            // 200 items with a 50 ms delay each keep the procedure busy for about ten seconds,
            // long enough to cancel it midway.
            var t = new Thread(() => EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_ObradiStavkeSaNapretkom",
                new object[,] { { "@broj", 200 }, { "@kasnjenje_ms", 50 } }, false, true, "", ref outs, ref error, ref drzac.Cmd));
            t.Start();
            // Waits until the runner publishes its SqlCommand through the ref parameter, then
            // allows 500 ms for execution to start before Cancel.
            SpinWait.SpinUntil(() => drzac.Cmd != null, 10000);
            Thread.Sleep(500);
            drzac.Cmd.Cancel();
            Assert.True(t.Join(10000));
            // A cancelled run reports the localized message for akcija_prekinuta, not the SQL
            // error text.
            Assert.Equal(Class1.EpH_GetTekstPoruke(Albeno.SystemConsts.Tp.akcija_prekinuta), error);
        }

        [Fact]
        public void BackgroundWorkerGetsServerProgressMessages()
        {
            var poruke = new ConcurrentQueue<string>();
            // WorkerReportsProgress must be true, otherwise BackgroundWorker.ReportProgress
            // throws.
            var bgw = new BackgroundWorker { WorkerReportsProgress = true };
            DataSet ds = null;
            string error = "";
            var outs = new List<EpH_OutputParameter> { new EpH_OutputParameter { PARAMETER_NAME = "@obradjeno" } };
            // The extension runs inside DoWork on the worker's thread and turns the procedure's
            // messages into progress reports whose UserState is the text.
            bgw.DoWork += (s, e) => ds = bgw.EpH_KreirajDataSetPodaciForBGW("sp_ObradiStavkeSaNapretkom",
                new object[,] { { "@broj", 20 }, { "@kasnjenje_ms", 60 }, { "@obradjeno", 0 } }, false, true, "", ref outs, ref error);
            bgw.ProgressChanged += (s, e) => poruke.Enqueue((string)e.UserState);
            var gotovo = new ManualResetEventSlim();
            bgw.RunWorkerCompleted += (s, e) => gotovo.Set();
            bgw.RunWorkerAsync();
            Assert.True(gotovo.Wait(30000));
            // Gives ProgressChanged callbacks that are still pending after completion time to
            // reach the queue.
            Thread.Sleep(200);

            Assert.Equal("", error);
            Assert.Equal(20, ds.Tables[0].Rows.Count);
            Assert.Equal(20, Convert.ToInt32(outs[0].OUTPUT_VALUE));
            string[] p = poruke.ToArray();
            // Reports are throttled: fewer than the 21 messages the procedure sent, each "cur~^total".
            Assert.True(p.Length > 3 && p.Length <= 21, string.Join(" ", p));
            // Each message starts with the current count, followed by "~^" and the total of 20.
            Assert.All(p, m => Assert.Matches(@"^\d+~\^20", m));

            // A server error of the procedure comes back as the error in both overloads.
            var bezIzlaza = new List<EpH_OutputParameter>();
            SqlCommand komanda = null;
            bgw.EpH_KreirajDataSetPodaciForBGW("sp_ObradiStavkeSaNapretkom", new object[,] { { "@nepoznat", 1 } }, false, true, "", ref bezIzlaza, ref error);
            Assert.Contains("@nepoznat", error);
            error = "";
            bgw.EpH_KreirajDataSetPodaciForBGW("sp_ObradiStavkeSaNapretkom", new object[,] { { "@nepoznat", 1 } }, false, true, "", ref bezIzlaza, ref error, ref komanda);
            Assert.Contains("@nepoznat", error);
        }
    }
}
