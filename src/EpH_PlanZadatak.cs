/*
 * Represents a single plan task loaded from a database row through
 * IEpH_CustomPodatak.SetCustomPodatak. Two derived read-only properties are built from the loaded
 * values: MozeGenerisanje checks whether the task is saved and in the active status, and
 * Naslov_Zadatka builds a one-line title from its number, date and name. Several properties are
 * never filled by SetCustomPodatak and must be assigned directly.
 */
namespace BibliotekaKlasa
{
    using System;

    /// <summary>
    /// Klasa koja predstavlja pojedinacnu aktivnost u Planu
    /// </summary>
    [Serializable()]
    public class EpH_PlanZadatak : IEpH_CustomPodatak
    {
        #region Definisi atribute

        private Int64 _Id;
        private Int64 _Broj;
        private DateTime? _DatumEvidencije;
        private Int32 _Fk_St_849;
        private string _Naziv_Fk_St_849;
        private string _Naziv;
        private string _Opis;
        private Int32 _Fk_St_851;
        private string _Naziv_Fk_St_851;
        private Int32 _Fk_St_714;
        private string _Naziv_Fk_St_714;
        private bool _DaliDefault;
        private string _DodatniPodatak1;
        private string _DodatniPodatak2;
        private string _DodatniPodatak3;
        private Int32 _FkSt_1;
        private Int32 _FkSt_2;
        private int _ID_Interface;
        private string _Sifra;

        #endregion Definisi atribute

        #region Propertiji
        public Int64 Id { get { return _Id; } set { _Id = value; } }
        public Int64 Broj { get { return _Broj; } set { _Broj = value; } }
        public DateTime? DatumEvidencije { get { return _DatumEvidencije; } set { _DatumEvidencije = value; } }
        public Int32 Fk_St_849 { get { return _Fk_St_849; } set { _Fk_St_849 = value; } }
        public string Naziv_Fk_St_849 { get { return _Naziv_Fk_St_849; } set { _Naziv_Fk_St_849 = value; } }
        public string Naziv { get { return _Naziv; } set { _Naziv = value; } }
        public string Opis { get { return _Opis; } set { _Opis = value; } }
        public Int32 Fk_St_851 { get { return _Fk_St_851; } set { _Fk_St_851 = value; } }
        public string Naziv_Fk_St_851 { get { return _Naziv_Fk_St_851; } set { _Naziv_Fk_St_851 = value; } }
        public Int32 Fk_St_714 { get { return _Fk_St_714; } set { _Fk_St_714 = value; } }
        public string Naziv_Fk_St_714 { get { return _Naziv_Fk_St_714; } set { _Naziv_Fk_St_714 = value; } }

        /// <summary>
        /// Recomputed on every read, so it follows later changes to Id and Fk_St_714.
        /// </summary>
        public Boolean MozeGenerisanje { get { return Get_MozeGenerisanje(); } }

        private bool Get_MozeGenerisanje()
        {
            // True only for a saved task (Id above 0) whose Fk_St_714 equals Aktivan; any other
            // status, or Id 0, gives false.
            if (Id > 0 && Fk_St_714 == (int)EpH_PlanZadatakPoslovnapartnerstatus.Aktivan)
            {
                return true;
            }
            else
                return false;
        }
        public string Naslov_Zadatka { get { return Get_Naslov_Zadatka(); } }
        /// <summary>
        /// Returns "" while Id is 0 or negative. Otherwise it joins three labelled parts whose
        /// labels come from EpH_GetTekstLekseme. With Broj 42 and no date it gives "label: 42,
        /// label:   .  .  , label: name". A null Naziv makes Naziv.ToString() throw.
        /// </summary>
        private string Get_Naslov_Zadatka()
        {
            string naslov = "";
            if (Id > 0)
            {
                naslov = Class1.EpH_GetTekstLekseme(151) + ": " + Broj.ToString() + ", " +
                    Class1.EpH_GetTekstLekseme(2067) + ": " + (DatumEvidencije.HasValue ? DatumEvidencije.Value.ToString("dd.MM.yyyy") : "  .  .  ") + ", " +
                    Class1.EpH_GetTekstLekseme(26) + ": " + Naziv.ToString();
            }
            return naslov;
        }

        /// <summary>
        /// This and the following properties up to Sifra are not read by SetCustomPodatak, so they
        /// keep their defaults unless assigned directly.
        /// </summary>
        public bool DaliDefault { get { return _DaliDefault; } set { _DaliDefault = value; } }
        public string DodatniPodatak1 { get { return _DodatniPodatak1; } set { _DodatniPodatak1 = value; } }
        public string DodatniPodatak2 { get { return _DodatniPodatak2; } set { _DodatniPodatak2 = value; } }
        public string DodatniPodatak3 { get { return _DodatniPodatak3; } set { _DodatniPodatak3 = value; } }
        public int FkSt_1 { get { return _FkSt_1; } set { _FkSt_1 = value; } }
        public int FkSt_2 { get { return _FkSt_2; } set { _FkSt_2 = value; } }
        /// <summary>
        /// The int identifier exposed for the interface; SetCustomPodatak copies it from Id.
        /// </summary>
        public int ID { get { return _ID_Interface; } set { _ID_Interface = value; } }
        public string Sifra { get { return _Sifra; } set { _Sifra = value; } }

        #region Interface IEpH_CustomPodatak

        /// <summary>
        /// A null row leaves the object unchanged. Every listed column must exist in the row's
        /// table, or the indexer throws ArgumentException. A DBNull cell skips that field, so it
        /// keeps its previous value instead of being cleared.
        /// </summary>
        public void SetCustomPodatak(System.Data.DataRow dr)
        {
            if (dr == null)
                return;
            // The == works because DBNull.Value is a single shared instance, so a reference
            // comparison identifies null cells.
            if (!(dr["id"] == System.DBNull.Value)) this._Id = Convert.ToInt64(dr["id"]);
            if (!(dr["Broj"] == System.DBNull.Value)) this._Broj = Convert.ToInt64(dr["Broj"]);
            if (!(dr["DatumEvidencije"] == System.DBNull.Value)) this._DatumEvidencije = Convert.ToDateTime(dr["DatumEvidencije"]);
            if (!(dr["Fk_St_849"] == System.DBNull.Value)) this._Fk_St_849 = Convert.ToInt32(dr["Fk_St_849"]);
            if (!(dr["Naziv_Fk_St_849"] == System.DBNull.Value)) this._Naziv_Fk_St_849 = dr["Naziv_Fk_St_849"].ToString();
            if (!(dr["Naziv"] == System.DBNull.Value)) this._Naziv = dr["Naziv"].ToString();
            if (!(dr["Opis"] == System.DBNull.Value)) this._Opis = dr["Opis"].ToString();
            if (!(dr["Fk_St_851"] == System.DBNull.Value)) this._Fk_St_851 = Convert.ToInt32(dr["Fk_St_851"]);
            if (!(dr["Naziv_Fk_St_851"] == System.DBNull.Value)) this._Naziv_Fk_St_851 = dr["Naziv_Fk_St_851"].ToString();
            if (!(dr["Fk_St_714"] == System.DBNull.Value)) this._Fk_St_714 = Convert.ToInt32(dr["Fk_St_714"]);
            if (!(dr["Naziv_Fk_St_714"] == System.DBNull.Value)) this._Naziv_Fk_St_714 = dr["Naziv_Fk_St_714"].ToString();
            // Runs even when the id column was DBNull, copying the current _Id. The long-to-int
            // cast wraps in an unchecked context for ids above int.MaxValue.
            this._ID_Interface = (int)this._Id;
        }

        #endregion Interface IEpH_CustomPodatak
        #endregion Propertiji
    }
}
