/*
 * Holds one calendar event: its times, texts, display colours, reminder settings and
 * organisational-unit and status fields. Colours are kept out of XML as Color values and written
 * instead as ARGB integers through paired int properties. The time-state properties (IsUpcoming,
 * IsActive, IsExpired) each read DateTime.Now on their own, so they reflect the moment they are
 * read. GeneratorDodatnihPodataka runs one stored procedure, gets back a DataTable, and
 * NapuniPodatke turns its rows into a typed DodatniPodaciZadatka subclass chosen by the first
 * row's t1_int_0 column. Only EksternoTrebovanjePredlogom is mapped; every other type throws
 * NotSupportedException.
 */
namespace BibliotekaKlasa
{
    using System;
    using System.Drawing;
    using System.Xml.Serialization;
    using System.Diagnostics.CodeAnalysis;
    using System.Data;
    using System.Data.SqlClient;
    /// <summary>
    /// Marked serializable; the XmlAttribute, XmlIgnore and XmlElement attributes below shape its
    /// XML form, with Event_ID written as an attribute rather than an element.
    /// </summary>
    [global::System.Serializable()]
    public class EpH_CalendarItem
    {
        #region Event data

        [XmlAttribute]
        public Guid Event_ID { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string NazivEventa { get; set; }

        public string OpisEventa { get; set; }

        public string Lokacija { get; set; }

        /// <summary>
        /// System.Drawing.Color is left out of XML here; its value is written and read through
        /// BackColorArgb under the element name BackColor.
        /// </summary>
        [XmlIgnore]
        public Color BackColor { get; set; }

        [XmlIgnore]
        public Color ForeColor { get; set; }

        [XmlIgnore]
        public object OverflowItemsList { get; set; }

        public bool IsAllDay { get; set; }

        /// <summary>
        /// Clone always resets this to false, so a copy is never a placeholder even when its source
        /// is.
        /// </summary>
        public bool AllDayPlaceholder { get; set; }

        public bool IsTruncatedDisplay { get; set; }

        #endregion Event data


        #region XML serializable colors

        /// <summary>
        /// ToArgb packs alpha, red, green and blue into one signed int, and FromArgb(int) unpacks
        /// it. The default back colour 91,155,213 at alpha 255 is 0xFF5B9BD5, which is written as
        /// -10773547.
        /// </summary>
        [XmlElement("BackColor")]
        public int BackColorArgb
        {
            get
            {
                return BackColor.ToArgb();
            }
            set
            {
                this.BackColor = Color.FromArgb(value);
            }
        }


        /// <summary>
        /// Same round trip as BackColorArgb. After reading, the colour is built from ARGB, so it
        /// has White's components but is no longer the named Color.White, and Color equality treats
        /// the two as different.
        /// </summary>
        [XmlElement("ForeColor")]
        public int ForeColorArgb
        {
            get
            {
                return ForeColor.ToArgb();
            }
            set
            {
                this.ForeColor = Color.FromArgb(value);
            }
        }

        #endregion XML serializable colors


        #region Constructor

        /// <summary>
        /// XmlSerializer calls this parameterless constructor before applying the read values, so
        /// any element missing from the XML keeps the default set here. DateTime.Now is read twice,
        /// so End - Start is one hour plus the few ticks between the two reads. Each new instance
        /// gets a fresh Event_ID.
        /// </summary>
        public EpH_CalendarItem()
        {
            this.Start = System.DateTime.Now;
            this.End = System.DateTime.Now.AddHours(1);
            this.NazivEventa = "New Event";
            this.OpisEventa = string.Empty;
            this.Lokacija = string.Empty;
            this.BackColor = Color.FromArgb(91, 155, 213);
            this.ForeColor = Color.White;
            this.IsAllDay = false;
            this.Event_ID = Guid.NewGuid();
            this.HasReminder = false;
            this.ReminderBefore = TimeSpan.FromMinutes(15); // Default 15 minutes before event start
            this.AllDayPlaceholder = false;

            this.Fk_OJ = 0;
            this.Sifra_OJ = "";
            this.Naziv_OJ = "";

            this.Fk_St_714 = 0;
            this.Naziv_Fk_St_714 = "";

            this.Fk_st_849 = 0;
            this.Naziv_Fk_st_849 = "";

            this.DozvoljenoZavrsi = false;
            this.DozvoljenoOdustani = false;

            this.CimeZavrsavam = EpH_EventVrstaZadatka.None;
        }
        #endregion Constructor


        #region Logic

        /// <summary>
        /// Duration of the event.
        /// </summary>
        public TimeSpan Duration
        {
            // There is no ordering check, so the result is negative when End is before Start.
            // After SetAsAllDay it is one day minus one tick.
            get { return this.End - this.Start; }
        }

        /// <summary>
        /// Returns true if this event conflicts in time with the other.
        /// </summary>
        /// <param name="other">Event to compare with</param>
        /// <returns>True if events intersect in time.</returns>
        public bool ConflictsWith(EpH_CalendarItem other)
        {
            // Strict comparisons make touching events not conflict: one ending at 10:00 and
            // another starting at 10:00 give 10:00 > 10:00, which is false. A null other throws
            // NullReferenceException.
            return (this.Start < other.End) && (this.End > other.Start);
        }

        /// <summary>
        /// Convert this event to an all day event occupying the entire day represented by the date.
        /// </summary>
        /// <param name="date">Date that this all day event should occupy.</param>
        public void SetAsAllDay(DateTime date)
        {
            // Sets the flag and the times together so all-day items get whole-day bounds. A date
            // at 14:30 gives Start at 00:00 that day and End at 23:59:59.9999999, one tick before
            // the next midnight.
            this.IsAllDay = true;
            this.Start = date.Date;
            this.End = date.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// Clone this event instance.
        /// </summary>
        /// <returns>Copy of this event instance.</returns>
        public EpH_CalendarItem Clone()
        {
            // Starts from the constructor's defaults and then copies fields over them. Fk_Event
            // and DodatniPodaci are not copied, so the clone has 0 and null there. Event_ID is
            // regenerated, so the copy is a separate event, not the same one.
            EpH_CalendarItem item = new EpH_CalendarItem();

            item.NazivEventa = NazivEventa;
            item.OpisEventa = OpisEventa;
            item.Lokacija = Lokacija;
            item.Start = Start;
            item.End = End;
            item.BackColor = BackColor;
            item.ForeColor = ForeColor;
            item.IsAllDay = IsAllDay;
            item.OverflowItemsList = this.OverflowItemsList;

            item.Event_ID = Guid.NewGuid();
            item.HasReminder = this.HasReminder;
            item.ReminderBefore = this.ReminderBefore;
            item.AllDayPlaceholder = false;

            item.Fk_OJ = Fk_OJ;
            item.Sifra_OJ = Sifra_OJ;
            item.Naziv_OJ = Naziv_OJ;

            item.Fk_St_714 = Fk_St_714;
            item.Naziv_Fk_St_714 = Naziv_Fk_St_714;

            item.Fk_st_849 = Fk_st_849;
            item.Naziv_Fk_st_849 = Naziv_Fk_st_849;

            item.DozvoljenoZavrsi = DozvoljenoZavrsi;
            item.DozvoljenoOdustani = DozvoljenoOdustani;

            item.CimeZavrsavam = CimeZavrsavam;

            return item;
        }

        private Boolean _HasReminder;
        public Boolean HasReminder
        {
            get
            {
                return _HasReminder;
            }
            set
            {
                _HasReminder = value;
            }
        }
        private TimeSpan _ReminderBefore;
        public TimeSpan ReminderBefore
        {
            get
            {
                return _ReminderBefore;
            }
            set
            {
                _ReminderBefore = value;
            }
        }
        /// <summary>
        /// For all-day items the whole day of End counts, as in IsActive, so an all-day item
        /// spanning several days reports expired after its last day.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // Now is read once so both branches compare against one moment. Calling
                // IsUpcoming, IsActive and IsExpired one after another reads the clock three
                // times, and near a boundary the three answers can disagree.
                DateTime now = DateTime.Now;

                if (IsAllDay)
                {
                    // Rebuilds the last tick of End's day, so an all-day End of 23:59:59.9999999
                    // or of 00:00 on the same day gives the same cut-off.
                    DateTime endOfDay = this.End.Date.AddDays(1).AddTicks(-1); // kraj dana
                    return now > endOfDay;
                }
                else
                {
                    // Strict, so at now == End the item is not yet expired, which matches
                    // IsActive's inclusive End.
                    return this.End < now;
                }
            }
        }
        public bool IsUpcoming
        {
            get
            {
                DateTime now = DateTime.Now;

                if (IsAllDay)
                {
                    // Whole days only: an all-day item starting today is not upcoming even at
                    // 00:00, because it already counts as active.
                    return this.Start.Date > now.Date;
                }
                else
                {
                    return this.Start > now; // Ako je event u budućnosti
                }
            }
        }
        /// <summary>
        /// Both bounds are inclusive. For a timed event with Start &lt;= End, exactly one of
        /// IsUpcoming, IsActive and IsExpired is true: at now == End it is active, not yet expired.
        /// All-day items use End.Date here and in IsExpired.
        /// </summary>
        public bool IsActive
        {
            get
            {
                DateTime now = DateTime.Now;

                if (IsAllDay)
                {
                    // Date-only comparison, so every moment of Start's day through End's day
                    // counts as active.
                    return this.Start.Date <= now.Date && this.End.Date >= now.Date;
                }
                else
                {
                    return this.Start <= now && this.End >= now; // Ako se event trenutno dešava
                }
            }
        }
        /// <summary>
        /// Not set by the constructor and not copied by Clone, so it stays 0 unless assigned
        /// directly.
        /// </summary>
        private long _Fk_Event;
        public long Fk_Event { get { return _Fk_Event; } set { _Fk_Event = value; } }

        private Int32 _Fk_st_849;
        public Int32 Fk_st_849 { get { return _Fk_st_849; } set { _Fk_st_849 = value; } }

        private string _Naziv_Fk_st_849;
        public string Naziv_Fk_st_849 { get { return _Naziv_Fk_st_849; } set { _Naziv_Fk_st_849 = value; } }

        private Int32 _Fk_St_714;
        public Int32 Fk_St_714 { get { return _Fk_St_714; } set { _Fk_St_714 = value; } }

        private string _Naziv_Fk_St_714;
        public string Naziv_Fk_St_714 { get { return _Naziv_Fk_St_714; } set { _Naziv_Fk_St_714 = value; } }

        private Int32 _Fk_OJ;
        public Int32 Fk_OJ { get { return _Fk_OJ; } set { _Fk_OJ = value; } }
        private string _Sifra_OJ;
        public string Sifra_OJ { get { return _Sifra_OJ; } set { _Sifra_OJ = value; } }
        private string _Naziv_OJ;
        public string Naziv_OJ { get { return _Naziv_OJ; } set { _Naziv_OJ = value; } }

        private Boolean _DozvoljenoZavrsi;
        public Boolean DozvoljenoZavrsi { get { return _DozvoljenoZavrsi; } set { _DozvoljenoZavrsi = value; } }

        private Boolean _DozvoljenoOdustani;
        public Boolean DozvoljenoOdustani { get { return _DozvoljenoOdustani; } set { _DozvoljenoOdustani = value; } }

        private EpH_EventVrstaZadatka _CimeZavrsavam;
        public EpH_EventVrstaZadatka CimeZavrsavam { get { return _CimeZavrsavam; } set { _CimeZavrsavam = value; } }
        #endregion Logic

        #region Dodatni Podaci

        /// <summary>
        /// Dodatni podaci se popunjavaju u zavisnosti od vrste Zadatka
        /// </summary>
        private DodatniPodaciZadatka _DodatniPodaci;
        /// <summary>
        /// No default is set, so this is null until assigned; GeneratorDodatnihPodataka builds
        /// values of this type.
        /// </summary>
        public DodatniPodaciZadatka DodatniPodaci { get { return _DodatniPodaci; } set { _DodatniPodaci = value; } }

        #endregion Dodatni Podaci
    }
    /// <summary>
    /// Both public entry points call getData with a mode (0 for a task specification id, 1 for an
    /// event id) and pass the resulting table to NapuniPodatke. In each mode one id is sent and the
    /// other parameter is sent as DBNull.
    /// </summary>
    public static class GeneratorDodatnihPodataka
    {
        // Kreiranje objekta za DodatniPodatakZadatak
        public static DodatniPodaciZadatka KreirajDodatniPodatakZadatak(Int64 Fk_ZadatakSpecifikacija)
        {
            // Pozivanje SQL funkcije i punjenje podataka u DataTable
            DataTable dt = getData(0, Fk_ZadatakSpecifikacija);

            // Logika za punjenje podataka u dinamički Type objekat
            return (NapuniPodatke(dt));
        }

        // Kreiranje objekta za DodatniPodatakEvent
        public static DodatniPodaciZadatka KreirajDodatniPodatakEvent(Int64 Fk_Event)
        {
            // Pozivanje SQL funkcije i punjenje podataka u DataTable
            DataTable dt = getData(1, Fk_Event);

            // Logika za punjenje podataka u dinamički Type objekat
            return (NapuniPodatke(dt));
        }

        /// <summary>
        /// Needs at least one row. An empty table makes Rows[0] throw IndexOutOfRangeException, and
        /// a null table from getData throws NullReferenceException.
        /// </summary>
        private static DodatniPodaciZadatka NapuniPodatke(DataTable dt)
        {
            // The task type is read from the first row only; every row is then read as part of
            // that type.
            EpH_EventVrstaZadatka tip = (EpH_EventVrstaZadatka)dt.Rows[0]["t1_int_0"].AspToInt32();

            switch (tip)
            {
                case EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom:
                    {
                        // pripremanje promenjivih
                        Int32 fk_dobavljac = 0;
                        string sifra_dobavljac = "";
                        string naziv_dobavljac = "";

                        Int32 fk_RG = 0;
                        string sifra_RG = "";
                        string naziv_RG = "";

                        Int32 fk_st_22 = 0;
                        string naziv_fk_st_22 = "";

                        // Each row's t1_int_1 says which sub-record it holds. A later row of the
                        // same kind overwrites an earlier one. Rows matching neither kind are
                        // skipped, and a kind with no row leaves its values at 0 and "".
                        foreach (DataRow dr in dt.Rows)
                        {
                            //Dobavljac
                            if (dr["t1_int_1"].AspToInt32() == (int)EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom_Dobavljac)
                            {
                                // Supplier row layout: t1_int_2 is the key, t1_nvarchar0 the code
                                // and t1_nvarchar1 the name. A DBNull cell becomes "" through
                                // ToString.
                                fk_dobavljac = dr["t1_int_2"].AspToInt32();
                                sifra_dobavljac = dr["t1_nvarchar0"].ToString();
                                naziv_dobavljac = dr["t1_nvarchar1"].ToString();
                            }
                            //Varhouse
                            else if (dr["t1_int_1"].AspToInt32() == (int)EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom_Varhouse)
                            {
                                fk_RG = dr["t1_int_2"].AspToInt32();
                                sifra_RG = dr["t1_nvarchar0"].ToString();
                                naziv_RG = dr["t1_nvarchar1"].ToString();

                                // Only the warehouse row also reads t1_int_3 and t1_nvarchar2.
                                fk_st_22 = dr["t1_int_3"].AspToInt32();
                                naziv_fk_st_22 = dr["t1_nvarchar2"].ToString();
                            }
                        }

                        // Arguments follow the constructor's order: supplier triple, warehouse
                        // triple, then the t1_int_3 pair.
                        return (new DodatniPodaciZadatkaExternoTrebovanjePredlogom(fk_dobavljac, sifra_dobavljac, naziv_dobavljac, fk_RG, sifra_RG, naziv_RG, fk_st_22, naziv_fk_st_22));
                    }
                // Any type without a mapping throws, with the type's text from EpH_GetTextLekseme
                // placed in the message.
                default:
                    {
                        string textLekseme = EpH_EnumExtensions.EpH_GetTextLekseme(tip);
                        throw new NotSupportedException($"Nije podrzan tip zadatka: {textLekseme}");
                    }
            }
        }

        /// <summary>
        /// Runs the stored procedure and returns its first result set, or null when there is none.
        /// </summary>
        private static DataTable getData(int tip, Int64 fk_id)
        {
            DataSet ds = new DataSet();

            using (var konekcija = new System.Data.SqlClient.SqlConnection(Albeno.Systems.Configurations.AppSettingsHelper.FormirajKonekcioniStringZaBazu("Hubie")))
            {
                #region Prerada Parametara
                System.Data.SqlClient.SqlCommand dbKomanda = new System.Data.SqlClient.SqlCommand();
                dbKomanda.CommandType = CommandType.StoredProcedure;
                dbKomanda.CommandText = "sp_GetDodatniPodaciZadatak_Tabela";
                // The value is in seconds, so the command waits for as long as the procedure runs.
                dbKomanda.CommandTimeout = int.MaxValue; // ovo je u sekundama,
                // The active company, language and user are always sent; the user id is converted
                // to int by way of its string form.
                dbKomanda.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                dbKomanda.Parameters.Add("@jezik_id", SqlDbType.Int).Value = Albeno.Init.AktivanJezik.ID;
                dbKomanda.Parameters.Add("@kor_id", SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id.ToString().AspToInt32();

                // Mode 1 fills @Fk_Event, and the next block fills @Fk_ZadatakSpecifikacija for
                // mode 0. Any other mode sends both as DBNull.
                if (tip == 1)
                    dbKomanda.Parameters.Add("@Fk_Event", SqlDbType.BigInt).Value = fk_id;
                else
                    dbKomanda.Parameters.Add("@Fk_Event", SqlDbType.BigInt).Value = Convert.DBNull;

                if (tip == 0)
                    dbKomanda.Parameters.Add("@Fk_ZadatakSpecifikacija", SqlDbType.BigInt).Value = fk_id;
                else
                    dbKomanda.Parameters.Add("@Fk_ZadatakSpecifikacija", SqlDbType.BigInt).Value = Convert.DBNull;

                #endregion
                dbKomanda.Connection = konekcija;
                SqlDataAdapter Adapter = new SqlDataAdapter(dbKomanda);
                // The connection is opened explicitly and then closed in finally; the using block
                // also disposes it when an exception propagates.
                konekcija.Open();

                try
                {
                    // Fill adds one DataTable per result set returned by the procedure; only
                    // Tables[0] is used below.
                    Adapter.Fill(ds);

                }
                catch (Exception e)
                {
                    string poruka = "Greška prilikom dohvatanja dodatnih podataka iz baze: " + e.Message;

                    // Only the original message is carried over, behind a fixed prefix; the
                    // original exception is not attached as InnerException.
                    throw new Exception(poruka);
                }
                finally
                {
                    konekcija.Close();

                }
            }

            if (ds == null)
                return null;
            // Returns null when the procedure produced no result set.
            if (ds.Tables.Count > 0)
                return ds.Tables[0];
            else
                return null;
        }
    }
    #region Base class
    /// <summary>
    /// Tip has a private setter, so it is fixed once by the constructor that each subclass calls.
    /// </summary>
    public abstract class DodatniPodaciZadatka
    {
        private EpH_EventVrstaZadatka _Tip;
        public EpH_EventVrstaZadatka Tip { get { return _Tip; } private set { _Tip = value; } }

        protected DodatniPodaciZadatka(EpH_EventVrstaZadatka xTip)
        {
            Tip = xTip;
        }
    }
    #endregion Base class

    #region Tip: [t1_int_0] == EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom
    /// <summary>
    /// Holds the supplier and warehouse values read by NapuniPodatke. Tip is always
    /// EksternoTrebovanjePredlogom, while every data property can still be set afterwards.
    /// </summary>
    public class DodatniPodaciZadatkaExternoTrebovanjePredlogom : DodatniPodaciZadatka
    {
        private Int32 _fk_dobavljac;
        private string _sifra_dobavljac;
        private string _naziv_dobavljac;
        private Int32 _fk_RG;
        private string _sifra_RG;
        private string _naziv_RG;
        private Int32 _fk_st_22;
        private string _naziv_fk_st_22;

        public Int32 fk_dobavljac { get { return _fk_dobavljac; } set { _fk_dobavljac = value; } }
        public string sifra_dobavljac { get { return _sifra_dobavljac; } set { _sifra_dobavljac = value; } }
        public string naziv_dobavljac { get { return _naziv_dobavljac; } set { _naziv_dobavljac = value; } }

        public Int32 fk_RG { get { return _fk_RG; } set { _fk_RG = value; } }
        public string sifra_RG { get { return _sifra_RG; } set { _sifra_RG = value; } }
        public string naziv_RG { get { return _naziv_RG; } set { _naziv_RG = value; } }

        public Int32 fk_st_22 { get { return _fk_st_22; } set { _fk_st_22 = value; } }
        public string naziv_fk_st_22 { get { return _naziv_fk_st_22; } set { _naziv_fk_st_22 = value; } }


        public DodatniPodaciZadatkaExternoTrebovanjePredlogom(Int32 xFk_dobavljac, string xSifra_dobavljac, string xNaziv_dobavljac,
                                                              Int32 xFk_RG, string xSifra_RG, string xNaziv_RG,
                                                              Int32 xFk_St_22, string xNaziv_Fk_St_22)
            : base(EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom)

        {
            fk_dobavljac = xFk_dobavljac;
            sifra_dobavljac = xSifra_dobavljac;
            naziv_dobavljac = xNaziv_dobavljac;

            fk_RG = xFk_RG;
            sifra_RG = xSifra_RG;
            naziv_RG = xNaziv_RG;

            fk_st_22 = xFk_St_22;
            naziv_fk_st_22 = xNaziv_Fk_St_22;

        }
    }
    #endregion Tip: [t1_int_0] == EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom
}
