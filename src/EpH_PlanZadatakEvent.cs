/*
 * Holds one task-event row from a data source and turns it into a calendar entry. SetCustomPodatak
 * copies the row's columns into the private fields, skipping DBNull values, and then mirrors pk_id
 * and NazivEventa into the interface ID and Naziv. Each read of CALENDAR_ITEM builds a new
 * EpH_CalendarItem from those fields. EpH_Notifikacija is a separate serializable message with an
 * id, an event id, a text and two display flags.
 */
using System;
using System.Data;

namespace BibliotekaKlasa
{
	/// <summary>
	/// Klasa koja opisuje tabelu EpH_PlanZadatakEvent.
	/// </summary>
	[Serializable()]
	public class EpH_PlanZadatakEvent : IEpH_CustomPodatak
	{
		/// <summary>
		/// Until SetCustomPodatak runs, every field keeps its default value: zero, false,
		/// Guid.Empty, DateTime.MinValue or null.
		/// </summary>
		private int _pk_id;
		private long _fk_event;
		private long _fk_eventzadatak;
		/// <summary>
		/// This is filled by a direct cast in SetCustomPodatak. The column must therefore already
		/// hold a Guid, or the cast throws InvalidCastException.
		/// </summary>
		private Guid _Event_ID;
		private DateTime _Datum;
		private DateTime _Start;
		private DateTime _End;
		private string _NazivEventa;
		private string _OpisEventa;
		private bool _IsAllDay;
		private int _fk_st_714;
		private string _fk_st_714_naziv;
		/// <summary>
		/// Get_CalendarItem reads this as HTML color text through ColorTranslator.FromHtml. Text it
		/// cannot recognise makes the whole calendar item come back blank.
		/// </summary>
		private string _BojaEventa;
		private int _fk_st_849;
		private string _fk_st_849_naziv;
		private int _fk_orgJedinica;
		/// <summary>
		/// This is numeric here, but the calendar item receives it as text through ToString, so 7
		/// becomes "7" with no leading zeros.
		/// </summary>
		private int _sifra_orgJedinica;
		private string _naziv_orgJedinica;
		private int _fk_specifikacija;
		private int _fk_st_851;
		private bool _DozvoljenoZavrsi;
		private bool _DozvoljenoOdustani;
		/// <summary>
		/// Get_CalendarItem casts this to EpH_EventVrstaZadatka without checking it. An integer
		/// that matches no named member still passes through as that number.
		/// </summary>
		private int _CimeZavrsavam;
		private bool _DaliDefault;
		/// <summary>
		/// SetCustomPodatak does not read this field or the ones up to FkSt_2. They change only
		/// through their property setters.
		/// </summary>
		private string _DodatniPodatak1;
		private string _DodatniPodatak2;
		private string _DodatniPodatak3;
		private int _FkSt_1;
		private int _FkSt_2;

		#region Properties

		#region Properties koji nisu FK za druge tabele
		/// <summary>
		/// pk_id
		/// </summary>
		public int pk_id
		{
			get { return _pk_id; }
			set { _pk_id = value; }
		}
		/// <summary>
		/// fk_event bigint
		/// </summary>
		public long fk_event
		{
			get { return _fk_event; }
			set { _fk_event = value; }
		}
		/// <summary>
		/// fk_eventzadatak bigint
		/// </summary>
		public long fk_eventzadatak
		{
			get { return _fk_eventzadatak; }
			set { _fk_eventzadatak = value; }
		}
		/// <summary>
		/// Event_ID uniqueidentifier
		/// </summary>
		public Guid Event_ID
		{
			get { return _Event_ID; }
			set { _Event_ID = value; }
		}
		/// <summary>
		/// Datum
		/// </summary>
		public DateTime Datum
		{
			get { return _Datum; }
			set { _Datum = value; }
		}
		/// <summary>
		/// Start
		/// </summary>
		public DateTime Start
		{
			get { return _Start; }
			set { _Start = value; }
		}
		/// <summary>
		/// End
		/// </summary>
		public DateTime End
		{
			get { return _End; }
			set { _End = value; }
		}
		/// <summary>
		/// NazivEventa varchar(100)
		/// </summary>
		public string NazivEventa
		{
			get { return _NazivEventa; }
			set { _NazivEventa = value; }
		}
		/// <summary>
		/// OpisEventa varchar(200)
		/// </summary>
		public string OpisEventa
		{
			get { return _OpisEventa; }
			set { _OpisEventa = value; }
		}
		/// <summary>
		/// IsAllDay bit
		/// </summary>
		public bool IsAllDay
		{
			get { return _IsAllDay; }
			set { _IsAllDay = value; }
		}
		/// <summary>
		/// fk_st_714 int
		/// </summary>
		public int fk_st_714
		{
			get { return _fk_st_714; }
			set { _fk_st_714 = value; }
		}
		/// <summary>
		/// fk_st_714_naziv varchar(100)
		/// </summary>
		public string fk_st_714_naziv
		{
			get { return _fk_st_714_naziv; }
			set { _fk_st_714_naziv = value; }
		}
		/// <summary>
		/// BojaEventa varchar(50)
		/// </summary>
		public string BojaEventa
		{
			get { return _BojaEventa; }
			set { _BojaEventa = value; }
		}
		/// <summary>
		/// fk_st_849 int
		/// </summary>
		public int fk_st_849
		{
			get { return _fk_st_849; }
			set { _fk_st_849 = value; }
		}
		/// <summary>
		/// fk_st_849_naziv varchar(100)
		/// </summary>
		public string fk_st_849_naziv
		{
			get { return _fk_st_849_naziv; }
			set { _fk_st_849_naziv = value; }
		}
		/// <summary>
		/// fk_orgJedinica int
		/// </summary>
		public int fk_orgJedinica
		{
			get { return _fk_orgJedinica; }
			set { _fk_orgJedinica = value; }
		}
		/// <summary>
		/// sifra_orgJedinica int
		/// </summary>
		public int sifra_orgJedinica
		{
			get { return _sifra_orgJedinica; }
			set { _sifra_orgJedinica = value; }
		}
		/// <summary>
		/// naziv_orgJedinica varchar(100)
		/// </summary>
		public string naziv_orgJedinica
		{
			get { return _naziv_orgJedinica; }
			set { _naziv_orgJedinica = value; }
		}
		/// <summary>
		/// fk_specifikacija int
		/// </summary>
		public int fk_specifikacija
		{
			get { return _fk_specifikacija; }
			set { _fk_specifikacija = value; }
		}
		/// <summary>
		/// fk_st_851 int
		/// </summary>
		public int fk_st_851
		{
			get { return _fk_st_851; }
			set { _fk_st_851 = value; }
		}
		/// <summary>
		/// DozvoljenoZavrsi bit
		/// </summary>
		public bool DozvoljenoZavrsi
		{
			get { return _DozvoljenoZavrsi; }
			set { _DozvoljenoZavrsi = value; }
		}
		/// <summary>
		/// DozvoljenoOdustani bit
		/// </summary>
		public bool DozvoljenoOdustani
		{
			get { return _DozvoljenoOdustani; }
			set { _DozvoljenoOdustani = value; }
		}
		/// <summary>
		/// CimeZavrsavam int
		/// </summary>
		public int CimeZavrsavam
		{
			get { return _CimeZavrsavam; }
			set { _CimeZavrsavam = value; }
		}
		/// <summary>
		/// DaliDefault bit
		/// </summary>
		public bool DaliDefault
		{
			get { return _DaliDefault; }
			set { _DaliDefault = value; }
		}
		/// <summary>
		/// DodatniPodatak1 varchar(200)
		/// </summary>
		public string DodatniPodatak1
		{
			get { return _DodatniPodatak1; }
			set { _DodatniPodatak1 = value; }
		}
		/// <summary>
		/// DodatniPodatak2 varchar(200)
		/// </summary>
		public string DodatniPodatak2
		{
			get { return _DodatniPodatak2; }
			set { _DodatniPodatak2 = value; }
		}
		/// <summary>
		/// DodatniPodatak3 varchar(200)
		/// </summary>
		public string DodatniPodatak3
		{
			get { return _DodatniPodatak3; }
			set { _DodatniPodatak3 = value; }
		}
		/// <summary>
		/// FkSt_1 int
		/// </summary>
		public int FkSt_1
		{
			get { return _FkSt_1; }
			set { _FkSt_1 = value; }
		}
		/// <summary>
		/// FkSt_2 int
		/// </summary>
		public int FkSt_2
		{
			get { return _FkSt_2; }
			set { _FkSt_2 = value; }
		}

		#region Properties za IEpH_CustomPodatak interface
		/// <summary>
		/// SetCustomPodatak copies pk_id into this backing field, so ID equals pk_id after the
		/// object has been loaded from a row.
		/// </summary>
		private int _ID_Interface;
		/// <summary>
		/// Duze je jedinstveno i u slucaju FK.
		/// </summary>
		public int ID
		{
			get { return _ID_Interface; }
			set { _ID_Interface = value; }
		}
		private string _Naziv_Interface;
		public string Naziv
		{
			get { return _Naziv_Interface; }
			set { _Naziv_Interface = value; }
		}
		/// <summary>
		/// SetCustomPodatak never assigns this field, so Sifra stays null unless the caller sets
		/// it.
		/// </summary>
		private string _Sifra;
		public string Sifra
		{
			get { return _Sifra; }
			set { _Sifra = value; }
		}
		#endregion

		#endregion
		#endregion

		#region Metode

		#region IEpH_CustomPodatak
		/// <summary>
		/// Puni objekat podacima iz data rowa
		/// </summary>
		public void SetCustomPodatak(DataRow dr)
		{
			// With a null row the object is left exactly as it was, including ID and Naziv.
			if (dr == null)
				return;
			// Each lookup by name throws ArgumentException if the table has no such column, so the
			// row must carry every column listed here. A DBNull value leaves the previous field
			// value in place, so reusing one object for several rows can carry over stale values.
			// An integer that is too large for Int32 makes Convert throw OverflowException.
			if (dr["pk_id"] != DBNull.Value) { _pk_id = Convert.ToInt32(dr["pk_id"]); }
			if (dr["fk_event"] != DBNull.Value) { _fk_event = Convert.ToInt64(dr["fk_event"]); }
			if (dr["fk_eventzadatak"] != DBNull.Value) { _fk_eventzadatak = Convert.ToInt64(dr["fk_eventzadatak"]); }
			// This is a plain cast rather than Convert, so a string GUID in the column fails here
			// instead of being parsed.
			if (dr["Event_ID"] != DBNull.Value) { _Event_ID = (Guid)dr["Event_ID"]; }
			if (dr["Datum"] != DBNull.Value) { _Datum = Convert.ToDateTime(dr["Datum"]); }
			if (dr["Start"] != DBNull.Value) { _Start = Convert.ToDateTime(dr["Start"]); }
			if (dr["End"] != DBNull.Value) { _End = Convert.ToDateTime(dr["End"]); }
			if (dr["NazivEventa"] != DBNull.Value) { _NazivEventa = dr["NazivEventa"].ToString(); }
			if (dr["OpisEventa"] != DBNull.Value) { _OpisEventa = dr["OpisEventa"].ToString(); }
			if (dr["IsAllDay"] != DBNull.Value) { _IsAllDay = Convert.ToBoolean(dr["IsAllDay"]); }
			if (dr["fk_st_714"] != DBNull.Value) { _fk_st_714 = Convert.ToInt32(dr["fk_st_714"]); }
			if (dr["fk_st_714_naziv"] != DBNull.Value) { _fk_st_714_naziv = dr["fk_st_714_naziv"].ToString(); }
			if (dr["BojaEventa"] != DBNull.Value) { _BojaEventa = dr["BojaEventa"].ToString(); }
			if (dr["fk_st_849"] != DBNull.Value) { _fk_st_849 = Convert.ToInt32(dr["fk_st_849"]); }
			if (dr["fk_st_849_naziv"] != DBNull.Value) { _fk_st_849_naziv = dr["fk_st_849_naziv"].ToString(); }
			if (dr["fk_orgJedinica"] != DBNull.Value) { _fk_orgJedinica = Convert.ToInt32(dr["fk_orgJedinica"]); }
			if (dr["sifra_orgJedinica"] != DBNull.Value) { _sifra_orgJedinica = Convert.ToInt32(dr["sifra_orgJedinica"]); }
			if (dr["naziv_orgJedinica"] != DBNull.Value) { _naziv_orgJedinica = dr["naziv_orgJedinica"].ToString(); }
			if (dr["fk_specifikacija"] != DBNull.Value) { _fk_specifikacija = Convert.ToInt32(dr["fk_specifikacija"]); }
			if (dr["fk_st_851"] != DBNull.Value) { _fk_st_851 = Convert.ToInt32(dr["fk_st_851"]); }
			if (dr["DozvoljenoZavrsi"] != DBNull.Value) { _DozvoljenoZavrsi = Convert.ToBoolean(dr["DozvoljenoZavrsi"]); }
			if (dr["DozvoljenoOdustani"] != DBNull.Value) { _DozvoljenoOdustani = Convert.ToBoolean(dr["DozvoljenoOdustani"]); }
			// CimeZavrsavam is the last column read. The extra-data columns and FkSt_1/FkSt_2 are
			// not taken from the row.
			if (dr["CimeZavrsavam"] != DBNull.Value) { _CimeZavrsavam = Convert.ToInt32(dr["CimeZavrsavam"]); }

			// These run after all column reads, so they reflect the final field values. If pk_id
			// was DBNull, ID gets whatever pk_id already held, for example 0 on a fresh object.
			_ID_Interface = _pk_id;
			_Naziv_Interface = _NazivEventa;
		}
		#endregion

		#region metode za Kalendar
		/// <summary>
		/// Each get builds a new item, so changing the returned item never affects this object, and
		/// two reads give two distinct instances.
		/// </summary>
		public EpH_CalendarItem CALENDAR_ITEM
		{
			get { return Get_CalendarItem(); }
		}

		private EpH_CalendarItem Get_CalendarItem()
		{
			// This default instance is what the caller gets if any step of the initializer below
			// throws.
			EpH_CalendarItem item = new EpH_CalendarItem();

			try
			{
				// The initializer is all-or-nothing. If FromHtml or any other step throws, the
				// empty catch discards the partly built object, and the caller gets the default
				// item from above with no sign that anything failed. Fk_st_851, fk_specifikacija,
				// Datum and fk_eventzadatak are not carried over to the item.
				item = new EpH_CalendarItem()
				{
					Event_ID = this.Event_ID,
					Start = this.Start,
					End = this.End,
					NazivEventa = this.NazivEventa,
					OpisEventa = this.OpisEventa,
					IsAllDay = this.IsAllDay,
					BackColor = System.Drawing.ColorTranslator.FromHtml(this.BojaEventa),
					DozvoljenoZavrsi = this.DozvoljenoZavrsi,
					DozvoljenoOdustani = this.DozvoljenoOdustani,
					CimeZavrsavam = (EpH_EventVrstaZadatka)this.CimeZavrsavam,
					Fk_Event = this.fk_event,
					Fk_OJ = this.fk_orgJedinica,
					Sifra_OJ = this.sifra_orgJedinica.ToString(),
					Naziv_OJ = this.naziv_orgJedinica,
					Fk_St_714 = this.fk_st_714,
					Naziv_Fk_St_714 = this.fk_st_714_naziv,
					Fk_st_849 = this.fk_st_849,
					Naziv_Fk_st_849 = this.fk_st_849_naziv
				};
			}
			catch { }

			// The returned item is never null.
			return item;
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// This is a plain serializable carrier with no behaviour of its own. What its two flags
	/// trigger is decided by whichever code reads them.
	/// </summary>
	[Serializable]
	public class EpH_Notifikacija
	{
		public int Id { get; set; }
		/// <summary>
		/// This is kept separate from Id, so the notification's own identifier and the event it
		/// refers to can differ.
		/// </summary>
		public int EventId { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// Title and Message are not checked and may be null.
		/// </summary>
		public string Message { get; set; }

		// Ako je true — podigni formu kalendar
		public bool PodigniFormuKalendar { get; set; }

		// Ako je true, prikazi i toast
		public bool PrikaziToast { get; set; }
	}


}
