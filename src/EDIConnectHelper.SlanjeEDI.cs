/*
 * Sends EDI documents and runs the daily synchronisation against a remote API for this part of
 * EDIConnectHelper. The SendEDI overloads build a PodaciDokumentaEDI from the document id and, for
 * three document types, a ParametriZaStampu. They then route on the provider: 9233 goes to
 * SendRequestEDI and API.UploadRequest, and any other provider goes to the core SendEDI. The core
 * SendEDI first syncs additional data through a stored procedure, then checks that a provider is
 * set, then either uploads or cancels the invoice through API. DaniZaSinhronizacijuEF fetches
 * per-day sync counts over HTTP and shapes them into a two-table DataSet for a dialog, and
 * PonavljanjeDnevneRutine runs the selected daily routines. Send errors come back as strings,
 * where an empty string means success, while the day list shows a dialog and returns null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using Albeno;
using Albeno.Systems;
using Albeno.Systems.Configurations;
using Albeno.Windows.Controls;
using Albeno.Windows.Controls.HubieDialogs;
using StampeDokumenata;
using EpH_RacunQRScraper;
using RestSharp;
using System.Net;
using System.Web;
using BibliotekaKlasa;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        /// <summary>
        /// Sledi EDI logiku po vrednostima SegmentiDnevneRutine
        /// </summary>
        /// <param name="segmenti">Segmenti koji govore sta treba izvrsiti</param>
        /// <param name="fk_Konekcija">Nad kojom konekcijom se vrse operacije</param>
        public bool PonavljanjeDnevneRutine(SegmentiDnevneRutine segmenti, int fk_Konekcija)
        {
            // The three routines run in a fixed order: outgoing, then incoming, then subscribe.
            // Each one runs only when its flag in segmenti is set.
            if (segmenti.Sinhronizacija_Izlaz) //Sinhronizuj izlaznu dnevnu rutinu
            {
                // Both synchronisations run for the day before segmenti.dan. For example, with dan
                // = 10th, the 9th is synced.
                DnevnoOsvezavanjeIzlazEF(segmenti.dan.AddDays(-1), fk_Konekcija, false);
            }

            if (segmenti.Sinhronizacija_Ulaz) //Sinhronizuj ulaznu dnevnu rutinu
            {
                DnevnoOsvezavanjeEF(segmenti.dan.AddDays(-1), fk_Konekcija, TipDohvatanjaUlaznihFaktura.Sve, false);
            }

            if (segmenti.Subscribe) //Sinhronizuj subscribe fakturu
            {
                // The method returns true whatever these calls do, so callers cannot use the
                // result to detect a failed routine.
                SubscribeEF(fk_Konekcija, false);
            }

            return true;
        }


        /// <summary>
        /// Vraca dataset sa postojecim danima za sinhronizaciju
        /// </summary>
        /// <param name="dan">Do kog dana se radi sinhronizacija</param>
        /// <param name="fk_Konekcija">Nad kojom konekcijom se povlace podaci</param>
        /// <param name="sviDani">Govori da li treba dohvatiti sve dane ili samo one koji nisu sinhronizovani 1 put ili su nesinhronizovani u potpunosti</param>
        public DataSet DaniZaSinhronizacijuEF(DateTime dan, int fk_Konekcija, bool sviDani)
        {
            try
            {
                // The list stays empty until the response is OK. It is only read inside the OK
                // branch.
                List<DayForSync> sinhDani = new List<DayForSync>();
                DataSet ds = new DataSet();
                // Every filter travels in the query string. The date is formatted as yyyy-MM-dd,
                // and sviDani is appended with bool.ToString, so it reaches the server as True or
                // False.
                var client = new RestClient(PutanjaAPI + "/api/Global/SynchronizeInvoicesGetDays?user_id=" + Init.AktivanKorisnik.ID + "&until_day=" + dan.ToString("yyyy-MM-dd") + "&allDays=" + sviDani + "&connection_id=" + fk_Konekcija);
                // RestSharp's Timeout is in milliseconds. Int32.MaxValue lets a long server-side
                // computation finish instead of being cut off by the client.
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                // Any status other than 200 goes to the else branch, even when a body was
                // returned.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A malformed body makes DeserializeObject throw, and the catch below then
                    // shows the error and returns null.
                    sinhDani = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DayForSync>>(response.Content);

                    //KREIRANJE TABELE PARAMETARA LOGIKE FORME I MEMORIJE
                    DataTable daPoslednjaSinhronizacija = new DataTable() { TableName = "PoslednjaSinhronizacija" };
                    // This table gets exactly one row. It carries the latest synced day and a
                    // warning text for each direction.
                    daPoslednjaSinhronizacija.Columns.Add("DatumPoslednjeSinh_Izlaz", typeof(DateTime));
                    daPoslednjaSinhronizacija.Columns.Add("PorukaNesinhronizovano_Izlaz", typeof(string));
                    daPoslednjaSinhronizacija.Columns.Add("DatumPoslednjeSinh_Ulaz", typeof(DateTime));
                    daPoslednjaSinhronizacija.Columns.Add("PorukaNesinhronizovano_Ulaz", typeof(string));

                    DataTable daDaniZaSinhronizaciju = new DataTable() { TableName = "ZaSinhronizaciju" };
                    // Every row starts checked, so by default the dialog selects all listed days.
                    daDaniZaSinhronizaciju.Columns.Add("oznaci", typeof(bool));
                    daDaniZaSinhronizaciju.Columns.Add("dan", typeof(DateTime));
                    daDaniZaSinhronizaciju.Columns.Add("ponavljanja_OUT", typeof(int));
                    daDaniZaSinhronizaciju.Columns.Add("ponavljanja_IN", typeof(int));
                    daDaniZaSinhronizaciju.Columns.Add("SubscribeKey", typeof(string));

                    //IZDVAJANJE POSLEDNJIH SINHRONIZACIJA ULAZNE I IZLAZNE FAKTURE
                    var daPoslednjaSinh_Izlaz = (from p in sinhDani where p.synced_OUT > 0 orderby p.day descending select p.day).FirstOrDefault();
                    var daPoslednjaSinh_Ulaz = (from p in sinhDani where p.synced_IN > 0 orderby p.day descending select p.day).FirstOrDefault();
                    bool nijeOUT = false, nijeIN = false;
                    string poruka_Izlaz = "", poruka_Ulaz = "";


                    foreach (DayForSync d in sinhDani)
                    {
                        // With sviDani false, a day is listed only when at least one direction has
                        // a count of zero or less. With sviDani true, every day returned by the
                        // server is listed.
                        if (sviDani == true || d.synced_OUT <= 0 || d.synced_IN <= 0)
                        {
                            //ISCRTAV LISTU SINH. DANA
                            DataRow redak = daDaniZaSinhronizaciju.NewRow();
                            redak["oznaci"] = true; //Treba da imaju cekiranje
                            redak["dan"] = d.day;
                            redak["ponavljanja_OUT"] = d.synced_OUT;
                            redak["ponavljanja_IN"] = d.synced_IN;
                            redak["SubscribeKey"] = d.subscribe_key;
                            daDaniZaSinhronizaciju.Rows.Add(redak);

                            //DA LI POSTOJE NESINHRONIZOVANI DANI PRE DATUMA POSLEDNJE SINHRONIZACIJE
                            if (d.synced_OUT <= 0 && d.day < daPoslednjaSinh_Izlaz) nijeOUT = true;
                            if (d.synced_IN <= 0 && d.day < daPoslednjaSinh_Ulaz) nijeIN = true;
                        }
                    }

                    // A message is set only when a gap exists. Otherwise the column keeps the
                    // empty string.
                    if (nijeOUT) poruka_Izlaz = "Postoje nesinhronizovani izlazi pre poslednjeg dana sinhronizacije.";
                    if (nijeIN) poruka_Ulaz = "Postoje nesinhronizovani ulazi pre poslednjeg dana sinhronizacije.";

                    //KREIRANJE REDA PORUKE I DATUMA POSLEDNJE SINHRONIZACIJE ULAZA I IZALAZA
                    DataRow redakPoslednjaSinh = daPoslednjaSinhronizacija.NewRow();
                    // The date is stored even when it is the default value because nothing was
                    // synced.
                    redakPoslednjaSinh["DatumPoslednjeSinh_Izlaz"] = daPoslednjaSinh_Izlaz; redakPoslednjaSinh["PorukaNesinhronizovano_Izlaz"] = poruka_Izlaz;
                    redakPoslednjaSinh["DatumPoslednjeSinh_Ulaz"] = daPoslednjaSinh_Ulaz; redakPoslednjaSinh["PorukaNesinhronizovano_Ulaz"] = poruka_Ulaz;
                    daPoslednjaSinhronizacija.Rows.Add(redakPoslednjaSinh);

                    //GENERISANJE DATASETA ZA DIJALOG
                    ds.Tables.Add(daPoslednjaSinhronizacija);
                    ds.Tables.Add(daDaniZaSinhronizaciju);
                }
                else
                {
                    // The dialog text joins the date, the HTTP status description, the transport
                    // error message (only when one exists, followed by a newline) and the raw
                    // response body.
                    PorukaDlg.PrikaziGresku("Greška prilikom dohvatanja dana za sinhronizaciju do dana " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    // Null tells the caller that no dialog data exists. The error has already been
                    // shown to the user.
                    return null;
                }

                return ds;
            }
            catch (Exception err)
            {
                // This catches transport, deserialisation and DataTable errors alike, and reports
                // them with the same heading as the HTTP failure.
                PorukaDlg.PrikaziGresku("Greška prilikom dohvatanja dana za sinhronizaciju do dana " + dan.ToShortDateString() + ":\n" + err.Message);
                return null;
            }
        }

        #region OSTALE FUNKCIJE KOJE DOBIJU HANDLE FAKTURE
        /// <summary>
        /// Provera da li je potrebno slati dokument
        /// </summary>
        /// <param name="podaci">Mapa dokumenta</param>
        /// <returns>Da li se salje dokument</returns>
        private string ProveriEDIParametrePreSlanja(PodaciDokumentaEDI podaci)
        {
            // An empty return means the document may be sent. Any other text is the error to show.
            // The only rule checked is that fk_st_706 has a value.
            if (!podaci.fk_st_706.HasValue)
            {
                return "Morate konfigurisati provajdera na dokumentu za slanje!";
            }
            return "";
        }

        private string SinhronizacijaDodatnihPodataka(PodaciDokumentaEDI podaci, DodatniPodaci dodatno)
        {
            // The stored procedure runs only when the provider is unset or equals 7592. For any
            // other provider, an empty string is returned, which counts as success.
            if (podaci.fk_st_706.HasValue && podaci.fk_st_706.Value != 7592)
                return "";

            string poruka = "";

            // The connection is created outside the try so the finally block can close and dispose
            // it. It is not null even when Open or the command fails.
            SqlConnection konekcija = new SqlConnection();
            try
            {
                konekcija.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;

                using (SqlCommand komanda = new SqlCommand("sp_SinhronizujDodatnePodatkeSaBazom", konekcija))
                {
                    komanda.CommandType = CommandType.StoredProcedure;
                    // CommandTimeout is in seconds. A value just below Int32.MaxValue keeps the
                    // client from aborting a long-running procedure.
                    komanda.CommandTimeout = 2147483646;
                    // The connection opens inside the try, so a failed open is turned into a
                    // returned message instead of an exception.
                    if (konekcija.State != System.Data.ConnectionState.Open) konekcija.Open();

                    SqlParameter povratnaVrednost = komanda.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    povratnaVrednost.Direction = System.Data.ParameterDirection.ReturnValue;
                    komanda.Parameters.Add("@Sifra_preduzeca", SqlDbType.Int).Value = Init.AktivnoPreduzece.Sifra;
                    komanda.Parameters.Add("@Jezik_id", SqlDbType.Int).Value = Init.AktivanJezik.ID;
                    komanda.Parameters.Add("@kor_id", SqlDbType.Int).Value = Init.AktivanKorisnik.ID;
                    // Missing nullable values are sent as DBNull so the procedure receives SQL
                    // NULL instead of a .NET default.
                    komanda.Parameters.Add("@fk_st_666", SqlDbType.Int).Value = podaci.fk_st_666.HasValue ? podaci.fk_st_666.Value : Convert.DBNull;
                    komanda.Parameters.Add("@fk_id", SqlDbType.BigInt).Value = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : Convert.DBNull;
                    komanda.Parameters.Add("@ugovor", SqlDbType.NVarChar).Value = dodatno.BrojUgovora;
                    komanda.Parameters.Add("@narudzbenica", SqlDbType.NVarChar).Value = dodatno.BrojNarudzbenice;
                    
                    // When ideNaCRF is null, the @IdeNaCRF parameter is left out entirely rather
                    // than sent as NULL.
                    if (dodatno.ideNaCRF.HasValue)
                        komanda.Parameters.Add("@IdeNaCRF", SqlDbType.Bit).Value = dodatno.ideNaCRF.Value;
                    

                    komanda.ExecuteNonQuery();
                }
            }
            catch (Exception izuzetak)
            {
                // Only the exception message is kept. The caller treats any non-empty string as a
                // reason not to send.
                poruka = izuzetak.Message;
            }
            finally
            {
                // The close runs on both success and failure, so the connection never outlives
                // this call.
                if (konekcija.State != System.Data.ConnectionState.Closed) konekcija.Close();
                konekcija.Dispose();
            }

            return poruka;
        }
        #endregion

        #region SLANJE EDI-JA
        public string SendEDI(ref long? fk_header, long fk_id, int fk_st_666, int fk_st_706)
        {
            // This overload passes BO_upload as false, so the head-office check in the full
            // overload can apply.
            return SendEDI(ref fk_header, fk_id, fk_st_666, fk_st_706, false);
        }
        public string SendEDI(ref long? fk_header, long fk_id, int fk_st_666, int fk_st_706, bool BO_upload)
        {
            bool is_HO_Upload = false;
            // The HO toolbox is used only outside a back-office upload, on a client that is not head
            // office, and when configuration 8966 is non-empty. The same test is repeated in each
            // SendEDI overload.
            if (!BO_upload && !EpAplUtilities.EpDaLiSamHeadOffice && EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(8966) != "")
                is_HO_Upload = true;

            // 6120 is passed as a fixed argument to every PodaciDokumentaEDI built in this file.
            // Its meaning is set by that constructor.
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706,is_HO_Upload);
            ParametriZaStampu param = new ParametriZaStampu();
            // This overload has no additional-data argument, so an empty DodatniPodaci goes to the
            // additional-data sync.
            DodatniPodaci dodatni = new DodatniPodaci();
            // Print parameters are filled only for document types 6119, 7066 and 7638. Any other
            // type keeps the default-constructed ParametriZaStampu.
            if (fk_st_666 == 6119)
            {
                param = new ParametriZaStampu
                {
                    AdresaPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.UlicaIBroj,
                    BaciGresku = false,
                    DaliSviBarkodovi = false,
                    DatumDokumenta = podaci.datum_dok.HasValue ? podaci.datum_dok.Value.ToShortDateString() : "",
                    Fk_Dokument = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : 0,
                    GledamBazuZaModele = true,
                    idModelaStampe = 0,
                    idPrvogNosioca = 0,
                    JezikID = (int)Init.AktivanJezik.ID,
                    Kor_id = (int)Init.AktivanKorisnik.ID,
                    MestoPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.Grad.Naziv.Originalni,
                    NazivPreduzeca = Init.AktivnoPreduzece.Naziv,
                    PIBPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.PoreskiBroj,
                    PoslovnaGodina = Init.AktivnaGodina.BrojGodine,
                    SifraPreduzeca = (int)Init.AktivnoPreduzece.Sifra,
                    Sort = 6,
                    UserName = Init.AktivanKorisnik.Ime,
                    xJeFaktura = false,
                    connectionString = ""
                };
            }
            else if (fk_st_666 == 7066)
            {
                // Unlike the 6119 branch, this one sets xJeFaktura to true and adds xZemlja, read
                // from static configuration item 1736, along with the business year ID.
                param = new ParametriZaStampu()
                {
                    SifraPreduzeca = (int)Init.AktivnoPreduzece.Sifra,
                    JezikID = (int)Init.AktivanJezik.ID,
                    Fk_Dokument = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : 0,
                    Kor_id = (int)Init.AktivanKorisnik.ID,
                    connectionString = "",
                    idModelaStampe = 0,
                    xJeFaktura = true,
                    BaciGresku = false,
                    GledamBazuZaModele = true,
                    NazivPreduzeca = Init.AktivnoPreduzece.Naziv,
                    AdresaPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.UlicaIBroj,
                    MestoPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.Grad.Naziv.Originalni,
                    PoslovnaGodina = Init.AktivnaGodina.BrojGodine,
                    xZemlja = AspExt.AspToInt32(EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(1736)[0].Naziv),
                    Fk_poslovnaGodina = (int)Init.AktivnaGodina.ID
                };
            }
            else if (fk_st_666 == 7638)
            {                
                // This is the same as the 7066 branch, plus mFk_st_217 taken from the document's
                // fk_tip.
                param = new ParametriZaStampu()
                {
                    SifraPreduzeca = (int)Init.AktivnoPreduzece.Sifra,
                    JezikID = (int)Init.AktivanJezik.ID,
                    Fk_Dokument = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : 0,
                    Kor_id = (int)Init.AktivanKorisnik.ID,
                    connectionString = "",
                    idModelaStampe = 0,
                    xJeFaktura = true,
                    BaciGresku = false,
                    GledamBazuZaModele = true,
                    NazivPreduzeca = Init.AktivnoPreduzece.Naziv,
                    AdresaPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.UlicaIBroj,
                    MestoPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.Grad.Naziv.Originalni,
                    PoslovnaGodina = Init.AktivnaGodina.BrojGodine,
                    xZemlja = AspExt.AspToInt32(EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(1736)[0].Naziv),
                    mFk_st_217 = podaci.fk_tip.ToString(),
                    Fk_poslovnaGodina = (int)Init.AktivnaGodina.ID
                };
            }
            // Provider 9233 uses the request upload, which receives BO_upload directly. Every
            // other provider goes to the core SendEDI, where fk_header is passed by ref so the
            // upload can write it back to the caller.
            if (fk_st_706 == 9233)
                return SendRequestEDI(podaci, param, dodatni, BO_upload);
            else
                return SendEDI(ref fk_header, podaci, param, dodatni);
        }

        public string SendEDI(ref long? fk_header, long fk_id, int fk_st_666, DodatniPodaci dodatno, int fk_st_706)
        {
            // This forwards with BO_upload false. It is the same pattern as the first pair of
            // overloads, but it keeps the caller's DodatniPodaci.
            return SendEDI(ref fk_header, fk_id, fk_st_666, dodatno, fk_st_706, false);
        }
        public string SendEDI(ref long? fk_header, long fk_id, int fk_st_666, DodatniPodaci dodatno, int fk_st_706, bool BO_upload)
        {
            bool is_HO_Upload = false;
            // This repeats the head-office test of the first overload, with the same inputs and
            // outcome.
            if (!BO_upload && !EpAplUtilities.EpDaLiSamHeadOffice && EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(8966) != "")
                is_HO_Upload = true;

            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706,is_HO_Upload);
            ParametriZaStampu param = new ParametriZaStampu();
            if (fk_st_666 == 6119)
            {
                param = new ParametriZaStampu
                {
                    AdresaPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.UlicaIBroj,
                    BaciGresku = false,
                    DaliSviBarkodovi = false,
                    DatumDokumenta = podaci.datum_dok.HasValue ? podaci.datum_dok.Value.ToShortDateString() : "",
                    Fk_Dokument = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : 0,
                    GledamBazuZaModele = true,
                    idModelaStampe = 0,
                    idPrvogNosioca = 0,
                    JezikID = (int)Init.AktivanJezik.ID,
                    Kor_id = (int)Init.AktivanKorisnik.ID,
                    MestoPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.Grad.Naziv.Originalni,
                    NazivPreduzeca = Init.AktivnoPreduzece.Naziv,
                    PIBPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.PoreskiBroj,
                    PoslovnaGodina = Init.AktivnaGodina.BrojGodine,
                    SifraPreduzeca = (int)Init.AktivnoPreduzece.Sifra,
                    Sort = 6,
                    UserName = Init.AktivanKorisnik.Ime,
                    xJeFaktura = false,
                    connectionString = ""
                };
            }
            else if (fk_st_666 == 7066)
            {
                param = new ParametriZaStampu()
                {
                    SifraPreduzeca = (int)Init.AktivnoPreduzece.Sifra,
                    JezikID = (int)Init.AktivanJezik.ID,
                    Fk_Dokument = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : 0,
                    Kor_id = (int)Init.AktivanKorisnik.ID,
                    connectionString = "",
                    idModelaStampe = 0,
                    xJeFaktura = true,
                    BaciGresku = false,
                    GledamBazuZaModele = true,
                    NazivPreduzeca = Init.AktivnoPreduzece.Naziv,
                    AdresaPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.UlicaIBroj,
                    MestoPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.Grad.Naziv.Originalni,
                    PoslovnaGodina = Init.AktivnaGodina.BrojGodine,
                    xZemlja = AspExt.AspToInt32(EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(1736)[0].Naziv),
                    Fk_poslovnaGodina = (int)Init.AktivnaGodina.ID
                };
            }
            else if (fk_st_666 == 7638)
            {
                // This matches the 7638 branch of the first overload, and additionally sets
                // NaslovRpt to the document type name read into podaci.
                param = new ParametriZaStampu()
                {
                    SifraPreduzeca = (int)Init.AktivnoPreduzece.Sifra,
                    JezikID = (int)Init.AktivanJezik.ID,
                    Fk_Dokument = podaci.fk_dokument.HasValue ? podaci.fk_dokument.Value : 0,
                    Kor_id = (int)Init.AktivanKorisnik.ID,
                    connectionString = "",
                    idModelaStampe = 0,
                    xJeFaktura = true,
                    BaciGresku = false,
                    GledamBazuZaModele = true,
                    NazivPreduzeca = Init.AktivnoPreduzece.Naziv,
                    AdresaPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.UlicaIBroj,
                    MestoPreduzeca = Init.AktivanKorisnik.GetAktivniKorisnik.AktivanPoslovniPartner.Adresa.Grad.Naziv.Originalni,
                    PoslovnaGodina = Init.AktivnaGodina.BrojGodine,
                    xZemlja = AspExt.AspToInt32(EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(1736)[0].Naziv),
                    mFk_st_217 = podaci.fk_tip.ToString(),
                    Fk_poslovnaGodina = (int)Init.AktivnaGodina.ID,
                    NaslovRpt = podaci.naziv_tip
                };
            }
            if (fk_st_706 == 9233)
                return SendRequestEDI(podaci, param, dodatno, BO_upload);
            else
                return SendEDI(ref fk_header, podaci, param, dodatno);
        }

        public string SendEDI(ref long? fk_header, long fk_id, int fk_st_666, StampeDokumenata.ParametriZaStampu param, DodatniPodaci dodatno, int fk_st_706)
        {
            // This forwards with BO_upload false, keeping the caller's ready-made print
            // parameters.
            return SendEDI(ref fk_header, fk_id, fk_st_666, param, dodatno, fk_st_706,false);
        }
        public string SendEDI(ref long? fk_header, long fk_id, int fk_st_666, StampeDokumenata.ParametriZaStampu param, DodatniPodaci dodatno, int fk_st_706, bool BO_upload)
        {
            bool is_HO_Upload = false;
            if (!BO_upload && !EpAplUtilities.EpDaLiSamHeadOffice && EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(8966) != "")
                is_HO_Upload = true;

            // No print parameters are built here. The caller's param is passed through unchanged
            // to whichever send path the provider selects.
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706, is_HO_Upload);
            if (fk_st_706 == 9233)
                return SendRequestEDI(podaci, param, dodatno, BO_upload);
            else
                return SendEDI(ref fk_header, podaci, param, dodatno);
        }

        public string SendEDI(ref long? fk_header, PodaciDokumentaEDI podaci, ParametriZaStampu param, DodatniPodaci dodatno)
        {
            string poruka = "";
            bool rezultat = false;
            // The additional-data sync runs first. If it returns a message, the document is
            // neither checked nor sent, and that message is returned.
            poruka = SinhronizacijaDodatnihPodataka(podaci, dodatno);
            if (poruka == "")
            {
                poruka = ProveriEDIParametrePreSlanja(podaci);
                if (poruka != "")
                    return poruka;
                else
                    if (podaci.storno == StornoStatus.NEMA || podaci.fk_st_706 != 7592)
                {
                    // This uses Silent error mode, so failures come back as the returned string
                    // rather than as a dialog.
                    poruka = API.UploadFakture(ref fk_header, podaci, param, TipDizanjaGreske.Silent);
                }
                else
                {
                    rezultat = API.PonistiFakturuEF(podaci, ref poruka, TipDizanjaGreske.Silent);
                    // A failed cancel that left poruka empty would otherwise look like success to
                    // the caller, so a generic message is filled in.
                    if (!rezultat && poruka == "")
                    {
                        poruka = "Došlo je do greške prilikom poništavanja fakture!";
                    }
                }

            }
            return poruka;
        }


        public string SendRequestEDI(PodaciDokumentaEDI podaci, ParametriZaStampu param, DodatniPodaci dodatno, bool BO_Upload)
        {
            string poruka = "";

            // The additional-data sync is skipped on this path. Only the provider check runs
            // before upload.
            poruka = ProveriEDIParametrePreSlanja(podaci);
            if (poruka != "")
                return poruka;
            else
            //ukoliko nema potrebe slati ponistenje salje se dokument, vsimo ovaj API sluzi da spojimo dokument sa naznakom da je obradjen
                if (podaci.storno == StornoStatus.NEMA || podaci.fk_st_706 != 9233)
                {
                    // BO_Upload is passed to API.UploadRequest here. The core SendEDI path does
                    // not receive it.
                    poruka = API.UploadRequest(podaci, param, TipDizanjaGreske.Silent, BO_Upload);
                }
            return poruka;

        }

        public string UploadFakture(ref long? fk_header, long fk_id, int fk_st_666, StampeDokumenata.ParametriZaStampu param, int fk_st_706)
        {
            // Unlike SendEDI, these overloads skip the additional data sync and the provider
            // check, and they always read the data from the local database.
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.UploadFakture(ref fk_header, podaci, param);
        }

        public string UploadFakture(ref long? fk_header, long fk_id, int fk_st_666, StampeDokumenata.ParametriZaStampu param, TipDizanjaGreske dizanjeGreske, int fk_st_706)
        {
            // This builds the document data the same way as the overload above, but lets the
            // caller choose the error mode.
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.UploadFakture(ref fk_header, podaci, param, dizanjeGreske);
        }

        public string UploadFakture(ref long? fk_header, PodaciDokumentaEDI podaci, ParametriZaStampu param)
        {
            // The default error mode here is HubieDialog. The SendEDI paths use Silent instead.
            return this.UploadFakture(ref fk_header, podaci, param, TipDizanjaGreske.HubieDialog);
        }
        #endregion
    }
}
