using System.Collections.Generic;
using System.Linq;
using System.Data;
using System;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Klasa za rad sa konfiguracijama grid-a
    /// </summary>
    [Serializable]
    public class EpH_GridKonfiguracija : IEpH_CustomPodatak
    {
        /// <summary>
        /// Backing fields for the IEpH_CustomPodatak members.
        /// </summary>
        private bool DaliDefault_ME;
        private string DodatniPodatak1_ME;
        private string DodatniPodatak2_ME;
        private string DodatniPodatak3_ME;
        private int FkSt_1_ME;
        private int FkSt_2_ME;
        private int ID_ME;
        private string Naziv_ME;
        private string Sifra_ME;

        /// <summary>
        /// Lista konfiguracija grida
        /// </summary>
        public List<IEpH_CustomPodatak> PODACI_MS { get { return podaci_MS; } }

        /// <summary>
        /// The list is typed as IEpH_CustomPodatak, but GetKomentar and GetCaption see only
        /// EpH_GridKonfiguracijaPodatak entries, and the grouping helper needs every entry to be
        /// one.
        /// </summary>
        private List<IEpH_CustomPodatak> podaci_MS = new List<IEpH_CustomPodatak>();



        /// <summary>
        /// Konstruktor. Anulira stanje klase.
        /// </summary>
        public EpH_GridKonfiguracija()
        {
            // After construction every string member is "" rather than null.
            Anuliraj();
        }


        /// <summary>
        /// Anulira stanje klase
        /// </summary>
        private void Anuliraj()
        {
            ID = 0;
            Sifra = "";
            Naziv = "";
            FkSt_1 = 0;
            FkSt_2 = 0;
            DodatniPodatak1 = "";
            DodatniPodatak2 = "";
            DodatniPodatak3 = "";
            DaliDefault = false;
            // This replaces the list rather than clearing it, so a reference taken earlier from
            // PODACI_MS no longer points at the list this object holds.
            podaci_MS = new List<IEpH_CustomPodatak>();
        }

        /// <summary>
        /// Vraca <see cref="string"/> reprezentaciju
        /// </summary>
        /// <returns>Naziv</returns>
        public override string ToString()
        {
            // Naziv starts as "". If it is later set to null, this throws NullReferenceException.
            return Naziv.ToString();
        }

        /// <summary>
        /// Vraca sadrzaj kolone <see cref="EpH_GridKonfiguracijaPodatak.KOMENTAR_KOLONE"/> u okviru klase ispunjene u PODACI_MS (prazan <see cref="string"/> ako ne postoji ili prazna vrednost)
        /// </summary>
        /// <param name="dataPropertyName"></param>
        /// <returns>Vrednost komentara</returns>
        public string GetKomentar(string dataPropertyName)
        {
            string komentar = "";

            try
            {
                // OfType skips entries of other types. When nothing matches, First throws and the
                // catch turns that into "". A row whose COLUMN_NAME is null also throws, which
                // gives "" even when a later row would match. With duplicates, the first row wins.
                // A null KOMENTAR_KOLONE is returned as null.
                komentar = PODACI_MS.OfType<EpH_GridKonfiguracijaPodatak>().Where(p => p.COLUMN_NAME.Equals(dataPropertyName)).First().KOMENTAR_KOLONE;
            }
            catch
            {
            }

            return komentar;
        }

        /// <summary>
        /// Vraca sadrzaj kolone <see cref="EpH_GridKonfiguracijaPodatak.CAPTION"/> u okviru klase ispunjene u PODACI_MS (prazan <see cref="string"/> ako ne postoji ili prazna vrednost)
        /// </summary>
        /// <param name="dataPropertyName"></param>
        /// <returns>Vrednost prikaznog naziva</returns>
        public string GetCaption(string dataPropertyName)
        {
            string tekstNaslova = "";

            try
            {
                // Same lookup rules as GetKomentar: no match or a null COLUMN_NAME before the
                // match gives "", and the first duplicate wins.
                tekstNaslova = PODACI_MS.OfType<EpH_GridKonfiguracijaPodatak>().Where(p => p.COLUMN_NAME.Equals(dataPropertyName)).First().CAPTION;
            }
            catch
            {
            }

            return tekstNaslova;
        }



        /// <summary>
        /// Da li je podatak predefinisan kao defaultan. Blokirana izmena sifre i naziva.
        /// </summary>
        public bool DaliDefault
        {
            get { return DaliDefault_ME; }
            set { DaliDefault_ME = value; }
        }
        /// <summary>
        /// Dodatni podatak 1
        /// </summary>
        public string DodatniPodatak1
        {
            get { return DodatniPodatak1_ME; }
            set { DodatniPodatak1_ME = value; }
        }

        /// <summary>
        /// Dodatni podatak 2
        /// </summary>
        public string DodatniPodatak2
        {
            get { return DodatniPodatak2_ME; }
            set { DodatniPodatak2_ME = value; }
        }

        /// <summary>
        /// Dodatni podatak 3
        /// </summary>
        public string DodatniPodatak3
        {
            get { return DodatniPodatak3_ME; }
            set { DodatniPodatak3_ME = value; }
        }

        /// <summary>
        /// Dodatni podatak Int 1
        /// </summary>
        public int FkSt_1
        {
            get { return FkSt_1_ME; }
            set { FkSt_1_ME = value; }
        }

        /// <summary>
        /// Dodatni podatak Int 2
        /// </summary>
        public int FkSt_2
        {
            get { return FkSt_2_ME; }
            set { FkSt_2_ME = value; }
        }

        /// <summary>
        /// Identifikacioni kod
        /// </summary>
        public int ID
        {
            get { return ID_ME; }
            set { ID_ME = value; }
        }

        /// <summary>
        /// Puno ime.
        /// </summary>
        public string Naziv
        {
            get { return Naziv_ME; }
            set { Naziv_ME = value; }
        }


        /// <summary>
        /// Identifikaciona oznaka.
        /// </summary>
        public string Sifra
        {
            get { return Sifra_ME; }
            set { Sifra_ME = value; }
        }

        /// <see cref="IEpH_CustomPodatak.SetCustomPodatak(DataRow)"/>
        /// <param name="dr"></param>
        public void SetCustomPodatak (DataRow dr)
        {
        }

    }
}
