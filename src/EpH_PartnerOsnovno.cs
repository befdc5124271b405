/*
 * A serializable business-partner record with tax, registration, VAT and company-number fields.
 * The constructor runs Anuliraj, so a new instance has empty strings, zero IDs and DaliDefault
 * false. ID 0 therefore marks a partner that was not loaded, which is how the NBS validator treats
 * a failed lookup.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace BibliotekaKlasa
{
    [Serializable]
    public class EpH_PartnerOsnovno : IEpH_CustomPodatak
    {
        public EpH_PartnerOsnovno() { Anuliraj(); }

        public string Poreski_Broj { get; set; }
        public string Registarski_Broj { get; set; }
        public string PDV_Broj { get; set; }
        public string Maticni_Broj { get; set; }

        /// <summary>
        /// Writing every property here keeps strings non-null, so callers can convert or compare
        /// them without null checks.
        /// </summary>
        private void Anuliraj() { ID = 0; Sifra = ""; Naziv = ""; FkSt_1 = 0; FkSt_2 = 0; DodatniPodatak1 = ""; DodatniPodatak2 = ""; DodatniPodatak3 = ""; DaliDefault = false; Poreski_Broj = ""; Registarski_Broj = ""; PDV_Broj = ""; Maticni_Broj = ""; }

        public int ID { get; set; }
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public string DodatniPodatak1 { get; set; }
        public string DodatniPodatak2 { get; set; }
        public string DodatniPodatak3 { get; set; }
        public bool DaliDefault { get; set; }
        public int FkSt_1 { get; set; }
        public int FkSt_2 { get; set; }




        /// <summary>
        /// Reads nothing from the row, so values arrive only through the property setters.
        /// </summary>
        public void SetCustomPodatak(DataRow dr) {}        
    }
}
