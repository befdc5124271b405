/*
 * Fallback IPricerManager that talks to no label system: Initialize and DisplayMessageStatus do
 * nothing, SendData reports code 2 with empty texts, and the status check returns a fixed message
 * with code 99.
 */
namespace BibliotekaKlasa.TelsaTo
{
    public class NonPricerManager : IPricerManager
    {
        public void Initialize(EpElektronskeEtiketeElement KojiElement, int Fk_OrgJed)
        {
        }

        public PricerManagerReceived SendData(TelsaToRequest PricerRequest)
        {
            return new PricerManagerReceived(string.Empty, string.Empty, 2);
        }

        public PricerManagerReceived ProveraStatusaPoRequestu(string PricerRequestId)
        {
            return new PricerManagerReceived("Metod nije predviđen za ovaj model automatskog upravljana etiketama", PricerRequestId, 99);
        }

        public int ModelElektronskihEtiketa { get { return 0; } }


        public void DisplayMessageStatus(PricerManagerReceived received)
        {   
        }
    }
}
