namespace BibliotekaKlasa.TelsaTo
{
    public interface IHanshowPriSmartRequest
    {
        HanshowPriSmartResult Request(RequestParametersHanshowPriSmart parametri);
    }

    /// <summary>
    /// JSON tela zahteva sa artiklima za Hanshow PriSmart.
    /// </summary>
    public class RequestParametersHanshowPriSmart
    {
        public RequestParametersHanshowPriSmart(string json)
        {
            Json = json;
        }
        public string Json { get; private set; }
    }

    /// <summary>
    /// Ishod poziva PriSmart servisa: Success za 2xx, Greska za odgovor sa greškom, NijeDostupan kada
    /// servis nije odgovorio.
    /// </summary>
    public enum HttpHanshowPriSmartStatusCode
    {
        NijeDostupan = 0,
        Success = 200,
        Greska = 400
    }

    public class HanshowPriSmartResult
    {
        public HttpHanshowPriSmartStatusCode StatusCode { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Šalje artikle Hanshow PriSmart serveru na PrimaryUrl; poruka se čita iz polja message.
    /// </summary>
    public class HanshowPriSmartRequestRestClient : IHanshowPriSmartRequest
    {
        private readonly IApiConfiguration konfiguracija;

        public HanshowPriSmartRequestRestClient(IApiConfiguration apiConfiguration)
        {
            konfiguracija = apiConfiguration;
        }

        public HanshowPriSmartResult Request(RequestParametersHanshowPriSmart parametri)
        {
            RestSharp.IRestResponse response = EtiketeRest.PosaljiJson(konfiguracija, parametri.Json);
            int status = (int)response.StatusCode;
            HanshowPriSmartResult result = new HanshowPriSmartResult { Description = EtiketeRest.Poruka(response, "message") };
            if (status >= 200 && status < 300)
                result.StatusCode = HttpHanshowPriSmartStatusCode.Success;
            else
                result.StatusCode = status == 0 ? HttpHanshowPriSmartStatusCode.NijeDostupan : HttpHanshowPriSmartStatusCode.Greska;
            return result;
        }
    }
}
