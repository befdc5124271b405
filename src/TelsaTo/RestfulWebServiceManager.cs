/*
 * Builds a new Hanshow PriSmart or Solum REST client from an API configuration on every call, with
 * nothing cached between calls.
 */
namespace BibliotekaKlasa.TelsaTo
{
    public class RestfulWebServiceManager
    {
        public IHanshowPriSmartRequest CreatePriSmart(IApiConfiguration apiConfiguration)
        {
            return new HanshowPriSmartRequestRestClient(apiConfiguration);
        }
        public ISolumRequest Create(IApiConfiguration apiConfiguration)
        {
            return new SolumRequestRestClient(apiConfiguration);
        }
    }
}
