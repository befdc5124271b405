/*
 * Cancels issued e-invoices through the EDI REST API and packs stored-procedure data into JSON for
 * sending other e-documents. Each invoice operation checks the document's key fields and refreshes
 * its EDI status with OsvezavanjeEDIStatusa. When that refresh returns true, it starts over with
 * data reloaded by id. It then rejects documents that are not in a storno pair or are in a
 * blocking external status, and marks documents with no usable external status as
 * HubieNotForSending locally. Otherwise it POSTs a JSON body to PutanjaAPI and, on HTTP 200,
 * records HubieStorno through AzurirajEDIStatus. FormirajParametreEDokumentOstalo fills a DataSet
 * from a stored procedure and hands it to SpakujPodatkeZaSlanjeEDokumentOstalo, which renames,
 * trims, extends and serializes it.
 */
#region Using direktive
using Albeno.Windows.Controls.HubieDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
#endregion

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        // poziv metode za storniranje Fakture u RS
        public bool StornirajFakturuEF(string storno_broj, PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            // The same status string is used as the target status on success and as the status
            // passed to every Loguj call in this method.
            string status_u_bazi = "HubieStorno"; // hardkodovan status iz tabele statusi_hubie za uspesno storniran EF		
            error = "";

            // fk_dokument, fk_st_666 and fk_st_667 are all needed, both for the status refresh
            // below and to build any reloaded document data, so their absence ends the call before
            // anything is logged.
            if (!podaci.fk_dokument.HasValue || !podaci.fk_st_666.HasValue || !podaci.fk_st_667.HasValue)
            {
                error = "Ne postoje osnovni podaci o dokumentu!";
                // This reporting pattern repeats throughout the file: HubieDialog shows the
                // message, ThrowException throws a plain Exception carrying it, and any other mode
                // only leaves the text in error before returning.
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return false;
            }



            // When the status refresh returns true, the storno is redone with the document reloaded
            // by id, keeping error and the raising mode, and none of the checks below run.
            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, podaci.fk_st_706 ?? 7592))
            {
                return this.StornirajFakturuEF(storno_broj, new PodaciDokumentaEDI(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, podaci.fk_st_706 ?? 7592), ref error, dizanjeGreske);
            }

            // Only documents that are part of a storno pair can be cancelled. A null storno value
            // is treated the same as NijeStorno.
            if (!podaci.storno.HasValue || podaci.storno.Value == StornoStatus.NijeStorno) // ako nije storniran izlazi
            {
                error = "Dokument nije storniran.";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return false;
            }

            // These three external statuses block the request: the document is excluded from
            // exchange, already cancelled, or still queued for export. Each gets its own message
            // before the shared logging and reporting.
            if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno" || podaci.status_ext == "HubieServerErrorExport")
            {
                switch(podaci.status_ext)
                {
                    case "HubieNotForSending":
                        error = "Dokument nije za EDI razmenu!";
                        break;

                    case "HubieStorno":
                        error = "Dokument je već storniran!";
                        break;

                    case "HubieServerErrorExport":
                        error = "Dokument još čeka da bude poslat. Pokušajte ponovo prvo da ga pošaljete pa da ga stornirate..";
                        break;
                }
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return false;
            }

            // A null, empty or HubieErrorExport external status means no API call is made.
            // Instead, the original document of the pair is marked HubieNotForSending locally, and
            // its stornirajuci document is passed as the link.
            if (podaci.status_ext == null || podaci.status_ext == "" || podaci.status_ext == "HubieErrorExport")
            {
                try
                {
                    // For a Storniran document, the update targets the document itself with its
                    // own header. For a Stornirajuc document, it targets the cancelled original,
                    // using fk_header_izvorni, and the current document becomes the linked one.
                    // Any other storno value updates nothing.
                    if (podaci.storno.Value == StornoStatus.Storniran)
                        AzurirajEDIStatus(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, "HubieNotForSending", System.DateTime.Now, podaci.fk_header, "", podaci.fk_dokument_stornirajuci.Value, podaci.fk_st_706 ?? 7592);
                    else if (podaci.storno.Value == StornoStatus.Stornirajuc)
                        AzurirajEDIStatus(podaci.fk_dokument_storniran.Value, podaci.fk_st_666.Value, 6120, "HubieNotForSending", System.DateTime.Now, podaci.fk_header_izvorni, "", podaci.fk_dokument.Value, podaci.fk_st_706 ?? 7592);
                }
                catch (Exception e)
                {
                    // Exceptions from the local status update, including reading an empty nullable
                    // link id, are reported through the usual mode switch.
                    error = e.Message;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                    return false;
                }
                // The method returns true here while error still holds an explanatory message. In
                // HubieDialog mode that message is shown as an error dialog, but ThrowException
                // mode does not throw on this path.
                error = "Dokument je proglašen da nije za slanje";
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
                return true;
            }

            string greskaKomunikacije =  "";
            // The call is made before the target document is chosen and before the request is
            // sent, using the current document's keys and the HubieStorno status.
            ZapocniKomunikaciju(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667.Value, status_u_bazi, podaci.pk_guid, ref greskaKomunikacije, podaci.fk_st_706 ?? 7592, "");

            // These four values decide which document of the pair is cancelled. For example, if
            // the current document 20 is the stornirajuci one for original 10, then fk_dokument is
            // 10, fk_dokument_stornirajuci is 20, and IDext_izvorni is sent as the invoice id.
            string jezgro_ext_ID = "";
            long? fk_header = null;
            long fk_dokument = 0;
            long fk_dokument_stornirajuci = 0;

            // ako je dokument izvorni, stornira se onaj sa statusom 7034
            if (podaci.storno.Value == StornoStatus.Storniran)
            {
                jezgro_ext_ID = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = podaci.fk_dokument.Value;
                fk_dokument_stornirajuci = podaci.fk_dokument_stornirajuci.Value;
            }
            else // ako je dokument koji storinra, stornira se onaj izvorni sa statusom 7035
            {
                jezgro_ext_ID = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = podaci.fk_dokument_storniran.Value;
                fk_dokument_stornirajuci = podaci.fk_dokument.Value;
            }

            try
            {
                // header_id is appended only for a positive header. For example, fk_header 15 adds
                // "&header_id=15", while null or 0 omits the parameter. user_id and connection_id
                // are always present.
                var client = new RestClient(PutanjaAPI + "/api/Export/StornolSalesEF?user_id=" + Albeno.Init.AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? ("&header_id=" + fk_header) : "") + "&connection_id=" + podaci.fk_Konekcija);

	            // RestSharp reads this value in milliseconds, so Int32.MaxValue lets the call wait
	            // for roughly 24.8 days.
	            client.Timeout = System.Int32.MaxValue;
	            var request = new RestRequest(Method.POST);

                JObject body = new JObject();
                // The external id string is converted to a 64-bit number before being sent as
                // invoiceId.
                body.Add("invoiceId", AspExt.AspToInt64(jezgro_ext_ID));
                // An empty storno number is sent as JSON null rather than an empty string.
                body.Add("stornoNumber", storno_broj != "" ? storno_broj : null);
                body.Add("stornoComment", podaci.komentar_storno);

                string jsonBody = JsonConvert.SerializeObject(body, Formatting.Indented);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);


                IRestResponse response = client.Execute(request);
                // Only HTTP 200 counts as success. Any other code, including other 2xx codes, goes
                // to the error branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The status update uses the chosen target document and header, so the
                    // cancelled original is the record moved to HubieStorno, with the stornirajuci
                    // document as its link.
                    AzurirajEDIStatus(fk_dokument, podaci.fk_st_666.Value, 6120, status_u_bazi, System.DateTime.Now, fk_header, "", fk_dokument_stornirajuci, podaci.fk_st_706 ?? 7592);
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziInfoPoruku("Faktura je stornirana.");
                            break;
                    }
                }
                else
                {
                    // The message joins the status description, the transport error message
                    // followed by a newline when it is non-empty, and the response body. For
                    // example, "Bad Request", no transport error and body "X" give "...: Bad
                    // Request\nX".
                    error = "Greška prilikom storniranja fakture: " + response.StatusDescription +
                        "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also covers failures of AzurirajEDIStatus after a successful
                // response, so a server-side cancellation can still be reported here as an error.
                error = "Greška prilikom storniranja fakture:\n" + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

            // Success leaves error as the empty string set at the start. The log entry uses the
            // current document's keys and IDext, not the target chosen above.
            if (error != "")
            {
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the document data from its id, with 6120 as the third constructor argument, and
        /// then runs the request variant. The status refresh in the next overload also re-enters
        /// through here.
        /// </summary>
        public long StornirajFakturuEFZahtev(string storno_broj, long fk_id, int fk_st_666, int fk_st_706)
        {
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.StornirajFakturuEFZahtev(storno_broj, podaci);
        }

        // poziv metode za storniranje Fakture u RS
        public long StornirajFakturuEFZahtev(string storno_broj, PodaciDokumentaEDI podaci)
        {
            // The result is the activity id returned by the API. Zero means that no activity was
            // created, whether because of validation, local marking or a failed request.
            long activityID = 0;

            string status_u_bazi = "HubieStorno"; // hardkodovan status iz tabele statusi_hubie za uspesno storniran EF		
            string error = "";

            if (!podaci.fk_dokument.HasValue || !podaci.fk_st_666.HasValue || !podaci.fk_st_667.HasValue)
            {
                error = "Ne postoje osnovni podaci o dokumentu!";
                // This variant has no reporting-mode parameter, so every problem is shown in a
                // dialog and only the return value reaches the caller.
                PorukaDlg.PrikaziGresku(error);
                return 0;
            }

            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, podaci.fk_st_706 ?? 7592))
            {
                return this.StornirajFakturuEFZahtev(storno_broj, podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_706 ?? 7592);
            }

            // Same storno-pair requirement as StornirajFakturuEF, logged the same way but always
            // reported by dialog.
            if (!podaci.storno.HasValue || podaci.storno.Value == StornoStatus.NijeStorno) // ako nije storniran izlazi
            {
                error = "Dokument nije storniran.";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                PorukaDlg.PrikaziGresku(error);
                return 0;
            }

            if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno" || podaci.status_ext == "HubieServerErrorExport")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        error = "Dokument nije za EDI razmenu!";
                        break;

                    case "HubieStorno":
                        error = "Dokument je već storniran!";
                        break;

                    case "HubieServerErrorExport":
                        error = "Dokument još čeka da bude poslat. Pokušajte ponovo prvo da ga pošaljete pa da ga stornirate..";
                        break;
                }
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                PorukaDlg.PrikaziGresku(error);
                return 0;
            }

            // Marking the document HubieNotForSending still returns 0, and the info message tells
            // the user that no activity will be made.
            if (podaci.status_ext == null || podaci.status_ext == "" || podaci.status_ext == "HubieErrorExport")
            {
                try
                {
                    if (podaci.storno.Value == StornoStatus.Storniran)
                        AzurirajEDIStatus(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, "HubieNotForSending", System.DateTime.Now, podaci.fk_header, "", podaci.fk_dokument_stornirajuci.Value, podaci.fk_st_706 ?? 7592);
                    else if (podaci.storno.Value == StornoStatus.Stornirajuc)
                        AzurirajEDIStatus(podaci.fk_dokument_storniran.Value, podaci.fk_st_666.Value, 6120, "HubieNotForSending", System.DateTime.Now, podaci.fk_header_izvorni, "", podaci.fk_dokument.Value, podaci.fk_st_706 ?? 7592);
                }
                catch (Exception e)
                {
                    PorukaDlg.PrikaziGresku(e.Message);
                    return 0;
                }
                PorukaDlg.PrikaziInfoPoruku("Aktivnost neće biti napravljena. Dokument je proglašen da nije za slanje");
                return 0;
            }

            string greskaKomunikacije = "";
            ZapocniKomunikaciju(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667.Value, status_u_bazi, podaci.pk_guid, ref greskaKomunikacije, podaci.fk_st_706 ?? 7592, "");

            // Target selection is identical to StornirajFakturuEF: the original document of the
            // pair is always the one cancelled.
            string jezgro_ext_ID = "";
            long? fk_header = null;
            long fk_dokument = 0;
            long fk_dokument_stornirajuci = 0;

            // ako je dokument izvorni, stornira se onaj sa statusom 7034
            if (podaci.storno.Value == StornoStatus.Storniran)
            {
                jezgro_ext_ID = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = podaci.fk_dokument.Value;
                fk_dokument_stornirajuci = podaci.fk_dokument_stornirajuci.Value;
            }
            else // ako je dokument koji storinra, stornira se onaj izvorni sa statusom 7035
            {
                jezgro_ext_ID = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = podaci.fk_dokument_storniran.Value;
                fk_dokument_stornirajuci = podaci.fk_dokument.Value;
            }

            try
            {
                // The request endpoint takes the same query string and body as the direct storno
                // endpoint, but it returns an activity id.
                var client = new RestClient(PutanjaAPI + "/api/Export/RequestStornolSalesEF?user_id=" + Albeno.Init.AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? ("&header_id=" + fk_header) : "") + "&connection_id=" + podaci.fk_Konekcija);

                client.Timeout = System.Int32.MaxValue;
                var request = new RestRequest(Method.POST);

                JObject body = new JObject();
                body.Add("invoiceId", AspExt.AspToInt64(jezgro_ext_ID));
                body.Add("stornoNumber", storno_broj != "" ? storno_broj : null);
                body.Add("stornoComment", podaci.komentar_storno);

                string jsonBody = JsonConvert.SerializeObject(body, Formatting.Indented);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);


                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The response body is a JSON string whose text is itself JSON, so it is
                    // decoded twice. For example, a body of "{\"ActivityID\":42}" in quotes first
                    // yields {"ActivityID":42} and then 42.
                    string strJson = JsonConvert.DeserializeObject<string>(response.Content);
                    JObject jsonObj = JsonConvert.DeserializeObject<JObject>(strJson);
                    // A missing ActivityID key makes the indexer return null, so ToString throws
                    // and the catch below reports the failure.
                    activityID = System.Convert.ToInt64(jsonObj["ActivityID"].ToString());
                    AzurirajEDIStatus(fk_dokument, podaci.fk_st_666.Value, 6120, status_u_bazi, System.DateTime.Now, fk_header, "", fk_dokument_stornirajuci, podaci.fk_st_706 ?? 7592);
                }
                else
                {
                    error = "Greška prilikom slanja zahteva za storniranje fakture: " + response.StatusDescription +
                        "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    PorukaDlg.PrikaziGresku(error);
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom slanja zahteva za storniranje fakture:\n" + ex.Message;
                PorukaDlg.PrikaziGresku(error);
            }

            // Errors are logged, but the return value is whatever activityID holds. After an HTTP
            // failure, or an exception before the id is read, it is still 0.
            if (error != "")
            {
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
            }

            return activityID;
        }

        /// <summary>
        /// Builds document data from the id and delegates with dialog reporting. This overload is
        /// also how the cancel flow reloads data after a status refresh.
        /// </summary>
        public bool PonistiFakturuEF(long fk_id, int fk_st_666, int fk_st_706)
        {
            PodaciDokumentaEDI podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.PonistiFakturuEF(podaci);
        }

        /// <summary>
        /// Runs the full cancel with HubieDialog reporting and discards the error text, so the
        /// caller sees only the boolean result.
        /// </summary>
        public bool PonistiFakturuEF(PodaciDokumentaEDI podaci)
        {
            string error = "";
            return this.PonistiFakturuEF(podaci, ref error, TipDizanjaGreske.HubieDialog);
        }

        public bool PonistiFakturuEF(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            // The configuration check runs first, so a positive setting blocks every cancel,
            // including those delegated to OtkaziFakturuEF.
            if (EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaInt(9692/*Nije dozvoljeno menjati status u hubie*/) > 0)
            {
                error = "Nije dozvoljeno menjati status eDokumenata kroz Hubie aplikaciju";
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return false;
            }

            // When zaEvidenciju is "1", the whole operation is handed to OtkaziFakturuEF with the
            // same error reference and mode. The key-field check below is skipped for that path.
            if (podaci.zaEvidenciju != null && podaci.zaEvidenciju == "1")
            {
                return this.OtkaziFakturuEF(podaci, ref error, dizanjeGreske);
            }
            string status_u_bazi = "HubieStorno"; // hardkodovan status iz tabele statusi_hubie za uspesno storniran EF		
            // error is cleared only here, after the configuration check and the delegation, so
            // both of those paths return with their own content in error.
            error = "";

            if (!podaci.fk_dokument.HasValue || !podaci.fk_st_666.HasValue || !podaci.fk_st_667.HasValue)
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
                return false;
            }



            // A true result from the refresh restarts the cancel with data reloaded by id, keeping
            // the caller's error reference and reporting mode.
            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, podaci.fk_st_706 ?? 7592))
            {
                return this.PonistiFakturuEF(new PodaciDokumentaEDI(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, podaci.fk_st_706 ?? 7592), ref error, dizanjeGreske);
            }

            if (!podaci.storno.HasValue || podaci.storno.Value == StornoStatus.NijeStorno) // ako nije storniran izlazi
            {
                error = "Dokument nije storniran.";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return false;
            }

            // The blocking statuses match the storno flow, but the messages speak of cancelling
            // (poništavanje) rather than storno.
            if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno" || podaci.status_ext == "HubieServerErrorExport")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        error = "Dokument nije za EDI razmenu!";
                        break;

                    case "HubieStorno":
                        error = "Dokument je već poništen!";
                        break;

                    case "HubieServerErrorExport":
                        error = "Dokument još čeka da bude poslat. Pokušajte ponovo prvo da ga pošaljete pa da ga poništite..";
                        break;
                }
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return false;
            }

            // As in the storno flow, documents with no usable external status are marked
            // HubieNotForSending locally, and true is returned with an explanatory message in
            // error.
            if (podaci.status_ext == null || podaci.status_ext == "" || podaci.status_ext == "HubieErrorExport")
            {
                try
                {
                    if (podaci.storno.Value == StornoStatus.Storniran)
                        AzurirajEDIStatus(podaci.fk_dokument.Value, podaci.fk_st_666.Value, 6120, "HubieNotForSending", System.DateTime.Now, podaci.fk_header, "", podaci.fk_dokument_stornirajuci.Value, podaci.fk_st_706 ?? 7592);
                    else if (podaci.storno.Value == StornoStatus.Stornirajuc)
                        AzurirajEDIStatus(podaci.fk_dokument_storniran.Value, podaci.fk_st_666.Value, 6120, "HubieNotForSending", System.DateTime.Now, podaci.fk_header_izvorni, "", podaci.fk_dokument.Value, podaci.fk_st_706 ?? 7592);
                }
                catch (Exception e)
                {
                    error = e.Message;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                    return false;
                }
                error = "Dokument je proglašen da nije za slanje";
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
                return true;
            }

            string greskaKomunikacije = "";
            ZapocniKomunikaciju(podaci.fk_dokument.Value, podaci.fk_st_666.Value, podaci.fk_st_667.Value, status_u_bazi, podaci.pk_guid, ref greskaKomunikacije, podaci.fk_st_706 ?? 7592, "");

            // The original document of the storno pair is again the target, whichever side of the
            // pair the call started from.
            string jezgro_ext_ID = "";
            long? fk_header = null;
            long fk_dokument = 0;
            long fk_dokument_stornirajuci = 0;

            // ako je dokument izvorni, stornira se onaj sa statusom 7034
            if (podaci.storno.Value == StornoStatus.Storniran)
            {
                jezgro_ext_ID = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = podaci.fk_dokument.Value;
                fk_dokument_stornirajuci = podaci.fk_dokument_stornirajuci.Value;
            }
            else // ako je dokument koji storinra, stornira se onaj izvorni sa statusom 7035
            {
                jezgro_ext_ID = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = podaci.fk_dokument_storniran.Value;
                fk_dokument_stornirajuci = podaci.fk_dokument.Value;
            }

            try
            {
                // The full-cancel endpoint shares the query string with the storno endpoints, but
                // its body carries only invoiceId and cancelComments, with no storno number.
                var client = new RestClient(PutanjaAPI + "/api/Export/FullCancelSalesEF?user_id=" + Albeno.Init.AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? ("&header_id=" + fk_header) : "") + "&connection_id=" + podaci.fk_Konekcija);

                client.Timeout = System.Int32.MaxValue;
                var request = new RestRequest(Method.POST);

                JObject body = new JObject();
                body.Add("invoiceId", AspExt.AspToInt64(jezgro_ext_ID));
                body.Add("cancelComments", podaci.komentar_storno);

                string jsonBody = JsonConvert.SerializeObject(body, Formatting.Indented);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);


                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A successful full cancel records the same HubieStorno status as a storno, on
                    // the target original document.
                    AzurirajEDIStatus(fk_dokument, podaci.fk_st_666.Value, 6120, status_u_bazi, System.DateTime.Now, fk_header, "", fk_dokument_stornirajuci, podaci.fk_st_706 ?? 7592);
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziInfoPoruku("Faktura je poništena.");
                            break;
                    }
                }
                else
                {
                    error = "Greška prilikom poništavanja fakture: " + response.StatusDescription +
                        "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom poništavanja fakture:\n" + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }

            // The final check mirrors StornirajFakturuEF: any text in error is logged against the
            // current document and turns the result into false.
            if (error != "")
            {
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, status_u_bazi, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs at least two tables in ds. The first two are renamed, every later table is
        /// dropped, and an attachment table built from fajlovi is appended before the whole DataSet
        /// is serialized to indented JSON.
        /// </summary>
        string SpakujPodatkeZaSlanjeEDokumentOstalo(ref DataSet ds, List<EpH_eDokument_Fajl> fajlovi)
        {
             ds.Tables[0].TableName = "Zaglavlje";
             ds.Tables[1].TableName = "ParametriSlanje";

            //  DODAJ POSLEDNJI ODGOVARAJUCI TABELU
            DataTable dt5 = Class1.zzGetTabela5();

             DataRow dr5;
             // A null file list is treated as empty, which still produces an Attachmenti table
             // with no rows.
             foreach (EpH_eDokument_Fajl Fajl in fajlovi ?? new List<EpH_eDokument_Fajl>())
             {
                 dr5 = dt5.NewRow();
                // Each file fills the five nvarchar columns of the table from Class1.zzGetTabela5
                // in a fixed order: number, name, MIME code, encoding and data.
                dr5["t5_nvarchar0"] = Fajl.Broj;
                dr5["t5_nvarchar1"] = Fajl.Naziv;
                 dr5["t5_nvarchar2"] = Fajl.MimeCode;
                 dr5["t5_nvarchar3"] = Fajl.Encoding;
                 dr5["t5_nvarchar4"] = Fajl.Data;
                 dt5.Rows.Add(dr5);
             }
             dt5.TableName = "Attachmenti";

            // obrisi suvisne tabele
            int i = ds.Tables.Count;
            // Tables are removed from the end so the remaining indexes stay valid. For example,
            // with five tables, i goes 5→4, 4→3 and 3→2, removing indexes 4, 3 and 2 and leaving
            // the two renamed ones.
            while (i > 2)
            {
                i--;
                ds.Tables.RemoveAt(i);
            }

            // dodaj potrebne tabele
            ds.Tables.Add(dt5);
 

            // The DataSet passed in by the caller has been modified in place, so after this call
            // it holds exactly Zaglavlje, ParametriSlanje and Attachmenti.
            return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Formatting.Indented);
        }

        /// <summary>
        /// Table names are assigned by position, so the stored data must arrive in that order.
        /// Version "2" needs at least eight tables, and any other version, including null, needs at
        /// least five. Tables beyond those keep their existing names.
        /// </summary>
        string SpakujPodatkeZaSlanjeZE(DataSet ds, string verzija)
        {
            if (verzija == "2")
            {
                ds.Tables[0].TableName = "Zaglavlje";
                ds.Tables[1].TableName = "OsnovniPodaci";
                ds.Tables[2].TableName = "PrometAvans";
                ds.Tables[3].TableName = "Posebno";
                ds.Tables[4].TableName = "PrometIsporucilac";
                ds.Tables[5].TableName = "PrometPrimalac";
                ds.Tables[6].TableName = "StornoIsporucilac";
                ds.Tables[7].TableName = "StornoPrimalac";
            }
            else
            {
                ds.Tables[0].TableName = "Zaglavlje";
                ds.Tables[1].TableName = "OsnovniPodaci";
                ds.Tables[2].TableName = "IznosiSaNaknadom";
                ds.Tables[3].TableName = "IznosiBezNaknade";
                ds.Tables[4].TableName = "IznosiAvansa";
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Formatting.Indented);
        }

        /// <summary>
        /// Loads the e-document data for one record through a stored procedure and packs it into
        /// Jparam. On any failure, it returns null with the message in greska, and Jparam keeps its
        /// previous value.
        /// </summary>
        DataSet FormirajParametreEDokumentOstalo(long fk_evidencija, ref string Jparam, ref string greska, int fk_st_706, List<EpH_eDokument_Fajl> Fajlovi)
        {
            DataSet dsLoad = new DataSet();
            greska = "";
            string SP_name = "sp_VratiEDokumentOstaloPodaciEDI";
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = SP_name;
                cmd.Connection = new SqlConnection(Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // The company, language and user come from the active session in Albeno.Init, so
                // the result depends on who is logged in, not only on fk_evidencija.
                cmd.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                cmd.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = Albeno.Init.AktivanJezik.ID;
                cmd.Parameters.Add("@kor_id", SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                cmd.Parameters.Add("@fk_evidencija", SqlDbType.BigInt).Value = fk_evidencija;
                cmd.Parameters.Add("@fk_st_706", SqlDbType.Int).Value = fk_st_706;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // SqlDataAdapter.Fill opens the closed connection itself and closes it again when
                // it finishes.
                sda.Fill(dsLoad);
                // Packing renames, trims and extends dsLoad, so the DataSet returned below has the
                // same changed layout as the JSON in Jparam.
                Jparam = SpakujPodatkeZaSlanjeEDokumentOstalo(ref dsLoad, Fajlovi);
            }
            catch (Exception ex1)
            {
                greska = ex1.Message;
                return null;
            }
            return dsLoad;
        }
    }
}
