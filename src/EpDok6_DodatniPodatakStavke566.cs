/*
 * Holds one row of additional item data as public fields, copied from a DataRow or from a grid row
 * whose bound item is a DataRowView. Every constructor ends in DataRowInicijalizacija, which reads
 * the columns by name. A few columns are optional and fall back to zero or an empty string one at
 * a time. A failure on any other column sends the whole object back through Inicijalizacija to
 * zero and empty values. ToString shows Naziv, but only when Fk_St_566 is positive.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace BibliotekaKlasa
{
    public class EpDok6_DodatniPodatakStavke566
    {
        public int Pk_Id;
        /// <summary>
        /// Read with an Int64 unboxing cast, so the column must hold a long; an int column fails
        /// the cast and leaves 0.
        /// </summary>
        public Int64 ID;
        public int Fk_St_566;
        public string Naziv_566;
        public int TipPodatka;
        public string NazivCaption;
        public int DaliReadOnly;
        public int Fk_ID;
        public string Sifra_Prikaz;
        public int Fk_St;
        public string Naziv;
        public string Podatak_Prikaz;
        public string ZaSlanjeBWS1;
        public string ZaSlanjeBWS2;
        public string ZaSlanjeBWS3;
        public string DodatniPodatak;
        public string DodatniPodatak1;
        public string DodatniPodatak2;
        public int ModObaveznogUnosa;
        public string TabelaVratiNaziv;
        public string BwsForma;
        /// <summary>
        /// Never taken from the row: every initialisation path in this class sets it to null, so
        /// only outside code can give it a value.
        /// </summary>
        public object Kontrola;
        public string Podatak;
        public string Podatak1;
        public string Podatak2;

        public EpDok6_DodatniPodatakStavke566()
        {
            Inicijalizacija();
            

        }
        /// <summary>
        /// If the grid row is not bound to a DataRowView, the as-cast yields null and reading Row
        /// throws. The catch then falls back to the empty defaults.
        /// </summary>
        public EpDok6_DodatniPodatakStavke566(DataGridViewRow red)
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
        public EpDok6_DodatniPodatakStavke566(DataRow red)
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
        /// Fields are not cleared first; the outer catch calling Inicijalizacija is what keeps a
        /// half-read row from surviving. Casts such as (int) unbox, so a DBNull or another numeric
        /// type throws InvalidCastException. DBNull.ToString() gives an empty string, so string
        /// columns fail only when the column is absent.
        /// </summary>
        private void DataRowInicijalizacija(DataRow r)
        {
            try
            {

                try
                {
                    Pk_Id = (int)r["Pk_Id"];
                }
                catch
                {
                    Pk_Id = 0;
                }

                //NEMA ovog polja u spTrazi_Potez_DodatniPodatak_Za_DokOsnova1
                try
                {
                    ID = (Int64)r["ID"];
                }
                catch
                {
                    ID = 0;
                }


                // From here on, columns are required unless wrapped in their own try. A missing
                // column or failed cast jumps to the outer catch, which also wipes the fields
                // already set above.
                Fk_St_566 = (int)r["Fk_St_566"];
                Naziv_566 = r["Naziv_566"].ToString();
                TipPodatka = (int)r["TipPodatka"];
                NazivCaption = r["NazivCaption"].ToString();
                DaliReadOnly = (int)r["DaliReadOnly"];
                try
                {
                    Fk_St = (int)r["Fk_St"];
                }
                catch
                {
                    Fk_St = 0;
                }


                // Fk_ID, Sifra_Prikaz and Naziv are kept or dropped together. Throwing when Fk_ID
                // is below 1 resets all three; for example, Fk_ID 0 with Naziv "X" ends as 0 and
                // an empty string.
                try
                {
                    Fk_ID = (int)r["Fk_ID"];
                    Sifra_Prikaz = r["Sifra_Prikaz"].ToString();
                    Naziv = r["Naziv"].ToString();
                    if (Fk_ID < 1)
                    {
                        throw new Exception();
                    }    
                }
                catch
                {
                    Fk_ID = 0;
                    Sifra_Prikaz = string.Empty;
                    Naziv = string.Empty;
                }

                

                Podatak_Prikaz = r["Podatak_Prikaz"].ToString();
                ZaSlanjeBWS1 = r["ZaSlanjeBWS1"].ToString();
                ZaSlanjeBWS2 = r["ZaSlanjeBWS2"].ToString();
                ZaSlanjeBWS3 = r["ZaSlanjeBWS3"].ToString();
                DodatniPodatak = r["DodatniPodatak"].ToString();
                DodatniPodatak1 = r["DodatniPodatak1"].ToString();
                DodatniPodatak2 = r["DodatniPodatak2"].ToString();
                ModObaveznogUnosa = (int)r["ModObaveznogUnosa"];
                TabelaVratiNaziv = r["TabelaVratiNaziv"].ToString();
                BwsForma = r["BwsForma"].ToString();
                Kontrola = null;

                // The three Podatak columns are optional. Each missing one becomes an empty string
                // on its own, without affecting the others.
                try
                {
                    Podatak = r["Podatak"].ToString();
                }
                catch
                {
                    Podatak = "";
                }

                try
                {
                    Podatak1 = r["Podatak1"].ToString();
                }
                catch
                {
                    Podatak1 = "";
                }
                
                try
                {
                    Podatak2 = r["Podatak2"].ToString();
                }
                catch
                {
                    Podatak2 = "";
                }

            }
            catch
            {
                Inicijalizacija();
            }
        }
        /// <summary>
        /// Sets every field to zero, an empty string or null. Used by the parameterless constructor
        /// and as the fallback after any failed read.
        /// </summary>
        private void Inicijalizacija()
        {
            Pk_Id = 0;
            ID = 0;
            Fk_St_566 = 0;
            Naziv_566 = string.Empty;
            TipPodatka = 0;
            NazivCaption = string.Empty;
            DaliReadOnly = 0;
            Fk_ID = 0;
            Sifra_Prikaz = string.Empty;
            Fk_St = 0;
            Naziv = string.Empty;
            Podatak_Prikaz = string.Empty;
            ZaSlanjeBWS1 = string.Empty;
            ZaSlanjeBWS2 = string.Empty;
            ZaSlanjeBWS3 = string.Empty;
            DodatniPodatak = string.Empty;
            DodatniPodatak1 = string.Empty;
            DodatniPodatak2 = string.Empty;
            ModObaveznogUnosa = 0;
            TabelaVratiNaziv = string.Empty;
            BwsForma = string.Empty;
            Kontrola = null;
            Podatak = string.Empty;
            Podatak1 = string.Empty;
            Podatak2 = string.Empty;
        }

        /// <summary>
        /// Naziv is itself emptied when Fk_ID is below 1. So a row with Fk_St_566 5 and Fk_ID 0
        /// still shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (Fk_St_566 > 0)
            {
                return Naziv;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
