using System.Data;

namespace BibliotekaKlasa.TelsaTo
{
    /// <summary>
    /// Upravljanje elektronskim etiketama jednog modela (TelsaToManagerFactory.Create): podešavanje
    /// prema elementu konfiguracije, slanje artikala, provera statusa zahteva i prikaz rezultata.
    /// </summary>
    public interface IPricerManager
    {
        void Initialize(EpElektronskeEtiketeElement KojiElement, int Fk_OrgJed);
        PricerManagerReceived SendData(TelsaToRequest PricerRequest);
        PricerManagerReceived ProveraStatusaPoRequestu(string PricerRequestId);
        int ModelElektronskihEtiketa { get; }
        void DisplayMessageStatus(PricerManagerReceived received);
    }

    /// <summary>
    /// Element konfiguracije elektronskih etiketa: model, adresa servisa, korisnik, lozinka i timeout
    /// (ms); DodatniPodatak1 je šifra prodavnice, DodatniPodatak2 profil (Solum) ili slanje u paketima (Hanshow).
    /// </summary>
    public class EpElektronskeEtiketeElement : EpH_CustomPodatak
    {
        public int Model { get; set; }
        public string zBaseURL { get; set; }
        public string zUserName { get; set; }
        public string zPassword { get; set; }
        public int zTimeout { get; set; }
    }

    /// <summary>
    /// Zahtev za slanje: tabela artikala (Sifra, Barkod, Fk_Artikal, Naziv, cene, datumi, dodatni podaci)
    /// i ModelId koji bira identifikator artikla (1 Sifra, 2 Barkod, ostalo Fk_Artikal).
    /// </summary>
    public class TelsaToRequest
    {
        public DataTable Podaci { get; set; }
        public int ModelId { get; set; }
    }
}
