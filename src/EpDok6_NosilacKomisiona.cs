/*
 * Carries one row of ids, codes and names as public fields, copied from a DataRow or from a grid
 * row bound to a DataRowView. Each constructor goes through DataRowInicijalizacija, which reads
 * required columns directly. Three optional groups reset themselves when absent or non-positive.
 * Any other failure makes Inicijalizacija reset the whole object. ToString renders the bracketed
 * Sifra_ID and Naziv_ID, and only for a positive Id.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace BibliotekaKlasa
{
    public class EpDok6_NosilacKomisiona
    {
        public int Id;
        public int Fk_OrgJed;
        public int Sifra_OrgJed;
        public string Naziv_OrgJed;
        public int Fk_VrstaOrgJed;
        public int Sifra_VrstaOJ;
        public string Naziv_VrstaOJ;
        public int Fk_ID;
        public int Sifra_ID;
        public string Naziv_ID;
        public int Fk_ID_Dodatno;
        public int Sifra_ID_Dodatno;
        public string Naziv_ID_Dodatno;
        public int Fk_St_855;
        public string Naziv_855;
        public int Fk_St_28;
        public string Naziv_28;
        public string DodatniPodatak;
        public string DodatniPodatak1;
        public string DodatniPodatak2;

        public EpDok6_NosilacKomisiona()
        {
            Inicijalizacija();

        }
        /// <summary>
        /// A grid row not bound to a DataRowView makes the as-cast yield null. Reading Row then
        /// throws, and the object falls back to its defaults.
        /// </summary>
        public EpDok6_NosilacKomisiona(DataGridViewRow red)
        {
            try
            {
                DataRow r = (red.DataBoundItem as DataRowView).Row;
                DataRowInicijalizacija(r);
            }
            catch
            {
                Inicijalizacija();
            }

        }
        public EpDok6_NosilacKomisiona(DataRow red)
        {
            try
            {
                DataRowInicijalizacija(red);
            }
            catch
            {
                Inicijalizacija();
            }

        }

        /// <summary>
        /// Fields are not cleared before reading; the outer catch calling Inicijalizacija ensures a
        /// half-read row never survives. Id through Naziv_ID, and Fk_St_855 with Naziv_855, are
        /// required, and the int ones must unbox as int, not DBNull or another numeric type.
        /// </summary>
        private void DataRowInicijalizacija(DataRow r)
        {
            try
            {
                Id = (int)r["Id"];
                Fk_OrgJed = (int)r["Fk_OrgJed"];
                Sifra_OrgJed = (int)r["Sifra_OrgJed"];
                Naziv_OrgJed = r["Naziv_OrgJed"].ToString();
                Fk_VrstaOrgJed = (int)r["Fk_VrstaOrgJed"];
                Sifra_VrstaOJ = (int)r["Sifra_VrstaOJ"];
                Naziv_VrstaOJ = r["Naziv_VrstaOJ"].ToString();
                Fk_ID = (int)r["Fk_ID"];
                Sifra_ID = (int)r["Sifra_ID"];
                Naziv_ID = r["Naziv_ID"].ToString();

                // The three Dodatno fields form one optional group. If a column is missing or not
                // an int, or either id is below 1, all three are reset. For example, Fk_ID_Dodatno
                // 7 with Sifra_ID_Dodatno 0 gives 0, 0 and an empty string.
                try
                {
                    Fk_ID_Dodatno = (int)r["Fk_ID_Dodatno"];
                    Sifra_ID_Dodatno = (int)r["Sifra_ID_Dodatno"];
                    Naziv_ID_Dodatno = r["Naziv_ID_Dodatno"].ToString();
                    if (Fk_ID_Dodatno < 1 || Sifra_ID_Dodatno < 1)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    Fk_ID_Dodatno = 0;
                    Sifra_ID_Dodatno = 0;
                    Naziv_ID_Dodatno = string.Empty;
                }

                Fk_St_855 = (int)r["Fk_St_855"];
                Naziv_855 = r["Naziv_855"].ToString();

                // Fk_St_28 and Naziv_28 are optional as a pair and are cleared together when the
                // id is below 1, so a name never remains without its id.
                try
                {
                    Fk_St_28 = (int)r["Fk_St_28"];
                    Naziv_28 = r["Naziv_28"].ToString();
                    if (Fk_St_28 < 1)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    Fk_St_28 = 0;
                    Naziv_28 = string.Empty;
                }
                

                // Each DodatniPodatak column is optional on its own. DBNull gives an empty string
                // through ToString, and only a missing column reaches the catch.
                try
                {
                    DodatniPodatak = r["DodatniPodatak"].ToString();
                }
                catch
                {
                    DodatniPodatak = string.Empty;
                }

                try
                {
                    DodatniPodatak1 = r["DodatniPodatak1"].ToString();
                }
                catch
                {
                    DodatniPodatak1 = string.Empty;
                }

                try
                {
                    DodatniPodatak2 = r["DodatniPodatak2"].ToString();
                }
                catch
                {
                    DodatniPodatak2 = string.Empty;
                }
                
                
            }
            catch
            {
                // Reached when a required column is missing or has the wrong type. Everything read
                // so far is discarded, so the object shows Id 0.
                Inicijalizacija();
            }
        }
        /// <summary>
        /// Resets every field to 0 or an empty string. Used by the parameterless constructor and by
        /// every failure path.
        /// </summary>
        private void Inicijalizacija()
        {
            Id = 0;
            Fk_OrgJed = 0;
            Sifra_OrgJed = 0;
            Naziv_OrgJed = string.Empty;
            Fk_VrstaOrgJed = 0;
            Sifra_VrstaOJ = 0;
            Naziv_VrstaOJ = string.Empty;
            Fk_ID = 0;
            Sifra_ID = 0;
            Naziv_ID = string.Empty;
            Fk_ID_Dodatno = 0;
            Sifra_ID_Dodatno = 0;
            Naziv_ID_Dodatno = string.Empty;
            Fk_St_855 = 0;
            Naziv_855 = string.Empty;
            Fk_St_28 = 0;
            Naziv_28 = string.Empty;
            DodatniPodatak = string.Empty;
            DodatniPodatak1 = string.Empty;
            DodatniPodatak2 = string.Empty;
        }

        /// <summary>
        /// For example, Sifra_ID 12 and Naziv_ID "Abc" give "[12] Abc". An object with Id 0 or
        /// below, including one that fell back to defaults, shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (Id > 0)
            {
                return "[" + Sifra_ID + "] " + Naziv_ID;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
