/*
 * Calls the EDI web API at PutanjaAPI on Import and Export endpoints: it fetches SEOP and
 * e-invoice PDFs, downloads invoices, runs daily refreshes and synchronization, lists
 * unsynchronized days, and accepts or rejects purchase invoices. Each public method that reaches
 * its request builds the full URL by string concatenation, always adding the active user's ID and
 * the connection ID. It then runs one synchronous RestSharp request and treats only HTTP 200 as
 * success. On any other status the error text joins the status description, the RestSharp error
 * message when it is non-empty, and the raw body; exceptions inside the request block are caught
 * and reported the same way. Depending on the method, failure shows as a dialog, a filled error or
 * summary field, or a return of "", 0 or null, and getMethod gives the endpoint name to the daily
 * refresh methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Albeno.Windows.Controls.HubieDialogs;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        /// <summary>
        /// Returns the SEOP document's PDF as the string the server sends, unwrapped from its JSON
        /// string literal, or "" on any failure. error is written only on failure.
        /// </summary>
        public string SEOP_PreuzmiPDFDokumenta(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            try
            {
                // Both the connection ID and the external ID are required. The message names the
                // connection ID when that one is empty, and otherwise names the external ID.
                if (podaci.fk_Konekcija.ToString() == "" || podaci.IDext.ToString() == "")
                {

                    error = "Greška prilikom preuzimanja PDF-a! Nije prosleđen podatak: " + (podaci.fk_Konekcija.ToString() == "" ? "ID konekcije" : "Eksterni ID");
                    // Only HubieDialog has a case here, so for any other TipDizanjaGreske value
                    // nothing is shown and the caller must read error.
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return "";
                }
                string action = "";
                // The endpoint is chosen from the pair fk_st_667 and fk_st_707. 6121 leads to an
                // Import path and 6120 to an Export path, while 8539 picks the DespatchAdvice
                // route with despatchID and 9234 the ReceiptAdvice route with receiptID. Example:
                // 6120 with 9234 gives Export/GetPDF_SentReceiptAdvice_SEOP?receiptID=.
                if (podaci.fk_st_667 == 6121 && podaci.fk_st_707 == 8539)
                    action = "Import/GetPDF_ReceivedDespatchAdvice_SEOP?despatchID=";
                else if (podaci.fk_st_667 == 6121 && podaci.fk_st_707 == 9234)
                    action = "Import/GetPDF_ReceivedReceiptAdvice_SEOP?receiptID=";
                else if (podaci.fk_st_667 == 6120 && podaci.fk_st_707 == 8539)
                    action = "Export/GetPDF_SentDespatchAdvice_SEOP?despatchID=";
                else if (podaci.fk_st_667 == 6120 && podaci.fk_st_707 == 9234)
                    action = "Export/GetPDF_SentReceiptAdvice_SEOP?receiptID=";

                // Any other combination leaves action empty and returns here, so the server is
                // never called for an unmapped pair.
                if (action == "")
                {
                    error = "Greška prilikom dohvatanja naziva metoda. Smer i tip dokumenta nisu dobro definisani!";
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return "";
                }
                RestClient restClient;
                RestRequest request;

                // IDext is appended right after the action's trailing '=', so every action string
                // must end in a query parameter name. header_id is added only when fk_header has a
                // value above zero.
                restClient = new RestClient(PutanjaAPI + "/api/"
                    + action
                    + podaci.IDext
                    + "&user_id=" + Albeno.Init.AktivanKorisnik.ID
                    + (podaci.fk_header == null || podaci.fk_header <= 0 ? "" : "&header_id=" + podaci.fk_header.Value.ToString())
                    + "&connection_id=" + podaci.fk_Konekcija);

                // With the timeout at the largest int, the synchronous Execute keeps the calling
                // thread waiting until the server replies or the connection fails.
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is a JSON string literal, so deserializing it to string strips the
                    // surrounding quotes and escapes. A body of "abc" in quotes yields abc.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<String>(response.Content);
                }
                else
                {
                    // After the dialog rule below, execution falls through to the final return of
                    // "".
                    error = "Greška prilikom preuzimanja pdf-a: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches a 200 body that is not a JSON string, and reports it with the
                // same dialog rule.
                error = "Greška prilikom preuzimanja pdf-a:\n" + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }
            return "";
        }
        
        /// <summary>
        /// Asks the server to download one invoice by its external ID for the given connection. It
        /// reports only through dialogs and returns nothing, so a caller cannot tell success from
        /// failure.
        /// </summary>
        public void DownloadFaktureEF(PodaciDokumentaEDI podaci)
        {
            try
            {
                RestClient restClient;
                RestRequest request;

                restClient = new RestClient(PutanjaAPI + "/api/Import/DownloadInvoice?invoiceID="
                    + podaci.IDext
                    + "&user_id=" + Albeno.Init.AktivanKorisnik.ID
                    + "&connection_id=" + podaci.fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                // Only HTTP 200 counts as downloaded. Any other status, including other 2xx codes,
                // shows the error dialog instead.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Faktura je preuzeta.");
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Returns an e-invoice PDF as the unwrapped JSON string, or "" after an error dialog has
        /// already been shown.
        /// </summary>
        public string GetPDF_EF(PodaciDokumentaEDI podaci)
        {
            try
            {
                RestClient restClient;
                RestRequest request;
                // Only 6120 picks the Export controller; every other fk_st_667 value, 6121
                // included, picks Import.
                string action = (podaci.fk_st_667 == 6120) ? "Export" : "Import";

                // When IDext is null or empty the document is identified by header_id taken from
                // fk_header, and otherwise by invoice_id. The two are never sent together.
                restClient = new RestClient(PutanjaAPI + "/api/" + action + "/GetDocumentPDF_EF?connection_id="
                                            + podaci.fk_Konekcija
                                            + (podaci.IDext == null || podaci.IDext == "" ? "&header_id=" + podaci.fk_header.ToString() : "&invoice_id=" + podaci.IDext)
                                            + "&user_id=" + Albeno.Init.AktivanKorisnik.ID);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<String>(response.Content);
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture:\n" + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Follows the same flow as GetPDF_EF, including the Export/Import choice and the
        /// header_id/invoice_id rule, but calls the GetDocumentPDF_EFMKD endpoint.
        /// </summary>
        public string GetPDF_EFMKD(PodaciDokumentaEDI podaci)
        {
            try
            {
                RestClient restClient;
                RestRequest request;
                string action = (podaci.fk_st_667 == 6120) ? "Export" : "Import";

                restClient = new RestClient(PutanjaAPI + "/api/" + action + "/GetDocumentPDF_EFMKD?connection_id="
                                            + podaci.fk_Konekcija
                                            + (podaci.IDext == null || podaci.IDext == "" ? "&header_id=" + podaci.fk_header.ToString() : "&invoice_id=" + podaci.IDext)
                                            + "&user_id=" + Albeno.Init.AktivanKorisnik.ID);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<String>(response.Content);
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture:\n" + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Starts a server-side download request instead of downloading in this call, and returns
        /// the ActivityID the server assigns. A return of 0 means the request failed and an error
        /// dialog was already shown.
        /// </summary>
        public Int64 DownloadFaktureEFZahtev(PodaciDokumentaEDI podaci)
        {
            try
            {
                RestClient restClient;
                RestRequest request;

                restClient = new RestClient(PutanjaAPI + "/api/Import/RequestDownloadInvoice?invoiceID="
                    + podaci.IDext
                    + "&user_id=" + Albeno.Init.AktivanKorisnik.ID
                    + "&connection_id=" + podaci.fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is JSON text wrapped in a JSON string, so it is decoded twice. For
                    // example, the literal "{\"ActivityID\":42}" first becomes {"ActivityID":42},
                    // then a JObject whose ActivityID converts to 42. A missing ActivityID key or
                    // a non-numeric value throws, and the catch returns 0.
                    string json = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Content);
                    JObject respObj = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(json);
                    return Convert.ToInt64(respObj["ActivityID"].ToString());
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom preuzimanja fakture:\n" + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Builds the Import endpoint name for a daily refresh: tip picks the suffix, and daLiReq
        /// adds the Request prefix. Example: SamoPromene with daLiReq true gives
        /// RequestGetDailyPurchaseChanges, while Sve, or any enum value without its own case, gives
        /// GetDailyPurchase.
        /// </summary>
        private string getMethod(TipDohvatanjaUlaznihFaktura tip, bool daLiReq)
        {
            string reqPrefix = daLiReq ? "Request" : "";
            string suffix = "";
            switch (tip)
            {
                case TipDohvatanjaUlaznihFaktura.SamoNove:
                    suffix = "GetDailyPurchaseNewInvoices";
                    break;
                case TipDohvatanjaUlaznihFaktura.SamoPromene:
                    suffix = "GetDailyPurchaseChanges";
                    break;
                case TipDohvatanjaUlaznihFaktura.Sve:
                default:
                    suffix = "GetDailyPurchase";
                    break;
            }
            return reqPrefix + suffix;
        }

        /// <summary>
        /// Runs the purchase refresh for one day synchronously, using the endpoint without the
        /// Request prefix for tip. The success dialog appears only when PorukaUspesnoZavrseno is
        /// true, but errors always show a dialog.
        /// </summary>
        public void DnevnoOsvezavanjeEF(DateTime dan, int fk_Konekcija, TipDohvatanjaUlaznihFaktura tip, bool PorukaUspesnoZavrseno)
        {
            try
            {
                var method = getMethod(tip, false);
                RestClient restClient;
                RestRequest request;

                // The day is sent as yyyy-MM-dd, so the time part of dan never reaches the server.
                restClient = new RestClient(PutanjaAPI + "/api/Import/" + method 
                                                       + "?user_id=" + Albeno.Init.AktivanKorisnik.ID 
                                                       + "&day=" + dan.ToString("yyyy-MM-dd") 
                                                       + "&connection_id=" + fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (PorukaUspesnoZavrseno) Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Završeno osvežavanje za dan " + dan.ToShortDateString());
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// Runs the daily refresh through the fixed GetDailyPurchaseMKD endpoint. Unlike
        /// DnevnoOsvezavanjeEF it takes no tip and sends a POST with all its parameters in the
        /// query string and no body.
        /// </summary>
        public void DnevnoOsvezavanjeEFMKD(DateTime dan, int fk_Konekcija, bool PorukaUspesnoZavrseno)
        {
            try
            {
                var method = "GetDailyPurchaseMKD";
                RestClient restClient;
                RestRequest request;

                restClient = new RestClient(PutanjaAPI + "/api/Import/" + method
                                                       + "?user_id=" + Albeno.Init.AktivanKorisnik.ID
                                                       + "&day=" + dan.ToString("yyyy-MM-dd")
                                                       + "&connection_id=" + fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.POST);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // As in DnevnoOsvezavanjeEF, success is shown only on request, while failures
                    // below always show a dialog.
                    if (PorukaUspesnoZavrseno) Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Završeno osvežavanje za dan " + dan.ToShortDateString());
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// This is the Request variant of the daily refresh. It calls the Request-prefixed endpoint
        /// from getMethod and returns the server's ActivityID, or 0 after showing an error dialog.
        /// </summary>
        public Int64 DnevnoOsvezavanjeEFZahtev(DateTime dan, int fk_Konekcija, TipDohvatanjaUlaznihFaktura tip)
        {
            try
            {
                var method = getMethod(tip, true);
                RestClient restClient;
                RestRequest request;

                restClient = new RestClient(PutanjaAPI + "/api/Import/" + method
                                                       + "?user_id=" + Albeno.Init.AktivanKorisnik.ID
                                                       + "&day=" + dan.ToString("yyyy-MM-dd")
                                                       + "&connection_id=" + fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Decoded twice, as in DownloadFaktureEFZahtev. A missing or non-numeric
                    // ActivityID ends in the catch and returns 0.
                    string json = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Content);
                    JObject respObj = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(json);
                    return Convert.ToInt64(respObj["ActivityID"].ToString());
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ":\n" + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Asks the server to synchronize purchase documents up to dan, sent as until_day in
        /// yyyy-MM-dd form. The outcome is reported only by dialog.
        /// </summary>
        public void SinhronizacijaUlazaEF(DateTime dan, int fk_Konekcija)
        {
            try
            {
                RestClient restClient;
                RestRequest request;

                restClient = new RestClient(PutanjaAPI + "/api/Import/SynchronizePurchase?user_id=" + Albeno.Init.AktivanKorisnik.ID + "&until_day=" + dan.ToString("yyyy-MM-dd") + "&connection_id=" + fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Završena sinhronizacija do dana " + dan.ToShortDateString());
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije do dana " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije do dana " + dan.ToShortDateString() + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the per-day sync state up to dan and returns a DataSet with two tables.
        /// PoslednjaSinhronizacija holds one row with the latest synced day and a warning text, and
        /// Nesinhronizovano holds one row per day not yet synced. If the call or any processing
        /// fails, an error dialog is shown and the method returns null.
        /// </summary>
        public DataSet NesinhronizovanUlazDaniEF(DateTime dan, int fk_Konekcija)
        {
            try
            {
                var lstDays = new List<DayForSync>();
                var ds = new DataSet();
                RestClient restClient;
                RestRequest request;

                restClient = new RestClient(PutanjaAPI + "/api/Import/SynchronizePurchaseGetDays?user_id=" + Albeno.Init.AktivanKorisnik.ID + "&until_day=" + dan.ToString("yyyy-MM-dd") + "&connection_id=" + fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.GET);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Each entry's synced_IN is read in three ways: above zero means synced, zero
                    // means not synced, and below zero means not synced and also sets saGreskom.
                    lstDays = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DayForSync>>(response.Content);
                    
                    var dtPoslednjaSinhronizacija = new DataTable();
                    dtPoslednjaSinhronizacija.TableName = "PoslednjaSinhronizacija";
                    dtPoslednjaSinhronizacija.Columns.Add("DatumPoslednjeSinh", typeof(DateTime));
                    dtPoslednjaSinhronizacija.Columns.Add("PorukaNesinhronizovano", typeof(string));

                    var dt = new DataTable();
                    dt.TableName = "Nesinhronizovano";
                    // oznaci is set to true for every row added below.
                    dt.Columns.Add("oznaci", typeof(bool));
                    dt.Columns.Add("dan", typeof(DateTime));
                    dt.Columns.Add("saGreskom", typeof(bool));

                    // lastSynced is the latest day whose synced_IN is above zero. When no day
                    // qualifies, FirstOrDefault yields the default value of the day's type.
                    var lastSynced = lstDays.Where(d => d.synced_IN > 0).OrderByDescending(d => d.day).Select(d => d.day).FirstOrDefault();
                    // Where keeps the server's order, so the rows appear in the order the list
                    // arrived.
                    var nesinhronizovani = lstDays.Where(d => d.synced_IN <= 0);
                    bool daLiPostojiNesinhronizovanihStarijihDana = false;
                    string poruka = "";
                    foreach (var n in nesinhronizovani)
                    {
                        var newRow = dt.NewRow();
                        newRow["oznaci"] = true;
                        newRow["dan"] = n.day;
                        newRow["saGreskom"] = n.synced_IN < 0 ? true : false;
                        dt.Rows.Add(newRow);
                        // The flag is raised when any unsynced day is earlier than lastSynced.
                        // Example: four days in date order with synced_IN 1, 0, 1, -1 give the
                        // third day as lastSynced. Rows are added for the second day (saGreskom
                        // false) and the fourth (saGreskom true), and because the second is
                        // earlier than the third, the warning text is set.
                        if (n.day < lastSynced) daLiPostojiNesinhronizovanihStarijihDana = true;
                    }
                    if (daLiPostojiNesinhronizovanihStarijihDana)
                    {
                        poruka = "Postoje nesinhronizovani dani pre poslednje sinhronizacije. Proverite tabelu ispod...";
                    }

                    // The summary row is always added, with an empty message when no older
                    // unsynced day exists.
                    var newRowLast = dtPoslednjaSinhronizacija.NewRow();
                    newRowLast["DatumPoslednjeSinh"] = lastSynced;
                    newRowLast["PorukaNesinhronizovano"] = poruka;
                    dtPoslednjaSinhronizacija.Rows.Add(newRowLast);

                    ds.Tables.Add(dtPoslednjaSinhronizacija);
                    ds.Tables.Add(dt);
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom dohvatanja dana za sinhronizaciju do dana " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return null;
                }
                return ds;
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom dohvatanja dana za sinhronizaciju do dana " + dan.ToShortDateString() + ":\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Accepts (prihvati true) or rejects a purchase invoice by POSTing a JSON body with
        /// accepted, invoiceId and comment. It reports by dialog, and the success dialog depends on
        /// PorukaUspesnoZavrseno.
        /// </summary>
        public void PrihvatiOdbijFakturuEF(bool prihvati, string komentar, PodaciDokumentaEDI podaci, bool PorukaUspesnoZavrseno)
        {
            // The body is built before the try, so anything thrown while reading podaci or
            // converting IDext reaches the caller instead of the error dialog.
            var jsonObj = new JObject();
            jsonObj.Add("accepted", prihvati);
            jsonObj.Add("invoiceId", podaci.IDext.AspToInt64());
            // An empty comment is sent as JSON null rather than an empty string.
            jsonObj.Add("comment", komentar == "" ? null : komentar);

            try
            {
                RestClient restClient;
                RestRequest request;

                // The invoice itself is identified in the body, not the URL. header_id is added
                // only when fk_header has a value above zero.
                restClient = new RestClient(PutanjaAPI + "/api/Import/AcceptRejectPurchaseEF?user_id=" + Albeno.Init.AktivanKorisnik.ID
                                                        + (podaci.fk_header == null || podaci.fk_header <= 0 ? "" : "&header_id=" + podaci.fk_header.Value.ToString())
                                                        + "&connection_id=" + podaci.fk_Konekcija);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.POST);
                // The serialized JSON is sent as the raw request body with the application/json
                // content type.
                request.AddHeader("Content-Type", "application/json");
                var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                request.AddParameter("application/json", jsonData, ParameterType.RequestBody);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (PorukaUspesnoZavrseno) Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Faktura uspešno " + (prihvati ? "prihvaćena" : "odbijena" ));
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom " + (prihvati ? "prihvatanja" : "odbijanja") + "fakture: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content);
                    return;
                }

            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom " + (prihvati ? "prihvatanja" : "odbijanja") + "fakture:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Makes the same accept/reject call, but summary supplies the inputs and receives the
        /// result. Every path inside the try sets isError and message, with message set to OK on
        /// success, and no dialog is shown, so the caller reads the outcome from summary.
        /// </summary>
        public void PrihvatiOdbijFakturuEF(ref AcceptRejectInvoiceSummary summary)
        {
            var jsonObj = new JObject();
            jsonObj.Add("accepted", summary.accepted);
            jsonObj.Add("invoiceId", summary.invoiceId);
            jsonObj.Add("comment", summary.comment == "" ? null : summary.comment);

            try
            {
                RestClient restClient;
                RestRequest request;

                // header_id is added only when summary.headerId is above zero. The connection
                // comes from summary.connectionID rather than from a PodaciDokumentaEDI.
                restClient = new RestClient(PutanjaAPI + "/api/Import/AcceptRejectPurchaseEF?user_id=" + Albeno.Init.AktivanKorisnik.ID
                                                        + (summary.headerId > 0 ? "&header_id=" + summary.headerId.ToString() : "")
                                                        + "&connection_id=" + summary.connectionID);
                restClient.Timeout = Int32.MaxValue;
                request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                request.AddParameter("application/json", jsonData, ParameterType.RequestBody);
                IRestResponse response = restClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    summary.isError = false;
                    summary.message = "OK";                    
                }
                else
                {
                    summary.isError = true;
                    // The failure text has the same shape as the dialog text of the other
                    // overload: status description, then the non-empty RestSharp error, then the
                    // raw body.
                    summary.message = "Greška prilikom " + (summary.accepted ? "prihvatanja" : "odbijanja") + "fakture: " + response.StatusDescription + "\n"
                                                                                    + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                                                                                    + response.Content;
                    return;
                }

            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the try are turned into an error result on summary and
                // are not passed on to the caller.
                summary.isError = true;
                summary.message = "Greška prilikom " + (summary.accepted ? "prihvatanja" : "odbijanja") + "fakture:\n" + ex.Message;
            }
        }
    }
}
