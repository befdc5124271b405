/*
 * Sends EDI documents and change requests to an EDI web API over REST, and asks that API to
 * refresh request and document statuses. UploadRequest and UploadDocChangeRequest share one path:
 * check the document data, build the JSON body through FormirajParametre or
 * FormirajParametre_AppResponse, record the start with ZapocniKomunikaciju, then POST the JSON to
 * the Export/UploadRequest endpoint under PutanjaAPI. The TipDizanjaGreske value decides how a
 * failure is reported: a dialog, an exception, or just the returned text. Only UploadRequest
 * writes the result back through AzurirajEDIStatus. The refresh methods send GET calls whose query
 * string carries the active user, a day or external ID and a connection ID, and put any failure
 * text into the ref error parameter.
 */
using Albeno.Init;
using Albeno.PoslovneKlase;
using Albeno.Windows.Controls;
using Albeno.Windows.Controls.HubieDialogs;
using HtmlAgilityPack;
using RestSharp;
using StampeDokumenata;
using System;
using System.Data;
using System.IO.Compression;
using System.Net;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        #region UploadDokument
        /// <summary>
        /// Metoda za formiranje sadrzaja dokumenta i slanje na EDI servis.
        /// 
        /// Nakon slanja se azurira EDI status dokumenta u zavisnosti od rezultata slanja.
        /// </summary>
        /// <param name="podaci">Podaci dokumenta koji se salje</param>
        /// <param name="param">Parametri za stampu dokumenta</param>
        /// <param name="dizanjeGreske">Nacin javljanja greske</param>
        /// <param name="BO_Upload">Da li je slanje sa BO</param>
        public string UploadRequest(PodaciDokumentaEDI podaci, ParametriZaStampu param, TipDizanjaGreske dizanjeGreske, bool BO_Upload)
        {
            // Stays 0 if the request never runs or throws before the status is read. The mapping
            // after the send treats 0 as a server error.
            int statuskod_odgovora = 0;
            // After the send, this text is both returned and passed to AzurirajEDIStatus. The send
            // path only assigns it when the reply is not 200 or an exception is caught.
            string error = "";
            // Filled by FormirajParametre through ref. It is the exact body that gets posted and
            // is also handed to AzurirajEDIStatus.
            string toJSON = "";
            // Read once up front. It only changes how a 429 reply is reported in the non-OK branch
            // below.
            bool omoguciLoggovanje429 = EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaInt(9409) > 0;
            // 9409: omogućiti lošiji network performance za 429
            // This is true only when the call is not a BO upload, this installation is not head
            // office, and setting 8966 is a non-empty string. When true, the Crystal PDF step is
            // skipped and the flag is passed on to the logging, parameter and status calls.
            bool is_HO_Upload = false;
            if (!BO_Upload)
            {
                if (EpAplUtilities.EpDaLiSamHeadOffice != true)
                {
                    if (EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(8966) != "")
                    {
                        is_HO_Upload = true;
                        // provera da li je bo upload ili nije i da li nije sam ho
                    }
                }
            }

            // The validation log entries below use this default. After the send it is replaced
            // only when the status code falls in one of the two error ranges.
            string status_u_bazi = "HubieExportedEDI";

            #region Provere pre slanja
            // All three nullable keys must be set because later steps call .Value on them. This
            // check runs before any Loguj call, so a failure here leaves no log entry.
            if (!(podaci.fk_dokument != null && podaci.fk_st_666 != null && podaci.fk_st_667 != null))
            {
                error = "Ne postoje osnovni podaci o dokumentu!";
                // HubieDialog shows the message and returns it, and ThrowException throws it. Any
                // other mode only returns the text. Every check below follows this same three-way
                // pattern.
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // Any storno state other than NijeStorniran stops the upload and is logged with the
            // document's external ID.
            if (podaci.storno != StornoStatus.NijeStorniran)
            {
                error = "Ne možete slati storno dokument!";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // The outer condition guarantees that one of the two switch cases sets error before it
            // is logged.
            if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        error = "Dokument nije za EDI razmenu!";
                        break;
                    case "HubieStorno":
                        error = "Dokument je storniran!";
                        break;
                }
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // DopuniCrystalStampu returns a message, and a non-empty one means the PDF attachment
            // failed. A null fk_st_706 becomes 9233, as in the later calls. When is_HO_Upload is
            // true the call is skipped, error stays empty and the check below passes.
            if (is_HO_Upload == false)
                error = EDIRazneMetode.DopuniCrystalStampu(ref param, podaci.fk_st_666.Value, podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 9233, false, getLex, getPor);

            if (error != "")
            {
                error = "Greška prilikom generisanja PDF priloga uz dokument! " + error;
                // Unlike the earlier log entries, this one passes an empty external ID.
                Loguj(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, status_u_bazi, error, "error", podaci.pk_guid, "", podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // Fills toJSON and may also set error through ref. A null DataSet or one with no
            // tables counts as nothing to send.
            DataSet ds = FormirajParametre(param, podaci.fk_st_666.Value, podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 9233, ref toJSON, ref error, is_HO_Upload);

            if (ds == null || ds.Tables.Count == 0)
            {
                // A message already set by FormirajParametre is kept. The generic text is used
                // only when it left error empty.
                if (error == "")
                    error = "Nema podataka za slanje!";
                // This path logs under param.Fk_Guid rather than podaci.pk_guid. In dialog mode it
                // uses an info message, not an error dialog.
                Loguj(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, status_u_bazi, error, "error", param.Fk_Guid, "", podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziInfoPoruku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            string greskaKomunikacije = "";
            // Runs only after every check has passed, and always before the POST. The text it may
            // put into greskaKomunikacije is not read again in this method, so the send goes ahead
            // either way.
            ZapocniKomunikaciju(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667.Value, status_u_bazi, podaci.pk_guid, ref greskaKomunikacije, podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 9233, "", is_HO_Upload);
            #endregion

            // slanje
            try
            {
                // The active user's ID travels in the query string, and the document travels in
                // the JSON body.
                RestClient rc = new RestClient(PutanjaAPI + "/api/Export/UploadRequest?user_id=" + Albeno.Init.AktivanKorisnik.ID);
                // With int.MaxValue milliseconds there is in practice no client-side timeout. The
                // synchronous Execute call blocks the caller until the server answers or the
                // connection fails.
                rc.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);

                request.AddHeader("Content-Type", "application/json");

                request.AddParameter("application/json", toJSON, ParameterType.RequestBody);
                // RestSharp's Execute reports HTTP error codes through the response instead of
                // throwing. Those replies land in the else branch below.
                IRestResponse response = rc.Execute(request);

                // Captured before any branching so the status mapping after the try block can use
                // it.
                statuskod_odgovora = (int)response.StatusCode;

                // Only 200 counts as success. Another 2xx code, such as 201, takes the error
                // branch and fills error, yet stays HubieExportedEDI because it is outside both
                // ranges below.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            // No message is shown for success when the mode is ThrowException or
                            // silent. The caller sees success only as the returned text.
                            PorukaDlg.PrikaziInfoPoruku("Dokument poslat!");
                            break;
                    }
                }
                else
                {
                    try
                    {
                        // The response body is preferred. The client's ErrorMessage is used when
                        // no body was read.
                        if (response.Content == null)
                            error = response.ErrorMessage;
                        else
                            error = response.Content.ToString();
                    }
                    catch { }
                    // Example: a 400 reply with description "Bad Request" and body "X" gives
                    // "Greška prilikom slanja: Bad Request" then a newline and "X".
                    error = "Greška prilikom slanja: " + (response.StatusDescription == null ? "" : response.StatusDescription) + "\n" + error;
                    // With the flag set, a 429 reply is written to the log and no dialog is shown.
                    // The text is still returned and saved with the server-error status below.
                    if (omoguciLoggovanje429 && statuskod_odgovora == 429)
                    {
                        if (response.StatusDescription == error)
                            error = "Greška prilikom slanja: " + error;
                        Loguj(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, status_u_bazi, error, "error", podaci.pk_guid, "", podaci.fk_st_706);
                    }
                    else
                    {
                        switch (dizanjeGreske)
                        {
                            case TipDizanjaGreske.HubieDialog:
                                PorukaDlg.PrikaziGresku(error);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If the exception happens before the status code is read, statuskod_odgovora
                // stays 0 and the document gets HubieServerErrorExport. No exception is rethrown,
                // even in ThrowException mode.
                error = "Greška prilikom slanja: " + e.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

            // status_u_bazi stays "HubieExportedEDI" only for codes outside both ranges, such
            // as 200. Examples: 0, 413, 429 and 503 map to "HubieServerErrorExport".
            if (statuskod_odgovora == 0 || statuskod_odgovora == 429 || statuskod_odgovora == 413 || statuskod_odgovora >= 500)
            {
                // problemi na serveru u EDI komunikaciji ili prekoraceni limiti 
                // default javljanje
                status_u_bazi = "HubieServerErrorExport";
            }

            // Example: 400 or 422 become HubieErrorExport. 413 and 429 are left out because the
            // rule above already gave them the server-error status.
            if (statuskod_odgovora >= 400 && statuskod_odgovora < 500 && statuskod_odgovora != 429 && statuskod_odgovora != 413)
            {
                // problemi u poslatom dokumentu, zato ne javljamo iako nije uspesno saljeno
                // javljamo u korisnicko obavestenje
                status_u_bazi = "HubieErrorExport";
            }

            // azuriranje statusa
            AzurirajEDIStatus(podaci.fk_dokument == null ? 0 : podaci.fk_dokument.Value, podaci.fk_st_666 == null ? 0 : podaci.fk_st_666.Value, 6120, status_u_bazi, DateTime.Now, null, error, podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 9233, "", is_HO_Upload, statuskod_odgovora, toJSON);

            // Returns whatever error holds at this point. The 200 branch adds nothing to it.
            return error;
        }
        #endregion

        #region zahtev AppResponse
        /// <summary>
        /// Posts a document status change described by app_data to the same upload endpoint. Unlike
        /// UploadRequest, it never calls AzurirajEDIStatus, so the stored EDI status is left as it
        /// was.
        /// </summary>
        public string UploadDocChangeRequest(PodaciDokumentaEDI podaci, ParametriZaStampu param, Application_Response_Data app_data, TipDizanjaGreske dizanjeGreske)
        {
            int statuskod_odgovora = 0;
            string error = "";
            string toJSON = "";
            // Used only in log entries and in the ZapocniKomunikaciju call, because this method
            // writes no final status.
            string status_u_bazi = "Request change";

            bool is_HO_Upload = false;
            // There is no BO_Upload flag here. Any installation that is not head office and has
            // setting 8966 non-empty sends as HO.
            if (!EpAplUtilities.EpDaLiSamHeadOffice)
            {
                // jeste bo
                if (EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(8966) != "") // postoji podesavanje za slanje HO tulbox
                    is_HO_Upload = true;
            }

            #region Provere pre slanja
            if (!(podaci.fk_dokument != null && podaci.fk_st_666 != null && podaci.fk_st_667 != null))
            {
                error = "Ne postoje osnovni podaci o dokumentu!";
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // A Storno request needs the document to be exactly Storniran.
            if (app_data.type == App_Response_Type.Storno && podaci.storno != StornoStatus.Storniran)
            {
                error = "Ne možete slati storniranje za dokument koji nije storniran!";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, podaci.fk_st_667, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // Any other request needs NijeStorniran. Together with the check above, a Storno
            // request for a live document and a status change for a cancelled one are both
            // rejected.
            if (app_data.type != App_Response_Type.Storno && podaci.storno != StornoStatus.NijeStorniran)
            {
                error = "Ne možete menjati status storniranom dokumentu (izuzev da ga stornirate i na SEOP-u)!";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, podaci.fk_st_667, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // Only HubieNotForSending blocks here. A status_ext of HubieStorno passes this check,
            // unlike in UploadRequest.
            if (podaci.status_ext == "HubieNotForSending")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        error = "Dokument nije za EDI razmenu!";
                        break;
                }
                Loguj(podaci.fk_dokument, podaci.fk_st_666, podaci.fk_st_667, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // A non-head-office installation without setting 8966 cannot send requests at all.
            // Every earlier check returns on failure, so error is always empty here and the fixed
            // message is used.
            if (EpAplUtilities.EpDaLiSamHeadOffice == false && is_HO_Upload == false)
            {
                if (error == "")
                    error = "Sa BO se zahtevi moraju slati preko HO toolbox-a koji nije podešen! Kontaktirajte podršku!";
                Loguj(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667, status_u_bazi, error, "error", param.Fk_Guid, "", podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziInfoPoruku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            // Builds the JSON from the document, app_data and fk_orgJed. It fills toJSON and may
            // set error through ref, which the empty check below keeps.
            DataSet ds = FormirajParametre_AppResponse(param, podaci, app_data, ref toJSON, ref error,is_HO_Upload,podaci.fk_orgJed);

            if (ds == null || ds.Tables.Count == 0)
            {
                if (error == "")
                    error = "Nema podataka za slanje!";
                Loguj(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667, status_u_bazi, error, "error", param.Fk_Guid, "", podaci.fk_st_706, is_HO_Upload);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziInfoPoruku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            string greskaKomunikacije = "";
            // Uses status "Request change" and runs only after all checks pass, just before the
            // POST.
            ZapocniKomunikaciju(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667.Value, status_u_bazi, podaci.pk_guid, ref greskaKomunikacije, podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 9233, "", is_HO_Upload);
            #endregion

            // slanje
            try
            {
                // Same URL, timeout and body format as UploadRequest. Only the JSON content
                // differs between the two.
                RestClient rc = new RestClient(PutanjaAPI + "/api/Export/UploadRequest?user_id=" + Albeno.Init.AktivanKorisnik.ID);
                rc.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);

                request.AddHeader("Content-Type", "application/json");

                request.AddParameter("application/json", toJSON, ParameterType.RequestBody);
                IRestResponse response = rc.Execute(request);

                statuskod_odgovora = (int)response.StatusCode;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziInfoPoruku("Poslat zahtev!");
                            break;
                    }
                }
                else
                {
                    try
                    {
                        if (response.Content == null)
                            error = response.ErrorMessage;
                        else
                            error = response.Content.ToString();
                    }
                    catch { }
                    error = "Greška prilikom slanja: " + (response.StatusDescription == null ? "" : response.StatusDescription) + "\n" + error;
                    // There is no 429 special case here. Every non-OK reply is shown in dialog
                    // mode, and no reply is logged.
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // As in UploadRequest, the exception is turned into the returned text and is not
                // rethrown.
                error = "Greška prilikom slanja: " + e.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

            // ne azuriramo status

            return error;
        }
        #endregion

        #region Osvezavanje statusa
        /// <summary>
        /// Triggers the GetRequests endpoint for one day. On success the reply body is not read,
        /// and only the status code decides what is reported.
        /// </summary>
        public void SEOP_OsvezavanjeStatusaZahteva(DateTime dan, bool samo_neobradjene, int fk_Konekcija, bool PorukaUspesnoZavrseno, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            try
            {
                // The date is sent as four-digit year, month and day with dashes. The bool
                // only_new goes out as .NET's "True" or "False".
                RestClient rc = new RestClient(PutanjaAPI + "/api/Export/GetRequests?user_id=" + Albeno.Init.AktivanKorisnik.ID + "&date=" + dan.ToString("yyyy-MM-dd") + "&only_new=" + samo_neobradjene + "&connection_id=" + fk_Konekcija);
                rc.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = rc.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // PorukaUspesnoZavrseno alone controls the success message, and it is shown
                    // whatever dizanjeGreske says.
                    if (PorukaUspesnoZavrseno)
                        PorukaDlg.PrikaziInfoPoruku("Završeno osvežavanje zahteva za dan " + dan.ToShortDateString());
                }
                else
                {
                    // Holds the status description, then ErrorMessage with its own newline only
                    // when it is non-empty, then the raw body.
                    error = "Greška prilikom osvežavanja zahteva na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    // ThrowException mode does not throw in this method, so the caller has to
                    // inspect the ref error text.
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                error = "Greška prilikom osvežavanja zahteva na dan " + dan.ToShortDateString() + ":\n" + e.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

        }


        /// <summary>
        /// Triggers one of two change-fetch endpoints under /api/Global for a single day. Which one
        /// is used depends on whether the issuer is the seller or the buyer.
        /// </summary>
        public void SEOP_OsvezavanjeStatusaDokumenata(DateTime dan, bool samo_neobradjene, int fk_Konekcija, bool PorukaUspesnoZavrseno, TipIzdavaoca Izdavalac, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            try
            {
                string methodName = "";
                // Prodavac maps to GetSupplierChanges and Kupac to GetCustomerChanges. Any other
                // value sets error and returns before any request is made.
                switch (Izdavalac)
                {
                    case TipIzdavaoca.Prodavac:
                        methodName = "GetSupplierChanges";
                        break;
                    case TipIzdavaoca.Kupac:
                        methodName = "GetCustomerChanges";
                        break;

                    default:
                        error = "Izdavalac mora biti prosleđen!";
                        switch (dizanjeGreske)
                        {
                            case TipDizanjaGreske.HubieDialog:
                                PorukaDlg.PrikaziGresku(error);
                                break;
                        }
                        return;
                }

                // Parameter names differ from GetRequests: day instead of date, and force_all,
                // which is the negation of samo_neobradjene. For example, samo_neobradjene false
                // sends force_all=True.
                RestClient rc = new RestClient(PutanjaAPI + "/api/Global/"+ methodName + "?user_id=" + Albeno.Init.AktivanKorisnik.ID + "&day=" + dan.ToString("yyyy-MM-dd") + "&connection_id=" + fk_Konekcija + "&force_all=" + !samo_neobradjene);
                rc.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = rc.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // As in the request refresh, the success message depends only on
                    // PorukaUspesnoZavrseno and not on dizanjeGreske.
                    if (PorukaUspesnoZavrseno)
                        PorukaDlg.PrikaziInfoPoruku("Završeno osvežavanje dokumenata za dan " + dan.ToShortDateString());
                }
                else
                {
                    // Built the same way as the request-refresh message: description, optional
                    // ErrorMessage line, then the body.
                    error = "Greška prilikom osvežavanja dokumenata na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions are turned into error text and shown only in dialog mode, never
                // rethrown.
                error = "Greška prilikom osvežavanja dokumenata na dan " + dan.ToShortDateString() + ":\n" + e.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

        }

        /// <summary>
        /// Convenience overload that reports through dialogs and throws away the error text.
        /// </summary>
        public void SEOP_OsveziStatusPojedinacnogDokumenta(PodaciDokumentaEDI podaci)
        {
            string greska = "";
            SEOP_OsveziStatusPojedinacnogDokumenta(podaci, ref greska, TipDizanjaGreske.HubieDialog);
        }

        public void SEOP_OsveziStatusPojedinacnogDokumenta(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            try
            {
                // A value whose ToString gives an empty string counts as missing. If both are
                // missing, the message names the connection ID.
                if (podaci.fk_Konekcija.ToString() == "" || podaci.IDext.ToString() == "")
                {
                    error = "Greška prilikom osvežavanja statusa! Nije prosleđen podatak: " + (podaci.fk_Konekcija.ToString() == "" ? "ID konekcije" : "Eksterni ID");
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return;
                }

                string methodName = "";
                // The pair fk_st_667 and fk_st_707 picks the endpoint. 6121 leads to Import paths
                // and 6120 to Export paths, while 8539 picks the despatch endpoints with
                // despatchID and 9234 the receipt endpoints with receiptID. Any other pair leaves
                // methodName empty.
                if (podaci.fk_st_667 == 6121 && podaci.fk_st_707 == 8539)
                    methodName = "Import/RefreshStatusReceivedDespatchAdvice_SEOP?despatchID=";
                else if (podaci.fk_st_667 == 6121 && podaci.fk_st_707 == 9234)
                    methodName = "Import/RefreshStatusReceivedReceiptAdvice_SEOP?receiptID=";
                else if (podaci.fk_st_667 == 6120 && podaci.fk_st_707 == 8539)
                    methodName = "Export/RefreshStatusSentDespatchAdvice_SEOP?despatchID=";
                else if (podaci.fk_st_667 == 6120 && podaci.fk_st_707 == 9234)
                    methodName = "Export/RefreshStatusSentReceiptAdvice_SEOP?receiptID=";

                // Stops before any request when no pair matched, so no network call is made for an
                // unknown direction or type.
                if (methodName == "")
                {
                    error = "Greška prilikom dohvatanja naziva metoda. Smer i tip dokumenta nisu dobro definisani!";
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return;
                }

                // IDext is appended right after the ID parameter name that ends methodName.
                // header_id is added only for a positive fk_header, so a null or 0 header sends no
                // header_id.
                RestClient rc = new RestClient(PutanjaAPI + "/api/" + methodName + podaci.IDext + "&user_id=" + Albeno.Init.AktivanKorisnik.ID + (podaci.fk_header != null && podaci.fk_header.Value > 0 ? "&header_id=" + podaci.fk_header.Value : "") + "&connection_id=" + podaci.fk_Konekcija);
                rc.Timeout = int.MaxValue;

                var request = new RestRequest(Method.GET);
                IRestResponse response = rc.Execute(request);

                // Unlike the day-wide refresh methods, the success message here is shown only in
                // HubieDialog mode.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziInfoPoruku("Status dokumenta je osvežen.");
                            break;
                    }
                }
                else
                {
                    // Built like the other refresh messages. The method returns right after
                    // reporting, so the caller gets the text through error.
                    error = "Greška prilikom osvežavanja statusa: " + response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions are turned into the error text and shown only in dialog mode, with no
                // rethrow in any mode.
                error = "Greška prilikom osvežavanja statusa:\n" + e.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

        }
        #endregion


    }

}
