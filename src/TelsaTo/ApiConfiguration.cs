using RestSharp;
using RestSharp.Authenticators;

namespace BibliotekaKlasa.TelsaTo
{
    /// <summary>
    /// Podešavanja REST servisa etiketa: adresa, model, korisnik, lozinka i timeout (ms).
    /// </summary>
    public interface IApiConfiguration
    {
        string PrimaryUrl { get; set; }
        int ServiceModelTag { get; set; }
        string ServiceUserName { get; set; }
        string ServicePassword { get; set; }
        int ServiceTimeout { get; set; }
    }

    public class ApiConfiguration : IApiConfiguration
    {
        public string PrimaryUrl { get; set; }
        public int ServiceModelTag { get; set; }
        public string ServiceUserName { get; set; }
        public string ServicePassword { get; set; }
        public int ServiceTimeout { get; set; }
    }

    /// <summary>
    /// Zajednički poziv REST klijenata etiketa.
    /// </summary>
    internal static class EtiketeRest
    {
        /// <summary>
        /// Šalje JSON metodom POST na PrimaryUrl (osnovna autentifikacija kada je korisnik zadat).
        /// </summary>
        public static IRestResponse PosaljiJson(IApiConfiguration konfiguracija, string json)
        {
            RestClient client = new RestClient(konfiguracija.PrimaryUrl);
            client.Timeout = konfiguracija.ServiceTimeout;
            if (!string.IsNullOrEmpty(konfiguracija.ServiceUserName))
                client.Authenticator = new HttpBasicAuthenticator(konfiguracija.ServiceUserName, konfiguracija.ServicePassword ?? "");
            RestRequest request = new RestRequest("", Method.POST);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            return client.Execute(request);
        }

        /// <summary>
        /// Tekst polja iz JSON odgovora; kada odgovora nema (servis nedostupan) poruka greške prenosa.
        /// </summary>
        public static string Poruka(IRestResponse response, string polje)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
                return response.ErrorMessage;
            try
            {
                Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(response.Content);
                return (string)o[polje] ?? response.Content;
            }
            catch
            {
                return response.Content;
            }
        }
    }
}
