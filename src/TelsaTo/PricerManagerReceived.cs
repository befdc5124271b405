/*
 * Immutable outcome returned by the IPricerManager methods: an error or description text, a
 * request id and an integer outcome code such as 2 or 99.
 */
namespace BibliotekaKlasa.TelsaTo
{
    public class PricerManagerReceived
    {
        public PricerManagerReceived(string error, string pricerRequestId, int krajnjiRezultat)
        {
            this.Error = error;
            PricerRequestId = pricerRequestId;
            KrajnjiRezultat = krajnjiRezultat;
        }
        public string Error { get; private set; }
        public string PricerRequestId { get; private set; }
        public int KrajnjiRezultat { get; private set; }
    }
}
