/*
 * Checks the receipt factories used for fiscalisation and the DBF numeric-array export writer. The
 * fiscal tests share ServersFixture through the "Servers" collection, which xUnit runs one test at
 * a time with one fixture instance. A receipt is posted to the fixture's local HTTP service to get
 * a verify link, and that link is then read back through a factory. When the site can't be
 * reached, the test counts the messages recorded in PorukaDlg.Poruke before and after each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Albeno.Windows.Controls.HubieDialogs;
using EpH_RacunQRScraper;
using Europos.Fiscal.Common.FiscalServiceCG;
using FoxProHelper.DbfExporter.Dbf;
using FoxProHelper.DbfExporter.Dbf.Writers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class FiscalAndDbfTests
    {
        private readonly ServersFixture srv;
        public FiscalAndDbfTests(ServersFixture srv) { this.srv = srv; }

        [Fact]
        public void FactoriesBuildTheirReceiptsAndReadAFiscalizedReceiptFromItsLink()
        {
            IRacunZaFiskalizacijuFactory[] cg = { new DokumentZaFiskalizacijuFactory(), new FakturaZaFiskalizacijuFactory(), new POSRacunZaFiskalizacijuFactory() };
            // Each factory's subsequent-fiscalisation builder returns its own receipt type, in the
            // same order as the array.
            Assert.Equal(new[] { typeof(DokumentZaFiskalizaciju), typeof(FakturaZaFiskalizaciju), typeof(POSRacunZaFiskalizaciju) },
                cg.Select(f => f.FormirajRacunZaNaknadnuFiskalizaciju(15, 3, SubseqDelivTypeSType.NOINTERNET).GetType()));
            RacunZaFiskalizaciju naknadni = cg[2].FormirajRacunZaNaknadnuFiskalizaciju(15, 3, SubseqDelivTypeSType.NOINTERNET);
            // The receipt ID is stored as a long (15L), and the other two arguments are kept
            // unchanged.
            Assert.Equal(new object[] { 15L, 3, SubseqDelivTypeSType.NOINTERNET }, new object[] { naknadni.Id_Racuna, naknadni.FkSt726, naknadni.RazlogNaknadneFiskalizacije });
            // The document factory doesn't support regular fiscalisation and throws.
            Assert.Throws<NotSupportedException>(() => cg[0].FormirajRacunZaFiskalizaciju(15, 3, new DodatniPodaciFiskalizacije()));

            var srbija = new DokumentZaFiskalizacijuSrbijaFactory();
            var dodatno = new DodatniPodaciFiskalizacije();
            // The Serbian factory keeps the given extra-data object by reference.
            Assert.Same(dodatno, ((DokumentZaFiskalizacijuSrbija)srbija.FormirajRacunZaFiskalizaciju(16, 4, dodatno)).Dodatno);
            Assert.Throws<NotSupportedException>(() => srbija.VratiFiskalizovaniObjekatSaPU("", PrikazGreskeNedostupnostiServisa.Prikazi));

            // The service answers the posted receipt JSON with an object whose verifyUrl is the
            // link read below.
            string url = (string)JObject.Parse(ShelfLabelsTests.Post(srv.HttpUrl + "/fiskal/racuni",
                "{\"pib\":\"101234567\",\"prodavac\":\"Primer d.o.o.\",\"brojRacuna\":\"AB12CD34-EF56-100\",\"vreme\":\"2026-03-05T10:15:30\","
                + "\"stavke\":[{\"naziv\":\"Hleb & mleko\",\"kolicina\":2,\"cena\":85.5},{\"naziv\":\"Kafa\",\"kolicina\":1,\"cena\":1299.99}]}"))["verifyUrl"];
            var racun = (FiskalizovaniRacun)cg[2].VratiFiskalizovaniObjekatSaPU(url, PrikazGreskeNedostupnostiServisa.Prikazi);
            // The total 1470.99 is 2 × 85.5 + 1 × 1299.99, that is 171 + 1299.99.
            Assert.Equal(new object[] { "101234567", "Primer d.o.o.", "AB12CD34-EF56-100", new DateTime(2026, 3, 5, 10, 15, 30), 1470.99m },
                new object[] { racun.Pib, racun.Prodavac, racun.BrojRacuna, racun.Vreme, racun.Ukupno });
            // Each item's Iznos is Kolicina × Cena. The invariant culture keeps "." as the decimal
            // separator, and the ampersand in a name survives the round trip.
            Assert.Equal(new[] { "Hleb & mleko|2|85.5|171", "Kafa|1|1299.99|1299.99" },
                racun.Stavke.Select(s => s.Naziv + "|" + s.Kolicina.ToString("0.##") + "|" + s.Cena.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "|" + s.Iznos.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void AnUnknownReceiptIsNullAndAnUnreachableSiteShowsAnErrorWhenAsked()
        {
            var f = new FakturaZaFiskalizacijuFactory();
            // A link the service doesn't know yields null instead of throwing.
            Assert.Null(f.VratiFiskalizovaniObjekatSaPU(srv.HttpUrl + "/fiskal/v?vl=nepoznat", PrikazGreskeNedostupnostiServisa.Prikazi));

            string nedostupan = ShelfLabelsTests.Nedostupna() + "/fiskal/v?vl=1";
            // Counts existing messages with text 9801 first, because the shared list may already
            // hold some from other tests.
            int pre = PorukaDlg.Poruke.Count(p => p.Contains(Class1.EpH_GetTekstPoruke(9801)));
            Assert.Null(f.VratiFiskalizovaniObjekatSaPU(nedostupan, PrikazGreskeNedostupnostiServisa.NePrikazuj));
            // With NePrikazuj the unreachable site gives null and adds no message. Prikazi gives
            // null and adds exactly one.
            Assert.Equal(pre, PorukaDlg.Poruke.Count(p => p.Contains(Class1.EpH_GetTekstPoruke(9801))));
            Assert.Null(f.VratiFiskalizovaniObjekatSaPU(nedostupan, PrikazGreskeNedostupnostiServisa.Prikazi));
            Assert.Equal(pre + 1, PorukaDlg.Poruke.Count(p => p.Contains(Class1.EpH_GetTekstPoruke(9801))));
        }

        private class Slog
        {
            /// <summary>
            /// The pattern IZN{i} has i replaced by 1 to 3, giving three numeric fields, each 8
            /// wide with 2 decimals.
            /// </summary>
            [ExportAsNumericArray("IZN{i}", "i", 3, 8, 2)]
            public decimal[] Iznosi { get; set; }
        }

        [Fact]
        public void NumericArrayAttributeGivesTheColumnsAndWritesTheValues()
        {
            var atribut = (ExportToDBFAttributeBase)typeof(Slog).GetProperty("Iznosi").GetCustomAttributes(typeof(ExportToDBFAttributeBase), false).Single();
            IWriter w = atribut.GetWriter();
            Assert.Equal(new[] { "IZN1 N 8 2", "IZN2 N 8 2", "IZN3 N 8 2" },
                w.GetFields(new Dictionary<string, int>()).Select(k => k.Name + " " + k.Type + " " + k.Size + " " + k.DecimalCount));

            var zapis = new MemoryStream();
            // Each record takes exactly three 8-character fields, 24 bytes. Values are
            // right-aligned and rounded to 2 decimals (-1234.567 gives -1234.57), and missing
            // elements become blanks. A value too wide for 8 characters is written as asterisks.
            w.Write(new Slog { Iznosi = new[] { 1.5m, -1234.567m } }.Iznosi, zapis);
            w.Write(new[] { 123456789m }, zapis);
            Assert.Equal("    1.50-1234.57        " + "********                ", Encoding.ASCII.GetString(zapis.ToArray()));
        }
    }
}
