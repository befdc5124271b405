/*
 * Runs the wait overlay EpH_MolimSacekajte_BGW against the test SQL server in its blocking,
 * silent, cancellable, server-progress and local-loop modes. It uses a procedure that returns one
 * row per item and can report progress. NaFormi places the overlay on a shown host form, and Cekaj
 * spins the message loop until a condition holds so the overlay's events and timers can run. In
 * the background modes, making the overlay visible starts the work, so the handlers that define it
 * must be attached first. Both helpers are internal so that other test classes reuse them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Albeno.Forme;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class OverlayTests
    {
        private readonly ServersFixture srv;
        public OverlayTests(ServersFixture srv) { this.srv = srv; }

        /// <summary>A host form with the overlay on it, initialised as the designer does and shown.</summary>
        internal static EpH_MolimSacekajte_BGW NaFormi(BaznaFormaApstract forma, EpH_MessageBoxTip tip = EpH_MessageBoxTip.Normal)
        {
            var o = new EpH_MolimSacekajte_BGW();
            ((ISupportInitialize)o).BeginInit();
            o.XTip = tip;
            forma.Controls.Add(o);
            ((ISupportInitialize)o).EndInit();
            // Showing the form creates its handle before any run starts.
            forma.Show();
            return o;
        }

        internal static void Cekaj(Func<bool> uslov, int ms = 20000)
        {
            var sw = Stopwatch.StartNew();
            // DoEvents keeps the UI thread pumping so completion and progress events can arrive;
            // the 10 ms sleep keeps the loop from spinning hot.
            while (!uslov() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            // The condition is checked again after the loop, so a timeout fails with "isteklo
            // vreme" instead of passing silently.
            Assert.True(uslov(), "isteklo vreme");
        }

        private static readonly object[,] TriStavke = { { "@broj", 3 }, { "@kasnjenje_ms", 0 }, { "@obradjeno", 0 } };

        [Fact]
        public void BlockingRunReturnsDataOutputsAndErrors()
        {
            using (var forma = new BaznaFormaApstract())
            {
                var o = NaFormi(forma, EpH_MessageBoxTip.ProgressSpinner);
                var outs = new List<EpH_OutputParameter> { new EpH_OutputParameter { PARAMETER_NAME = "@obradjeno" } };
                EpH_SQLReturnValue r = o.EpH_MolimSacekajte("sp_ObradiStavkeSaNapretkom", TriStavke, ref outs);
                Assert.Equal("", r.ERROR_MESSAGE);
                Assert.Equal(3, r.DATA_SET.Tables[0].Rows.Count);
                // The output parameter comes back in OUT_PARAMETERS holding the count, 3.
                Assert.Equal(3, Convert.ToInt32(r.OUT_PARAMETERS[0].OUTPUT_VALUE));
                // The blocking call hides the overlay again before returning and leaves XTip
                // unchanged.
                Assert.False(o.Visible);
                Assert.Equal(EpH_MessageBoxTip.ProgressSpinner, o.XTip);

                r = o.EpH_MolimSacekajte("sp_NePostoji", new object[,] { { "@a", 1 } });
                // A missing procedure comes back as the server's error text in ERROR_MESSAGE
                // rather than as an exception.
                Assert.Contains("Could not find stored procedure 'sp_NePostoji'", r.ERROR_MESSAGE);

                r = o.EpH_MolimSacekajteSilent("sp_ObradiStavkeSaNapretkom", TriStavke, "Hubie");
                Assert.Equal(3, r.DATA_SET.Tables[0].Rows.Count);
            }
        }

        [Fact]
        public void CancelButtonStopsTheProcedureAfterTheUserConfirms()
        {
            // The variable is set for this test only and cleared in finally, so no other test sees
            // it.
            Environment.SetEnvironmentVariable("BIBLIOTEKA_PITANJE_ODGOVOR", "Yes");
            try
            {
                using (var forma = new BaznaFormaApstract())
                {
                    var o = NaFormi(forma);
                    var dugme = o.Controls.OfType<Button>().Single();
                    // The timer fires 700 ms into the run, while the blocking call is still
                    // pumping, and first checks that the cancel button is shown and enabled.
                    var t = new Timer { Interval = 700 };
                    t.Tick += (s, e) => { t.Stop(); Assert.True(dugme.Visible && dugme.Enabled); dugme.PerformClick(); };
                    t.Start();
                    var sw = Stopwatch.StartNew();
                    // 200 items at 50 ms each would take about 10 000 ms, so finishing under 8 000
                    // ms shows the click ended the run early.
                    EpH_SQLReturnValue r = o.EpH_MolimSacekajte("sp_ObradiStavkeSaNapretkom", new object[,] { { "@broj", 200 }, { "@kasnjenje_ms", 50 } }, true);
                    Assert.True(sw.ElapsedMilliseconds < 8000);
                    Assert.Equal(Class1.EpH_GetTekstPoruke(Albeno.SystemConsts.Tp.akcija_prekinuta), r.ERROR_MESSAGE);
                    Assert.False(dugme.Visible);
                }
            }
            finally { Environment.SetEnvironmentVariable("BIBLIOTEKA_PITANJE_ODGOVOR", null); }
        }

        [Fact]
        public void AsynchronousRunShowsServerProgress()
        {
            foreach (var tip in new[] { EpH_MessageBoxTip.OnlyProgress, EpH_MessageBoxTip.SpinnerPercent })
                using (var forma = new BaznaFormaApstract())
                {
                    var o = NaFormi(forma, tip);
                    var procenti = new List<float>();
                    EpH_RunWorkerCompletedEventArgs kraj = null;
                    // This handler defines the procedure to run; XID_Obrada 5 is expected back
                    // unchanged in the completed event.
                    o.EpDoWorkEvent += (s, e) =>
                    {
                        e.XNazivProcedure = "sp_ObradiStavkeSaNapretkom";
                        e.XParametriProcedure = new object[,] { { "@broj", 8 }, { "@kasnjenje_ms", 120 } };
                        e.XID_Obrada = 5;
                    };
                    o.EpProgressChangedEvent += (s, e) => procenti.Add(e.XPercentage);
                    o.EpRunWorkerCompletedEvent += (s, e) => kraj = e;
                    o.Visible = true;
                    Cekaj(() => kraj != null);

                    Assert.Equal(8, kraj.XDATA_SET.Tables[0].Rows.Count);
                    Assert.Equal(5, kraj.XID_Obrada);
                    // At least one report strictly between 0 and 100 shows that progress arrived
                    // during the run, not only at its ends.
                    Assert.Contains(procenti, p => p > 0 && p < 100);
                    // The reports must never go backwards.
                    Assert.Equal(procenti.OrderBy(p => p), procenti);
                }
        }

        [Fact]
        public void LocalLoopReportsProgressAndOtherModesStartNoWork()
        {
            using (var forma = new BaznaFormaApstract())
            {
                var o = NaFormi(forma, EpH_MessageBoxTip.ProgressSpinnerLocalCount);
                var poruke = new List<string>();
                var koraci = new List<int>();
                bool gotovo = false;
                // The init handler sets the loop size, here 6, before any step runs.
                o.EpH_LocalWorkInitializeEvent += (s, e) => { e.XCount = 6; e.XID_Obrada = 3; };
                o.EpLocalWorkEvent += (s, e) => { koraci.Add(e.XCurrent); System.Threading.Thread.Sleep(70); e.XProgressMessage = "stavka " + (e.XCurrent + 1); };
                o.EpProgressChangedEvent += (s, e) => poruke.Add(e.XPercentage + "|" + e.XCurrent + "/" + e.XCount);
                o.EpRunWorkerCompletedEvent += (s, e) => gotovo = true;
                o.Visible = true;
                Cekaj(() => gotovo);
                // Each step gets its zero-based index, 0 through 5 for a count of 6.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, koraci);
                // The first report comes before any step: 0 percent, step 0 of 6.
                Assert.Equal("0|0/6", poruke[0]);
                Assert.Contains(poruke, p => p.StartsWith("100|6/6") || p.EndsWith("/6"));

                // In these modes, showing the overlay starts no work, so the DoWork handler never
                // runs.
                foreach (var tip in new[] { EpH_MessageBoxTip.Normal, EpH_MessageBoxTip.OnlySpinner })
                {
                    bool radio = false;
                    // The overlay is hidden first so that the next Visible = true is a real
                    // change.
                    o.Visible = false;
                    o.XTip = tip;
                    o.EpDoWorkEvent += (s, e) => radio = true;
                    o.Visible = true;
                    Application.DoEvents();
                    Assert.False(radio);
                }
            }
        }

        [Fact]
        public void ClosingTheFormWaitsForTheLocalWork()
        {
            // There is no using block, because the test closes the form itself.
            var forma = new BaznaFormaApstract();
            var o = NaFormi(forma, EpH_MessageBoxTip.OnlyProgressLocalCount);
            int koraka = 0;
            bool zatvorena = false;
            EpH_RunWorkerCompletedEventArgs kraj = null;
            forma.FormClosed += (s, e) => zatvorena = true;
            o.EpRunWorkerCompletedEvent += (s, e) => kraj = e;
            o.EpH_LocalWorkInitializeEvent += (s, e) => e.XCount = 100;
            o.EpLocalWorkEvent += (s, e) => { koraka++; System.Threading.Thread.Sleep(50); };
            o.Visible = true;
            Cekaj(() => koraka > 2);
            forma.Close();
            // Close returns with the form still open, because the local work is still running.
            Assert.False(zatvorena);
            Cekaj(() => zatvorena);
            // 100 steps of 50 ms take about 5 s, so fewer than 100 steps shows the loop was
            // stopped rather than run to its end.
            Assert.True(koraka < 100);
            Cekaj(() => kraj != null);
            // The stopped loop reports Cancelled in its completed event.
            Assert.True(kraj.Cancelled);
        }
    }
}
