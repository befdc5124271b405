using Albeno.Init;
using Albeno.Systems.Configurations;
using System;
using System.Data;
using System.Data.SqlClient;
namespace BibliotekaKlasa
{
    /// <summary>
    /// One configuration parameter of a static item, built from a row returned by
    /// sp_PageStaticneStavkeKonfiguracija.
    /// </summary>
    [Serializable]
    public class EpH_ParametarKonfiguracijeSS : IEpH_CustomPodatak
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
        /// Podatak o objektu
        /// </summary>
        public string ParametarKonfiguracije
        {
            get
            {
                return parametarKonfiguracije;
            }
            // The setter is private, so ParametarKonfiguracije is fixed by the constructors and
            // cannot be changed from outside.
            private set
            {
                parametarKonfiguracije = value;
            }
        }

        private string parametarKonfiguracije = "";

        /// <summary>
        /// Foreign key staticne stavke
        /// </summary>
        public int Fk_staticneStavke
        {
            get
            {
                return fk_staticneStavke;
            }
            // Likewise, the static item key can be set only inside the class.
            private set
            {
                fk_staticneStavke = value;
            }
        }
        private int fk_staticneStavke = 0;

        /// <summary>
        /// konstruktor. Anulira stanje klase
        /// </summary>
        public EpH_ParametarKonfiguracijeSS()
        {
            // Starts every string member as "", so none is null until it is assigned.
            Anuliraj();
        }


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
            ParametarKonfiguracije = "";
        }

        /// <summary>
        /// Konstruktor, kreira novu instancu i setuje vrednosti svojstava.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parametar"></param>
        /// <param name="fkstaticneStavke"></param>
        public EpH_ParametarKonfiguracijeSS(int id, string parametar, int fkstaticneStavke) : this()
        {
            // this() has already run Anuliraj, so these assignments overwrite its defaults.
            ID = id;
            // Sifra is the id as text. Example: id 42 gives "42".
            Sifra = id.ToString();
            // Naziv and ParametarKonfiguracije hold the same string.
            // EpH_GetStaticnaStavkaKonfiguracijaString reads it through Naziv.
            Naziv = ParametarKonfiguracije = parametar;
            // FkSt_1 and FkSt_2 stay 0. The static item key is kept only in Fk_staticneStavke.
            Fk_staticneStavke = fkstaticneStavke;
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

        /// <see cref="IEpH_CustomPodatak.SetCustomPodatak(DataRow)"/>
        /// <param name="dr"></param>
        public void SetCustomPodatak (DataRow dr)
        {
        }

        /// <summary>
        /// Identifikaciona oznaka.
        /// </summary>
        public string Sifra
        {
            get { return Sifra_ME; }
            set { Sifra_ME = value; }
        }
    }
}
