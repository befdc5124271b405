using System.Net;

namespace BibliotekaKlasa.TelsaTo
{
    public interface ISolumRequest
    {
        SolumResult Request(RequestParametersArticles parametri);
    }

    /// <summary>
    /// JSON tela zahteva sa artiklima za Solum ({ "dataList": [...] }).
    /// </summary>
    public class RequestParametersArticles
    {
        public RequestParametersArticles(string json)
        {
            Json = json;
        }
        public string Json { get; private set; }
    }

    /// <summary>
    /// HTTP status odgovora (0 kada servis nije odgovorio) i poruka servisa ili greške.
    /// </summary>
    public class SolumResult
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Šalje artikle Solum serveru etiketa na PrimaryUrl; poruka se čita iz polja responseMessage.
    /// </summary>
    public class SolumRequestRestClient : ISolumRequest
    {
        private readonly IApiConfiguration konfiguracija;

        public SolumRequestRestClient(IApiConfiguration apiConfiguration)
        {
            konfiguracija = apiConfiguration;
        }

        public SolumResult Request(RequestParametersArticles parametri)
        {
            RestSharp.IRestResponse response = EtiketeRest.PosaljiJson(konfiguracija, parametri.Json);
            return new SolumResult { StatusCode = response.StatusCode, Description = EtiketeRest.Poruka(response, "responseMessage") };
        }
    }
}
