using System;
using System.Data;
using System.Drawing;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Klasa za rad sa podacima konfiguracije grida
    /// </summary>
    [Serializable]
    public class EpH_GridKonfiguracijaPodatak : IEpH_CustomPodatak
    {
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
        /// Vraca objektni tip podatka na osnovu eNumeratora <see cref="EpDataTypes"/> u <see cref="DATA_TYPE_FOR_CONVERT"/>
        /// </summary>
        public EpDataTypes EP_DATA_TYPE
        {
            get
            {
                // Computed on every read from DATA_TYPE_FOR_CONVERT, so a later SetDataType call
                // changes it at once.
                return GetDataType();
            }
        }

        /// <summary>
        /// Raw integer code. It can be set only through SetDataType, and EP_DATA_TYPE derives from
        /// it.
        /// </summary>
        private int DATA_TYPE_FOR_CONVERT { get; set; }

        /// <summary>
        /// Tip podatka kolone
        /// </summary>
        public Type COLUMN_DATA_TYPE { get; set; }

        /// <summary>
        /// Redni broj kolone
        /// </summary>
        public int ORDINAL { get; set; }

        /// <summary>
        /// Naziv podatka kolone
        /// </summary>
        public string COLUMN_NAME { get; set; }

        /// <summary>
        /// Komentar na kolone
        /// </summary>
        public string KOMENTAR_KOLONE { get; set; }

        /// <summary>
        /// Prikazni naziv kolone
        /// </summary>
        public string CAPTION { get; private set; }

        /// <summary>
        /// Da li se podatak nalazi u dodatnim podacima
        /// </summary>
        public bool DODATNI_PODATAK { get; set; }

        /// <summary>
        /// Broj decimala za podatke koji vracaju decimale
        /// </summary>
        public int BROJ_DECIMALA { get; set; }

        /// <summary>
        /// Grupna, nadredjena kolona
        /// </summary>
        public string NadredjenaKolona { get; set; }

        /// <summary>
        /// Da li je kolona podebljana
        /// </summary>
        public bool Bold { get; set; }

        /// <summary>
        /// Odrebuje da li su boje podloge definisane u polju BackColor
        /// </summary>
        public bool ImaBackColor { get; set; }

        /// <summary>
        /// Boja podloge reda kod rezultata.
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// ReadOnly = o da i 1 da , odredjuje da li je grid kolona ReadOnly
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Visible = o da i 1 da, odredjuje da li je grid kolona Visible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// ID grupne, nadredjene kolone
        /// </summary>
        public int ID_lex_nadredjena { get; set; }

        /// <summary>
        /// Sirina kolone
        /// </summary>
        public int SirinaKolona { get; set; }

        /// <summary>
        /// Da li je kolona obavezna prilikom unosa podataka
        /// </summary>
        public bool Obavezna { get; set; }

        /// <summary>
        /// konstruktor. Anulira stanje klase
        /// </summary>
        public EpH_GridKonfiguracijaPodatak()
        {
            Anuliraj();
        }

        /// <summary>
        /// Postavlja DATA_TYPE_FOR_CONVERT
        /// </summary>
        /// <param name="epDataTypesIntValue"></param>
        public void SetDataType(int epDataTypesIntValue)
        {
            // Any int is accepted. The cast in GetDataType gives an EpDataTypes value even when no
            // named member matches it.
            DATA_TYPE_FOR_CONVERT = epDataTypesIntValue;
        }

        /// <summary>
        /// Postavlja Caption
        /// </summary>
        /// <param name="caption"></param>
        public void SetCaption(string caption)
        {
            // CAPTION has a private setter, so this is the only way to change it from outside the
            // class.
            CAPTION = caption;
        }


        /// <summary>
        /// Na koje polje ce se primeniti obrada za taj grid
        /// </summary>
        public string Polje_Obrada { get; set; }

        /// <summary>
        /// Kolona koja sluzi za resetovanje kolone
        /// </summary>
        public string Kolona_Reset { get; set; }

        /// <summary>
        /// Trazi baza da vrati vrednost koja je za tu kolonu
        /// </summary>
        public string Kolona_Reset_Baza { get; set; }
        /// <summary>
        /// Anulira stanje klase.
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
            // Defaults: string type, editable, visible, not bold, width 100, not required, and no
            // background colour because ImaBackColor is false.
            COLUMN_DATA_TYPE = typeof(string);
            ORDINAL = 0;
            COLUMN_NAME = "";
            KOMENTAR_KOLONE = "";
            // The default code 10 is not 11, so GetDataType casts it straight to EpDataTypes.
            DATA_TYPE_FOR_CONVERT = 10;
            CAPTION = "";
            DODATNI_PODATAK = false;
            BROJ_DECIMALA = 0;
            Bold = false;
            ImaBackColor = false;
            BackColor = Color.Empty;
            ReadOnly = false;
            Visible = true;
            ID_lex_nadredjena = 0;
            SirinaKolona = 100;
            // An empty parent name keeps the column out of every group built by
            // EpH_FormirajGrupeKolonaGrida until a parent is set. ID_lex_nadredjena 0 is the
            // matching empty parent ID.
            NadredjenaKolona = "";
            Obavezna = false;
            Polje_Obrada = "";
            Kolona_Reset = "";
            Kolona_Reset_Baza = "";
        }

        /// <summary>
        /// Vraca <see cref="string"/> reprezentaciju
        /// </summary>
        /// <returns>Podatak o tabeli - Naziv</returns>
        public override string ToString()
        {
            // Throws NullReferenceException if Naziv was set to null.
            return Naziv.ToString();
        }

        /// <summary>
        /// Vraca objektni tip podatka iz <see cref="DATA_TYPE_FOR_CONVERT"/>
        /// </summary>
        /// <returns></returns>
        private EpDataTypes GetDataType()
        {
            // Text is what comes back if the body fails.
            EpDataTypes returnDataType = EpDataTypes.Text;
            try
            {
                // Code 11 maps to None instead of being cast. Every other code is cast unchanged.
                // Example: 11 gives None, and 10 gives (EpDataTypes)10.
                if (DATA_TYPE_FOR_CONVERT == 11)
                    returnDataType = EpDataTypes.None;
                else
                    returnDataType = (EpDataTypes)DATA_TYPE_FOR_CONVERT;
            }
            catch
            {
            }
            return returnDataType;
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
