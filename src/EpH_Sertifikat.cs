using System;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Model pametne kartice / USB tokena za digitalni potpis.
    /// </summary>
    [Serializable]
    public class EpH_Sertifikat : IEpH_CustomPodatak
    {
        public string serijski_broj { get; set; }
        public string naziv { get; set; }
        public string izdavalac { get; set; }
        public string izdato { get; set; }
        public DateTime istice { get; set; }
        public bool trebaPin { get; set; }
        /// <summary>
        /// Backed by a field instead of an auto-property. It stays null until a caller sets it, and
        /// Anuliraj resets it to null.
        /// </summary>
        public Type ObjectType
        {
            get
            {
                return xObjectType;
            }
            set
            {
                xObjectType = value;
            }
        }
        private Type xObjectType = null;

        /// <summary>
        /// Konstruktor čija namjena je da se instancira pri deserijalizaciji.
        /// </summary>
        public EpH_Sertifikat()
        {
            // Deserialization and plain construction both start from these defaults, so none of
            // the string properties above is null.
            Anuliraj();
        }

        /// <summary>
        /// Anulira konstante koje će se koristiti kao default stanje 
        /// </summary>
        private void Anuliraj()
        {
            serijski_broj = "";
            naziv = "";
            izdavalac = "";
            izdato = "";
            // The default expiry is 1900-01-01, not DateTime.MinValue. Code that tests for an
            // unloaded date must compare with this value.
            istice = new DateTime(1900, 1, 1);
            trebaPin = false;
            xObjectType = null;
        }

        #region BLOK SVOJSTAVA za OPIS convention; Upisuju se iz baze

        /// <summary>
        /// Anuliraj does not touch this block, so these strings stay null until a row fills them.
        /// </summary>
        public bool DaliDefault { get; set; }
        public string DodatniPodatak1 { get; set; }
        public string DodatniPodatak2 { get; set; }
        public string DodatniPodatak3 { get; set; }
        public int FkSt_1 { get; set; }
        public int FkSt_2 { get; set; }
        public int ID { get; set; }
        public string Naziv { get; set; }

        /// <summary>
        /// Protocol by System.Data.DataRow
        ///     Dopunjava svojstva ovog objekta iz reda tabele.
        /// </summary>
        /// <param name="dr">red za popunu svojstava u instanciranom objektu</param>
        public void SetCustomPodatak(System.Data.DataRow dr)
        {
            // A null row leaves the defaults in place and shows no message.
            if (dr != null)
            {
                try
                {
                    // Naziv is copied from serijski_broj only after this fill, so a Naziv column
                    // in the row is always overwritten.
                    EpUtil.EpPopuniPropertijeKlase(typeof(EpH_Sertifikat), dr, this);
                    // Naziv dobija vrijednost serijskog broja certifikata.
                    Naziv = serijski_broj;
                }
                catch (Exception ex)
                {
                    // A failed fill is only shown, not rethrown. Properties set before the error
                    // keep their new values.
                    System.Windows.Forms.MessageBox.Show("SET EpH_Sertifikat\n" + ex.Message);
                }
            }
        }

        public string Sifra { get; set; }

        #endregion
    }
}
