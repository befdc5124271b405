/*
 * Tests the shelf-label managers that TelsaToManagerFactory builds for models 1, 2 and 3. Each
 * manager posts to HTTP endpoints of the helper server process, and the tests read back what was
 * posted through that server's query endpoints. Menadzer creates a manager and calls Initialize
 * with the URL, credentials, store code and extra setting, all before SendData. SendData returns a
 * PricerManagerReceived whose KrajnjiRezultat is 99 in the passing cases and 2 on failure.
 * DisplayMessageStatus turns that result into a message in PorukaDlg.Poruke, which the tests
 * inspect.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Albeno.Windows.Controls.HubieDialogs;
using BibliotekaKlasa.TelsaTo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class ShelfLabelsTests
    {
        private readonly ServersFixture srv;
        public ShelfLabelsTests(ServersFixture srv) { this.srv = srv; }

        /// <summary>
        /// UTF-8 is set so that non-ASCII text in responses decodes correctly.
        /// </summary>
        internal static string Get(string url) { using (var wc = new WebClient { Encoding = Encoding.UTF8 }) return wc.DownloadString(url); }

        internal static string Post(string url, string json)
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return wc.UploadString(url, json);
            }
        }

        /// <summary>An address on this machine where nothing listens.</summary>
        internal static string Nedostupna()
        {
            // Port 0 lets the system pick a free port. It is released at once, so the returned
            // address refuses connections.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>Articles as the host hands them over: 1234.50, promo 999.99 (March), factor 2.</summary>
        private static DataTable Artikli(int broj)
        {
            // Columns come in three typed groups (strings, decimals, then DateTime), and the
            // values in Rows.Add follow the same order. Row i gets Sifra "S"+i and Barkod
            // "86000"+i, so row 1 is S1 with 860001. DodatniPodatakSTRING1 to 3 are "RSD", "99.9"
            // and "dopuna", and null becomes DBNull.
            var t = new DataTable();
            foreach (var k in "Sifra Barkod Fk_Artikal Naziv JME Stat_JME DodatniPodatakSTRING1 DodatniPodatakSTRING2 DodatniPodatakSTRING3".Split(' ')) t.Columns.Add(k);
            foreach (var k in "Cena Cena_Akcija Cena_Precrtana Cena_Akcija_Loyalty DodatniPodatakNUMERIC1 DodatniPodatakNUMERIC2 DodatniPodatakNUMERIC3".Split(' ')) t.Columns.Add(k, typeof(decimal));
            foreach (var k in "DatumPAC DatumOD_Akcija DatumDO_Akcija DatumOD_Akcija_Loyalty DatumDO_Akcija_Loyalty DodatniPodatakDATETIME1 DodatniPodatakDATETIME2".Split(' ')) t.Columns.Add(k, typeof(DateTime));
            for (int i = 1; i <= broj; i++)
                t.Rows.Add("S" + i, "86000" + i, i, "Artikal " + i, "kg", "kom", "RSD", "99.9", "dopuna",
                    1234.5m, 999.99m, null, null, 2m, null, null,
                    new DateTime(2026, 3, 1), new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));
            return t;
        }

        /// <summary>
        /// Model 1 takes the store from orgJed, not from DodatniPodatak1, so those tests pass their
        /// own orgJed and read items back with that number.
        /// </summary>
        private IPricerManager Menadzer(int model, string url, string prodavnica, string dodatno = "", int orgJed = 7)
        {
            IPricerManager m = TelsaToManagerFactory.Create(model);
            m.Initialize(new EpElektronskeEtiketeElement { Model = model, zBaseURL = url, zUserName = "etikete", zPassword = "x", zTimeout = 60000, DodatniPodatak1 = prodavnica, DodatniPodatak2 = dodatno }, orgJed);
            return m;
        }

        [Fact]
        public void TelsaToSendsTheItemsAndReportsTheRequestStatus()
        {
            IPricerManager m = Menadzer(1, srv.HttpUrl + "/telsato", "", orgJed: 71);
            DataTable t = Artikli(2);
            // A missing Cena is sent as price 0 rather than omitted.
            t.Rows[1]["Cena"] = DBNull.Value;
            PricerManagerReceived poslato = m.SendData(new TelsaToRequest { Podaci = t, ModelId = 1 });

            Assert.Equal(99, poslato.KrajnjiRezultat);
            JArray items = JArray.Parse(Get(srv.HttpUrl + "/telsato/items?store=71"));
            Assert.Equal(new[] { "S1", "S2" }, items.Select(i => (string)i["itemId"]));
            Assert.Equal(new[] { 1234.5m, 0m }, items.Select(i => (decimal)i["price"]));
            // Asking for the status of the returned request id gives "FINISHED" in the reply's
            // PricerRequestId. An unknown id gives an empty id and an error text.
            Assert.Equal("FINISHED", m.ProveraStatusaPoRequestu(poslato.PricerRequestId).PricerRequestId);

            PricerManagerReceived nepoznat = m.ProveraStatusaPoRequestu("nepoznat");
            Assert.Equal("", nepoznat.PricerRequestId);
            Assert.Contains("ne postoji", nepoznat.Error);
        }

        [Fact]
        public void SolumMapsTheArticlesByEachOfTheThreeProfiles()
        {
            // Each profile value goes both into the store code (SOL0, SOL1, SOL2) and into the
            // extra setting that selects the field mapping. Row 2 loses its prices and factor, so
            // the empty-price path is covered.
            foreach (string profil in new[] { "0", "1", "2" })
            {
                DataTable t = Artikli(2);
                foreach (var k in new[] { "Cena", "Cena_Akcija", "DodatniPodatakNUMERIC1" }) t.Rows[1][k] = DBNull.Value;
                IPricerManager m = Menadzer(2, srv.HttpUrl + "/solum/articles", "SOL" + profil, profil);
                PricerManagerReceived r = m.SendData(new TelsaToRequest { Podaci = t, ModelId = 2 });
                Assert.Equal(99, r.KrajnjiRezultat);
                m.DisplayMessageStatus(r);
                Assert.Contains("INFO: Primljeno 2 artikala (SOL" + profil + ").", PorukaDlg.Poruke);
            }
            Func<string, int, JToken> data = (store, i) => JArray.Parse(Get(srv.HttpUrl + "/solum/articles?store=" + store))[i];

            // Profile 0 formats numbers with dot thousands and comma decimals. ETC_3 is 1234.50
            // times the factor 2 from DodatniPodatakNUMERIC1, which gives 2.469,00. ETC_9 formats
            // DodatniPodatakSTRING2 "99.9" as 99,90. The article id is Barkod.
            JToken d = data("SOL0", 0)["data"];
            Assert.Equal("860001", (string)data("SOL0", 0)["id"]);
            Assert.Equal(new[] { "1.234,50", "999,99", "01.03.2026", "01.03. - 31.03.2026", "2.469,00", "Najniža cena 99,90" },
                new[] { "LIST_PRICE", "SALE_PRICE", "ETC_0", "ETC_1", "ETC_3", "ETC_9" }.Select(k => (string)d[k]));
            // With Cena null, LIST_PRICE is written as 0,00, but a null sale price becomes an
            // empty string.
            JToken bezCena = data("SOL0", 1)["data"];
            Assert.Equal("0,00", (string)bezCena["LIST_PRICE"]);
            Assert.Equal("", (string)bezCena["SALE_PRICE"]);

            // Profile 1 uses Sifra as ARTICLE_ID, writes prices with a dot and two decimals, and
            // puts the factor 2 in ETC_0 and CATEGORY1.
            d = data("SOL1", 0)["data"];
            Assert.Equal(new[] { "S1", "1234.50", "999.99", "2", "2" }, new[] { "ARTICLE_ID", "LIST_PRICE", "SALE_PRICE", "ETC_0", "CATEGORY1" }.Select(k => (string)d[k]));

            // Profile 2 builds label texts. The sale price 999.99 is 81.0% of 1234.50, which gives
            // "-19%". The unit kg comes from JME and kom from Stat_JME, and the currency comes
            // from DodatniPodatakSTRING1.
            d = data("SOL2", 0)["data"];
            Assert.Equal(new[] { "PROMO", "Redovna cena: 1.234,50 RSD/kg", "-19%", "2.469,00 RSD/kom", "Najniža cena: 99,90 RSD/kg" },
                new[] { "CATEGORY2", "ETC_6", "ETC_7", "CATEGORY3", "ETC_9" }.Select(k => (string)d[k]));
        }

        [Fact]
        public void HanshowSendsWholeOrInBatches()
        {
            DataTable t = Artikli(2);
            // Without a Cena_Akcija column, sending still succeeds and price2 comes back null.
            // customerStoreCode carries the user name "etikete".
            t.Columns.Remove("Cena_Akcija");
            IPricerManager m = Menadzer(3, srv.HttpUrl + "/hanshow", "H1");
            PricerManagerReceived r = m.SendData(new TelsaToRequest { Podaci = t, ModelId = 1 });
            Assert.Equal(99, r.KrajnjiRezultat);
            JArray items = JArray.Parse(Get(srv.HttpUrl + "/hanshow/items?store=H1"));
            Assert.Equal(new[] { "S1", "S2" }, items.Select(i => (string)i["sku"]));
            Assert.Equal(1234.5m, (decimal)items[0]["price1"]);
            Assert.Null(items[0]["price2"]);
            Assert.Equal("etikete", (string)items[0]["customerStoreCode"]);

            // The extra setting "1" turns on batch sending. 10001 articles go out as batches of
            // 10000 and 1, each with its own batchNo.
            m = Menadzer(3, srv.HttpUrl + "/hanshow", "H2", "1");
            r = m.SendData(new TelsaToRequest { Podaci = Artikli(10001), ModelId = 2 });
            m.DisplayMessageStatus(r);
            Assert.Contains("INFO: Uspešno poslato 10001 artikala u 2 paketa.", PorukaDlg.Poruke);
            JArray paketi = JArray.Parse(Get(srv.HttpUrl + "/hanshow/batches?store=H2"));
            Assert.Equal(new[] { 10000, 1 }, paketi.Select(p => (int)p["count"]));
            Assert.NotEqual((string)paketi[0]["batchNo"], (string)paketi[1]["batchNo"]);
        }

        [Fact]
        public void AnUnreachableOrRefusingServerIsReportedAsAnError()
        {
            // An unreachable address gives result 2, and DisplayMessageStatus records the error
            // text with a "GRESKA: " prefix.
            IPricerManager solum = Menadzer(2, Nedostupna(), "X");
            PricerManagerReceived r = solum.SendData(new TelsaToRequest { Podaci = Artikli(1), ModelId = 1 });
            Assert.Equal(2, r.KrajnjiRezultat);
            solum.DisplayMessageStatus(r);
            Assert.Contains("GRESKA: " + r.Error, PorukaDlg.Poruke);

            r = Menadzer(1, Nedostupna(), "", orgJed: 72).SendData(new TelsaToRequest { Podaci = Artikli(1), ModelId = 1 });
            Assert.Equal(2, r.KrajnjiRezultat);
            Assert.NotEmpty(r.Error);

            // An empty article table gives result 2, with "Nema artikals" in the error.
            r = Menadzer(3, srv.HttpUrl + "/hanshow", "H3").SendData(new TelsaToRequest { Podaci = Artikli(0), ModelId = 1 });
            Assert.Equal(2, r.KrajnjiRezultat);
            Assert.Contains("Nema artikala", r.Error);
        }

        [Fact]
        public void ModelZeroOrAnUnknownModelSendsNothing()
        {
            foreach (int model in new[] { 0, 9 })
            {
                // Model 0 and the unknown model 9 both report ModelElektronskihEtiketa 0, and
                // SendData returns 2.
                IPricerManager m = Menadzer(model, Nedostupna(), "X");
                Assert.Equal(0, m.ModelElektronskihEtiketa);
                Assert.Equal(2, m.SendData(new TelsaToRequest { Podaci = Artikli(1) }).KrajnjiRezultat);
            }
        }
    }
}
