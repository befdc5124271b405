/*
 * Holds one record with document, partner, organisational-unit, value and audit fields, and groups
 * of generic items keyed by a shared number. Each constructor first resets the record through
 * Anuliraj, then copies in the values that are present, from either a System.Data.DataRow or a
 * WinForms grid row. The two title properties are worked out on every read from numbered text
 * templates, filled with the record's number and date. The list type turns a DataTable into groups
 * of items that share an FkSt_1 value and later returns one group by that key.
 */
using Albeno;
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using EpH_RacunQRScraper;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Marked serializable so the record can be copied or stored as a whole; the IEpH_CustomPodatak
    /// members near the end of the class are serialized together with the record fields.
    /// </summary>
    [Serializable()]
    public class EpH_Odjava : IEpH_CustomPodatak
    {
        /// <summary>
        /// A value above zero is the only thing the two title properties test before they build any
        /// text, so a record left at the reset value 0 gets empty titles.
        /// </summary>
        private Int64 _Fk_Dokument;
        public Int64 Fk_Dokument
        {
            get { return _Fk_Dokument; }
            set { _Fk_Dokument = value; }
        }

        private string _VSL;
        public string VSL
        {
            get { return _VSL; }
            set { _VSL = value; }
        }

        private Int64 _Broj;
        public Int64 Broj
        {
            get { return _Broj; }
            set { _Broj = value; }
        }

        /// <summary>
        /// Holds DateTime.MinValue after a reset, so a source with no date leaves this at that
        /// value rather than at a real date.
        /// </summary>
        private DateTime _Datum;
        public DateTime Datum
        {
            get { return _Datum; }
            set { _Datum = value; }
        }

        private string _Period;
        public string Period
        {
            get { return _Period; }
            set { _Period = value; }
        }

        private Int32 _fk_Partner;
        public Int32 fk_Partner
        {
            get { return _fk_Partner; }
            set { _fk_Partner = value; }
        }

        private Int32 _Sifra_Partner;
        public Int32 Sifra_Partner
        {
            get { return _Sifra_Partner; }
            set { _Sifra_Partner = value; }
        }

        private string _Naziv_Partner;
        public string Naziv_Partner
        {
            get { return _Naziv_Partner; }
            set { _Naziv_Partner = value; }
        }

        private bool _DaLiAutomatskiFormirano;
        public bool DaLiAutomatskiFormirano
        {
            get { return _DaLiAutomatskiFormirano; }
            set { _DaLiAutomatskiFormirano = value; }
        }

        private Int32 _BrojStavki;
        public Int32 BrojStavki
        {
            get { return _BrojStavki; }
            set { _BrojStavki = value; }
        }

        /// <summary>
        /// Net and gross totals are stored as separate values loaded straight from the source;
        /// nothing here derives one from the other or checks that they agree.
        /// </summary>
        private Decimal _VrednostDokumentaBezPDV;
        public Decimal VrednostDokumentaBezPDV
        {
            get { return _VrednostDokumentaBezPDV; }
            set { _VrednostDokumentaBezPDV = value; }
        }

        private Decimal _VrednostDokumentaSaPDV;
        public Decimal VrednostDokumentaSaPDV
        {
            get { return _VrednostDokumentaSaPDV; }
            set { _VrednostDokumentaSaPDV = value; }
        }

        private Int32 _StatusOdjave;
        public Int32 StatusOdjave
        {
            get { return _StatusOdjave; }
            set { _StatusOdjave = value; }
        }

        private string _Napomena;
        public string Napomena
        {
            get { return _Napomena; }
            set { _Napomena = value; }
        }

        private Int32 _K_Ins;
        public Int32 K_Ins
        {
            get { return _K_Ins; }
            set { _K_Ins = value; }
        }

        private Int32 _K_Upd;
        public Int32 K_Upd
        {
            get { return _K_Upd; }
            set { _K_Upd = value; }
        }

        private DateTime _D_Ins;
        public DateTime D_Ins
        {
            get { return _D_Ins; }
            set { _D_Ins = value; }
        }

        private DateTime _D_Upd;
        public DateTime D_Upd
        {
            get { return _D_Upd; }
            set { _D_Upd = value; }
        }

        private string _KorisnikUneo;
        public string KorisnikUneo
        {
            get { return _KorisnikUneo; }
            set { _KorisnikUneo = value; }
        }

        private string _KorisnikIzmenio;
        public string KorisnikIzmenio
        {
            get { return _KorisnikIzmenio; }
            set { _KorisnikIzmenio = value; }
        }

        private string _BrojFakture;
        public string BrojFakture
        {
            get { return _BrojFakture; }
            set { _BrojFakture = value; }
        }

        private DateTime _DatumFakture;
        public DateTime DatumFakture
        {
            get { return _DatumFakture; }
            set { _DatumFakture = value; }
        }

        private Int32 _Fk_OrgJed;
        public Int32 Fk_OrgJed
        {
            get { return _Fk_OrgJed; }
            set { _Fk_OrgJed = value; }
        }

        private Int32 _Sifra_OrgJed;
        public Int32 Sifra_OrgJed
        {
            get { return _Sifra_OrgJed; }
            set { _Sifra_OrgJed = value; }
        }

        private string _Naziv_OrgJed;
        public string Naziv_OrgJed
        {
            get { return _Naziv_OrgJed; }
            set { _Naziv_OrgJed = value; }
        }

        /// <summary>
        /// Not stored: each read calls Get_Naslov_Stavke again, so it follows later changes to
        /// Fk_Dokument, Broj or Datum.
        /// </summary>
        public string Naslov_Stavke { get { return Get_Naslov_Stavke(); } }
        public string Naslov_PovezanaDokumenta { get { return Get_Naslov_PovezanaDokumenta(); } }

        /// <summary>
        /// Gives every record field a known empty value, with strings set to string.Empty rather
        /// than null, so callers can read them without null checks.
        /// </summary>
        public EpH_Odjava()
        {
            Anuliraj();
        }

        /// <summary>
        /// The chained this() has already run Anuliraj, and the repeated call leaves the same
        /// values, so any column holding DBNull keeps its reset value of zero, empty string, false
        /// or DateTime.MinValue. Every column named below must exist in the row's table, because
        /// indexing a DataRow by an unknown column name throws. Conversions go through the Asp*
        /// extension calls, and ToString is used for text columns.
        /// </summary>
        public EpH_Odjava(System.Data.DataRow dr)
            : this()
        {
            Anuliraj();
            if (dr["Fk_Dokument"] != DBNull.Value) _Fk_Dokument = dr["Fk_Dokument"].AspToInt64();
            if (dr["VSL"] != DBNull.Value) _VSL = dr["VSL"].ToString();
            if (dr["Broj"] != DBNull.Value) _Broj = dr["Broj"].AspToInt64();
            if (dr["Datum"] != DBNull.Value) _Datum = dr["Datum"].AspToDateTime();
            if (dr["Period"] != DBNull.Value) _Period = dr["Period"].ToString();
            if (dr["fk_Partner"] != DBNull.Value) _fk_Partner = dr["fk_Partner"].AspToInt32();
            if (dr["Sifra_Partner"] != DBNull.Value) _Sifra_Partner = dr["Sifra_Partner"].AspToInt32();
            if (dr["Naziv_Partner"] != DBNull.Value) _Naziv_Partner = dr["Naziv_Partner"].ToString();
            if (dr["DaLiAutomatskiFormirano"] != DBNull.Value) _DaLiAutomatskiFormirano = dr["DaLiAutomatskiFormirano"].AspToBoolean();
            if (dr["BrojStavki"] != DBNull.Value) _BrojStavki = dr["BrojStavki"].AspToInt32();
            if (dr["VrednostDokumentaBezPDV"] != DBNull.Value) _VrednostDokumentaBezPDV = dr["VrednostDokumentaBezPDV"].AspToDecimal();
            if (dr["VrednostDokumentaSaPDV"] != DBNull.Value) _VrednostDokumentaSaPDV = dr["VrednostDokumentaSaPDV"].AspToDecimal();
            if (dr["StatusOdjave"] != DBNull.Value) _StatusOdjave = dr["StatusOdjave"].AspToInt32();
            if (dr["Napomena"] != DBNull.Value) _Napomena = dr["Napomena"].ToString();
            if (dr["K_Ins"] != DBNull.Value) _K_Ins = dr["K_Ins"].AspToInt32();
            if (dr["K_Upd"] != DBNull.Value) _K_Upd = dr["K_Upd"].AspToInt32();
            if (dr["D_Ins"] != DBNull.Value) _D_Ins = dr["D_Ins"].AspToDateTime();
            if (dr["D_Upd"] != DBNull.Value) _D_Upd = dr["D_Upd"].AspToDateTime();
            if (dr["KorisnikUneo"] != DBNull.Value) _KorisnikUneo = dr["KorisnikUneo"].ToString();
            if (dr["KorisnikIzmenio"] != DBNull.Value) _KorisnikIzmenio = dr["KorisnikIzmenio"].ToString();
            if (dr["BrojFakture"] != DBNull.Value) _BrojFakture = dr["BrojFakture"].ToString();
            if (dr["DatumFakture"] != DBNull.Value) _DatumFakture = dr["DatumFakture"].AspToDateTime();
            if (dr["Fk_OrgJed"] != DBNull.Value) _Fk_OrgJed = dr["Fk_OrgJed"].AspToInt32();
            if (dr["Sifra_OrgJed"] != DBNull.Value) _Sifra_OrgJed = dr["Sifra_OrgJed"].AspToInt32();
            if (dr["Naziv_OrgJed"] != DBNull.Value) _Naziv_OrgJed = dr["Naziv_OrgJed"].ToString();
        }

        /// <summary>
        /// Fills the record from a grid row by matching each cell's column DataPropertyName against
        /// the field names, so the binding name counts and the header text or column Name does not.
        /// Cells whose column is not listed are skipped, and fields with no matching cell keep
        /// their reset values. For example, a column bound to "Broj" whose cell holds 42 sets Broj
        /// to 42, and a bound column "Extra" is ignored.
        /// </summary>
        public EpH_Odjava(System.Windows.Forms.DataGridViewRow row)
            : this()
        {
            Anuliraj();
            // A null row, or a row that is not attached to a grid, returns a fully reset record,
            // because the column lookup below needs row.DataGridView.
            if (row == null) return;
            if (row.DataGridView == null) return;
            foreach (System.Windows.Forms.DataGridViewCell cell in row.Cells)
            {
                // The column is found through the cell's ColumnIndex in the owning grid, so the
                // match is correct even when the grid's display order differs from its column
                // order.
                string columnName = row.DataGridView.Columns[cell.ColumnIndex].DataPropertyName;
                if (columnName == "Fk_Dokument")
                {
                    // Both null and DBNull are skipped, because an unbound or empty cell can hold
                    // either; a skipped field keeps its reset value.
                    if (cell.Value != null && cell.Value != DBNull.Value) _Fk_Dokument = cell.Value.AspToInt64();
                }
                else if (columnName == "VSL")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _VSL = cell.Value.ToString();
                }
                else if (columnName == "Broj")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Broj = cell.Value.AspToInt64();
                }
                else if (columnName == "Datum")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Datum = cell.Value.AspToDateTime();
                }
                else if (columnName == "Period")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Period = cell.Value.ToString();
                }
                else if (columnName == "fk_Partner")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _fk_Partner = cell.Value.AspToInt32();
                }
                else if (columnName == "Sifra_Partner")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Sifra_Partner = cell.Value.AspToInt32();
                }
                else if (columnName == "Naziv_Partner")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Naziv_Partner = cell.Value.ToString();
                }
                else if (columnName == "DaLiAutomatskiFormirano")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _DaLiAutomatskiFormirano = cell.Value.AspToBoolean();
                }
                else if (columnName == "BrojStavki")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _BrojStavki = cell.Value.AspToInt32();
                }
                else if (columnName == "VrednostDokumentaBezPDV")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _VrednostDokumentaBezPDV = cell.Value.AspToDecimal();
                }
                else if (columnName == "VrednostDokumentaSaPDV")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _VrednostDokumentaSaPDV = cell.Value.AspToDecimal();
                }
                else if (columnName == "StatusOdjave")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _StatusOdjave = cell.Value.AspToInt32();
                }
                else if (columnName == "Napomena")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Napomena = cell.Value.ToString();
                }
                else if (columnName == "K_Ins")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _K_Ins = cell.Value.AspToInt32();
                }
                else if (columnName == "K_Upd")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _K_Upd = cell.Value.AspToInt32();
                }
                else if (columnName == "D_Ins")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _D_Ins = cell.Value.AspToDateTime();
                }
                else if (columnName == "D_Upd")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _D_Upd = cell.Value.AspToDateTime();
                }
                else if (columnName == "KorisnikUneo")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _KorisnikUneo = cell.Value.ToString();
                }
                else if (columnName == "KorisnikIzmenio")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _KorisnikIzmenio = cell.Value.ToString();
                }
                else if (columnName == "BrojFakture")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _BrojFakture = cell.Value.ToString();
                }
                else if (columnName == "DatumFakture")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _DatumFakture = cell.Value.AspToDateTime();
                }
                else if (columnName == "Fk_OrgJed")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Fk_OrgJed = cell.Value.AspToInt32();
                }
                else if (columnName == "Sifra_OrgJed")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Sifra_OrgJed = cell.Value.AspToInt32();
                }
                else if (columnName == "Naziv_OrgJed")
                {
                    if (cell.Value != null && cell.Value != DBNull.Value) _Naziv_OrgJed = cell.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Public, so a caller can wipe an existing record and reuse it; this resets only the
        /// record fields, not the IEpH_CustomPodatak members further down.
        /// </summary>
        public void Anuliraj()
        {
            _Fk_Dokument = 0;
            _VSL = string.Empty;
            _Broj = 0;
            _Datum = DateTime.MinValue;
            _Period = string.Empty;
            _fk_Partner = 0;
            _Sifra_Partner = 0;
            _Naziv_Partner = string.Empty;
            _DaLiAutomatskiFormirano = false;
            _BrojStavki = 0;
            _VrednostDokumentaBezPDV = 0;
            _VrednostDokumentaSaPDV = 0;
            _StatusOdjave = 0;
            _Napomena = string.Empty;
            _K_Ins = 0;
            _K_Upd = 0;
            _D_Ins = DateTime.MinValue;
            _D_Upd = DateTime.MinValue;
            _KorisnikUneo = string.Empty;
            _KorisnikIzmenio = string.Empty;
            _BrojFakture = string.Empty;
            _DatumFakture = DateTime.MinValue;
            _Fk_OrgJed = 0;
            _Sifra_OrgJed = 0;
            _Naziv_OrgJed = string.Empty;
        }

        /// <summary>
        /// Returns an empty string unless Fk_Dokument is above zero. Otherwise it takes template
        /// text 20883 and replaces "#" with Broj, "$" with Datum as a short date in the current
        /// culture, and "%" with text 168. For example, with Broj 15, each "#" in the template
        /// becomes "15".
        /// </summary>
        private string Get_Naslov_Stavke()
        {
            string sVrati = "";
            if (this.Fk_Dokument > 0)
            {
                sVrati = (Class1.EpH_GetTekstLekseme(20883).EpH_ToStringReplaceChar("#",this.Broj.ToString()).EpH_ToStringReplaceChar("$", this.Datum.ToShortDateString()).EpH_ToStringReplaceChar("%", Class1.EpH_GetTekstLekseme(168)));
            }

            return sVrati;
        }

        /// <summary>
        /// Builds the same way as Get_Naslov_Stavke from template 20883, but puts text 8816 in
        /// place of "%", so the two titles differ only in that inserted word.
        /// </summary>
        private string Get_Naslov_PovezanaDokumenta()
        {
            string sVrati = "";
            if (this.Fk_Dokument > 0)
            {
                sVrati = (Class1.EpH_GetTekstLekseme(20883).EpH_ToStringReplaceChar("#", this.Broj.ToString()).EpH_ToStringReplaceChar("$", this.Datum.ToShortDateString()).EpH_ToStringReplaceChar("%", Class1.EpH_GetTekstLekseme(8816)));
            }

            return sVrati;
        }

        #region IEpH_CustomPodatak

        /// <summary>
        /// The interface members below are set by neither constructor nor Anuliraj, so they keep
        /// the language defaults: false, 0 and null strings.
        /// </summary>
        private bool _DaliDefault;
        public bool DaliDefault
        {
            get { return _DaliDefault; }
            set { _DaliDefault = value; }
        }

        private string _DodatniPodatak1;
        public string DodatniPodatak1
        {
            get { return _DodatniPodatak1; }
            set { _DodatniPodatak1 = value; }
        }

        private string _DodatniPodatak2;
        public string DodatniPodatak2
        {
            get { return _DodatniPodatak2; }
            set { _DodatniPodatak2 = value; }
        }

        private string _DodatniPodatak3;
        public string DodatniPodatak3
        {
            get { return _DodatniPodatak3; }
            set { _DodatniPodatak3 = value; }
        }

        /// <summary>
        /// In the grouping list below, FkSt_1 is the key that groups items together and the value
        /// GetStavkeGrupisanjaArtikala compares against.
        /// </summary>
        private int _FkSt_1;
        public int FkSt_1
        {
            get { return _FkSt_1; }
            set { _FkSt_1 = value; }
        }

        private int _FkSt_2;
        public int FkSt_2
        {
            get { return _FkSt_2; }
            set { _FkSt_2 = value; }
        }

        /// <summary>
        /// Kept apart from Fk_Dokument, so the interface ID and the document key can hold different
        /// values.
        /// </summary>
        private int _ID_Interface;
        public int ID
        {
            get { return _ID_Interface; }
            set { _ID_Interface = value; }
        }

        private string _Sifra;
        public string Sifra
        {
            get { return _Sifra; }
            set { _Sifra = value; }
        }

        public void SetCustomPodatak(System.Data.DataRow dr)
        {
            if (dr != null)
            {
            }
        }

        private string _Naziv;
        public string Naziv
        {
            get { return _Naziv; }
            set { _Naziv = value; }
        }

        #endregion

    }

    /// <summary>
    /// Each inner list is one group whose items share an FkSt_1 value, and the group's key is read
    /// from its first item.
    /// </summary>
    [Serializable()]
    public class EpH_StavkeGrupisanjaArtikala_List : List<List<IEpH_CustomPodatak>>
    {
        public EpH_StavkeGrupisanjaArtikala_List()
        {
        }

        /// <summary>
        /// Copies the given groups in as they are; it does not regroup them or check that all items
        /// in an inner list share a key.
        /// </summary>
        public EpH_StavkeGrupisanjaArtikala_List(IEnumerable<List<IEpH_CustomPodatak>> kolekcija)
        {
            this.AddRange(kolekcija);
        }

        /// <summary>
        /// Returns a new empty list when no key is given. With a key, it returns the first group
        /// whose first item has that FkSt_1, or null when no group matches. OfType drops null inner
        /// lists before the test. An empty inner list makes l[0] throw, and the catch then leaves
        /// the empty list as the result. Because the search stops at the first match, an earlier
        /// group wins when the same key appears more than once.
        /// </summary>
        public List<IEpH_CustomPodatak> GetStavkeGrupisanjaArtikala(int? fk_vrsta_Grupisanja)
        {
            List<IEpH_CustomPodatak> lVrati = new List<IEpH_CustomPodatak>();
            if (fk_vrsta_Grupisanja != null)
            {
                try
                {
                    // Only the first item of each group is inspected, so the lookup relies on each
                    // group having been built by key, as in EpH_FillStavkeGrupisanjaArtikala_List.
                    lVrati = this.OfType<List<IEpH_CustomPodatak>>().FirstOrDefault(l => l[0].FkSt_1 == (int)fk_vrsta_Grupisanja);
                }
                catch
                {
                }
            }
            return lVrati;
        }

        /// <summary>
        /// Does nothing for a null or empty table. Each row needs the columns "id", "naziv",
        /// "sifra" and "FK_VG_Artikal", and the last of these becomes FkSt_1. New groups are
        /// appended after any groups already held and are never merged with them, so filling twice
        /// with the same key gives two groups for it, and the lookup then returns the older one.
        /// </summary>
        public void EpH_FillStavkeGrupisanjaArtikala_List(System.Data.DataTable dt)
        {
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    List<IEpH_CustomPodatak> stavke = new List<IEpH_CustomPodatak>();
                    // Rows are collected first and added only after the whole table has been read,
                    // so a failing row or a missing column discards the whole batch and leaves the
                    // list as it was.
                    try
                    {
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            stavke.Add(new EpH_CustomPodatak()
                            {
                                ID = dr["id"].AspToInt32(),
                                Naziv = dr["naziv"].ToString(),
                                Sifra = dr["sifra"].ToString(),
                                FkSt_1 = dr["FK_VG_Artikal"].AspToInt32()
                            });
                        }
                        // GroupBy keeps the order in which keys first appear. For example, rows
                        // with keys 3, 5, 3 give two groups: key 3 holding the first and third
                        // rows, then key 5 holding the second row.
                        this.AddRange(stavke.GroupBy(x => x.FkSt_1)
                              .Select(g => g.ToList()).ToList());
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
