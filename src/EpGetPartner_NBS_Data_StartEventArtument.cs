using System;

namespace BibliotekaKlasa
{
    public class EpGetPartner_NBS_Data_StartEventArtument : EventArgs
    {
        /// <summary>
        /// Parametri na osnovu kojih forma kreira XInfo
        /// </summary>
        public object[] XParametriZaPodizanjeInfoForme { get; set; }

        /// <summary>
        /// Varijabla za dozvolu/zabranu Cube aplikacije da dodje na logiku iza dogadjaja. Podatak se nalazi u property-ju EpGetPartner_NBS_Data_StartEventArtument
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// FK_Partner koji ide u formu, bez obzira da li je npdoatk dobar ili ne
        /// </summary>
        public int FK_PARTNER { get; set; }

        /// <summary>
        /// Cancel is copied as given. A positive fk_partner leaves XParametriZaPodizanjeInfoForme
        /// null; zero or less stores the passed array, which may itself be null, so readers must
        /// null-check it.
        /// </summary>
        public EpGetPartner_NBS_Data_StartEventArtument(object[] xParametriZaPodizanjeInfoForme, bool cancel, int fk_partner)
        {
            this.Cancel = cancel;
            this.FK_PARTNER = fk_partner;
            if (fk_partner > 0) //Kada postoji poslovni partner u sistemu polje XParametri moram da resetujem jer nakon toga metoda ide da pita NBS API
                this.XParametriZaPodizanjeInfoForme = null; 
            else
                this.XParametriZaPodizanjeInfoForme = xParametriZaPodizanjeInfoForme;
        }
    }
}
