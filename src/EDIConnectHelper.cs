/*
 * Wraps calls to a REST service and two logging and communication stored procedures behind a
 * single lazily created instance. The constructor reads the service base address from
 * configuration, and each HTTP method appends an endpoint path and query string to it, runs a
 * blocking RestSharp request and turns a non-OK status into a message text. The traffic and
 * activity methods write a Loguj entry before the request and another after it, marked as a
 * finished process or as an error. Loguj and ZapocniKomunikaciju either pass a name/value array to
 * HOToolboxHelper.API.G_ExecProcedure when forsirajHO is true, or open their own SqlConnection and
 * call the procedure directly. Failures reach callers in different ways depending on the method:
 * dialogs, returned strings, a ref parameter, a flag on a DTO, or an exception.
 */
namespace BibliotekaKlasa
{
    using Europos.Init;
    using Europos.Windows.Controls.HubieDialogs;

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Resources;
    using System.Data.SqlClient;
    using System.Data;
    using System.Xml.Serialization;
    using RestSharp;
    using System.Net;
    using Newtonsoft.Json;

    public sealed partial class EDIConnectHelper
    {
        /// <summary>
        /// Holds the one instance; it stays null until the first access through GetInstance or API
        /// creates it.
        /// </summary>
        private static EDIConnectHelper _instance = null;
        /// <summary>
        /// Base address of the REST service. Every endpoint URL is built by concatenating a path
        /// that starts with '/' onto it. An empty value means no address is configured, and
        /// ProveriDostupnost then reports the service as unavailable.
        /// </summary>
        string PutanjaAPI = "";
        private EDIConnectHelper()
        {
            try
            {
                // Takes Naziv of the first configuration item returned for key 8013. If the lookup
                // or the [0] index throws, the empty catch leaves PutanjaAPI as an empty string
                // and construction still succeeds.
                PutanjaAPI = EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(8013)[0].Naziv;
            }
            catch
            {
            }

            // Wraps getlex and getpor in the delegate types from StampeDokumenata.Opste. The
            // fields are assigned only here within this code.
            getLex = new StampeDokumenata.Opste.GetLexema(getlex);
            getPor = new StampeDokumenata.Opste.GetPoruka(getpor);
        }
        
        /// <summary>
        /// Matches the GetLexema delegate shape. JezikId plays no part, and the text comes from
        /// Class1.EpH_GetTekstLekseme for the id alone.
        /// </summary>
        public string getlex(int LexemaId, int JezikId)
        {
            return Class1.EpH_GetTekstLekseme(LexemaId);
        }
        /// <summary>
        /// Matches the GetPoruka delegate shape. As in getlex, JezikId plays no part in the result.
        /// </summary>
        public string getpor(int PorukaId, int JezikId)
        {
            return Class1.EpH_GetTekstPoruke(PorukaId);
        }

        private StampeDokumenata.Opste.GetLexema getLex;
        private StampeDokumenata.Opste.GetPoruka getPor;

        /// <summary>
        /// Shorthand for GetInstance, so callers can write EDIConnectHelper.API followed by a
        /// method.
        /// </summary>
        public static EDIConnectHelper API
        {
            get
            {
                return GetInstance();
            }
        }


        /// <summary>
        /// The first call runs the constructor and its configuration lookup once. Later calls
        /// return the same object, so an address set through SetujPutanjuAPI applies to every
        /// caller afterwards.
        /// </summary>
        public static EDIConnectHelper GetInstance()
        {
            if (_instance == null)
            {
                _instance = new EDIConnectHelper();
            }
            return _instance;
        }

        /// <summary>
        /// Pokazuje da li je api dostupan
        /// </summary>
        /// <returns></returns>
        public bool ProveriDostupnost()
        {
            bool vratiRezultat = false;
            
            // With no configured address the method returns false without making any network call.
            if (PutanjaAPI == "")
                return vratiRezultat;
            try
            {
                var client = new RestClient(PutanjaAPI + "/api/Global/Attention");
                // RestSharp's Timeout is in milliseconds: a service that does not answer within
                // five seconds counts as unreachable.
                client.Timeout = 5000;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                // Only HTTP 200 counts as reachable. Any other status, a transport failure
                // reported on the response, or an exception caught below leaves the result false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    vratiRezultat = true;
                }
            }
            catch
            {

            }
            return vratiRezultat;
        }

        /// <summary>
        /// Asks the service to reload configuration for the given connection id and reports the
        /// outcome only through a dialog. Nothing is returned, so a caller cannot tell success from
        /// failure.
        /// </summary>
        public void OsveziKonfiguraciju(int connection_id)
        {
            try
            {
                var client = new RestClient(PutanjaAPI + "/api/Global/RefreshConfig?connection_id=" + connection_id);
                // Int32.MaxValue milliseconds is about 24.8 days. In practice the call waits until
                // the service answers or the connection fails. The same value is used by the other
                // long-running calls below.
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    PorukaDlg.PrikaziInfoPoruku("Konfiguracija je osvežena.");
                }
                else
                {
                    // The text joins the status description, the RestSharp error message with its
                    // own line break (only when it is non-empty), and the raw body. For example, a
                    // 500 with no transport error gives the description, a newline, then the body.
                    PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja konfiguracije: " + response.StatusDescription + "\n" + ((response.ErrorMessage != null && response.ErrorMessage.Length>0) ? (response.ErrorMessage + "\n") : "") + response.Content);
                    return;
                }

            }
            catch (Exception exp)
            {
                // Any exception thrown while building or executing the request is shown with its
                // message only.
                PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja konfiguracije: " + exp.Message);
            }
        }

        /// <summary>
        /// Vraca informaciju o statusu e-fakture poslate u EDI informacioni sistem
        /// </summary>
        /// <param name="fk_dokument"></param>
        /// <param name="guid"></param>
        /// <param name="fk_st_666"></param>
        /// <param name="fk_st_667"></param>
        /// <returns></returns>
        public InvoiceStatusDto GetStatusEDI(long fk_dokument, Guid? guid, int fk_st_666, int fk_st_667)
        {
            // Starts from a default DTO so the error paths below can set isError and error on it.
            // A 200 response replaces it with the deserialized body.
            InvoiceStatusDto statusRecieve = new InvoiceStatusDto();
            try
            {


                // invoice_guid is appended only when guid has a value, formatted by Guid.ToString
                // in the hyphenated 32-digit form. The document id and both fk_st values are
                // always sent.
                var client = new RestClient(PutanjaAPI + "/api/Global/GetStatusEDI?invoice_id=" + fk_dokument + ((guid.HasValue) ? ("&invoice_guid=" + guid) : "") + "&idSt666=" + fk_st_666 + "&idSt667=" + fk_st_667);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    statusRecieve = JsonConvert.DeserializeObject<InvoiceStatusDto>(response.Content);
                }
                else
                {
                    // For a non-OK response with a body, the body is read as a JSON string literal
                    // that itself holds the serialized DTO, so it is decoded twice: first to a
                    // string, then to InvoiceStatusDto. If either step throws, the catch below
                    // turns the exception into an error DTO.
                    if (response.Content != "")
                    {
                        string JSON_response = JsonConvert.DeserializeObject<string>(response.Content);
                        statusRecieve = JsonConvert.DeserializeObject<InvoiceStatusDto>(JSON_response);
                    }
                    else
                    {
                        // An empty body leaves nothing to read. The error text is
                        // StatusDescription, or ErrorMessage when the description is null or
                        // empty, as with a transport failure that has no HTTP status.
                        statusRecieve.isError = true;
                        statusRecieve.error = string.IsNullOrEmpty(response.StatusDescription) ? response.ErrorMessage : response.StatusDescription;
                    }

                }

            }
            catch (Exception exp)
            {
                // Exceptions are not rethrown. The caller receives the DTO with isError set and
                // must check that flag.
                statusRecieve.isError = true;
                statusRecieve.error = exp.Message;
            }
            return statusRecieve;
        }


        /// <summary>
        /// Salje podatke o saobracaju na EDI
        /// </summary>
        /// <param name="datum_od"></param>
        /// <param name="datum_do"></param>
        public string PosaljiEvidencijuSaobracaja(DateTime datum_od, DateTime datum_do)
        {
            // Builds year-month-day by hand with the month and day padded to two digits,
            // independent of the current culture. For example, month 3 and day 7 give -03-07 after
            // the year. The year is not padded.
            string datum_od_tekst = datum_od.Year + "-" + datum_od.Month.ToString().PadLeft(2, '0') + "-" + datum_od.Day.ToString().PadLeft(2, '0');
            string datum_do_tekst = datum_do.Year + "-" + datum_do.Month.ToString().PadLeft(2, '0') + "-" + datum_do.Day.ToString().PadLeft(2, '0');



            // A start entry is written before the request, and exactly one error or finish entry
            // after it. All three carry the same Aktivnost text, so the entries for one period can
            // be matched in the log.
            Loguj(null, null, null, "Slanje podataka o saobracaju preko EDI Connect-a za period od " + datum_od_tekst + " do " + datum_do_tekst, "Započet proces", "info", null, "", null);

            // The dates and the active user's id travel in the query string. The POST carries no
            // body.
            var client = new RestClient(PutanjaAPI + "/api/Global/SendTrafficData?user_id=" + AktivanKorisnik.GetAktivniKorisnik.Id.ToString() + "&date_from=" + datum_od_tekst + "&date_to=" + datum_do_tekst);
            client.Timeout = Int32.MaxValue;
            var request = new RestRequest(Method.POST);
            IRestResponse response = client.Execute(request);
            var greska = "";
            // Failures come back as the returned string: empty means HTTP 200, and anything else
            // is the assembled error text. Exceptions from building or executing the request are
            // not caught here, so they reach the caller after the start entry has been logged.
            if (response.StatusCode != HttpStatusCode.OK)
            {

                greska = response.StatusDescription + "\n" + ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? (response.ErrorMessage + "\n") : "") + response.Content;
            }
            // Branching on the text works because a non-OK response always yields a non-empty
            // greska, since it contains at least the line break.
            if (greska != "")
                Loguj(null, null, null, "Slanje podataka o saobracaju preko EDI Connect-a za period od " + datum_od_tekst + " do " + datum_do_tekst, greska, "error", null, "", null);
            else
                Loguj(null, null, null, "Slanje podataka o saobracaju preko EDI Connect-a za period od " + datum_od_tekst + " do " + datum_do_tekst, "Završen proces", "info", null, "", null);

            return greska;
        }

        /// <summary>
        /// Kontrolno salje podatke o saobracaju na EDI
        /// </summary>
        /// <param name="mesec"></param>
        /// <param name="godina"></param>
        public string PosaljiKontoluSaobracaja(int mesec, int godina)
        {
            // Follows the same pattern as PosaljiEvidencijuSaobracaja, but the period is a month
            // and a year passed as plain integers. There is no padding, so month 3 is sent as
            // month=3.
            Loguj(null, null, null, "Kontrolno slanje podataka o saobracaju preko EDI Connect-a za mesec " + mesec + ", godina " + godina , "Započet proces", "info", null, "", null);

            var client = new RestClient(PutanjaAPI + "/api/Global/SendTrafficDataControl?user_id=" + AktivanKorisnik.GetAktivniKorisnik.Id.ToString() + "&month=" + mesec + "&year=" + godina);
            client.Timeout = Int32.MaxValue;
            var request = new RestRequest(Method.POST);
            IRestResponse response = client.Execute(request);
            var greska = "";
            if (response.StatusCode != HttpStatusCode.OK)
            {

                // Built the same way as in PosaljiEvidencijuSaobracaja: an empty result means
                // success, and exceptions propagate to the caller.
                greska = response.StatusDescription + "\n" + ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? (response.ErrorMessage + "\n") : "") + response.Content;
            }
            if (greska != "")
                Loguj(null, null, null, "Kontrolno slanje podataka o saobracaju preko EDI Connect-a za mesec " + mesec + ", godina " + godina, greska, "error", null, "", null);
            else
                Loguj(null, null, null, "Kontrolno slanje podataka o saobracaju preko EDI Connect-a za mesec " + mesec + ", godina " + godina , "Završen proces", "info", null, "", null);

            return greska;
        }

        /// <summary>
        /// Izvrsava sve aktivnosti koje su spremne za slanje
        /// </summary>
        public void IzvrsiSpremneAktivnosti()
        {
            // Reports the detailed outcome to the user through dialogs and also writes start and
            // end log entries. On failure the end entry only says there were errors and points to
            // the EDI database log, because the details went to the dialog.
            Loguj(null, null, null, "Izvršavanje svih spremnih aktivnosti", "Započet proces", "info", null, "", null);
            bool bilo_gresaka = false;
            try
            {
                var client = new RestClient(PutanjaAPI + "/api/Global/ExecuteAllActivities?user_id=" + Europos.Init.AktivanKorisnik.ID);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    PorukaDlg.PrikaziInfoPoruku("Sve spremne aktivnosti su izvršene.");
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom izvršavanja svih aktivnosti: " + response.StatusDescription + "\n" + ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? (response.ErrorMessage + "\n") : "") + response.Content);
                    // The flag carries failure from both the non-OK branch and the catch to the
                    // single log decision below.
                    bilo_gresaka = true;
                }
            }
            catch (Exception exp)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom izvršavanja svih aktivnosti:\n" + exp.Message);
                bilo_gresaka = true;
            }
            if (bilo_gresaka)
                Loguj(null, null, null, "Izvršavanje svih spremnih aktivnosti", "Bilo je grešaka. Pogledajte log EDI baze", "error", null, "", null);
            else
                Loguj(null, null, null, "Izvršavanje svih spremnih aktivnosti", "Završen proces", "info", null, "", null);
        }

        /// <summary>
        /// Runs one activity by id and returns the error text, which is empty on HTTP 200. The
        /// activity id is passed as Fk_id to Loguj, so both log entries are tied to that activity.
        /// Exceptions from the request propagate after the start entry is logged.
        /// </summary>
        public string IzvrsiAktivnost(long ActivityID) {
            Loguj(ActivityID, null, null, "Izvršavanje aktivnosti", "Započet proces", "info", null, "", null);



            var client = new RestClient(PutanjaAPI + "/api/Global/ExecuteActivity?activity_id=" + ActivityID + "&user_id=" + Europos.Init.AktivanKorisnik.ID);
             client.Timeout = Int32.MaxValue;
             var request = new RestRequest(Method.GET);
             IRestResponse response = client.Execute(request);
            var greska = "";
             if (response.StatusCode != HttpStatusCode.OK) {

                 greska = response.StatusDescription + "\n" + ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? (response.ErrorMessage + "\n") : "") + response.Content;
            }
            if (greska != "")
                Loguj(ActivityID, null, null, "Izvršavanje aktivnosti", greska, "error", null, "", null);
            else
                Loguj(ActivityID, null, null, "Izvršavanje aktivnosti", "Završen proces", "info", null, "", null);

            return greska;


        }

        /// <summary>
        /// Forsira proglasavanje datih aktivnosti (po ID-u) zavrsenim, i to u svim statusima
        /// </summary>
        /// <param name="ActivityIDs"></param>
        public string ForsiranoProglasenjeAktivnostiZavrsenim(List<long> ActivityIDs)
        {
            // Defaults to showing a failure in a dialog; the error text is still returned.
            return ForsiranoProglasenjeAktivnostiZavrsenim(ActivityIDs, ErrorHandling.MessageBox);
        }

        /// <summary>
        /// Forsira proglasavanje datih aktivnosti (po ID-u) zavrsenim, i to u svim statusima
        /// </summary>
        /// <param name="ActivityIDs"></param>
        /// <param name="errHandling"></param>
        /// <returns></returns>
        public string ForsiranoProglasenjeAktivnostiZavrsenim(List<long> ActivityIDs, ErrorHandling errHandling)
        {
        
            // The ids are sent as a JSON array body. For example, a list holding 12 and 15
            // serializes to [12,15], and an empty list sends [].
            var client = new RestClient(PutanjaAPI + "/api/Global/ForceFinishActivities?user_id=" + Europos.Init.AktivanKorisnik.ID);
            client.Timeout = Int32.MaxValue;
            var request = new RestRequest(Method.POST);
            // RestSharp also uses the name of a RequestBody parameter as its content type, so the
            // type is given in two places.
            request.AddHeader("Content-Type", "application/json");
            string jsonstring = Newtonsoft.Json.JsonConvert.SerializeObject(ActivityIDs);
            request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);


            

            var greska = "";
            if (response.StatusCode != HttpStatusCode.OK)
            {

                greska = response.StatusDescription + "\n" + ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? (response.ErrorMessage + "\n") : "") + response.Content;
                // MessageBox shows the text and then returns it. ThrowException raises a plain
                // Exception carrying the same text, so nothing is returned in that case.
                if (errHandling == ErrorHandling.MessageBox)
                {
                    PorukaDlg.PrikaziGresku(greska);
                }
                else if (errHandling == ErrorHandling.ThrowException)
                    throw new Exception(greska);
            }

            return greska;


        }



        /// <summary>
        /// Selects how the second overload of ForsiranoProglasenjeAktivnostiZavrsenim reports a
        /// non-OK response. Both values build the same error text first.
        /// </summary>
        public enum ErrorHandling
        {
            MessageBox,
            ThrowException
        }

   

        /// <summary>
        /// Postavlja adresu API-ja
        /// </summary>
        public void SetujPutanjuAPI(string NovaPutanja)
        {
                 // Replaces the base address for all later calls on the shared instance without
                 // checking it. An empty string makes ProveriDostupnost report the service as
                 // unavailable.
                 PutanjaAPI = NovaPutanja;

        }

        /// <summary>
        /// Loguje dati podatak u log EDI info sistema
        /// </summary>
        /// <param name="Fk_id">FK ID objekta</param>
        /// <param name="fk_st_666">FK St666 Activity EventMaintype objekta</param>
        /// <param name="fk_st_667">FK St667 Activity EventSubType objekta</param>
        /// <param name="Aktivnost">Opis activity eventa</param>
        /// <param name="Opis">Prosireni opis aktivnosti</param>
        /// <param name="Severity">intenzitet dogadjaja</param>
        /// <param name="fk_guid">GUID objekta</param>
        /// <param name="IDext">FK vanjski ID objekta</param>
        public void Loguj(Int64? Fk_id, Int32? fk_st_666, Int32? fk_st_667, string Aktivnost, string Opis, string Severity, Guid? fk_guid, string IDext, int? fk_st_706)
        {
            // Uses the direct connection path. Call the other overload with forsirajHO true to go
            // through HOToolboxHelper instead.
            Loguj(Fk_id, fk_st_666, fk_st_667, Aktivnost, Opis, Severity, fk_guid, IDext, fk_st_706, false);
        }

            /// <summary>
            /// Loguje dati podatak u log EDI info sistema
            /// </summary>
            /// <param name="Fk_id">FK ID objekta</param>
            /// <param name="fk_st_666">FK St666 Activity EventMaintype objekta</param>
            /// <param name="fk_st_667">FK St667 Activity EventSubType objekta</param>
            /// <param name="Aktivnost">Opis activity eventa</param>
            /// <param name="Opis">Prosireni opis aktivnosti</param>
            /// <param name="Severity">intenzitet dogadjaja</param>
            /// <param name="fk_guid">GUID objekta</param>
            /// <param name="IDext">FK vanjski ID objekta</param>
            /// <param name="forsirajHO">Da li se forsira konekcija na HO</param>
        public void Loguj(Int64? Fk_id, Int32? fk_st_666, Int32? fk_st_667, string Aktivnost, string Opis, string Severity, Guid? fk_guid, string IDext, int? fk_st_706, bool forsirajHO)
        {

            object[,] param;
            SqlConnection conn;
            SqlCommand cmd;
            SqlParameter returnValue;
            // With forsirajHO, each row of the array holds a parameter name in column 0 and its
            // value in column 1. The array has 11 rows when fk_st_706 has a value and 10
            // otherwise, matching the optional @DodatniPodatak2 on the direct path. Errors are
            // requested as silent, and the method returns without opening a SqlConnection.
            if (forsirajHO)
            {
                if (fk_st_706.HasValue)
                {
                
                param = new object[11, 2];
                param[0, 0] = "@Tabela";
                param[0, 1] = "EDI";
                param[1, 0] = "@fk_GUID";
                // Nullable arguments without a value become DBNull, so the procedure receives SQL
                // NULL rather than a parameter with no value.
                param[1, 1] = fk_guid.HasValue ? fk_guid.Value : System.Convert.DBNull;
                param[2, 0] = "@ID";
                param[2, 1] = Fk_id.HasValue ? Fk_id.Value : System.Convert.DBNull;
                param[3, 0] = "@Analitika";
                param[3, 1] = fk_st_666.HasValue ? fk_st_666.Value : System.Convert.DBNull;
                param[4, 0] = "@DodatnaAnalitika";
                param[4, 1] = fk_st_667.HasValue ? fk_st_667.Value : System.Convert.DBNull;
                param[5, 0] = "@Aktivnost";
                param[5, 1] = Aktivnost;
                param[6, 0] = "@Opis";
                param[6, 1] = Opis;
                param[7, 0] = "@DodatniPodatak";
                param[7, 1] = Severity;
                param[8, 0] = "@DodatniPodatak1";
                // An empty IDext is sent as NULL. Every Loguj call in this code passes an empty
                // string here.
                param[8, 1] = IDext == "" ? System.Convert.DBNull : IDext;
                param[9, 0] = "@kor_id";
                param[9, 1] = Europos.Init.AktivanKorisnik.ID;
                param[10, 0] = "@DodatniPodatak2";
                // The fk_st_706 number is sent as text in @DodatniPodatak2.
                param[10, 1] = fk_st_706.Value.ToString();
                }
                else
                {
                    param = new object[10, 2];
                    param[0, 0] = "@Tabela";
                    param[0, 1] = "EDI";
                    param[1, 0] = "@fk_GUID";
                    param[1, 1] = fk_guid.HasValue ? fk_guid.Value : System.Convert.DBNull;
                    param[2, 0] = "@ID";
                    param[2, 1] = Fk_id.HasValue ? Fk_id.Value : System.Convert.DBNull;
                    param[3, 0] = "@Analitika";
                    param[3, 1] = fk_st_666.HasValue ? fk_st_666.Value : System.Convert.DBNull;
                    param[4, 0] = "@DodatnaAnalitika";
                    param[4, 1] = fk_st_667.HasValue ? fk_st_667.Value : System.Convert.DBNull;
                    param[5, 0] = "@Aktivnost";
                    param[5, 1] = Aktivnost;
                    param[6, 0] = "@Opis";
                    param[6, 1] = Opis;
                    param[7, 0] = "@DodatniPodatak";
                    param[7, 1] = Severity;
                    param[8, 0] = "@DodatniPodatak1";
                    param[8, 1] = IDext == "" ? System.Convert.DBNull : IDext;
                    param[9, 0] = "@kor_id";
                    param[9, 1] = Europos.Init.AktivanKorisnik.ID;
                }
                HOToolboxHelper.API.G_ExecProcedure("sp_LogUpis", param, TipDizanjaGreske.Silent);

                return;
            }

            conn = new SqlConnection();
            try
            {
                // The direct path builds its own connection from the AppSettingsHelper connection
                // string that includes user id and password.
                conn.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;

                using (cmd = new SqlCommand("sp_LogUpis", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // 2147483646 seconds is roughly 68 years, so the command waits for the
                    // procedure to finish.
                    cmd.CommandTimeout = 2147483646;
                    if (conn.State != ConnectionState.Open) conn.Open();


                    returnValue = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    returnValue.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@Tabela", SqlDbType.NVarChar).Value = "EDI";
                    cmd.Parameters.Add("@fk_GUID", SqlDbType.UniqueIdentifier).Value = fk_guid.HasValue ? fk_guid.Value : System.Convert.DBNull;
                    cmd.Parameters.Add("@ID", SqlDbType.BigInt).Value = Fk_id.HasValue ? Fk_id.Value : System.Convert.DBNull;
                    cmd.Parameters.Add("@Analitika", SqlDbType.Int).Value = fk_st_666.HasValue ? fk_st_666.Value : System.Convert.DBNull;
                    cmd.Parameters.Add("@DodatnaAnalitika", SqlDbType.Int).Value = fk_st_667.HasValue ? fk_st_667.Value : System.Convert.DBNull;
                    cmd.Parameters.Add("@Aktivnost", SqlDbType.NVarChar).Value = Aktivnost;
                    cmd.Parameters.Add("@Opis", SqlDbType.NVarChar).Value = Opis;
                    cmd.Parameters.Add("@DodatniPodatak", SqlDbType.NVarChar).Value = Severity;
                    cmd.Parameters.Add("@DodatniPodatak1", SqlDbType.NVarChar).Value = IDext == "" ? System.Convert.DBNull : IDext;
                    cmd.Parameters.Add("@kor_id", SqlDbType.Int).Value = Europos.Init.AktivanKorisnik.ID;
                    // When fk_st_706 has no value, @DodatniPodatak2 is left out of the call.
                    if (fk_st_706.HasValue)
                        cmd.Parameters.Add("@DodatniPodatak2", SqlDbType.NVarChar).Value = fk_st_706.Value.ToString();



                    // Any connection or SQL error is swallowed by the catch below, so a failed log
                    // write never interrupts the caller. The finally block closes and disposes the
                    // connection on both paths.
                    cmd.ExecuteNonQuery();
                }


            }
            catch
            {
                // silent
            }
            finally
            {
                if (conn.State != ConnectionState.Closed) conn.Close();
                conn.Dispose();
            }
        }


        /// <summary>
        /// Pokusava da zapocne komunikaciju sa EDI za datu fakturu. Inicira sp_ZapocniKomunikacijuEDI
        /// </summary>
        /// <param name="Fk_id">ID eph invoice-a</param>
        /// <param name="fk_st_666">666</param>
        /// <param name="fk_st_667">667</param>
        /// <param name="Status">Status koji se setuje</param>
        /// <param name="fk_guid">guid iz eph8</param>
        /// <param name="greska">Pri uspehu prazno, u protivnom poruka o grešci</param>
        /// <param name="fk_st_706">706</param>
        /// <param name="podatak">podatak koji se salje</param>
        public void ZapocniKomunikaciju(long Fk_id, int fk_st_666, int fk_st_667, string Status,  Guid? fk_guid, ref string greska, int fk_st_706, string podatak = "")
        {
            // Uses the direct SQL path. On that path greska is written only when an exception
            // occurs, so a caller should set it to empty beforehand and read an empty value as
            // success.
            ZapocniKomunikaciju(Fk_id, fk_st_666, fk_st_667, Status, fk_guid, ref greska, fk_st_706, podatak, false);
        }


        /// <summary>
        /// Pokusava da zapocne komunikaciju sa EDI za datu fakturu. Inicira sp_ZapocniKomunikacijuEDI
        /// </summary>
        /// <param name="Fk_id">ID eph invoice-a</param>
        /// <param name="fk_st_666">666</param>
        /// <param name="fk_st_667">667</param>
        /// <param name="Status">Status koji se setuje</param>
        /// <param name="fk_guid">guid iz eph8</param>
        /// <param name="greska">Pri uspehu prazno, u protivnom poruka o grešci</param>
        /// <param name="fk_st_706">706</param>
        /// <param name="podatak">podatak koji se salje</param>
        /// <param name="forsirajHO">Da li se forsira konekcija na HO</param>
        public void ZapocniKomunikaciju(long Fk_id, int fk_st_666, int fk_st_667, string Status, Guid? fk_guid, ref string greska, int fk_st_706, string podatak, bool forsirajHO)
        {
            object[,] param;
            SqlConnection conn;
            SqlCommand cmd;
            SqlParameter returnValue;

            // Through HOToolboxHelper, greska is always overwritten with whatever string
            // G_ExecProcedure returns. Unlike Loguj, this path always sends @fk_st_706 and
            // @podatak, using 8 rows.
            if (forsirajHO)
            {
                param = new object[8, 2];
                param[0, 0] = "@Status";
                param[0, 1] = Status;
                param[1, 0] = "@fk_st_666";
                param[1, 1] = fk_st_666;
                param[2, 0] = "@fk_st_667";
                param[2, 1] = fk_st_667;
                param[3, 0] = "@Fk_Id";
                param[3, 1] = Fk_id;
                param[4, 0] = "@kor_id";
                param[4, 1] = Europos.Init.AktivanKorisnik.ID;
                param[5, 0] = "@fk_GUID";
                param[5, 1] = fk_guid.HasValue ? fk_guid.Value : System.Convert.DBNull;
                param[6, 0] = "@fk_st_706";
                param[6, 1] = fk_st_706;
                param[7, 0] = "@podatak";
                param[7, 1] = podatak;
                greska = HOToolboxHelper.API.G_ExecProcedure("sp_ZapocniKomunikacijuEDI", param, TipDizanjaGreske.Silent);
                return;
            }

            conn = new SqlConnection();
            try
            {
                conn.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;

                using (cmd = new SqlCommand("sp_ZapocniKomunikacijuEDI", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Same roughly 68-year timeout as in Loguj.
                    cmd.CommandTimeout = 2147483646;
                    if (conn.State != ConnectionState.Open) conn.Open();

                    returnValue = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    returnValue.Direction = ParameterDirection.ReturnValue;

                
                    cmd.Parameters.Add("@Status", SqlDbType.NVarChar).Value = Status;
                    cmd.Parameters.Add("@fk_st_666", SqlDbType.Int).Value = fk_st_666;
                    cmd.Parameters.Add("@fk_st_667", SqlDbType.Int).Value = fk_st_667;
                    cmd.Parameters.Add("@Fk_Id", SqlDbType.BigInt ).Value = Fk_id;
                    cmd.Parameters.Add("@kor_id", SqlDbType.Int).Value = Europos.Init.AktivanKorisnik.ID;
                    cmd.Parameters.Add("@fk_GUID", SqlDbType.UniqueIdentifier).Value = fk_guid.HasValue ? fk_guid.Value : System.Convert.DBNull;
                    cmd.Parameters.Add("@fk_st_706", SqlDbType.Int).Value = fk_st_706;
                    cmd.Parameters.Add("@podatak", SqlDbType.NVarChar).Value = podatak;
                
                

                    cmd.ExecuteNonQuery();
                }


            }
            catch (Exception exp)
            {
                // Only the exception message is kept. On success greska keeps the value the caller
                // passed in.
                greska = exp.Message;
            }
            finally
            {
                // Closes and disposes the connection whether or not the call succeeded.
                if (conn.State != ConnectionState.Closed) conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Azurira EDI status komunikacije
        /// </summary>
        /// <param name="fk_id"></param>
        /// <param name="fk_st_666"></param>
        /// <param name="fk_st_667"></param>
        /// <param name="Status"></param>
        /// <param name="VremeRazmene"></param>
        /// <param name="fk_header"></param>
        /// <param name="error"></param>
        /// <param name="fk_st_706"></param>
        /// <param name="podatak"></param>
        /// <returns></returns>
        public bool AzurirajEDIStatus(long fk_id, int fk_st_666, int fk_st_667, string Status, DateTime VremeRazmene, long? fk_header, string error, int fk_st_706, string podatak = "")
        {
            // Forwards with forsirajHO false.
            return AzurirajEDIStatus(fk_id, fk_st_666, fk_st_667, Status, VremeRazmene, fk_header, error, fk_st_706, podatak, false);
        }

        /// <summary>
        /// Azurira EDI status komunikacije
        /// </summary>
        /// <param name="fk_id"></param>
        /// <param name="fk_st_666"></param>
        /// <param name="fk_st_667"></param>
        /// <param name="Status"></param>
        /// <param name="VremeRazmene"></param>
        /// <param name="fk_header"></param>
        /// <param name="error"></param>
        /// <param name="fk_st_706"></param>
        /// <param name="podatak"></param>
        /// <param name="forsirajHO"></param>
        /// <returns></returns>
        public bool AzurirajEDIStatus(long fk_id, int fk_st_666, int fk_st_667, string Status, DateTime VremeRazmene, long? fk_header, string error, int fk_st_706, string podatak, bool forsirajHO)
        {
            // Forwards with two extra trailing arguments set to null. The casts to int? and string
            // fix the types of the two nulls so the call resolves to the twelve-parameter
            // overload.
            return AzurirajEDIStatus(fk_id, fk_st_666, fk_st_667, Status, VremeRazmene, fk_header, error, fk_st_706, podatak, forsirajHO, (int?)null, (string)null);
        }

    }
}
