/*
 * Tests the calendar notifier component and the shared planner-task logic against the helper
 * server process that ServersFixture provides through the "Servers" collection. Each test writes
 * its input rows with plain SQL and then drives the code through a real WinForms form. Results
 * that appear later are awaited with OverlayTests.Cekaj. The notifier tests depend on right 509 in
 * AktivanKorisnik.Prava and on configuration row 9370, which the constructor recreates. Opened
 * host forms are observed through Framework.HostForma.Otvorene, which each test clears first. The
 * task tests check which host form opens, what result array comes back, and which message is
 * recorded when an item is refused.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Albeno.Forme;
using Albeno.Init;
using Albeno.Windows.Controls.HubieDialogs;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// Every class in the "Servers" collection shares one fixture process. xUnit runs the tests of
    /// one collection one after another, so these tests never change the shared tables at the same
    /// moment.
    /// </summary>
    [Collection("Servers")]
    public class CalendarNotifierTests
    {
        private readonly ServersFixture srv;
        /// <summary>
        /// xUnit creates a new instance for every test, so this constructor runs before each one.
        /// </summary>
        public CalendarNotifierTests(ServersFixture srv)
        {
            this.srv = srv;
            // Every test starts with no events and with exactly one configuration row for static
            // item 9370, whose parametar1 is '1'.
            srv.Sql("DELETE FROM ZadatakEvent; DELETE FROM StaticneStavkeKonfiguracija WHERE fk_StaticneStavke = 9370;"
                + "INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1) VALUES (9370, 9370, N'1')");
        }

        /// <summary>
        /// Inserts an event for user 1 that lasts exactly one hour. For example, a start of 10:00
        /// gives an End of 11:00. Both times use a fixed pattern to the second, so the SQL text
        /// does not depend on the current culture.
        /// </summary>
        private void Dogadjaj(int id, DateTime start, string naziv)
        {
            srv.Sql(string.Format("INSERT INTO ZadatakEvent (id, kor_id, NazivEventa, Start, [End]) VALUES ({0}, 1, N'{1}', '{2:yyyy-MM-dd HH:mm:ss}', '{3:yyyy-MM-dd HH:mm:ss}')",
                id, naziv, start, start.AddHours(1)));
        }

        /// <summary>
        /// The BeginInit/EndInit pair mirrors designer-style initialisation. MainForm is assigned
        /// in the object initializer, so it is already set when EndInit runs.
        /// </summary>
        private static EpH_KalendarNotifikator Notifikator(Form glavna)
        {
            var n = new EpH_KalendarNotifikator { MainForm = glavna };
            ((ISupportInitialize)n).BeginInit();
            ((ISupportInitialize)n).EndInit();
            return n;
        }

        [Fact]
        public void DailyCheckOpensTheCalendarWhenSomethingIsScheduled()
        {
            // Rights are a static list shared by all tests, so each notifier test adds or removes
            // 509 itself instead of relying on an earlier test.
            AktivanKorisnik.Prava.Add(509);
            // The event starts five minutes from now, so the check done when the main form is
            // shown finds something scheduled.
            Dogadjaj(1, DateTime.Now.AddMinutes(5), "Prijem robe");
            Framework.HostForma.Otvorene.Clear();
            using (var glavna = new Form())
            using (var n = Notifikator(glavna))
            {
                glavna.Show();
                // The calendar form is not open as soon as Show returns, so the test waits for it.
                OverlayTests.Cekaj(() => Framework.HostForma.Otvorene.Any(f => f is Framework.EpH_KalendarKonkretnihZadataka));
                // Index 0 is the calendar form, because Otvorene was cleared before the form was
                // shown.
                Assert.Equal(true, Framework.HostForma.Otvorene[0].Parametri[0]);
            }
        }

        [Fact]
        public void WithNothingScheduledTheTimerPollsAndShowsAToast()
        {
            AktivanKorisnik.Prava.Add(509);
            Framework.HostForma.Otvorene.Clear();
            using (var glavna = new Form())
            using (var n = Notifikator(glavna))
            {
                glavna.Show();
                // The timer is read by reflection from the private field _notifTimer, because the
                // component exposes no public handle to it.
                var timer = (Timer)typeof(EpH_KalendarNotifikator).GetField("_notifTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(n);
                OverlayTests.Cekaj(() => timer.Enabled);
                // With no events, the timer runs at the one-minute interval of 60000 ms and no
                // host form has opened.
                Assert.Equal(60000, timer.Interval);
                Assert.Empty(Framework.HostForma.Otvorene);

                // This event already started ten minutes ago and is added only after the first
                // check. Cutting the interval to 100 ms makes the next poll arrive quickly instead
                // of a minute later.
                Dogadjaj(2, DateTime.Now.AddMinutes(-10), "Popis");
                timer.Interval = 100;
                OverlayTests.Cekaj(() => Application.OpenForms.OfType<epKontroleNew.EpH_ToastNotifikacija>().Any());
                var toast = Application.OpenForms.OfType<epKontroleNew.EpH_ToastNotifikacija>().First();
                // The toast message ends with the event name, and its title is the text of lexeme
                // 20719.
                Assert.EndsWith("Popis", toast.Notifikacija.Message);
                Assert.Equal(Class1.EpH_GetTekstLekseme(20719), toast.Notifikacija.Title);
                // The toasts are closed so they do not stay in Application.OpenForms for later
                // tests. The final check shows that a poll result goes to a toast and not to a
                // host form.
                foreach (var t in Application.OpenForms.OfType<epKontroleNew.EpH_ToastNotifikacija>().ToList()) t.Close();
                Assert.Empty(Framework.HostForma.Otvorene);
            }
        }

        [Fact]
        public void WithoutRight509TheNotifierStaysOff()
        {
            AktivanKorisnik.Prava.Remove(509);
            Dogadjaj(3, DateTime.Now.AddMinutes(5), "Sastanak");
            Framework.HostForma.Otvorene.Clear();
            using (var glavna = new Form())
            using (var n = Notifikator(glavna))
            {
                glavna.Show();
                // Thirty message-loop pumps of about 10 ms give the notifier time to start.
                // Without right 509, the timer field must still be null afterwards.
                for (int i = 0; i < 30; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                Assert.Null(typeof(EpH_KalendarNotifikator).GetField("_notifTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(n));
                Assert.Empty(Framework.HostForma.Otvorene);
            }
        }
    }

    [Collection("Servers")]
    public class PlannedTaskTests
    {
        private readonly ServersFixture srv;
        public PlannedTaskTests(ServersFixture srv) { this.srv = srv; }

        [Fact]
        public void FinishingOrAbandoningOpensTheHostFormAndHandsBackItsResult()
        {
            Framework.HostForma.Otvorene.Clear();
            using (var owner = new BaznaFormaApstract())
            {
                owner.Show();
                // Fk_st_849 selects the path. With 9349, ZavrsetakZadatka opens the finishing host
                // form and returns an array: element 0 holds the event id and element 1 holds the
                // dialog result.
                var item = new EpH_CalendarItem { Fk_Event = 44, DozvoljenoZavrsi = true, DozvoljenoOdustani = true, Fk_st_849 = 9349 };
                object[] r = EpH_PlanerZadatak_ZajednickaLogika.ZavrsetakZadatka(item, owner);
                Assert.Equal(DialogResult.OK, r[1]);
                // Fk_Event 44 comes back boxed as a long, 44L, so the expected array holds a long.
                Assert.Equal(new object[] { 44L }, (object[])r[0]);
                Assert.IsType<Framework.EpH_PlanerZadataka_ZavrsetakDogadjaja>(Framework.HostForma.Otvorene.Last());

                // With 9354, the first element carries the item itself instead of its event id.
                item.Fk_st_849 = 9354;
                r = EpH_PlanerZadatak_ZajednickaLogika.ZavrsetakZadatka(item, owner);
                Assert.Same(item, ((object[])r[0])[0]);

                r = EpH_PlanerZadatak_ZajednickaLogika.OdustajanjeOdZadatka(item, owner);
                Assert.IsType<Framework.EpH_PlanerZadataka_Odustajanje>(Framework.HostForma.Otvorene.Last());

                // With a Fk_st_849 of 1, neither branch applies and ZavrsetakZadatka returns null.
                item.Fk_st_849 = 1;
                Assert.Null(EpH_PlanerZadatak_ZajednickaLogika.ZavrsetakZadatka(item, owner));
            }
        }

        [Fact]
        public void TaskWithoutEventOrWithoutPermissionIsRefusedWithAMessage()
        {
            // A null owner is accepted on refusal paths. A missing event gives message 8604, a
            // missing finish permission gives 8640, and a missing abandon permission gives 8641.
            // Each is recorded in PorukaDlg.Poruke with a "GRESKA: " prefix.
            Assert.Null(EpH_PlanerZadatak_ZajednickaLogika.ZavrsetakZadatka(new EpH_CalendarItem { DozvoljenoZavrsi = true }, null));
            Assert.Equal("GRESKA: " + Class1.EpH_GetTekstPoruke(8604), PorukaDlg.Poruke.Last());
            Assert.Null(EpH_PlanerZadatak_ZajednickaLogika.ZavrsetakZadatka(new EpH_CalendarItem { Fk_Event = 1 }, null));
            Assert.Equal("GRESKA: " + Class1.EpH_GetTekstPoruke(8640), PorukaDlg.Poruke.Last());
            Assert.Null(EpH_PlanerZadatak_ZajednickaLogika.OdustajanjeOdZadatka(new EpH_CalendarItem { Fk_Event = 1 }, null));
            Assert.Equal("GRESKA: " + Class1.EpH_GetTekstPoruke(8641), PorukaDlg.Poruke.Last());
        }

        [Fact]
        public void ExtraTaskDataComesFromTheDatabaseByEventOrTask()
        {
            // Specification 10 (tip 1) has two extra-data rows: part 101 fills the dobavljac
            // fields, and part 102 fills the RG fields plus fk_st_22 and its name. Specification
            // 11 (tip 5) has a single row.
            srv.Sql("INSERT INTO ZadatakSpecifikacija (id, tip) VALUES (10, 1);"
                + "INSERT INTO ZadatakEvent (id, fk_ZadatakSpecifikacija, kor_id, NazivEventa, Start, [End]) VALUES (20, 10, 9, N'Trebovanje', '2026-01-05 08:00:00', '2026-01-05 09:00:00');"
                + "INSERT INTO ZadatakDodatniPodatak (fk_ZadatakSpecifikacija, deo, fk, sifra, naziv) VALUES (10, 101, 7, N'D7', N'Dobavljac 7');"
                + "INSERT INTO ZadatakDodatniPodatak (fk_ZadatakSpecifikacija, deo, fk, sifra, naziv, fk_st_22, naziv_fk_st_22) VALUES (10, 102, 3, N'M3', N'Magacin 3', 22, N'Veleprodaja');"
                + "INSERT INTO ZadatakSpecifikacija (id, tip) VALUES (11, 5);"
                + "INSERT INTO ZadatakDodatniPodatak (fk_ZadatakSpecifikacija, deo, fk) VALUES (11, 101, 1);");

            // KreirajDodatniPodatakEvent goes from event 20 to its specification 10.
            // KreirajDodatniPodatakZadatak takes the specification id directly, and both calls
            // yield the same typed object.
            var p = (DodatniPodaciZadatkaExternoTrebovanjePredlogom)GeneratorDodatnihPodataka.KreirajDodatniPodatakEvent(20);
            Assert.Equal(EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom, p.Tip);
            Assert.Equal(new object[] { 7, "D7", "Dobavljac 7", 3, "M3", "Magacin 3", 22, "Veleprodaja" },
                new object[] { p.fk_dobavljac, p.sifra_dobavljac, p.naziv_dobavljac, p.fk_RG, p.sifra_RG, p.naziv_RG, p.fk_st_22, p.naziv_fk_st_22 });
            Assert.Equal("D7", ((DodatniPodaciZadatkaExternoTrebovanjePredlogom)GeneratorDodatnihPodataka.KreirajDodatniPodatakZadatak(10)).sifra_dobavljac);

            // Specification tip 5 makes creation throw NotSupportedException instead of returning
            // null.
            Assert.Throws<NotSupportedException>(() => GeneratorDodatnihPodataka.KreirajDodatniPodatakZadatak(11));
        }
    }
}
