/*
 * Sends price data through a cached TelsaToCommunicator and reports each result as a
 * PricerManagerReceived code. Initialize keeps the communicator across calls and rebuilds it only
 * when the org unit changes; SendData and the status check both need it to exist. Code 2 marks a
 * failed send and is the only code DisplayMessageStatus shows.
 */
using System.Collections.Generic;

namespace BibliotekaKlasa.TelsaTo
{
    public class TelsaToManager : IPricerManager
    {
        private TelsaToCommunicator Pricer = null;

        public void Initialize(EpElektronskeEtiketeElement KojiElement, int Fk_OrgJed)
        {
            if (Pricer == null)
            {
                Pricer = new TelsaToCommunicator(KojiElement.zBaseURL, KojiElement.zUserName, KojiElement.zPassword, KojiElement.zTimeout, Fk_OrgJed);
            }
            else
            {
                // A changed URL or changed credentials with the same Fk_OrgJed keep the old
                // communicator.
                if (Pricer.Fk_OrgJed != Fk_OrgJed)
                {
                    Pricer = new TelsaToCommunicator(KojiElement.zBaseURL, KojiElement.zUserName, KojiElement.zPassword, KojiElement.zTimeout, Fk_OrgJed);
                }
            }
        }

        public PricerManagerReceived SendData(TelsaToRequest PricerRequest)
        {
            List<TelsaToCommunicator.item> ListaItema;
            ListaItema = Pricer.GetListaItemaFromTabela(PricerRequest.Podaci, "", "");

            string txtError = string.Empty;
            string txtRequestID = string.Empty;

            bool flag = Pricer.SlanjePodataka(
                ListaItema,
                ref txtError,
                ref txtRequestID
                );


            if (!flag)
            {
                return new PricerManagerReceived(txtError, txtRequestID, 2);
            }
            return new PricerManagerReceived(string.Empty, txtRequestID, 99);
        }

        public PricerManagerReceived ProveraStatusaPoRequestu(string PricerRequestId)
        {
            string txtError = string.Empty;

            // The returned status text goes into the request-id slot, and the outcome code is
            // always 99.
            string status =
            Pricer.ProveraStatusaPoRequestu(PricerRequestId, ref txtError);

            return new PricerManagerReceived(txtError, status, 99);

        }

        public int ModelElektronskihEtiketa { get { return 1; } }

        public void DisplayMessageStatus(PricerManagerReceived received)
        {
            if (received.KrajnjiRezultat == 2)
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(received.Error);
        }
    }
}
