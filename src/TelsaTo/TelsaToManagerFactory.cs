/*
 * Chooses the IPricerManager by model number: 1 gives TelsaTo, 2 Solum and 3 Hanshow PriSmart, and
 * any other value, including 0, gives the no-op NonPricerManager.
 */
namespace BibliotekaKlasa.TelsaTo
{
    public class TelsaToManagerFactory
    {
        public static IPricerManager Create(int model)
        {
            if (model == 1)
                return new TelsaToManager();
            else if (model == 2)
                return new SolumPricerManager();
            else if (model == 3)
                return new HanshowPrismartPricerManager();
            return new NonPricerManager();
        }
    }
}
