using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;

namespace BibliotekaKlasa.TelsaTo
{
    /// <summary>
    /// Komunikacija sa TelsaTo serverom etiketa (model 1): artikli iz tabele idu na {url}/items za
    /// organizacionu jedinicu, server vraća id zahteva, a status zahteva se čita sa {url}/requests/{id}.
    /// </summary>
    public class TelsaToCommunicator
    {
        /// <summary>
        /// Artikal kako ga prima TelsaTo server.
        /// </summary>
        public class item
        {
            public string itemId { get; set; }
            public string itemName { get; set; }
            public string barcode { get; set; }
            public decimal price { get; set; }
            public decimal salePrice { get; set; }
        }

        private readonly string baseUrl;
        private readonly string userName;
        private readonly string password;
        private readonly int timeout;

        public int Fk_OrgJed { get; private set; }

        public TelsaToCommunicator(string zBaseURL, string zUserName, string zPassword, int zTimeout, int Fk_OrgJed)
        {
            baseUrl = zBaseURL;
            userName = zUserName;
            password = zPassword;
            timeout = zTimeout;
            this.Fk_OrgJed = Fk_OrgJed;
        }

        /// <summary>
        /// Artikli iz redova tabele izabranih filterom i poređanih po xSort (prazno: svi, redom tabele).
        /// Cena i Cena_Akcija kojih nema ili su prazne daju 0.
        /// </summary>
        public List<item> GetListaItemaFromTabela(DataTable xTabela, string xFilter, string xSort)
        {
            List<item> lista = new List<item>();
            if (xTabela == null) return lista;
            foreach (DataRow r in xTabela.Select(xFilter, xSort))
            {
                lista.Add(new item
                {
                    itemId = r["Sifra"].ToString(),
                    itemName = r["Naziv"].ToString(),
                    barcode = r["Barkod"].ToString(),
                    price = r.Table.Columns.Contains("Cena") ? AspExt.AspToDecimal(r["Cena"]) : 0,
                    salePrice = r.Table.Columns.Contains("Cena_Akcija") ? AspExt.AspToDecimal(r["Cena_Akcija"]) : 0
                });
            }
            return lista;
        }

        /// <summary>
        /// Šalje artikle; true i id zahteva kada ih server primi, inače false i tekst greške.
        /// </summary>
        public bool SlanjePodataka(List<item> ListaItema, ref string txtError, ref string txtRequestID)
        {
            RestRequest request = new RestRequest("items", Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { store = Fk_OrgJed, items = ListaItema }), ParameterType.RequestBody);
            IRestResponse response = Klijent().Execute(request);
            JObject odgovor = Odgovor(response, ref txtError);
            if (odgovor == null) return false;
            txtRequestID = (string)odgovor["requestId"];
            return true;
        }

        /// <summary>
        /// Status zahteva kako ga javlja server; prazan tekst i greška kada zahtev nije poznat ili server ne odgovara.
        /// </summary>
        public string ProveraStatusaPoRequestu(string PricerRequestId, ref string txtError)
        {
            RestRequest request = new RestRequest("requests/{id}", Method.GET);
            request.AddUrlSegment("id", PricerRequestId);
            JObject odgovor = Odgovor(Klijent().Execute(request), ref txtError);
            return odgovor == null ? string.Empty : (string)odgovor["status"];
        }

        private RestClient Klijent()
        {
            RestClient client = new RestClient(baseUrl.TrimEnd('/') + "/");
            client.Timeout = timeout;
            client.Authenticator = new HttpBasicAuthenticator(userName ?? "", password ?? "");
            return client;
        }

        /// <summary>
        /// JSON odgovor za status 2xx; inače null i poruka servisa ili greške prenosa u txtError.
        /// </summary>
        private static JObject Odgovor(IRestResponse response, ref string txtError)
        {
            int status = (int)response.StatusCode;
            if (status >= 200 && status < 300)
                return JObject.Parse(response.Content);
            txtError = EtiketeRest.Poruka(response, "message");
            return null;
        }
    }
}
