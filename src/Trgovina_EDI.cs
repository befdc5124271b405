/*
 * Maps rows returned by stored procedures into notice and invoice objects, groups them into a
 * candidate list, and runs stored procedures with typed parameters inside one SQL transaction.
 * EpH_RacuniKandidate_Obavestenja_LIK either sends a DataTable of candidates to a procedure or
 * takes a ready DataSet. It reads invoices from the first table and notices from the second, and
 * attaches each notice to the invoice with the same fk_racun. An EpH_Obavestenje_LIK can create
 * its notice through sp_KreirajObavestenje, keep the new id from the output parameter, and then
 * upload it through the EDI helper. EpH_SqlProcedureCall turns name/value pairs into SqlParameter
 * objects, and EpH_SqlTransactionHelper executes a list of such calls on one connection,
 * committing only if none throws and no checked return value is non-zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Europos;
namespace BibliotekaKlasa
{
    #region KLASE
    /// <summary>
    /// A notice row tied to an invoice. Fields keep their type's default until SetObavestenje
    /// copies the row's non-DBNull columns, so a DBNull column leaves 0, false or null in place.
    /// Every column name read there must exist in the row's table, or the DataRow indexer throws.
    /// </summary>
    [Serializable]
    public class EpH_Obavestenje_LIK
    {
        #region FIELDS
        /// <summary>
        /// Invoice id of the notice; FormirajKlasu compares it with EpH_Racun_LIK.fk_racun to
        /// decide which invoice the notice belongs to.
        /// </summary>
        long _fk_racun;
        int _fk_st_666;
        int _fk_st_645;
        long _fk_id;
        /// <summary>
        /// Database id of the created notice. Null or 0 both mean not yet created, and
        /// KreirajObavestenje overwrites it from the procedure's output parameter.
        /// </summary>
        long? _fk_Obavestenje;
        string _Broj_Obavestenje;
        long? _fk_Header_UlazneFakture;
        string _BrojUlazneFakture;
        DateTime? _DatumUlazneFakture;
        int _fk_pg;
        decimal _Porez;
        string _Komentar;
        int _Izvor;
        int _Osnova;
        int _TipIzvornogDokumenta;
        DateTime? _PeriodDatumOd;
        DateTime? _PeriodDatumDo;
        DateTime? _StornoDatum;
        long? _fk_header_out;
        /// <summary>
        /// EDI status id; any positive value makes OBAVESTENJE_POSLATO true.
        /// </summary>
        int? _fk_statusEDI;
        string _StatusEDI;
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Da li je Obavestenje kreirano - kreirano je ako ima fk u bazi
        /// </summary>
        public bool OBAVESTENJE_KREIRANO
        {
            get
            {
                // Both null and non-positive ids count as not created, so a row read with
                // fk_Obavestenje = 0 reports false, just as one with DBNull does.
                return _fk_Obavestenje != null && _fk_Obavestenje.Value > 0;
            }
        }
        /// <summary>
        /// Da li je Obavestenje Poslato - poslato je ako ima status EDI
        /// </summary>
        public bool OBAVESTENJE_POSLATO
        {
            get
            {
                // Same rule as OBAVESTENJE_KREIRANO: null or any value of 0 or below, e.g. a
                // status of 0, reads as not sent.
                return _fk_statusEDI != null && _fk_statusEDI.Value > 0;
            }
        }
        public long fk_racun
        {
            get
            {
                return this._fk_racun;
            }
            set
            {
                this._fk_racun = value;
            }
        }
        public int fk_st_666
        {
            get
            {
                return this._fk_st_666;
            }
            set
            {
                this._fk_st_666 = value;
            }
        }
        public int fk_st_645
        {
            get
            {
                return this._fk_st_645;
            }
            set
            {
                this._fk_st_645 = value;
            }
        }
        public long fk_id
        {
            get
            {
                return this._fk_id;
            }
            set
            {
                this._fk_id = value;
            }
        }
        public long? fk_Obavestenje
        {
            get
            {
                return this._fk_Obavestenje;
            }
            set
            {
                this._fk_Obavestenje = value;
            }
        }
        public string Broj_Obavestenje
        {
            get
            {
                return this._Broj_Obavestenje;
            }
            set
            {
                this._Broj_Obavestenje = value;
            }
        }
        public long? fk_Header_UlazneFakture
        {
            get
            {
                return this._fk_Header_UlazneFakture;
            }
            set
            {
                this._fk_Header_UlazneFakture = value;
            }
        }
        public string BrojUlazneFakture
        {
            get
            {
                return this._BrojUlazneFakture;
            }
            set
            {
                this._BrojUlazneFakture = value;
            }
        }
        public DateTime? DatumUlazneFakture
        {
            get
            {
                return this._DatumUlazneFakture;
            }
            set
            {
                this._DatumUlazneFakture = value;
            }
        }
        public int fk_pg
        {
            get
            {
                return this._fk_pg;
            }
            set
            {
                this._fk_pg = value;
            }
        }
        public decimal Porez
        {
            get
            {
                return this._Porez;
            }
            set
            {
                this._Porez = value;
            }
        }
        public string Komentar
        {
            get
            {
                return this._Komentar;
            }
            set
            {
                this._Komentar = value;
            }
        }
        public int Izvor
        {
            get
            {
                return this._Izvor;
            }
            set
            {
                this._Izvor = value;
            }
        }
        public int Osnova
        {
            get
            {
                return this._Osnova;
            }
            set
            {
                this._Osnova = value;
            }
        }
        public int TipIzvornogDokumenta
        {
            get
            {
                return this._TipIzvornogDokumenta;
            }
            set
            {
                this._TipIzvornogDokumenta = value;
            }
        }
        public DateTime? PeriodDatumOd
        {
            get
            {
                return this._PeriodDatumOd;
            }
            set
            {
                this._PeriodDatumOd = value;
            }
        }
        public DateTime? PeriodDatumDo
        {
            get
            {
                return this._PeriodDatumDo;
            }
            set
            {
                this._PeriodDatumDo = value;
            }
        }
        public DateTime? StornoDatum
        {
            get
            {
                return this._StornoDatum;
            }
            set
            {
                this._StornoDatum = value;
            }
        }
        public long? fk_header_out
        {
            get
            {
                return this._fk_header_out;
            }
            set
            {
                this._fk_header_out = value;
            }
        }
        public int? fk_statusEDI
        {
            get
            {
                return this._fk_statusEDI;
            }
            set
            {
                this._fk_statusEDI = value;
            }
        }
        public string StatusEDI
        {
            get
            {
                return this._StatusEDI;
            }
            set
            {
                this._StatusEDI = value;
            }
        }

        #endregion
        #region CONSTRUCTORS
        public EpH_Obavestenje_LIK()
        {
        }
        /// <summary>
        /// Fills the fields from a row; a null row leaves the same blank object the parameterless
        /// constructor gives.
        /// </summary>
        public EpH_Obavestenje_LIK(DataRow dr):this()
        {
            SetObavestenje(dr);
        }
      
        
        #endregion
        #region METHODS
        public string KreirajObavestenje()
        {
            DataSet ds;
            string msg = "";

            // Seeded with 0 and passed by ref to the helper; after the call its OUTPUT_VALUE is
            // read as the new notice id.
            EpH_OutputParameter outPar = new EpH_OutputParameter()
            {
                PARAMETER_NAME = "@fk_edokument",
                OUTPUT_VALUE = 0
            };
            string sp_name=
                "sp_KreirajObavestenje";
            // One name/value pair per row of the two-column array. @fk_edokument is listed with
            // the seed value 0 so the parameter exists for the output binding named in outPar.
            object[,] par =
                                {
                              {"@sifra_preduzeca", Init.AktivnoPreduzece.Sifra},
                              {"@jezik_id", Init.AktivanJezik.ID},
                              {"@Kor_id", Init.AktivanKorisnik.ID},
                              {"@fk_header_IN",fk_Header_UlazneFakture.HasValue? fk_Header_UlazneFakture.Value:System.Convert.DBNull},
                              {"@Porez", _Porez.EpH_ToDecimal_ForSQL()},
                              {"@Komentar", _Komentar},
                              {"@Izvor", _Izvor},
                              {"@Osnova", _Osnova},
                              {"@TipIzvornogDokumenta", _TipIzvornogDokumenta},
                              {"@fk_edokument", outPar.OUTPUT_VALUE},
                              {"@fk_St_666", _fk_st_666},
                              {"@fk_st_645", _fk_st_645},
                              {"@fk_id", _fk_id },
                             };
            // An exception's message is returned as the message.
            try
            {
                // Runs the procedure through the helper with outPar and msg by ref, so both the
                // output value and any error text can be read after the call.
                ds = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci(sp_name
                                                                                   , par
                                                                                   , false
                                                                                   , false
                                                                                   , "Hubie"
                                                                                   , ref outPar
                                                                                   , ref msg);//WITH OUTPUT PARAMETER
                // A non-blank message stops the method before the output id is read, so
                // _fk_Obavestenje keeps whatever value it had before.
                if (msg.EpH_IsNullOrWhiteSpace() == false)
                {
                    return msg;
                }

                if (outPar != null)
                {
                    // Example: an output value of 1234 sets _fk_Obavestenje to 1234, converted by
                    // AspExt.AspToInt64.
                    this._fk_Obavestenje = AspExt.AspToInt64(outPar.OUTPUT_VALUE);
                    outPar = null;
                }
                // Upload happens only after a positive id; with null or 0 the method returns the
                // still-empty msg without calling PosaljiObavestenje.
                if (_fk_Obavestenje != null)
                {
                    if (_fk_Obavestenje.Value > 0)
                    {
                        msg = PosaljiObavestenje();

                    }
                }
            }
            catch (Exception ex) { msg = ex.Message; }
            finally { }
            return msg;
        }
        /// <summary>
        /// Requires _fk_Obavestenje to have a value. Without one, or when the upload throws, the
        /// exception's message comes back. The id written back into outPar is not kept.
        /// </summary>
        public string PosaljiObavestenje()
        {
            long? outPar = 0;
            string msg = "";
            try
            {
                // Sends the notice by its database id with TipDizanjaGreske.Silent; the string the
                // API returns is handed back unchanged, which is what KreirajObavestenje returns
                // after a successful create.
                msg = EDIConnectHelper.API.UploadSEFObavestenje(ref outPar, _fk_Obavestenje.Value, Europos.Fiscal.Common.TipDizanjaGreske.Silent);

            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }
        /// <summary>
        /// Copies each listed column whose value isn't DBNull, converting with Convert, while text
        /// columns go through ToString. Fields for DBNull columns stay as they were, so on a fresh
        /// object nullable fields stay null and value fields stay 0.
        /// </summary>
        private void SetObavestenje(DataRow dr)
        {
            if (dr == null)
                return;
            #region FIELDS
            if (dr["fk_racun"] != DBNull.Value)
                this._fk_racun = Convert.ToInt64(dr["fk_racun"]);
            if (dr["fk_st_666"] != DBNull.Value)
                this._fk_st_666 = Convert.ToInt32(dr["fk_st_666"]);
            if (dr["fk_st_645"] != DBNull.Value)
                this._fk_st_645 = Convert.ToInt32(dr["fk_st_645"]);
            if (dr["fk_id"] != DBNull.Value)
                this._fk_id = Convert.ToInt64(dr["fk_id"]);
            // fk_Obavestenje and fk_statusEDI read here are what OBAVESTENJE_KREIRANO and
            // OBAVESTENJE_POSLATO test.
            if (dr["fk_Obavestenje"] != DBNull.Value)
                this._fk_Obavestenje = Convert.ToInt64(dr["fk_Obavestenje"]);
            if (dr["Broj_Obavestenje"] != DBNull.Value)
                this._Broj_Obavestenje = dr["Broj_Obavestenje"].ToString();
            if (dr["fk_Header_UlazneFakture"] != DBNull.Value)
                this._fk_Header_UlazneFakture = Convert.ToInt64(dr["fk_Header_UlazneFakture"]);
            if (dr["BrojUlazneFakture"] != DBNull.Value)
                this._BrojUlazneFakture = dr["BrojUlazneFakture"].ToString();
            if (dr["DatumUlazneFakture"] != DBNull.Value)
                this._DatumUlazneFakture = Convert.ToDateTime(dr["DatumUlazneFakture"]);
            if (dr["fk_pg"] != DBNull.Value)
                this._fk_pg = Convert.ToInt32(dr["fk_pg"]);
            if (dr["Porez"] != DBNull.Value)
                this._Porez = Convert.ToDecimal(dr["Porez"]);
            if (dr["Komentar"] != DBNull.Value)
                this._Komentar = dr["Komentar"].ToString();
            if (dr["Izvor"] != DBNull.Value)
                this._Izvor = Convert.ToInt32(dr["Izvor"]);
            if (dr["Osnova"] != DBNull.Value)
                this._Osnova = Convert.ToInt32(dr["Osnova"]);
            if (dr["TipIzvornogDokumenta"] != DBNull.Value)
                this._TipIzvornogDokumenta = Convert.ToInt32(dr["TipIzvornogDokumenta"]);
            if (dr["PeriodDatumOd"] != DBNull.Value)
                this._PeriodDatumOd = Convert.ToDateTime(dr["PeriodDatumOd"]);
            if (dr["PeriodDatumDo"] != DBNull.Value)
                this._PeriodDatumDo = Convert.ToDateTime(dr["PeriodDatumDo"]);
            if (dr["StornoDatum"] != DBNull.Value)
                this._StornoDatum = Convert.ToDateTime(dr["StornoDatum"]);
            if (dr["fk_header_out"] != DBNull.Value)
                this._fk_header_out = Convert.ToInt64(dr["fk_header_out"]);
            if (dr["fk_statusEDI"] != DBNull.Value)
                this._fk_statusEDI = Convert.ToInt32(dr["fk_statusEDI"]);
            if (dr["StatusEDI"] != DBNull.Value)
                this._StatusEDI = dr["StatusEDI"].ToString();
            #endregion
        }
        #endregion
    }
    //        fk_racun, da_li_kandidat, razlog, BrojEvidencije, DatumEvidencije, fk_pg, fk_partner, sifra_partner, naziv_partner, LikvidiranCeo, LikvidiranTrans, TransCnt, LikTransCnt, fk_header_IN, Porez
    [Serializable]
    public class EpH_Racun_LIK
    {
        #region FIELDS
        /// <summary>
        /// Invoice candidate with its notices; fk_racun is the key FormirajKlasu uses to attach
        /// rows from the notice table.
        /// </summary>
        long _fk_racun;
        bool _da_li_kandidat;
        int _razlog;
        long _BrojEvidencije;
        DateTime? _DatumEvidencije;
        int _fk_pg;
        int _fk_partner;
        int _sifra_partner;
        string _naziv_partner;
        bool _LikvidiranCeo;
        bool _LikvidiranTrans;
        int _TransCnt;
        int _LikTransCnt;
        long? _fk_header_IN;
        decimal _Porez;
        /// <summary>
        /// Created empty by the parameterless constructor, which the DataRow constructor chains to,
        /// so it is non-null unless the setter assigns null.
        /// </summary>
        List<EpH_Obavestenje_LIK> _OBAVESTENJA;
        #endregion
        #region PROPERTIES
        public long fk_racun
        {
            get
            {
                return this._fk_racun;
            }
            set
            {
                this._fk_racun = value;
            }
        }
        public bool da_li_kandidat
        {
            get
            {
                return this._da_li_kandidat;
            }
            set
            {
                this._da_li_kandidat = value;
            }
        }
        public int razlog
        {
            get
            {
                return this._razlog;
            }
            set
            {
                this._razlog = value;
            }
        }
        public long BrojEvidencije
        {
            get
            {
                return this._BrojEvidencije;
            }
            set
            {
                this._BrojEvidencije = value;
            }
        }
        public DateTime? DatumEvidencije
        {
            get
            {
                return this._DatumEvidencije;
            }
            set
            {
                this._DatumEvidencije = value;
            }
        }
        public int fk_pg
        {
            get
            {
                return this._fk_pg;
            }
            set
            {
                this._fk_pg = value;
            }
        }
        public int fk_partner
        {
            get
            {
                return this._fk_partner;
            }
            set
            {
                this._fk_partner = value;
            }
        }
        public int sifra_partner
        {
            get
            {
                return this._sifra_partner;
            }
            set
            {
                this._sifra_partner = value;
            }
        }
        public string naziv_partner
        {
            get
            {
                return this._naziv_partner;
            }
            set
            {
                this._naziv_partner = value;
            }
        }
        public bool LikvidiranCeo
        {
            get
            {
                return this._LikvidiranCeo;
            }
            set
            {
                this._LikvidiranCeo = value;
            }
        }
        public bool LikvidiranTrans
        {
            get
            {
                return this._LikvidiranTrans;
            }
            set
            {
                this._LikvidiranTrans = value;
            }
        }
        public int TransCnt
        {
            get
            {
                return this._TransCnt;
            }
            set
            {
                this._TransCnt = value;
            }
        }
        public int LikTransCnt
        {
            get
            {
                return this._LikTransCnt;
            }
            set
            {
                this._LikTransCnt = value;
            }
        }
        public long? fk_header_IN
        {
            get
            {
                return this._fk_header_IN;
            }
            set
            {
                this._fk_header_IN = value;
            }
        }
        public decimal Porez
        {
            get
            {
                return this._Porez;
            }
            set
            {
                this._Porez = value;
            }
        }
        public List<EpH_Obavestenje_LIK> OBAVESTENJA
        {
            get
            {
                return this._OBAVESTENJA;
            }
            set
            {
                this._OBAVESTENJA = value;
            }
        }
        #endregion
        #region CONSTRUCTORS
        public EpH_Racun_LIK()
        {
            _OBAVESTENJA = new List<EpH_Obavestenje_LIK>();
        }
        /// <summary>
        /// Chains to this() first so OBAVESTENJA exists before the row's fields are copied and
        /// before FormirajKlasu adds notices to it.
        /// </summary>
        public EpH_Racun_LIK(DataRow dr):this()
        {
            SetRacun_LIK(dr);
        }
        #endregion
        #region METHODS
        /// <summary>
        /// Same pattern as SetObavestenje: only non-DBNull columns are copied. Flags go through
        /// Convert.ToBoolean, so a numeric 0 gives false and any other number gives true.
        /// </summary>
        private void SetRacun_LIK(DataRow dr)
        {
            if (dr == null)
                return;
            //fk_racun, da_li_kandidat, razlog, BrojEvidencije, DatumEvidencije, fk_pg, fk_partner, sifra_partner, naziv_partner, LikvidiranCeo, LikvidiranTrans, TransCnt, LikTransCnt, fk_header_IN, Porez
            if (dr["fk_racun"] != DBNull.Value)
                this._fk_racun = Convert.ToInt64(dr["fk_racun"]);
            if (dr["da_li_kandidat"] != DBNull.Value)
                this._da_li_kandidat = Convert.ToBoolean(dr["da_li_kandidat"]);
            if (dr["razlog"] != DBNull.Value)
                this._razlog = Convert.ToInt32(dr["razlog"]);
            if (dr["BrojEvidencije"] != DBNull.Value)
                this._BrojEvidencije = Convert.ToInt64(dr["BrojEvidencije"]);
            if (dr["DatumEvidencije"] != DBNull.Value)
                this._DatumEvidencije = Convert.ToDateTime(dr["DatumEvidencije"]);
            if (dr["fk_pg"] != DBNull.Value)
                this._fk_pg = Convert.ToInt32(dr["fk_pg"]);
            if (dr["fk_partner"] != DBNull.Value)
                this._fk_partner = Convert.ToInt32(dr["fk_partner"]);
            if (dr["sifra_partner"] != DBNull.Value)
                this._sifra_partner = Convert.ToInt32(dr["sifra_partner"]);
            if (dr["naziv_partner"] != DBNull.Value)
                this._naziv_partner = dr["naziv_partner"].ToString();
            if (dr["LikvidiranCeo"] != DBNull.Value)
                this._LikvidiranCeo = Convert.ToBoolean(dr["LikvidiranCeo"]);
            if (dr["LikvidiranTrans"] != DBNull.Value)
                this._LikvidiranTrans = Convert.ToBoolean(dr["LikvidiranTrans"]);
            if (dr["TransCnt"] != DBNull.Value)
                this._TransCnt = Convert.ToInt32(dr["TransCnt"]);
            if (dr["LikTransCnt"] != DBNull.Value)
                this._LikTransCnt = Convert.ToInt32(dr["LikTransCnt"]);
            if (dr["fk_header_IN"] != DBNull.Value)
                this._fk_header_IN = Convert.ToInt64(dr["fk_header_IN"]);
            if (dr["Porez"] != DBNull.Value)
                this._Porez = Convert.ToDecimal(dr["Porez"]);
        }
        #endregion
    }
  
    #endregion
    #region helperi
    /// <summary>
    /// Inherits List&lt;EpH_Racun_LIK&gt;, so the invoices are the list's own items, in the order
    /// of the first result table.
    /// </summary>
    [Serializable]
    public class EpH_RacuniKandidate_Obavestenja_LIK : List<EpH_Racun_LIK>
    {
        #region CONSTRUCTORS
        public EpH_RacuniKandidate_Obavestenja_LIK()
        {
        }
        public EpH_RacuniKandidate_Obavestenja_LIK(DataTable dt)
        {
            if (dt == null)
                return;
            if (dt.Rows.Count <= 0)
                return;
            string sp_name = "sp_VratiRacuneKandidate_Obavestenja";
            object[,] p = 
                               {                                
                              {"@sifra_preduzeca", Init.AktivnoPreduzece.Sifra},
                              {"@jezik_id", Init.AktivanJezik.ID},
                              {"@kor_id", Init.AktivanKorisnik.ID},
                              { "@Kandidati", dt}
                              
                               };
            string msg = "";
            // This helper overload takes no output parameter, unlike the one used in
            // KreirajObavestenje.
            DataSet retSet = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci(sp_name, p, false, false, "Hubie", ref msg);
            if (msg.EpH_IsNullOrWhiteSpace() == true)
            {
                FormirajKlasu(retSet) ;
            }
            else
            { }
        }
        /// <summary>
        /// Builds from a DataSet the caller already loaded, expecting the same two-table layout as
        /// the procedure's result.
        /// </summary>
        public EpH_RacuniKandidate_Obavestenja_LIK(DataSet  ds):this()
        {

            FormirajKlasu(ds);
        }
        #endregion
        /// <summary>
        /// Needs at least two tables: table 0 holds invoices and table 1 their notices, and fewer
        /// tables leave the list empty. Every notice row is scanned for each invoice, so the work
        /// grows as invoices times notices. Example: invoices 10 and 11 with notice rows 10, 10, 11
        /// give two items holding 2 and 1 notices; a notice row matching no invoice is dropped.
        /// </summary>
        void FormirajKlasu(DataSet ds)
        {
            if (ds == null)
                return;
            if (ds.Tables.Count < 2)
                return;
            DataTable dtRacuni = ds.Tables[0];
            DataTable dtObavestenja = ds.Tables[1];
            if (dtRacuni != null)
            {
                foreach (DataRow dr in dtRacuni.Rows)
                {
                    EpH_Racun_LIK item = new EpH_Racun_LIK(dr);
                    if (dtObavestenja != null)
                    {
                        foreach (DataRow drOb in dtObavestenja.Rows)
                        {
                            // Notice rows without fk_racun can't be matched, and skipping them
                            // first keeps Convert.ToInt64 from seeing DBNull.
                            if (drOb["fk_racun"] == DBNull.Value)
                                continue;
                            if (item.fk_racun == Convert.ToInt64(drOb["fk_racun"]))
                            {
                                item.OBAVESTENJA.Add(new EpH_Obavestenje_LIK(drOb));
                            }
                        }
                    }
                    // Each invoice is added even when no notice matched it, so OBAVESTENJA may be
                    // empty.
                    this.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Runs several stored procedures on one connection and one transaction, so their changes
    /// commit together or not at all; the reason for a false result is left in EpH_ErrorMessage.
    /// </summary>
    public class EpH_SqlTransactionHelper
    {
        /// <summary>
        /// Fixed at construction from a database name through AppSettingsHelper; each call to
        /// EpH_IzvrsiProcedurePodTransakcijom opens its own connection with it.
        /// </summary>
        private readonly string _connectionString;
        public string EpH_ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }
        /// <summary>
        /// Chains to the parameterless constructor, which first builds the string for the default
        /// name; this body then replaces it with the one for nazivBaze, which is allowed because
        /// readonly fields may be set in any constructor.
        /// </summary>
        public EpH_SqlTransactionHelper(string nazivBaze) : this()
        {
            _connectionString = Europos.Systems.Configurations.AppSettingsHelper.FormirajKonekcioniStringZaBazu(nazivBaze);
        }
        /// <summary>
        /// Default database name; field initializers run before constructor bodies, so it is set
        /// when the parameterless constructor reads it.
        /// </summary>
        string NazivBaze = "HUBIE";
        string errorMessage = "";
        public EpH_SqlTransactionHelper()
        {
            _connectionString = Europos.Systems.Configurations.AppSettingsHelper.FormirajKonekcioniStringZaBazu(NazivBaze);
        }
        /// <summary>
        /// Executes the calls in list order within one transaction. Returns true after commit.
        /// Returns false with errorMessage set when a checked return value is non-zero (rolled
        /// back) or when any step throws (rollback attempted, a failure of the rollback itself
        /// ignored).
        /// </summary>
        public bool EpH_IzvrsiProcedurePodTransakcijom(List<EpH_SqlProcedureCall> calls)
        {
            // Cleared up front so a message from an earlier run isn't read after a later success.
            errorMessage = "";
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                // Open sits outside the try, so a connection failure throws to the caller instead
                // of returning false.
                conn.Open();
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (var call in calls)
                        {
                            // Every command joins the shared connection and transaction; SqlClient
                            // refuses to run a command on a connection with an open local
                            // transaction unless that transaction is set on it.
                            using (var command = new SqlCommand(call.XProcedureName, conn, transaction))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;

                                // Add parameters to the command
                                if (call.XParameters != null)
                                {
                                    foreach (var parameter in call.XParameters)
                                    {
                                        command.Parameters.Add(parameter);
                                    }
                                }
                                //@RETURN_VALUE 
                                SqlParameter returnValue = null;
                                // The return value is requested only when the call asks for it;
                                // without it a non-zero return from the procedure goes unnoticed
                                // and the loop continues.
                                if (call.XCheckReturnValue)
                                {
                                    returnValue = new SqlParameter("@RETURN_VALUE", SqlDbType.BigInt);
                                    returnValue.Direction = ParameterDirection.ReturnValue;
                                    command.Parameters.Add(returnValue);
                                }
                                // Runs the procedure and discards any result rows; output and
                                // return values can be read only after it completes.
                                command.ExecuteNonQuery();
                                //OUTPUT PARAMETARI
                                try
                                {
                                    // Copies each listed output parameter's value back into its
                                    // OUTPAR_LIST entry. A name missing from the command makes the
                                    // indexer throw, which the empty catch absorbs, leaving that
                                    // entry and the remaining ones unchanged.
                                    if (call.OUTPAR_LIST != null)
                                        foreach (var item in call.OUTPAR_LIST)
                                        {
                                            item.OUTPUT_VALUE = command.Parameters[item.PARAMETER_NAME].Value;
                                        }
                                }
                                catch
                                {
                                }
                                if (call.XCheckReturnValue)
                                {
                                    // Zero means success. Any other value, e.g. 50, sets the
                                    // message to the text from EpH_GetTekstPoruke(4102) followed
                                    // by " : 50", rolls back and returns, so later calls in the
                                    // list never run.
                                    int sp_ret = (int)returnValue.Value;
                                    if (sp_ret != 0)
                                    {
                                        errorMessage = $"{Class1.EpH_GetTekstPoruke(4102)} : {sp_ret}";
                                        transaction.Rollback();
                                        return false;
                                    }

                                }
                            }
                        }

                        // Commit the transaction if all procedures succeeded
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Rollback the transaction if any procedure fails
                        try { transaction.Rollback(); }
                        catch { }
                        // Exception message replaces errorMessage; the non-zero return path has
                        // already returned before this point.
                        errorMessage = ex.Message;
                        return false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// One stored procedure invocation: its name, the SqlParameters built from name/value pairs,
    /// optional output entries, and whether its return value must be zero.
    /// </summary>
    [Serializable]
    public class EpH_SqlProcedureCall
    {
        public string XProcedureName { get; private set; }
        /// <summary>
        /// Starts empty; the public constructor fills it in array row order.
        /// </summary>
        private List<SqlParameter> xParameters = new List<SqlParameter>();
        /// <summary>
        /// Entries whose OUTPUT_VALUE EpH_IzvrsiProcedurePodTransakcijom fills after execution;
        /// null means no output values are copied back.
        /// </summary>
        public List<EpH_OutputParameter> OUTPAR_LIST = null;//ukoliko postoje output parametri, opet ce da se koristi ovaj pristup
        public List<SqlParameter> XParameters
        {
            get
            {
                return xParameters;
            }
        }
        public bool XCheckReturnValue { get; private set; }

        public EpH_SqlProcedureCall()
        {
            xParameters = new List<SqlParameter>();
            OUTPAR_LIST = null;
        }
        /// <summary>
        /// Reads the rows of an n×2 array as (name, value) pairs: Length / 2 is the row count only
        /// with exactly two columns, e.g. a 3×2 array has Length 6 and gives 3 parameters. An
        /// exception while building stops the loop silently and keeps the parameters built so far.
        /// </summary>
        public EpH_SqlProcedureCall(string nazivProcedure, object[,] parametriProcedure, bool imaReturnValue) : this()
        {
            //poziv sa ulaznim parametrima
            XProcedureName = nazivProcedure;
            XCheckReturnValue = imaReturnValue;
            try
            {
                int len = parametriProcedure.Length / 2;
                for (int i = 0; i < len; i++)
                {
                    xParameters.Add(KreirajParametar(parametriProcedure[i, 0], parametriProcedure[i, 1]));
                }
            }
            catch { }

        }
        private EpH_SqlProcedureCall(string nazivProcedure, object[,] parametriProcedure, bool imaReturnValue, ref List<EpH_OutputParameter> outParList) : this(nazivProcedure, parametriProcedure, imaReturnValue)
        {
            try
            {
                if (outParList != null)
                {
                    SqlParameter p = null;

                    foreach (var item in outParList)
                    {
                        OUTPAR_LIST.Add(new EpH_OutputParameter() { OUTPUT_VALUE = item.OUTPUT_VALUE, PARAMETER_LEN = item.PARAMETER_LEN, PARAMETER_NAME = item.PARAMETER_NAME });
                        try
                        {
                            p = xParameters.OfType<SqlParameter>().Where(p1 => p1.ParameterName == item.PARAMETER_NAME).First();
                            p.Direction = ParameterDirection.Output;
                            if (item.PARAMETER_LEN > 0)
                            {
                                p.Size = item.PARAMETER_LEN;

                            }
                        }
                        catch
                        {
                        }

                    }

                }
                else
                { OUTPAR_LIST = null; }
            }
            catch { }
        }
        private EpH_SqlProcedureCall(string nazivProcedure, object[,] parametriProcedure, bool imaReturnValue, EpH_OutputParameter outPar) : this(nazivProcedure, parametriProcedure, imaReturnValue)
        {
            try
            {
                if (outPar != null)
                {
                    SqlParameter p = null;

                    OUTPAR_LIST.Add(new EpH_OutputParameter() { OUTPUT_VALUE = outPar.OUTPUT_VALUE, PARAMETER_LEN = outPar.PARAMETER_LEN, PARAMETER_NAME = outPar.PARAMETER_NAME });
                    try
                    {
                        p = xParameters.OfType<SqlParameter>().Where(p1 => p1.ParameterName == outPar.PARAMETER_NAME).First();
                        p.Direction = ParameterDirection.Output;
                        if (outPar.PARAMETER_LEN > 0)
                        {
                            p.Size = outPar.PARAMETER_LEN;

                        }
                    }
                    catch
                    {
                    }


                }
                else
                { OUTPAR_LIST = null; }
            }
            catch { }
        }

        /// <summary>
        /// Maps a value's runtime type to a SqlDbType by exact type match, so any unlisted type,
        /// such as an enum, char or byte, and DBNull too, falls to the final NVarChar. Example: 5L
        /// gives BigInt and a DataTable gives Structured for a table-valued parameter. A null
        /// argument would throw on GetType, which KreirajParametar prevents by turning null into
        /// DBNull first.
        /// </summary>
        private static SqlDbType vratiTipParametra(object o)
        {
            if (o.GetType() == typeof(int))
            {
                return SqlDbType.Int;
            }
            else if (o.GetType() == typeof(long))
            {
                return SqlDbType.BigInt;

            }
            else if (o.GetType() == typeof(short))
            {
                return SqlDbType.SmallInt;
            }
            else if (o.GetType() == typeof(DateTime))
            {
                return SqlDbType.DateTime;
            }
            else if (o.GetType() == typeof(string))
            {
                return SqlDbType.NVarChar;
            }
            else if (o.GetType() == typeof(bool))
            {
                return SqlDbType.Bit;
            }
            else if (o.GetType() == typeof(decimal))
            {
                return SqlDbType.Decimal;
            }
            else if (o.GetType() == typeof(double))
            {
                return SqlDbType.Float;
            }
            else if (o.GetType() == typeof(float))
            {
                return SqlDbType.Real;
            }
            else if (o.GetType() == typeof(DataTable))
            {
                return SqlDbType.Structured;
            }
            else if (o.GetType() == typeof(Guid))
            {
                return SqlDbType.UniqueIdentifier;
            }

            else if (o.GetType() == typeof(byte[]))
            {
                return SqlDbType.VarBinary;
            }

            else if (o.GetType() == typeof(System.Xml.XmlDocument))
            {
                return SqlDbType.Xml;
            }
            else if (o.GetType() == typeof(DataTable))
            {
                return SqlDbType.Structured;
            }
            else
                return SqlDbType.NVarChar;



        }
        /// <summary>
        /// Table-valued parameters need a type name; this prefixes the DataTable's TableName with
        /// the dbo schema, e.g. a table named Kandidati gives dbo.Kandidati. Any other value gets
        /// an empty string.
        /// </summary>
        private static string vratiNazivTipa(object o)
        {
            if (o.GetType() == typeof(DataTable))
            {
                return "dbo." + ((DataTable)o).TableName;
            }
            else
                return "";
        }
        /// <summary>
        /// Builds one parameter: null becomes DBNull, the SqlDbType comes from vratiTipParametra
        /// and the table type name from vratiNazivTipa. A DBNull value is typed NVarChar with size
        /// -1, while other values get no explicit size, leaving SqlClient to infer it from the
        /// value.
        /// </summary>
        private static SqlParameter KreirajParametar(object naziv, object vrednost)
        {
            if (vrednost == null)
            {
                vrednost = DBNull.Value;

            }
            SqlDbType tipParametra = vratiTipParametra(vrednost);
            SqlParameter param = new SqlParameter();
            if (vrednost == DBNull.Value)
            {
                param = new SqlParameter(naziv.ToString(), tipParametra, -1) { TypeName = vratiNazivTipa(vrednost), Value = vrednost };
            }
            else
            {
                param = new SqlParameter(naziv.ToString(), tipParametra) { TypeName = vratiNazivTipa(vrednost), Value = vrednost };
            }
            return param;


        }
    }
    #endregion



}
