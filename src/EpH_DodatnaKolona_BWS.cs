/*
 * Holds one set of column settings as integers, strings and booleans: ids, a data type code, a
 * decimal count, a header, a name, a comment and two flags. An instance can be filled from a
 * DataRow by EpUtil.EpPopuniPropertijeKlase. The parameterless constructor resets every field, and
 * the DataRow constructor runs it first, so values missing from the row stay at 0, "" or false.
 */
using System;

namespace BibliotekaKlasa
{
    [Serializable()]
    public class EpH_DodatnaKolona_BWS
    {
        private int pk_Id = 0;
        private int id_Kolone = 0;
        private int tipPodatka = 0;
        private int brojDecimala = 0;
        private int leksema_sifra = 0;
        private string header_Kolone = "";
        private string nazivKolone = "";
        private bool daLiDodatniPodatak = false;
        private string komentar = "";
        private bool oznacen = false;

        public EpH_DodatnaKolona_BWS()
        {
            Anuliraj();
        }

        /// <summary>
        /// A null row leaves every field at its default. If filling fails, a Windows Forms message
        /// box shows the error and the object is kept without being reset, holding whatever it had
        /// when the failure happened.
        /// </summary>
        public EpH_DodatnaKolona_BWS(System.Data.DataRow dr) : this()
        {
            if (dr != null)
            {
                try
                {
                    // The helper receives this class's type and this instance, so it writes into
                    // the current object rather than creating a new one.
                    EpUtil.EpPopuniPropertijeKlase(typeof(EpH_DodatnaKolona_BWS), dr, this);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("SET EpH_DodatnaKolona_BWS\n" + ex.Message);
                }
            }
        }

        public int Pk_Id { get => pk_Id; set => pk_Id = value; }
        public int Id_Kolone { get => id_Kolone; set => id_Kolone = value; }
        public int TipPodatka { get => tipPodatka; set => tipPodatka = value; }
        public int BrojDecimala { get => brojDecimala; set => brojDecimala = value; }
        public int Leksema_sifra { get => leksema_sifra; set => leksema_sifra = value; }
        public string Header_Kolone { get => header_Kolone; set => header_Kolone = value; }
        public string NazivKolone { get => nazivKolone; set => nazivKolone = value; }
        public bool DaLiDodatniPodatak { get => daLiDodatniPodatak; set => daLiDodatniPodatak = value; }
        public string Komentar { get => komentar; set => komentar = value; }
        public bool Oznacen { get => oznacen; set => oznacen = value; }

        /// <summary>
        /// Sets the same values as the field initializers, so calling it from the constructor
        /// changes nothing on a fresh object.
        /// </summary>
        private void Anuliraj()
        {
            pk_Id = 0;
            id_Kolone = 0;
            tipPodatka = 0;
            brojDecimala = 0;
            leksema_sifra = 0;
            header_Kolone = "";
            nazivKolone = "";
            daLiDodatniPodatak = false;
            komentar = "";
            oznacen = false;
        }
    }
}
