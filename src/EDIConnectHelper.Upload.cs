/*
 * Sends EDI documents to a remote export API and records each attempt's outcome: single invoices,
 * summary records (8448), EPP records (8846) and other e-documents and notices (8919). Each upload
 * method follows the same sequence. It builds the JSON message through its FormirajParametre*
 * helper, which fills `poruka` by ref. If nothing was built, it logs and reports. Otherwise it
 * calls ZapocniKomunikaciju, POSTs the message to /api/Export/UploadInvoice with the active user's
 * id, copies header_id from the response into the caller's `fk_header`, maps the HTTP status to a
 * status string and writes it with AzurirajEDIStatus. `dizanjeGreske` picks between a dialog, an
 * exception or silence, and every method returns its error text as a string.
 */
using System;
using System.Data;
using System.Web;
using System.Net;
using Newtonsoft.Json;
using StampeDokumenata.Opste;
using EpH_RacunQRScraper;
using System.Collections.Generic;
using System.Threading;
using Albeno;
using Albeno.Windows.Controls;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        /// <summary>
        /// Metoda za upload dokumenta koji ce se posle poslati na SEF
        /// </summary>
        public string UploadFakture(ref long? fk_header, PodaciDokumentaEDI podaci, StampeDokumenata.ParametriZaStampu param, TipDizanjaGreske dizanjeGreske)
        {
            // Stays 0 when no response is read, for example when an exception is thrown before
            // Execute returns. The status mapping at the end treats 0 as a server-side failure.
            int? statusCode = 0;

            string errorMsg = "";
            string poruka = "";

            // Starts as the success status and is only overwritten by the status mapping after the
            // request. Every early return before sending therefore logs with this value.
            string status_u_bazi = "HubieExportedEDI";

            // All three ids are cast to non-nullable types further down, so a document missing any
            // of them is rejected here. Nothing is logged, because there is no reliable key to log
            // under.
            if (podaci.fk_dokument == null || podaci.fk_st_666 == null || podaci.fk_st_667 == null)
            {
                errorMsg = "Ne postoje osnovni podaci o dokumentu!";
                // This switch pattern repeats throughout: HubieDialog shows the message,
                // ThrowException throws it, and any other mode falls through so the message is
                // only returned.
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // When OsvezavanjeEDIStatus returns true, the work goes to the overload taking raw ids
            // and its result is returned unchanged. None of the checks below run in that case. A
            // null fk_st_706 is passed as 7592 here and in every later call.
            if (OsvezavanjeEDIStatusa((long)podaci.fk_dokument, podaci.pk_guid, (int)podaci.fk_st_666, (int)podaci.fk_st_667, podaci.fk_st_706 == null ? 7592 : (int)podaci.fk_st_706))
            {
                return UploadFakture(ref fk_header, (long)podaci.fk_dokument, (int)podaci.fk_st_666, param, podaci.fk_st_706 == null ? 7592 : (int)podaci.fk_st_706);
            }

            // The rule depends on fk_st_706. When it is 9416, only a Storniran document is
            // refused. For any other value, anything but NijeStorniran is refused. Example: with
            // fk_st_706 null, `null != 9416` is true under lifted comparison, so the document must
            // be NijeStorniran to pass.
            if ((podaci.fk_st_706 == 9416 && podaci.storno == StornoStatus.Storniran) || (podaci.fk_st_706 != 9416 && podaci.storno != StornoStatus.NijeStorniran))
            {
                errorMsg = "Ne možete slati storno dokument kao fakturu!";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, errorMsg, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // Documents whose external status is already HubieNotForSending or HubieStorno are
            // refused. Each case gets its own message, and both are logged before being reported.
            if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        errorMsg = "Dokument nije za EDI razmenu!";
                        break;
                    case "HubieStorno":
                        errorMsg = "Dokument je već storniran!";
                        break;
                };
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, errorMsg, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                
                return errorMsg;
            }

            // Completes the print parameters in `param` by ref. Any non-empty return means the PDF
            // attachment could not be prepared, so nothing is sent.
            errorMsg = EDIRazneMetode.DopuniCrystalStampu(ref param, (int)podaci.fk_st_666, podaci.fk_st_706 == null ? 7592 : (int)podaci.fk_st_706, false, getLex, getPor);

            if (errorMsg != "")
            {
                errorMsg = "Greška prilikom generisanja PDF priloga uz fakturu! " + errorMsg;
                Loguj(podaci.fk_dokument.Value, (int)podaci.fk_st_666, 6120, status_u_bazi, errorMsg, "error", podaci.pk_guid, "", podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // Returns the data set and, by ref, the JSON body in `poruka`; it may also leave a
            // message in `errorMsg`. A data set with at least one table lets the upload proceed
            // even if `errorMsg` is not empty.
            DataSet ds = FormirajParametre(param, (int)podaci.fk_st_666, podaci.fk_st_706 == null ? 7592 : (int)podaci.fk_st_706, ref poruka, ref errorMsg);

            if (ds == null || ds.Tables.Count == 0)
            {
                // A message left by FormirajParametre takes precedence over the generic "no data"
                // text.
                if (errorMsg == "") errorMsg = "Nema podataka za slanje!";
                // This entry is logged under param.Fk_Guid rather than podaci.pk_guid.
                Loguj(podaci.fk_dokument.Value, (int)podaci.fk_st_666, 6120, status_u_bazi, errorMsg, "error", param.Fk_Guid, "", podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            string greskaKomunikacije = "";
            // Its error output goes into a separate local, so `errorMsg` still holds whatever
            // FormirajParametre left in it.
            ZapocniKomunikaciju(podaci.fk_dokument.Value, (int)podaci.fk_st_666, (int)podaci.fk_st_667, status_u_bazi, podaci.pk_guid, ref greskaKomunikacije, podaci.fk_st_706 == null ? 7592 : (int)podaci.fk_st_706);

            try
            {
                // The user id is appended to the query string and the message itself travels as
                // the raw JSON body.
                RestSharp.RestClient client = new RestSharp.RestClient(PutanjaAPI + "/api/Export/UploadInvoice?user_id=" + Init.AktivanKorisnik.ID.ToString());
                // RestSharp reads Timeout in milliseconds, so int.MaxValue lets the call block for
                // as long as the server takes to answer.
                client.Timeout = int.MaxValue;
                RestSharp.RestRequest request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", poruka, RestSharp.ParameterType.RequestBody);
                RestSharp.IRestResponse response = client.Execute(request);
                // Captured right after Execute, so the status mapping below still sees the real
                // code even if deserialization afterwards throws into the outer catch.
                statusCode = (int)response.StatusCode;
                ExportDataDto result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result = JsonConvert.DeserializeObject<ExportDataDto>(response.Content);
                    // Handing header_id back through the ref parameter gives both the caller and
                    // AzurirajEDIStatus below the id assigned by the server.
                    fk_header = result.header_id;
                    // Success is confirmed only in dialog mode; the other modes stay silent.
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Dokument poslat!");
                            break;
                    };
                }
                else
                {
                    // The error body may not be JSON. The empty catch keeps the send failure from
                    // becoming an exception, and `errorMsg` keeps its earlier text.
                    try
                    {
                        result = JsonConvert.DeserializeObject<ExportDataDto>(response.Content);
                        // Only when fk_st_706 converts to 9416 is a header_id taken from a non-OK
                        // response. For other values `fk_header` keeps what the caller passed in.
                        if (AspExt.AspToInt32(podaci.fk_st_706) == 9416)
                        {
                            if (result != null)
                            {
                                fk_header = result.header_id;
                            }
                        }
                        // Falls back to RestSharp's transport error text when the body did not
                        // yield a DTO.
                        if (result == null)
                            errorMsg = response.ErrorMessage;
                        else
                            errorMsg = result.error;
                    }
                    catch
                    {
                    }

                    // Example: a 400 response with body {"error":"X"} becomes "Greška prilikom
                    // slanja: Bad Request" followed by a newline and "X".
                    errorMsg = "Greška prilikom slanja: " + response.StatusDescription + "\n" + errorMsg;
                    // Send failures are never thrown, even in ThrowException mode. They are shown
                    // in dialog mode, then written to the status and returned.
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the client, executing the request or parsing the OK
                // body lands here. `statusCode` keeps whatever value had been set before the
                // throw.
                errorMsg = "Greška prilikom slanja: " + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                }
            }

            // 0, 429, 413 and every 5xx are classed as server-side errors. Example: 503 gives
            // HubieServerErrorExport, and 413 is classed here rather than as a client error.
            if (statusCode == 0 || statusCode == 429 || statusCode == 413 || statusCode >= 500)
            {
                status_u_bazi = "HubieServerErrorExport";
            }

            // Every other 4xx is classed as a rejected export, for example 404 gives
            // HubieErrorExport. Codes such as 200 match neither test and leave HubieExportedEDI in
            // place.
            if ((statusCode >= 400 && statusCode < 500) && (statusCode != 429 && statusCode != 413))
            {
                status_u_bazi = "HubieErrorExport";
            }

            // Null fallbacks give plain values for AzurirajEDIStatus. fk_st_706 uses the same 7592
            // default as the calls above.
            long fk_dokument = podaci.fk_dokument == null ? 0 : (long)podaci.fk_dokument;
            int fk_666 = podaci.fk_st_666 == null ? 0 : (int)podaci.fk_st_666;
            int fk_706 = podaci.fk_st_706 == null ? 7592 : (int)podaci.fk_st_706;

            // Records the final status together with the full current date and time, the header id
            // and the error text. The other upload methods pass only the date.
            AzurirajEDIStatus(fk_dokument, fk_666, 6120, status_u_bazi, DateTime.Now, fk_header, errorMsg, fk_706);
            
            // Empty only if no step left a message; a successful send does not clear text left
            // earlier by FormirajParametre.
            return errorMsg;
        }

        /// <summary>
        /// Uploads summary record `fk_evidencija` as document kind 8448. `verzija` is passed to the
        /// message builder, to ZapocniKomunikaciju and to AzurirajEDIStatus.
        /// </summary>
        public string UploadZbirneEvidencijeEF(ref long? fk_header, long fk_evidencija, TipDizanjaGreske dizanjeGreske, string verzija)
        {
            // The document kind is fixed here rather than taken from the caller. Every log and
            // status call in this method uses it with the defaults 6120 and 7592.
            int fk_666 = 8448;
            string errorMsg = "";

            DataSet ds = new DataSet();

            string poruka = "";

            string status_u_bazi = "HubieExportedEDI";

            int statusCode = 0;




            // Fills `poruka` with the JSON body and may put a message in `errorMsg`.
            ds = FormirajParametreZE_EF(fk_evidencija, ref poruka, ref errorMsg, verzija);



            // No data set or no tables means nothing to send. The failure is logged with a null
            // guid and reported as an info message.
            if (ds == null || ds.Tables.Count == 0)
            {
                if (errorMsg == "") errorMsg = "Nema podataka za slanje!";
                Loguj(fk_evidencija, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", 7592);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // `errorMsg` is checked right after this call, so a message left either by the builder
            // or by this call stops the upload before any request is made.
            ZapocniKomunikaciju(fk_evidencija, fk_666, 6120, status_u_bazi, null, ref errorMsg, 7592, verzija);
            if (errorMsg != "")
            {
                Loguj(fk_evidencija, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", 7592);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            try
            {
                // Uses the same endpoint and request setup as the invoice upload above, including
                // the unlimited client timeout.
                RestSharp.RestClient client = new RestSharp.RestClient(PutanjaAPI + "/api/Export/UploadInvoice?user_id=" + Init.AktivanKorisnik.ID.ToString());
                client.Timeout = int.MaxValue;
                RestSharp.RestRequest request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", poruka, RestSharp.ParameterType.RequestBody);
                RestSharp.IRestResponse response = client.Execute(request);
                statusCode = (int)response.StatusCode;
                // The body is deserialized before the status is checked. If the body is not valid
                // JSON, the exception goes to the outer catch with `statusCode` already set.
                ExportDataDto result = JsonConvert.DeserializeObject<ExportDataDto>(response.Content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // header_id is taken only on 200; any other status leaves `fk_header` as the
                    // caller passed it.
                    fk_header = result.header_id;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Evidencija poslata!");
                            break;
                    };
                }
                else
                {
                    // Prefers the API's own error text and falls back to RestSharp's ErrorMessage
                    // when the body held no DTO.
                    if (result == null)
                        errorMsg = response.ErrorMessage;
                    else
                        errorMsg = result.error;

                    errorMsg = "Greška prilikom slanja: " + response.StatusDescription + "\n" + errorMsg;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                errorMsg = "Greška prilikom slanja: " + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                }
            }

            // Unlike the invoice upload, 413 is not listed here, so it falls into the client-error
            // branch below. Example: 413 gives HubieErrorExport, while 429 gives
            // HubieServerErrorExport.
            if (statusCode == 0 || statusCode == 429 || statusCode >= 500)
            {
                status_u_bazi = "HubieServerErrorExport";
            }

            // A 4xx other than 429 marks the export as rejected; 200 leaves HubieExportedEDI in
            // place.
            if ((statusCode >= 400 && statusCode < 500) && statusCode != 429)
            {
                status_u_bazi = "HubieErrorExport";
            }

            // Only the date part of the current time is stored, together with `verzija`.
            AzurirajEDIStatus(fk_evidencija, fk_666, 6120, status_u_bazi, DateTime.Now.Date, fk_header, errorMsg, 7592, verzija);
            return errorMsg;
        }

        /// <summary>
        /// Same sequence as the summary-record upload, but for document kind 8846 and without a
        /// version argument.
        /// </summary>
        public string Upload_EPP_EF(ref long? fk_header, long fk_evidencija, TipDizanjaGreske dizanjeGreske)
        {
            int fk_666 = 8846;
            string errorMsg = "";

            DataSet ds = new DataSet();

            string poruka = "";

            string status_u_bazi = "HubieExportedEDI";

            int statusCode = 0;




            // The EPP-specific builder supplies both the data set check and the JSON body.
            ds = FormirajParametreEPP_EF(fk_evidencija, ref poruka, ref errorMsg);



            if (ds == null || ds.Tables.Count == 0)
            {
                if (errorMsg == "") errorMsg = "Nema podataka za slanje!";
                Loguj(fk_evidencija, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", 7592);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // As above, a message from the builder or from this call aborts before sending.
            ZapocniKomunikaciju(fk_evidencija, fk_666, 6120, status_u_bazi, null, ref errorMsg, 7592);
            if (errorMsg != "")
            {
                Loguj(fk_evidencija, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", 7592);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            try
            {
                RestSharp.RestClient client = new RestSharp.RestClient(PutanjaAPI + "/api/Export/UploadInvoice?user_id=" + Init.AktivanKorisnik.ID.ToString());
                client.Timeout = int.MaxValue;
                RestSharp.RestRequest request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", poruka, RestSharp.ParameterType.RequestBody);
                RestSharp.IRestResponse response = client.Execute(request);
                statusCode = (int)response.StatusCode;
                // Deserialized regardless of status, so a non-JSON body ends in the outer catch.
                ExportDataDto result = JsonConvert.DeserializeObject<ExportDataDto>(response.Content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    fk_header = result.header_id;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Evidencija poslata!");
                            break;
                    };
                }
                else
                {
                    if (result == null)
                        errorMsg = response.ErrorMessage;
                    else
                        errorMsg = result.error;

                    errorMsg = "Greška prilikom slanja: " + response.StatusDescription + "\n" + errorMsg;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                errorMsg = "Greška prilikom slanja: " + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                }
            }

            // 0, 429 and 5xx count as server errors, and 413 is not singled out. Example: 500
            // gives HubieServerErrorExport.
            if (statusCode == 0 || statusCode == 429 || statusCode >= 500)
            {
                status_u_bazi = "HubieServerErrorExport";
            }

            if ((statusCode >= 400 && statusCode < 500) && statusCode != 429)
            {
                status_u_bazi = "HubieErrorExport";
            }

            // Stores the outcome for kind 8846 with date-only precision.
            AzurirajEDIStatus(fk_evidencija, fk_666, 6120, status_u_bazi, DateTime.Now.Date, fk_header, errorMsg, 7592);
            return errorMsg;
        }

        /// <summary>
        /// Uploads other e-document `fk_evidencija` as kind 8919. The caller's `fk_st_706` is used
        /// for every log, communication and status call, and the optional attachment list is handed
        /// to the message builder.
        /// </summary>
        public string UploadEDokumentOstalo(ref long? fk_header, long fk_evidencija, TipDizanjaGreske dizanjeGreske, int fk_st_706, List<EpH_eDokument_Fajl> fajlovi = null)
        {
            int fk_666 = 8919;
            string errorMsg = "";

            DataSet ds = new DataSet();

            string poruka = "";

            string status_u_bazi = "HubieExportedEDI";

            int statusCode = 0;




            // `fajlovi` may be null, since it defaults to null and is passed on unchanged.
            ds = FormirajParametreEDokumentOstalo(fk_evidencija, ref poruka, ref errorMsg, fk_st_706, fajlovi);



            if (ds == null || ds.Tables.Count == 0)
            {
                if (errorMsg == "") errorMsg = "Nema podataka za slanje!";
                Loguj(fk_evidencija, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // The caller's fk_st_706 replaces the fixed 7592 used by the two methods above.
            ZapocniKomunikaciju(fk_evidencija, fk_666, 6120, status_u_bazi, null, ref errorMsg, fk_st_706);
            if (errorMsg != "")
            {
                Loguj(fk_evidencija, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            try
            {
                RestSharp.RestClient client = new RestSharp.RestClient(PutanjaAPI + "/api/Export/UploadInvoice?user_id=" + Init.AktivanKorisnik.ID.ToString());
                client.Timeout = int.MaxValue;
                RestSharp.RestRequest request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", poruka, RestSharp.ParameterType.RequestBody);
                RestSharp.IRestResponse response = client.Execute(request);
                statusCode = (int)response.StatusCode;
                ExportDataDto result = JsonConvert.DeserializeObject<ExportDataDto>(response.Content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    fk_header = result.header_id;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Evidencija poslata!");
                            break;
                    };
                }
                else
                {
                    if (result == null)
                        errorMsg = response.ErrorMessage;
                    else
                        errorMsg = result.error;

                    errorMsg = "Greška prilikom slanja: " + response.StatusDescription + "\n" + errorMsg;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                errorMsg = "Greška prilikom slanja: " + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                }
            }

            // Same classification as the summary-record upload: 413 is treated as a client error,
            // and 0, 429 and 5xx as server errors.
            if (statusCode == 0 || statusCode == 429 || statusCode >= 500)
            {
                status_u_bazi = "HubieServerErrorExport";
            }

            if ((statusCode >= 400 && statusCode < 500) && statusCode != 429)
            {
                status_u_bazi = "HubieErrorExport";
            }

            // The outcome is stored under the caller's fk_st_706, so records of the same kind 8919
            // stay apart by that value.
            AzurirajEDIStatus(fk_evidencija, fk_666, 6120, status_u_bazi, DateTime.Now.Date, fk_header, errorMsg, fk_st_706);
            return errorMsg;
        }

        /// <summary>
        /// Sends a notice for e-document `fk_eDokumentOstalo`. It uses kind 8919 with fk_st_706
        /// fixed at 7592 and its own notice builder, so the caller supplies neither value.
        /// </summary>
        public string UploadSEFObavestenje(ref long? fk_header, long fk_eDokumentOstalo, TipDizanjaGreske dizanjeGreske)
        {
            // Fixed here, unlike in UploadEDokumentOstalo, where the caller supplies it.
            int fk_st_706 = 7592;
            int fk_666 = 8919;
            string errorMsg = "";

            DataSet ds = new DataSet();

            string poruka = "";

            string status_u_bazi = "HubieExportedEDI";

            int statusCode = 0;


            // The notice builder produces the JSON body for this e-document and may leave a
            // message in `errorMsg`.
            ds = FormirajParametreEDokumentOstaloObavestenja(fk_eDokumentOstalo, ref poruka, ref errorMsg);


            if (ds == null || ds.Tables.Count == 0)
            {
                if (errorMsg == "") errorMsg = "Nema podataka za slanje!";
                Loguj(fk_eDokumentOstalo, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            // A non-empty `errorMsg` after this call aborts the notice before any request.
            ZapocniKomunikaciju(fk_eDokumentOstalo, fk_666, 6120, status_u_bazi, null, ref errorMsg, fk_st_706);
            if (errorMsg != "")
            {
                Loguj(fk_eDokumentOstalo, fk_666, 6120, status_u_bazi, errorMsg, "error", null, "", fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziInfoPoruku(errorMsg);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(errorMsg);
                }
                return errorMsg;
            }

            try
            {
                RestSharp.RestClient client = new RestSharp.RestClient(PutanjaAPI + "/api/Export/UploadInvoice?user_id=" + Init.AktivanKorisnik.ID.ToString());
                client.Timeout = int.MaxValue;
                RestSharp.RestRequest request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", poruka, RestSharp.ParameterType.RequestBody);
                RestSharp.IRestResponse response = client.Execute(request);
                statusCode = (int)response.StatusCode;
                ExportDataDto result = JsonConvert.DeserializeObject<ExportDataDto>(response.Content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    fk_header = result.header_id;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Evidencija poslata!");
                            break;
                    };
                }
                else
                {
                    if (result == null)
                        errorMsg = response.ErrorMessage;
                    else
                        errorMsg = result.error;

                    errorMsg = "Greška prilikom slanja: " + response.StatusDescription + "\n" + errorMsg;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                errorMsg = "Greška prilikom slanja: " + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        HubieDialogs.PorukaDlg.PrikaziGresku(errorMsg);
                        break;
                }
            }

            if (statusCode == 0 || statusCode == 429 || statusCode >= 500)
            {
                status_u_bazi = "HubieServerErrorExport";
            }

            if ((statusCode >= 400 && statusCode < 500) && statusCode != 429)
            {
                status_u_bazi = "HubieErrorExport";
            }

            // Passes an empty string as the last argument, the position where the summary-record
            // upload passes its version.
            AzurirajEDIStatus(fk_eDokumentOstalo, fk_666, 6120, status_u_bazi, DateTime.Now.Date, fk_header, errorMsg, fk_st_706, "");
            return errorMsg;
        }

        /// <summary>
        /// Wraps the raw id and kind into PodaciDokumentaEDI, using the defaults 6120 and 7592, and
        /// delegates to the overload taking that object. The bool result and `error` come back from
        /// that overload unchanged.
        /// </summary>
        public bool ObrisiFakturuEF(long fk_id, int fk_st_666, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, 7592);
            return ObrisiFakturuEF(podaci, ref error, dizanjeGreske);
        }
    }
}
