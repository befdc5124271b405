using System;
using System.Net;
using Europos.Fiscal.Common.FiscalServiceCG;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Pravi račune za fiskalizaciju jedne vrste i čita fiskalizovan račun sa linka za proveru.
    /// </summary>
    public interface IRacunZaFiskalizacijuFactory
    {
        RacunZaFiskalizaciju FormirajPrazanRacunZaFiskalizaciju();
        RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726);
        RacunZaFiskalizaciju FormirajRacunZaNaknadnuFiskalizaciju(long id_racuna, int FkSt726, SubseqDelivTypeSType razlog);
        RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726, DodatniPodaciFiskalizacije Dodatno);
        object VratiFiskalizovaniObjekatSaPU(string verifyUrl, PrikazGreskeNedostupnostiServisa prikazGreskeNedostupnostiServisa);
    }

    /// <summary>
    /// Da li se korisniku prikazuje greška kada servis poreske uprave nije dostupan.
    /// </summary>
    public enum PrikazGreskeNedostupnostiServisa
    {
        NePrikazuj = 0,
        Prikazi = 1
    }

    /// <summary>
    /// Dodatni podaci fiskalizacije (samo za dokument za fiskalizaciju Srbija).
    /// </summary>
    public class DodatniPodaciFiskalizacije
    {
    }

    /// <summary>
    /// Račun za fiskalizaciju: id računa, vrsta (FkSt726) i, za naknadnu fiskalizaciju, razlog.
    /// </summary>
    public abstract class RacunZaFiskalizaciju
    {
        protected RacunZaFiskalizaciju()
        {
        }

        protected RacunZaFiskalizaciju(long id_racuna, int FkSt726)
        {
            Id_Racuna = id_racuna;
            this.FkSt726 = FkSt726;
        }

        protected RacunZaFiskalizaciju(long id_racuna, int FkSt726, SubseqDelivTypeSType razlog) : this(id_racuna, FkSt726)
        {
            RazlogNaknadneFiskalizacije = razlog;
        }

        public long Id_Racuna { get; private set; }
        public int FkSt726 { get; private set; }
        public SubseqDelivTypeSType? RazlogNaknadneFiskalizacije { get; private set; }

        /// <summary>
        /// Fiskalizovan račun (EpH_RacunQRScraper.FiskalizovaniRacun) sa stranice za proveru; null kada ga
        /// stranica nema ili servis nije dostupan (tada se greška prikazuje ako je tako zadato).
        /// </summary>
        public object VratiFiskalizovaniObjekatSaPU(string verifyUrl, PrikazGreskeNedostupnostiServisa prikazGreskeNedostupnostiServisa)
        {
            try
            {
                return EpH_RacunQRScraper.RacunQRScraper.Procitaj(verifyUrl);
            }
            catch (WebException ex)
            {
                if (prikazGreskeNedostupnostiServisa == PrikazGreskeNedostupnostiServisa.Prikazi)
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(Class1.EpH_GetTekstPoruke(9801) + " " + ex.Message);
                return null;
            }
        }
    }

    public class DokumentZaFiskalizaciju : RacunZaFiskalizaciju
    {
        public DokumentZaFiskalizaciju() { }
        public DokumentZaFiskalizaciju(long id_racuna, int FkSt726) : base(id_racuna, FkSt726) { }
        public DokumentZaFiskalizaciju(long id_racuna, int FkSt726, SubseqDelivTypeSType razlog) : base(id_racuna, FkSt726, razlog) { }
    }

    public class FakturaZaFiskalizaciju : RacunZaFiskalizaciju
    {
        public FakturaZaFiskalizaciju() { }
        public FakturaZaFiskalizaciju(long id_racuna, int FkSt726) : base(id_racuna, FkSt726) { }
        public FakturaZaFiskalizaciju(long id_racuna, int FkSt726, SubseqDelivTypeSType razlog) : base(id_racuna, FkSt726, razlog) { }
    }

    public class POSRacunZaFiskalizaciju : RacunZaFiskalizaciju
    {
        public POSRacunZaFiskalizaciju() { }
        public POSRacunZaFiskalizaciju(long id_racuna, int FkSt726) : base(id_racuna, FkSt726) { }
        public POSRacunZaFiskalizaciju(long id_racuna, int FkSt726, SubseqDelivTypeSType razlog) : base(id_racuna, FkSt726, razlog) { }
    }

    /// <summary>
    /// Dokument za fiskalizaciju u Srbiji: uz id i vrstu nosi dodatne podatke fiskalizacije.
    /// </summary>
    public class DokumentZaFiskalizacijuSrbija : RacunZaFiskalizaciju
    {
        public DokumentZaFiskalizacijuSrbija() { }
        public DokumentZaFiskalizacijuSrbija(long id_racuna, int FkSt726) : base(id_racuna, FkSt726) { }
        public DokumentZaFiskalizacijuSrbija(long id_racuna, int FkSt726, DodatniPodaciFiskalizacije Dodatno) : base(id_racuna, FkSt726)
        {
            this.Dodatno = Dodatno;
        }

        public DodatniPodaciFiskalizacije Dodatno { get; private set; }
    }
}
