/*
 * Holds one row of article and book data as plain fields. The values are copied from an ADO.NET
 * DataRow or DataRowView by column name and exposed through get/set properties. Every constructor
 * first calls Anuliraj, which sets each field to zero, an empty string, false or
 * DateTime.MinValue. The row-based constructors then call Popuni, which resets again and copies
 * each column that is not DBNull, so a DBNull column leaves its field at that default rather than
 * null. Integer, date and boolean columns go through AspToInt32, AspToDateTime and AspToBoolean,
 * text columns through ToString, and the class is marked Serializable with only int, string, bool
 * and DateTime fields.
 */
using System;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// - Opis komponente: Podrazumevana šablon klasa
    /// </summary>
	[Serializable]
	public class EpH_ArtikalKnjiga
	{
		#region PRIVATE POLJA
        /// <summary>
        /// _Pk_Id and _Id are separate int fields read from the Pk_Id and Id columns; nothing in
        /// this class links or compares them, and both start at 0 after Anuliraj.
        /// </summary>
        private int _Pk_Id;
        private int _Id;
        /// <summary>
        /// _Sifra is an int, while _Stara_Sifra and _Alfa_Sifra are strings; Popuni reads the first
        /// through AspToInt32 and the other two through ToString, so the column types the query
        /// returns must suit those conversions.
        /// </summary>
        private int _Sifra;
        private string _Stara_Sifra;
        private string _Alfa_Sifra;
        private string _Naziv;
        private string _Originalni_Naziv;
        private string _Napomena;
        private string _Opis;
        private string _Barkod;
        /// <summary>
        /// From here most related values come as a group sharing one suffix: an int Fk_ field, a
        /// Sifra_ field and a string Naziv_ field, each filled from the column of the same name.
        /// Popuni fills each member on its own, so one of the three can hold a value while the
        /// others stay at their defaults because their columns were DBNull.
        /// </summary>
        private int _Fk_RobnaGrupa;
        /// <summary>
        /// Unlike most groups, Sifra_RobnaGrupa is a string, as is Sifra_RobnaGrupaKategorija
        /// further down; every other Sifra_ field in the class is an int, so code moving values
        /// between them must convert.
        /// </summary>
        private string _Sifra_RobnaGrupa;
        private string _Naziv_RobnaGrupa;
        private int _Fk_PoreskaStopa;
        private int _Sifra_PoreskaStopa;
        private string _Naziv_PoreskaStopa;
        private int _Fk_Uzrast;
        private int _Sifra_Uzrast;
        private string _Naziv_Uzrast;
        private int _Fk_ProizvodjacIzdavac;
        private int _Sifra_ProizvodjacIzdavac;
        private string _Naziv_ProizvodjacIzdavac;
        private int _Fk_Dobavljac;
        private int _Sifra_Dobavljac;
        private string _Naziv_Dobavljac;
        private int _Fk_Format;
        private int _Sifra_Format;
        private string _Naziv_Format;
        /// <summary>
        /// _brojStrana and _tezina are plain ints outside any group; a DBNull column leaves them at
        /// 0, which cannot be told apart from a stored 0.
        /// </summary>
        private int _brojStrana;
        private int _Fk_Povez;
        private int _Sifra_Povez;
        private string _Naziv_Povez;
        private int _Fk_Pismo;
        private int _Sifra_Pismo;
        private string _Naziv_Pismo;
        private int _tezina;
        private int _Fk_Zona;
        private int _Sifra_Zona;
        private string _Naziv_Zona;
        private int _Fk_Status;
        private int _Sifra_Status;
        private string _Naziv_Status;
        private int _Fk_ZemljaPorekla;
        private int _Sifra_ZemljaPorekla;
        private string _Naziv_ZemljaPorekla;
        private int _Fk_ZemljaUvoza;
        private int _Sifra_ZemljaUvoza;
        private string _Naziv_ZemljaUvoza;
        /// <summary>
        /// _GodinaUvoza is kept as a string, not a number or date, and defaults to an empty string;
        /// _GodinaIzdanja below follows the same rule.
        /// </summary>
        private string _GodinaUvoza;
        private int _Fk_Uvoznik;
        private int _Sifra_Uvoznik;
        private string _Naziv_Uvoznik;
        private int _Fk_VlasnikKomisiona;
        private int _Sifra_VlasnikKomisiona;
        private string _Naziv_VlasnikKomisiona;
        /// <summary>
        /// _K_Ins and _K_Upd are int values kept next to the name strings _KorisnikUneo and
        /// _KorisnikIzmenio; the class stores both forms side by side and never derives one from
        /// the other.
        /// </summary>
        private int _K_Ins;
        private string _KorisnikUneo;
        private int _K_Upd;
        private string _KorisnikIzmenio;
        /// <summary>
        /// _D_Ins and _D_Upd are plain DateTime values, not nullable ones, and default to
        /// DateTime.MinValue, so a caller checking whether a date was loaded must compare against
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _D_Ins;
        private DateTime _D_Upd;
        private int _Fk_VrstaArtikla;
        private int _Sifra_VrstaArtikla;
        private string _Naziv_VrstaArtikla;
        private int _Fk_RobnaGrupaKategorija;
        private string _Sifra_RobnaGrupaKategorija;
        private string _Naziv_RobnaGrupaKategorija;
        /// <summary>
        /// _ISBN, _Autor and _Prevodilac are free text stored exactly as ToString returns it; no
        /// format check or normalization is done on the ISBN here.
        /// </summary>
        private string _ISBN;
        private string _Autor;
        private string _Prevodilac;
        private string _GodinaIzdanja;
        /// <summary>
        /// _Prevedena defaults to false; once loaded, a DBNull column cannot be told apart from a
        /// stored false.
        /// </summary>
        private bool _Prevedena;
        private int _Fk_Jezik;
        private int _Sifra_Jezik;
        private string _Naziv_Jezik;
        /// <summary>
        /// _sifra_prikaz and _dobavljac_sifra_artikla are strings that Popuni reads from columns
        /// named by these same lower-case literals.
        /// </summary>
        private string _sifra_prikaz;
        private string _dobavljac_sifra_artikla;
        /// <summary>
        /// The tip_artikla_ group has four members: an int id and an int sifra plus a string naziv
        /// and a string hex, all copied as they are; the hex string is stored without parsing.
        /// </summary>
        private int _tip_artikla_id;
        private int _tip_artikla_sifra;
        private string _tip_artikla_naziv;
        private string _tip_artikla_hex;
        /// <summary>
        /// The Brend and JME groups follow the usual pattern of an int Fk_, an int Sifra_ and a
        /// string Naziv_.
        /// </summary>
        private int _Fk_Brend;
        private int _Sifra_Brend;
        private string _Naziv_Brend;
        private int _Fk_JME;
        private int _Sifra_JME;
        private string _Naziv_JME;
		#endregion

        #region PROPERTIES
        /// <summary>
        /// Every property is a direct get/set on its private field with no validation or change
        /// notification, so a value set here is kept until Anuliraj is called.
        /// </summary>
        public int Pk_Id
        {
            get { return this._Pk_Id; }
            set { this._Pk_Id = value; }
        }
        public int Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }
        public int Sifra
        {
            get { return this._Sifra; }
            set { this._Sifra = value; }
        }
        public string Stara_Sifra
        {
            get { return this._Stara_Sifra; }
            set { this._Stara_Sifra = value; }
        }
        public string Alfa_Sifra
        {
            get { return this._Alfa_Sifra; }
            set { this._Alfa_Sifra = value; }
        }
        public string Naziv
        {
            get { return this._Naziv; }
            set { this._Naziv = value; }
        }
        public string Originalni_Naziv
        {
            get { return this._Originalni_Naziv; }
            set { this._Originalni_Naziv = value; }
        }
        public string Napomena
        {
            get { return this._Napomena; }
            set { this._Napomena = value; }
        }
        public string Opis
        {
            get { return this._Opis; }
            set { this._Opis = value; }
        }
        public string Barkod
        {
            get { return this._Barkod; }
            set { this._Barkod = value; }
        }
        public int Fk_RobnaGrupa
        {
            get { return this._Fk_RobnaGrupa; }
            set { this._Fk_RobnaGrupa = value; }
        }
        public string Sifra_RobnaGrupa
        {
            get { return this._Sifra_RobnaGrupa; }
            set { this._Sifra_RobnaGrupa = value; }
        }
        public string Naziv_RobnaGrupa
        {
            get { return this._Naziv_RobnaGrupa; }
            set { this._Naziv_RobnaGrupa = value; }
        }
        public int Fk_PoreskaStopa
        {
            get { return this._Fk_PoreskaStopa; }
            set { this._Fk_PoreskaStopa = value; }
        }
        public int Sifra_PoreskaStopa
        {
            get { return this._Sifra_PoreskaStopa; }
            set { this._Sifra_PoreskaStopa = value; }
        }
        public string Naziv_PoreskaStopa
        {
            get { return this._Naziv_PoreskaStopa; }
            set { this._Naziv_PoreskaStopa = value; }
        }
        public int Fk_Uzrast
        {
            get { return this._Fk_Uzrast; }
            set { this._Fk_Uzrast = value; }
        }
        public int Sifra_Uzrast
        {
            get { return this._Sifra_Uzrast; }
            set { this._Sifra_Uzrast = value; }
        }
        public string Naziv_Uzrast
        {
            get { return this._Naziv_Uzrast; }
            set { this._Naziv_Uzrast = value; }
        }
        public int Fk_ProizvodjacIzdavac
        {
            get { return this._Fk_ProizvodjacIzdavac; }
            set { this._Fk_ProizvodjacIzdavac = value; }
        }
        public int Sifra_ProizvodjacIzdavac
        {
            get { return this._Sifra_ProizvodjacIzdavac; }
            set { this._Sifra_ProizvodjacIzdavac = value; }
        }
        public string Naziv_ProizvodjacIzdavac
        {
            get { return this._Naziv_ProizvodjacIzdavac; }
            set { this._Naziv_ProizvodjacIzdavac = value; }
        }
        public int Fk_Dobavljac
        {
            get { return this._Fk_Dobavljac; }
            set { this._Fk_Dobavljac = value; }
        }
        public int Sifra_Dobavljac
        {
            get { return this._Sifra_Dobavljac; }
            set { this._Sifra_Dobavljac = value; }
        }
        public string Naziv_Dobavljac
        {
            get { return this._Naziv_Dobavljac; }
            set { this._Naziv_Dobavljac = value; }
        }
        public int Fk_Format
        {
            get { return this._Fk_Format; }
            set { this._Fk_Format = value; }
        }
        public int Sifra_Format
        {
            get { return this._Sifra_Format; }
            set { this._Sifra_Format = value; }
        }
        public string Naziv_Format
        {
            get { return this._Naziv_Format; }
            set { this._Naziv_Format = value; }
        }
        /// <summary>
        /// brojStrana and tezina keep the lower-case spelling of their fields; Popuni reads columns
        /// by its own string literals, so renaming a property does not change which column fills
        /// it.
        /// </summary>
        public int brojStrana
        {
            get { return this._brojStrana; }
            set { this._brojStrana = value; }
        }
        public int Fk_Povez
        {
            get { return this._Fk_Povez; }
            set { this._Fk_Povez = value; }
        }
        public int Sifra_Povez
        {
            get { return this._Sifra_Povez; }
            set { this._Sifra_Povez = value; }
        }
        public string Naziv_Povez
        {
            get { return this._Naziv_Povez; }
            set { this._Naziv_Povez = value; }
        }
        public int Fk_Pismo
        {
            get { return this._Fk_Pismo; }
            set { this._Fk_Pismo = value; }
        }
        public int Sifra_Pismo
        {
            get { return this._Sifra_Pismo; }
            set { this._Sifra_Pismo = value; }
        }
        public string Naziv_Pismo
        {
            get { return this._Naziv_Pismo; }
            set { this._Naziv_Pismo = value; }
        }
        public int tezina
        {
            get { return this._tezina; }
            set { this._tezina = value; }
        }
        public int Fk_Zona
        {
            get { return this._Fk_Zona; }
            set { this._Fk_Zona = value; }
        }
        public int Sifra_Zona
        {
            get { return this._Sifra_Zona; }
            set { this._Sifra_Zona = value; }
        }
        public string Naziv_Zona
        {
            get { return this._Naziv_Zona; }
            set { this._Naziv_Zona = value; }
        }
        public int Fk_Status
        {
            get { return this._Fk_Status; }
            set { this._Fk_Status = value; }
        }
        public int Sifra_Status
        {
            get { return this._Sifra_Status; }
            set { this._Sifra_Status = value; }
        }
        public string Naziv_Status
        {
            get { return this._Naziv_Status; }
            set { this._Naziv_Status = value; }
        }
        public int Fk_ZemljaPorekla
        {
            get { return this._Fk_ZemljaPorekla; }
            set { this._Fk_ZemljaPorekla = value; }
        }
        public int Sifra_ZemljaPorekla
        {
            get { return this._Sifra_ZemljaPorekla; }
            set { this._Sifra_ZemljaPorekla = value; }
        }
        public string Naziv_ZemljaPorekla
        {
            get { return this._Naziv_ZemljaPorekla; }
            set { this._Naziv_ZemljaPorekla = value; }
        }
        public int Fk_ZemljaUvoza
        {
            get { return this._Fk_ZemljaUvoza; }
            set { this._Fk_ZemljaUvoza = value; }
        }
        public int Sifra_ZemljaUvoza
        {
            get { return this._Sifra_ZemljaUvoza; }
            set { this._Sifra_ZemljaUvoza = value; }
        }
        public string Naziv_ZemljaUvoza
        {
            get { return this._Naziv_ZemljaUvoza; }
            set { this._Naziv_ZemljaUvoza = value; }
        }
        public string GodinaUvoza
        {
            get { return this._GodinaUvoza; }
            set { this._GodinaUvoza = value; }
        }
        public int Fk_Uvoznik
        {
            get { return this._Fk_Uvoznik; }
            set { this._Fk_Uvoznik = value; }
        }
        public int Sifra_Uvoznik
        {
            get { return this._Sifra_Uvoznik; }
            set { this._Sifra_Uvoznik = value; }
        }
        public string Naziv_Uvoznik
        {
            get { return this._Naziv_Uvoznik; }
            set { this._Naziv_Uvoznik = value; }
        }
        public int Fk_VlasnikKomisiona
        {
            get { return this._Fk_VlasnikKomisiona; }
            set { this._Fk_VlasnikKomisiona = value; }
        }
        public int Sifra_VlasnikKomisiona
        {
            get { return this._Sifra_VlasnikKomisiona; }
            set { this._Sifra_VlasnikKomisiona = value; }
        }
        public string Naziv_VlasnikKomisiona
        {
            get { return this._Naziv_VlasnikKomisiona; }
            set { this._Naziv_VlasnikKomisiona = value; }
        }
        public int K_Ins
        {
            get { return this._K_Ins; }
            set { this._K_Ins = value; }
        }
        public string KorisnikUneo
        {
            get { return this._KorisnikUneo; }
            set { this._KorisnikUneo = value; }
        }
        public int K_Upd
        {
            get { return this._K_Upd; }
            set { this._K_Upd = value; }
        }
        public string KorisnikIzmenio
        {
            get { return this._KorisnikIzmenio; }
            set { this._KorisnikIzmenio = value; }
        }
        /// <summary>
        /// D_Ins returns DateTime.MinValue when the row held DBNull or no row was given; D_Upd
        /// below works the same way.
        /// </summary>
        public DateTime D_Ins
        {
            get { return this._D_Ins; }
            set { this._D_Ins = value; }
        }
        public DateTime D_Upd
        {
            get { return this._D_Upd; }
            set { this._D_Upd = value; }
        }
        public int Fk_VrstaArtikla
        {
            get { return this._Fk_VrstaArtikla; }
            set { this._Fk_VrstaArtikla = value; }
        }
        public int Sifra_VrstaArtikla
        {
            get { return this._Sifra_VrstaArtikla; }
            set { this._Sifra_VrstaArtikla = value; }
        }
        public string Naziv_VrstaArtikla
        {
            get { return this._Naziv_VrstaArtikla; }
            set { this._Naziv_VrstaArtikla = value; }
        }
        public int Fk_RobnaGrupaKategorija
        {
            get { return this._Fk_RobnaGrupaKategorija; }
            set { this._Fk_RobnaGrupaKategorija = value; }
        }
        public string Sifra_RobnaGrupaKategorija
        {
            get { return this._Sifra_RobnaGrupaKategorija; }
            set { this._Sifra_RobnaGrupaKategorija = value; }
        }
        public string Naziv_RobnaGrupaKategorija
        {
            get { return this._Naziv_RobnaGrupaKategorija; }
            set { this._Naziv_RobnaGrupaKategorija = value; }
        }
        public string ISBN
        {
            get { return this._ISBN; }
            set { this._ISBN = value; }
        }
        public string Autor
        {
            get { return this._Autor; }
            set { this._Autor = value; }
        }
        public string Prevodilac
        {
            get { return this._Prevodilac; }
            set { this._Prevodilac = value; }
        }
        public string GodinaIzdanja
        {
            get { return this._GodinaIzdanja; }
            set { this._GodinaIzdanja = value; }
        }
        public bool Prevedena
        {
            get { return this._Prevedena; }
            set { this._Prevedena = value; }
        }
        public int Fk_Jezik
        {
            get { return this._Fk_Jezik; }
            set { this._Fk_Jezik = value; }
        }
        public int Sifra_Jezik
        {
            get { return this._Sifra_Jezik; }
            set { this._Sifra_Jezik = value; }
        }
        public string Naziv_Jezik
        {
            get { return this._Naziv_Jezik; }
            set { this._Naziv_Jezik = value; }
        }
        public string sifra_prikaz
        {
            get { return this._sifra_prikaz; }
            set { this._sifra_prikaz = value; }
        }
        public string dobavljac_sifra_artikla
        {
            get { return this._dobavljac_sifra_artikla; }
            set { this._dobavljac_sifra_artikla = value; }
        }
        public int tip_artikla_id
        {
            get { return this._tip_artikla_id; }
            set { this._tip_artikla_id = value; }
        }
        public int tip_artikla_sifra
        {
            get { return this._tip_artikla_sifra; }
            set { this._tip_artikla_sifra = value; }
        }
        public string tip_artikla_naziv
        {
            get { return this._tip_artikla_naziv; }
            set { this._tip_artikla_naziv = value; }
        }
        public string tip_artikla_hex
        {
            get { return this._tip_artikla_hex; }
            set { this._tip_artikla_hex = value; }
        }
        public int Fk_Brend
        {
            get { return this._Fk_Brend; }
            set { this._Fk_Brend = value; }
        }
        public int Sifra_Brend
        {
            get { return this._Sifra_Brend; }
            set { this._Sifra_Brend = value; }
        }
        public string Naziv_Brend
        {
            get { return this._Naziv_Brend; }
            set { this._Naziv_Brend = value; }
        }
        public int Fk_JME
        {
            get { return this._Fk_JME; }
            set { this._Fk_JME = value; }
        }
        public int Sifra_JME
        {
            get { return this._Sifra_JME; }
            set { this._Sifra_JME = value; }
        }
        public string Naziv_JME
        {
            get { return this._Naziv_JME; }
            set { this._Naziv_JME = value; }
        }
        #endregion

		#region CTOR
        /// <summary>
        /// Kreiranje šablon klase iz zadate DataRow kolekcije
        /// </summary>
        /// <param name="dr">DataRow kolekcija</param>
		public EpH_ArtikalKnjiga(DataRow dr)
		{
			// Fields start at their defaults here, and Popuni then reads every listed column from
			// dr. A null dr throws a NullReferenceException in Popuni, and a column missing from
			// the row's table makes the DataRow indexer throw, so construction fails rather than
			// returning a partly filled object.
			Anuliraj();
			Popuni(dr);
		}
		/// <summary>
		/// Objekat se kreira i anulira
		/// </summary>
		public EpH_ArtikalKnjiga()
		{
			// Produces an object with every field at its default (0, empty string, false or
			// DateTime.MinValue), ready for callers to set properties one by one.
			Anuliraj();
		}
		/**
		 * Po zavrsetku kreiranja objekta, anuliraj ga i kreiraj nov objekat
		 * preko DataRowView objekta
		 **/
		/// <summary>
		/// Objekat se kreira, anulira, i popunjava iz DataRowView ili DataRow objekta
		/// </summary>
		public EpH_ArtikalKnjiga(Object current)
		{
			// Resetting first means every exit below leaves a fully defaulted object rather than
			// one with unset fields, including the early return on null and an argument of any
			// other type.
			Anuliraj();
			if(current == null) return;
            // The as casts test the runtime type without throwing; the DataRowView test comes
            // first, and the argument is tried as a DataRow only if that test fails.
            DataRowView drv = current as DataRowView;
			
            // A DataRowView wraps a row rather than being one, so Popuni is given the DataRow
            // under it.
            if (drv != null)
            {
                // The Row null check keeps Popuni from being called with null, which would throw
                // on the first column lookup.
                if (drv.Row != null) Popuni(drv.Row);
            }
            else
            {
                // An object that is neither a DataRowView nor a DataRow falls through both
                // branches without an error. Passing a string, for example, silently yields an
                // empty object.
                DataRow dr = current as DataRow;
                if (dr != null)
                {
                    Popuni(dr);
                }
            }
		}
		#endregion

		#region METHODS
		/// <summary>
		/// Kreiranje šablon klase iz zadate DataRow kolekcije
		/// </summary>
		/// <param name="dr"></param>
		private void Popuni(DataRow dr)
		{
			// Clearing again here means each DBNull column leaves its field at the default rather
			// than at any value it held before the call.
			Anuliraj();

            #region Ucitavanje
            // Each column is looked up by name twice, once for the DBNull test and once for the
            // read, and every column listed must exist in the row's table. For example, a row
            // whose Naziv is DBNull and whose Sifra holds 42 ends with _Naziv as an empty string
            // and _Sifra as whatever AspToInt32 returns for 42.
            if (dr["Pk_Id"] != DBNull.Value) this._Pk_Id = dr["Pk_Id"].AspToInt32();
            if (dr["Id"] != DBNull.Value) this._Id = dr["Id"].AspToInt32();
            if (dr["Sifra"] != DBNull.Value) this._Sifra = dr["Sifra"].AspToInt32();
            // Text columns use ToString on the boxed value, so a non-string column such as a
            // number is stored in its default string form rather than rejected.
            if (dr["Stara_Sifra"] != DBNull.Value) this._Stara_Sifra = dr["Stara_Sifra"].ToString();
            if (dr["Alfa_Sifra"] != DBNull.Value) this._Alfa_Sifra = dr["Alfa_Sifra"].ToString();
            if (dr["Naziv"] != DBNull.Value) this._Naziv = dr["Naziv"].ToString();
            if (dr["Originalni_Naziv"] != DBNull.Value) this._Originalni_Naziv = dr["Originalni_Naziv"].ToString();
            if (dr["Napomena"] != DBNull.Value) this._Napomena = dr["Napomena"].ToString();
            if (dr["Opis"] != DBNull.Value) this._Opis = dr["Opis"].ToString();
            if (dr["Barkod"] != DBNull.Value) this._Barkod = dr["Barkod"].ToString();
            if (dr["Fk_RobnaGrupa"] != DBNull.Value) this._Fk_RobnaGrupa = dr["Fk_RobnaGrupa"].AspToInt32();
            // Sifra_RobnaGrupa is read with ToString because its field is a string, while
            // Sifra_PoreskaStopa two lines below goes through AspToInt32; each column's conversion
            // follows its field's type.
            if (dr["Sifra_RobnaGrupa"] != DBNull.Value) this._Sifra_RobnaGrupa = dr["Sifra_RobnaGrupa"].ToString();
            if (dr["Naziv_RobnaGrupa"] != DBNull.Value) this._Naziv_RobnaGrupa = dr["Naziv_RobnaGrupa"].ToString();
            if (dr["Fk_PoreskaStopa"] != DBNull.Value) this._Fk_PoreskaStopa = dr["Fk_PoreskaStopa"].AspToInt32();
            if (dr["Sifra_PoreskaStopa"] != DBNull.Value) this._Sifra_PoreskaStopa = dr["Sifra_PoreskaStopa"].AspToInt32();
            if (dr["Naziv_PoreskaStopa"] != DBNull.Value) this._Naziv_PoreskaStopa = dr["Naziv_PoreskaStopa"].ToString();
            if (dr["Fk_Uzrast"] != DBNull.Value) this._Fk_Uzrast = dr["Fk_Uzrast"].AspToInt32();
            if (dr["Sifra_Uzrast"] != DBNull.Value) this._Sifra_Uzrast = dr["Sifra_Uzrast"].AspToInt32();
            if (dr["Naziv_Uzrast"] != DBNull.Value) this._Naziv_Uzrast = dr["Naziv_Uzrast"].ToString();
            if (dr["Fk_ProizvodjacIzdavac"] != DBNull.Value) this._Fk_ProizvodjacIzdavac = dr["Fk_ProizvodjacIzdavac"].AspToInt32();
            if (dr["Sifra_ProizvodjacIzdavac"] != DBNull.Value) this._Sifra_ProizvodjacIzdavac = dr["Sifra_ProizvodjacIzdavac"].AspToInt32();
            if (dr["Naziv_ProizvodjacIzdavac"] != DBNull.Value) this._Naziv_ProizvodjacIzdavac = dr["Naziv_ProizvodjacIzdavac"].ToString();
            if (dr["Fk_Dobavljac"] != DBNull.Value) this._Fk_Dobavljac = dr["Fk_Dobavljac"].AspToInt32();
            if (dr["Sifra_Dobavljac"] != DBNull.Value) this._Sifra_Dobavljac = dr["Sifra_Dobavljac"].AspToInt32();
            if (dr["Naziv_Dobavljac"] != DBNull.Value) this._Naziv_Dobavljac = dr["Naziv_Dobavljac"].ToString();
            if (dr["Fk_Format"] != DBNull.Value) this._Fk_Format = dr["Fk_Format"].AspToInt32();
            if (dr["Sifra_Format"] != DBNull.Value) this._Sifra_Format = dr["Sifra_Format"].AspToInt32();
            if (dr["Naziv_Format"] != DBNull.Value) this._Naziv_Format = dr["Naziv_Format"].ToString();
            if (dr["brojStrana"] != DBNull.Value) this._brojStrana = dr["brojStrana"].AspToInt32();
            if (dr["Fk_Povez"] != DBNull.Value) this._Fk_Povez = dr["Fk_Povez"].AspToInt32();
            if (dr["Sifra_Povez"] != DBNull.Value) this._Sifra_Povez = dr["Sifra_Povez"].AspToInt32();
            if (dr["Naziv_Povez"] != DBNull.Value) this._Naziv_Povez = dr["Naziv_Povez"].ToString();
            if (dr["Fk_Pismo"] != DBNull.Value) this._Fk_Pismo = dr["Fk_Pismo"].AspToInt32();
            if (dr["Sifra_Pismo"] != DBNull.Value) this._Sifra_Pismo = dr["Sifra_Pismo"].AspToInt32();
            if (dr["Naziv_Pismo"] != DBNull.Value) this._Naziv_Pismo = dr["Naziv_Pismo"].ToString();
            if (dr["tezina"] != DBNull.Value) this._tezina = dr["tezina"].AspToInt32();
            if (dr["Fk_Zona"] != DBNull.Value) this._Fk_Zona = dr["Fk_Zona"].AspToInt32();
            if (dr["Sifra_Zona"] != DBNull.Value) this._Sifra_Zona = dr["Sifra_Zona"].AspToInt32();
            if (dr["Naziv_Zona"] != DBNull.Value) this._Naziv_Zona = dr["Naziv_Zona"].ToString();
            if (dr["Fk_Status"] != DBNull.Value) this._Fk_Status = dr["Fk_Status"].AspToInt32();
            if (dr["Sifra_Status"] != DBNull.Value) this._Sifra_Status = dr["Sifra_Status"].AspToInt32();
            if (dr["Naziv_Status"] != DBNull.Value) this._Naziv_Status = dr["Naziv_Status"].ToString();
            if (dr["Fk_ZemljaPorekla"] != DBNull.Value) this._Fk_ZemljaPorekla = dr["Fk_ZemljaPorekla"].AspToInt32();
            if (dr["Sifra_ZemljaPorekla"] != DBNull.Value) this._Sifra_ZemljaPorekla = dr["Sifra_ZemljaPorekla"].AspToInt32();
            if (dr["Naziv_ZemljaPorekla"] != DBNull.Value) this._Naziv_ZemljaPorekla = dr["Naziv_ZemljaPorekla"].ToString();
            if (dr["Fk_ZemljaUvoza"] != DBNull.Value) this._Fk_ZemljaUvoza = dr["Fk_ZemljaUvoza"].AspToInt32();
            if (dr["Sifra_ZemljaUvoza"] != DBNull.Value) this._Sifra_ZemljaUvoza = dr["Sifra_ZemljaUvoza"].AspToInt32();
            if (dr["Naziv_ZemljaUvoza"] != DBNull.Value) this._Naziv_ZemljaUvoza = dr["Naziv_ZemljaUvoza"].ToString();
            // GodinaUvoza goes through ToString, so a numeric year column is kept in its text form
            // rather than as a number.
            if (dr["GodinaUvoza"] != DBNull.Value) this._GodinaUvoza = dr["GodinaUvoza"].ToString();
            if (dr["Fk_Uvoznik"] != DBNull.Value) this._Fk_Uvoznik = dr["Fk_Uvoznik"].AspToInt32();
            if (dr["Sifra_Uvoznik"] != DBNull.Value) this._Sifra_Uvoznik = dr["Sifra_Uvoznik"].AspToInt32();
            if (dr["Naziv_Uvoznik"] != DBNull.Value) this._Naziv_Uvoznik = dr["Naziv_Uvoznik"].ToString();
            if (dr["Fk_VlasnikKomisiona"] != DBNull.Value) this._Fk_VlasnikKomisiona = dr["Fk_VlasnikKomisiona"].AspToInt32();
            if (dr["Sifra_VlasnikKomisiona"] != DBNull.Value) this._Sifra_VlasnikKomisiona = dr["Sifra_VlasnikKomisiona"].AspToInt32();
            if (dr["Naziv_VlasnikKomisiona"] != DBNull.Value) this._Naziv_VlasnikKomisiona = dr["Naziv_VlasnikKomisiona"].ToString();
            if (dr["K_Ins"] != DBNull.Value) this._K_Ins = dr["K_Ins"].AspToInt32();
            if (dr["KorisnikUneo"] != DBNull.Value) this._KorisnikUneo = dr["KorisnikUneo"].ToString();
            if (dr["K_Upd"] != DBNull.Value) this._K_Upd = dr["K_Upd"].AspToInt32();
            if (dr["KorisnikIzmenio"] != DBNull.Value) this._KorisnikIzmenio = dr["KorisnikIzmenio"].ToString();
            // Dates go through AspToDateTime only when the column is not DBNull; otherwise the
            // field keeps DateTime.MinValue from Anuliraj.
            if (dr["D_Ins"] != DBNull.Value) this._D_Ins = dr["D_Ins"].AspToDateTime();
            if (dr["D_Upd"] != DBNull.Value) this._D_Upd = dr["D_Upd"].AspToDateTime();
            if (dr["Fk_VrstaArtikla"] != DBNull.Value) this._Fk_VrstaArtikla = dr["Fk_VrstaArtikla"].AspToInt32();
            if (dr["Sifra_VrstaArtikla"] != DBNull.Value) this._Sifra_VrstaArtikla = dr["Sifra_VrstaArtikla"].AspToInt32();
            if (dr["Naziv_VrstaArtikla"] != DBNull.Value) this._Naziv_VrstaArtikla = dr["Naziv_VrstaArtikla"].ToString();
            if (dr["Fk_RobnaGrupaKategorija"] != DBNull.Value) this._Fk_RobnaGrupaKategorija = dr["Fk_RobnaGrupaKategorija"].AspToInt32();
            if (dr["Sifra_RobnaGrupaKategorija"] != DBNull.Value) this._Sifra_RobnaGrupaKategorija = dr["Sifra_RobnaGrupaKategorija"].ToString();
            if (dr["Naziv_RobnaGrupaKategorija"] != DBNull.Value) this._Naziv_RobnaGrupaKategorija = dr["Naziv_RobnaGrupaKategorija"].ToString();
            if (dr["ISBN"] != DBNull.Value) this._ISBN = dr["ISBN"].ToString();
            if (dr["Autor"] != DBNull.Value) this._Autor = dr["Autor"].ToString();
            if (dr["Prevodilac"] != DBNull.Value) this._Prevodilac = dr["Prevodilac"].ToString();
            if (dr["GodinaIzdanja"] != DBNull.Value) this._GodinaIzdanja = dr["GodinaIzdanja"].ToString();
            // Prevedena is the only column read through AspToBoolean; a DBNull value leaves it
            // false.
            if (dr["Prevedena"] != DBNull.Value) this._Prevedena = dr["Prevedena"].AspToBoolean();
            if (dr["Fk_Jezik"] != DBNull.Value) this._Fk_Jezik = dr["Fk_Jezik"].AspToInt32();
            if (dr["Sifra_Jezik"] != DBNull.Value) this._Sifra_Jezik = dr["Sifra_Jezik"].AspToInt32();
            if (dr["Naziv_Jezik"] != DBNull.Value) this._Naziv_Jezik = dr["Naziv_Jezik"].ToString();
            if (dr["sifra_prikaz"] != DBNull.Value) this._sifra_prikaz = dr["sifra_prikaz"].ToString();
            if (dr["dobavljac_sifra_artikla"] != DBNull.Value) this._dobavljac_sifra_artikla = dr["dobavljac_sifra_artikla"].ToString();
            if (dr["tip_artikla_id"] != DBNull.Value) this._tip_artikla_id = dr["tip_artikla_id"].AspToInt32();
            if (dr["tip_artikla_sifra"] != DBNull.Value) this._tip_artikla_sifra = dr["tip_artikla_sifra"].AspToInt32();
            if (dr["tip_artikla_naziv"] != DBNull.Value) this._tip_artikla_naziv = dr["tip_artikla_naziv"].ToString();
            // tip_artikla_hex is copied as text with no parsing or format check.
            if (dr["tip_artikla_hex"] != DBNull.Value) this._tip_artikla_hex = dr["tip_artikla_hex"].ToString();
            if (dr["Fk_Brend"] != DBNull.Value) this._Fk_Brend = dr["Fk_Brend"].AspToInt32();
            if (dr["Sifra_Brend"] != DBNull.Value) this._Sifra_Brend = dr["Sifra_Brend"].AspToInt32();
            if (dr["Naziv_Brend"] != DBNull.Value) this._Naziv_Brend = dr["Naziv_Brend"].ToString();
            if (dr["Fk_JME"] != DBNull.Value) this._Fk_JME = dr["Fk_JME"].AspToInt32();
            if (dr["Sifra_JME"] != DBNull.Value) this._Sifra_JME = dr["Sifra_JME"].AspToInt32();
            // Naziv_JME is the last column read. A new column needs a field, a property, a line
            // here and a reset in Anuliraj; without the reset, a DBNull string column would leave
            // its field null instead of empty.
            if (dr["Naziv_JME"] != DBNull.Value) this._Naziv_JME = dr["Naziv_JME"].ToString();
            #endregion

		}
		/// <summary>
		/// Anulainje se sva polja, string i numerička
		/// </summary>
		public void Anuliraj()
		{
            // Sets each field to a fixed default by its type: ints to 0, strings to string.Empty,
            // the bool to false and both DateTime fields to DateTime.MinValue. Because this method
            // is public, calling it on a loaded object wipes every value, including Pk_Id and Id.
            _Pk_Id = 0;
            _Id = 0;
            _Sifra = 0;
            // Strings reset to string.Empty rather than null, so after construction the string
            // properties return a non-null value unless a caller sets one to null.
            _Stara_Sifra = string.Empty;
            _Alfa_Sifra = string.Empty;
            _Naziv = string.Empty;
            _Originalni_Naziv = string.Empty;
            _Napomena = string.Empty;
            _Opis = string.Empty;
            _Barkod = string.Empty;
            _Fk_RobnaGrupa = 0;
            _Sifra_RobnaGrupa = string.Empty;
            _Naziv_RobnaGrupa = string.Empty;
            _Fk_PoreskaStopa = 0;
            _Sifra_PoreskaStopa = 0;
            _Naziv_PoreskaStopa = string.Empty;
            _Fk_Uzrast = 0;
            _Sifra_Uzrast = 0;
            _Naziv_Uzrast = string.Empty;
            _Fk_ProizvodjacIzdavac = 0;
            _Sifra_ProizvodjacIzdavac = 0;
            _Naziv_ProizvodjacIzdavac = string.Empty;
            _Fk_Dobavljac = 0;
            _Sifra_Dobavljac = 0;
            _Naziv_Dobavljac = string.Empty;
            _Fk_Format = 0;
            _Sifra_Format = 0;
            _Naziv_Format = string.Empty;
            _brojStrana = 0;
            _Fk_Povez = 0;
            _Sifra_Povez = 0;
            _Naziv_Povez = string.Empty;
            _Fk_Pismo = 0;
            _Sifra_Pismo = 0;
            _Naziv_Pismo = string.Empty;
            _tezina = 0;
            _Fk_Zona = 0;
            _Sifra_Zona = 0;
            _Naziv_Zona = string.Empty;
            _Fk_Status = 0;
            _Sifra_Status = 0;
            _Naziv_Status = string.Empty;
            _Fk_ZemljaPorekla = 0;
            _Sifra_ZemljaPorekla = 0;
            _Naziv_ZemljaPorekla = string.Empty;
            _Fk_ZemljaUvoza = 0;
            _Sifra_ZemljaUvoza = 0;
            _Naziv_ZemljaUvoza = string.Empty;
            _GodinaUvoza = string.Empty;
            _Fk_Uvoznik = 0;
            _Sifra_Uvoznik = 0;
            _Naziv_Uvoznik = string.Empty;
            _Fk_VlasnikKomisiona = 0;
            _Sifra_VlasnikKomisiona = 0;
            _Naziv_VlasnikKomisiona = string.Empty;
            _K_Ins = 0;
            _KorisnikUneo = string.Empty;
            _K_Upd = 0;
            _KorisnikIzmenio = string.Empty;
            // DateTime.MinValue marks a date that was never loaded; Popuni overwrites it only when
            // the D_Ins or D_Upd column is not DBNull.
            _D_Ins = DateTime.MinValue;
            _D_Upd = DateTime.MinValue;
            _Fk_VrstaArtikla = 0;
            _Sifra_VrstaArtikla = 0;
            _Naziv_VrstaArtikla = string.Empty;
            _Fk_RobnaGrupaKategorija = 0;
            // Sifra_RobnaGrupaKategorija resets as a string, matching its field type, while the
            // Fk_ member beside it resets to 0.
            _Sifra_RobnaGrupaKategorija = string.Empty;
            _Naziv_RobnaGrupaKategorija = string.Empty;
            _ISBN = string.Empty;
            _Autor = string.Empty;
            _Prevodilac = string.Empty;
            _GodinaIzdanja = string.Empty;
            // This false is also what a DBNull Prevedena column leaves behind.
            _Prevedena = false;
            _Fk_Jezik = 0;
            _Sifra_Jezik = 0;
            _Naziv_Jezik = string.Empty;
            _sifra_prikaz = string.Empty;
            _dobavljac_sifra_artikla = string.Empty;
            _tip_artikla_id = 0;
            _tip_artikla_sifra = 0;
            _tip_artikla_naziv = string.Empty;
            _tip_artikla_hex = string.Empty;
            _Fk_Brend = 0;
            _Sifra_Brend = 0;
            _Naziv_Brend = string.Empty;
            _Fk_JME = 0;
            _Sifra_JME = 0;
            // Naziv_JME is the last reset; the list covers the same fields in the same order as
            // the declarations and Popuni, which makes additions easy to check side by side.
            _Naziv_JME = string.Empty;
		}
		#endregion
	}
}
