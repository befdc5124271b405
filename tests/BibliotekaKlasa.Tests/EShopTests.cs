/*
 * Tests ECommerceHelper against the shop endpoint that the fixture serves under /eshop. It covers
 * confirming a suborder ready for delivery in both request forms and recalculating the delivery
 * cost. Each call builds a fresh helper, and results come back as response objects carrying a
 * status code and message instead of exceptions. The server keeps its state between calls, so a
 * suborder confirmed once stays confirmed for later requests.
 */
using System.Collections.Generic;
using System.Net;
using BibliotekaKlasa.ECommerce;
using Newtonsoft.Json.Linq;
using Xunit;
using A2 = BibliotekaKlasa.ECommerce.ECommerceHelper.ConfirmSuborderForDeliveryV2.Artikal;
using AR = BibliotekaKlasa.ECommerce.ECommerceHelper.RecalculateDeliveryCostRequest.Artikal;

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class EShopTests
    {
        private readonly ServersFixture srv;
        public EShopTests(ServersFixture srv) { this.srv = srv; }

        /// <summary>
        /// Builds a new helper on every call; passing an empty lozinka is how the Unauthorized case
        /// is reached.
        /// </summary>
        private ECommerceHelper Prodavnica(string lozinka = "tajna") { return new ECommerceHelper(srv.HttpUrl + "/eshop", 30000, "b2b", lozinka); }

        [Fact]
        public void ConfirmSuborderIsAcceptedOnceThenRefused()
        {
            var potvrda = new ECommerceHelper.ConfirmSuborderForDelivery { shop_id = 3, suborder_id = 501, products = new List<int> { 11, 12 }, total_packages = "2", total = "1500.00", document_number = "MP-1" };
            // The first confirmation succeeds, and the server's message counts the products and
            // packages.
            ECommerceHelper.Response r = Prodavnica().ConfirmSuborderReadyForDelivery(potvrda);
            Assert.True(r.IsOK);
            Assert.Equal("Podnarudžbina 501 potvrđena: 2 proizvoda, paketa 2.", r.responseData.messages[0].message);
            // Reads the server's record of confirmations, keyed "shop/suborder", through
            // ShelfLabelsTests.Get.
            Assert.Equal(new[] { 11, 12 }, JObject.Parse(ShelfLabelsTests.Get(srv.HttpUrl + "/eshop/potvrde"))["3/501"]["products"].ToObject<int[]>());

            // Confirming the same shop and suborder again gives 409 Conflict, with the server's
            // text in exceptionMessage and IsOK false.
            r = Prodavnica().ConfirmSuborderReadyForDelivery(potvrda);
            Assert.False(r.IsOK);
            Assert.Equal(HttpStatusCode.Conflict, r.httpStatusCode);
            Assert.Equal("Podnarudžbina 3/501 je već potvrđena.", r.exceptionMessage);

            r = Prodavnica("").ConfirmSuborderReadyForDelivery(potvrda);
            Assert.Equal(HttpStatusCode.Unauthorized, r.httpStatusCode);
            Assert.Equal("Neispravni pristupni podaci.", r.exceptionMessage);
        }

        [Fact]
        public void ConfirmSuborderV2AnswersOkOrRefuses()
        {
            // The V2 form identifies the warehouse and suborder with numeric ids, uses a decimal
            // Total and lists the articles with quantities.
            var potvrda = new ECommerceHelper.ConfirmSuborderForDeliveryV2 { NopWarehouseId = 4, NopSuborderId = 601, UkupnoPaketa = 1, Total = 800m, DocumentNumber = "MP-2", Artikli = new List<A2> { new A2 { GalromexSifra = "G1", Kolicina = 2 } } };
            ECommerceHelper.Response r = Prodavnica().ConfirmSuborderReadyForDeliveryV2(potvrda);
            Assert.True(r.IsOK);
            Assert.Null(r.exceptionMessage);

            potvrda.NopSuborderId = 602;
            // A null article list gives 400 BadRequest with the server's message.
            potvrda.Artikli = null;
            r = Prodavnica().ConfirmSuborderReadyForDeliveryV2(potvrda);
            Assert.Equal(HttpStatusCode.BadRequest, r.httpStatusCode);
            Assert.Equal("Podnarudžbina i artikli moraju biti zadati.", r.exceptionMessage);
        }

        [Fact]
        public void DeliveryCostIsRecalculatedUntilTheSuborderIsConfirmed()
        {
            var zahtev = new ECommerceHelper.RecalculateDeliveryCostRequest { NopWarehouseId = 5, NopSuborderId = 701, Total = 1000m, Artikli = new List<AR> { new AR { GalromexSifra = "G1", Kolicina = 2 }, new AR { GalromexSifra = "G2", Kolicina = 3 } } };
            // While suborder 5/701 is unconfirmed, the server answers with the suborder id and an
            // OrderArtikal whose Cena is 400.
            ECommerceHelper.RecalculateDeliveryCostResponse r = Prodavnica().RecalculateDeliveryCost(zahtev);
            Assert.True(r.IsOK);
            Assert.Equal(701, r.NopSuborderId);
            Assert.Equal(400m, r.OrderArtikal.Cena);

            // Confirming 5/701 through V2 blocks any later recalculation of it.
            Prodavnica().ConfirmSuborderReadyForDeliveryV2(new ECommerceHelper.ConfirmSuborderForDeliveryV2 { NopWarehouseId = 5, NopSuborderId = 701, Artikli = new List<A2> { new A2 { GalromexSifra = "G1", Kolicina = 2 } } });
            r = Prodavnica().RecalculateDeliveryCost(zahtev);
            Assert.False(r.IsOK);
            // This response type reports StatusCode and ErrorMessage rather than the
            // httpStatusCode and exceptionMessage of Response.
            Assert.Equal(HttpStatusCode.Conflict, r.StatusCode);
            Assert.Contains("već potvrđena", r.ErrorMessage);
        }
    }
}
