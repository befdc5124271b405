/*
 * Deletes and cancels e-invoices through a REST service at PutanjaAPI, records the resulting
 * status with AzurirajEDIStatus and logs failures with Loguj. Each full method first checks that
 * fk_dokument, fk_st_666 and fk_st_667 are present, then calls OsvezavanjeEDIStatusa; when that
 * returns true, the method starts over with data rebuilt from the document id. It then picks whose
 * external id, header and document id to use: a reversing document acts through the original it
 * reverses, and any other document acts through its own. The direct variants return a bool and
 * report through a ref error string and TipDizanjaGreske, while the "Zahtev" variants return the
 * ActivityID parsed from the service's answer, or 0. Shorter overloads fill in constants and
 * dialog mode and delegate down to the full ones.
 */
namespace BibliotekaKlasa
{
    using System;
    using System.Net;
    using Europos;
    using Europos.Init;
    using Europos.Windows.Controls.HubieDialogs;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RestSharp;

    public sealed partial class EDIConnectHelper
    {
        #region OTKAZIVANJE FAKTURE

        //      OTKAZIVANJE STORNO FAKTURE    ---------------------------------------------------

        #region I_OBRISI
        public Boolean ObrisiFakturuEF(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            // Deletes the e-document through DeleteSalesEF and, on HTTP 200, records "Delete" with
            // AzurirajEDIStatus. Returns true only when error is still empty at the end. In
            // ThrowException mode only the missing-data check throws; HTTP failures and caught
            // exceptions come back as false with the text in error.
            var izvrsenaRadnja = "Delete";
            error = "";

            // All three ids must have values, because the casts and .Value reads further down
            // depend on them. This early exit does not call Loguj.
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

                // Reached in HubieDialog mode after the dialog has been shown, and in any mode
                // other than ThrowException straight away.
                return false;
            }

            // When the refresh reports true, the work is redone with the data reloaded by id (with
            // the document's own fk_st_706) and this podaci is not used further.
            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)))
            {
                return this.ObrisiFakturuEF(new PodaciDokumentaEDI((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, 6120, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)), ref error, dizanjeGreske);
            }

            // izvorni ili stornirani
            string IDext = "";
            // fk_header stays null unless the chosen branch supplies one; a null or non-positive
            // header leaves header_id out of the URL.
            var fk_header = (Int64?)null;
            var fk_dokument = 0L;
            var fk_dokument_stornirajuci = 0L;

            // storno must have a value here, because .Value on a null nullable throws
            // InvalidOperationException; that happens before the try, so it reaches the caller
            // whatever dizanjeGreske is. Example: reversing document 20 that reverses document 10
            // gives fk_dokument 10 and fk_dokument_stornirajuci 20, so the status is stored on
            // document 10.
            if (podaci.storno.Value == StornoStatus.Storniran)
            {
                IDext = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = (Int64)podaci.fk_dokument;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument_stornirajuci;
            }
            else if (podaci.storno.Value == StornoStatus.Stornirajuc)
            {
                IDext = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = (Int64)podaci.fk_dokument_storniran;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument;
            }
            else     // Status.nijestorno
            {
                IDext = podaci.IDext;
                fk_header = podaci.fk_header;
                // For a document that is not reversed, fk_dokument_stornirajuci stays 0 when it is
                // passed to AzurirajEDIStatus.
                fk_dokument = (Int64)podaci.fk_dokument;
            }

            // --------------------------------------------------------------------------
            try
            {
                // Example: IDext "123", fk_header 15 and connection 2 give
                // "...DeleteSalesEF?invoiceID=123&user_id=<user>&header_id=15&connection_id=2";
                // with fk_header null or 0 the header_id part is left out.
                var client = new RestClient(PutanjaAPI + "/api/Export/DeleteSalesEF?invoiceID=" + IDext + "&user_id=" + AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? "&header_id=" + fk_header : "") + "&connection_id=" + podaci.fk_Konekcija);
                // The timeout is the largest int in milliseconds, so the synchronous Execute
                // blocks the calling thread for as long as the server takes.
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.DELETE);

                IRestResponse response = client.Execute(request);

                // Only 200 counts as success; any other status code, including other 2xx codes,
                // goes to the failure branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // AzurirajEDIStatus gets the chosen ids, not podaci's own, so the status lands
                    // on the original document, with the reversing document passed alongside.
                    this.AzurirajEDIStatus(fk_dokument, (Int32)podaci.fk_st_666, 6120, izvrsenaRadnja, DateTime.Now, fk_header, "", fk_dokument_stornirajuci, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));

                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziInfoPoruku("eDokument je obrisan.");
                            break;

                        case TipDizanjaGreske.ThrowException:
                            break;
                    }
                }
                else
                {
                    // The message is built from the status description, then the transport error
                    // message on its own line when it is non-empty, then the response body.
                    error = "Greška prilikom brisanja eDokumenta: " + response.StatusDescription + "\n"
                        + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                        + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by AzurirajEDIStatus after a 200 response also lands here,
                // so the service-side delete has already happened but the method returns false.
                error = "Greška prilikom brisanja eDokumenta:\n" + ex.Message;

                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        break;
                }
            }
            // The log entry uses podaci's own fk_dokument and IDext, not the chosen original's
            // values.
            if (error != "")
            {
                this.Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                return false;
            }
            return true;
        }

        public long ObrisiFakturuEFZahtev(long fk_id, Int32 fk_st_666, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            // This overload always passes 7592 for fk_st_706 instead of taking a value from the
            // caller.
            var podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, 7592);
            return this.ObrisiFakturuEFZahtev(podaci, ref error, dizanjeGreske);
        }

        public long ObrisiFakturuEFZahtev(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            // Asks the service through RequestDeleteSalesEF to start a deletion and returns the
            // ActivityID from its answer, or 0; error carries the reason for a failure. Unlike
            // ObrisiFakturuEF, it shows no success dialog.
            var activity_id = 0L;
            var izvrsenaRadnja = "Delete";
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
                // Returns 0, the same value as "no activity", so a caller tells this failure apart
                // only by the error text.
                return 0;
            }

            // The data is rebuilt from the id with the document's own fk_st_706.
            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)))
            {
                return this.ObrisiFakturuEFZahtev(new PodaciDokumentaEDI((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, 6120, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)), ref error, dizanjeGreske);
            }

            // izvorni ili stornirani
            string IDext = "";
            var fk_header = (Int64?)null;
            var fk_dokument = 0L;
            var fk_dokument_stornirajuci = 0L;

            // As in ObrisiFakturuEF: the reversing side uses the original's external id, header and
            // id; a reversed or not reversed document uses its own.
            if (podaci.storno.Value == StornoStatus.Storniran)
            {
                IDext = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = (Int64)podaci.fk_dokument;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument_stornirajuci;
            }
            else if (podaci.storno.Value == StornoStatus.Stornirajuc)
            {
                IDext = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = (Int64)podaci.fk_dokument_storniran;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument;
            }
            else     // Status.nijestorno
            {
                IDext = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = (Int64)podaci.fk_dokument;
            }


            //--------------------------------------------------------------------------
            try
            {
                // Same query shape as DeleteSalesEF, including leaving out header_id for a null or
                // non-positive header.
                var client = new RestClient(PutanjaAPI + "/api/Export/RequestDeleteSalesEF?invoiceID=" + IDext + "&user_id=" + AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? "&header_id=" + fk_header : "") + "&connection_id=" + podaci.fk_Konekcija);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.DELETE);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is a JSON string whose content is itself JSON, so it is
                    // deserialized twice. Example: a body holding the quoted string
                    // "{\"ActivityID\":42}" first becomes the text {"ActivityID":42}, then a
                    // JObject, and activity_id becomes 42.
                    var odg = JsonConvert.DeserializeObject<string>(response.Content);
                    var odgjson = JsonConvert.DeserializeObject<JObject>(odg);

                    // If ActivityID is missing, the JObject indexer returns null and ToString
                    // throws; the catch turns that into an error, and the status update below is
                    // skipped.
                    activity_id = Convert.ToInt64(odgjson["ActivityID"].ToString());
                    this.AzurirajEDIStatus(fk_dokument, (Int32)podaci.fk_st_666, 6120, izvrsenaRadnja, DateTime.Now, fk_header, "", fk_dokument_stornirajuci, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
                }
                else
                {
                    error = "Greška prilikom slanja zahteva za brisanje fakture: " + response.StatusDescription + "\n"
                        + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                        + response.Content;

                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom slanja zahteva za brisanje fakture:\n" + ex.Message;

                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        break;
                }
            }
            // activity_id keeps any value already parsed, so if AzurirajEDIStatus throws after a
            // successful parse, the method returns a nonzero id while error is set.
            if (error != "")
            {
                this.Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
            }

            return activity_id;
        }
        #endregion


        #region II_OTKAZIVANJE PREKO UNIA

        public Boolean OtkaziFakturuEF(long fk_id, Int32 fk_st_666, int fk_st_706)
        {
            // Builds the document data from the id, with the constant 6120 and the caller's
            // fk_st_706, then cancels in dialog mode.
            var podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.OtkaziFakturuEF(podaci);
        }

        public Boolean OtkaziFakturuEF(PodaciDokumentaEDI podaci)
        {
            // The error text stays local and is dropped; the caller sees only the bool.
            string error = "";
            return this.OtkaziFakturuEF(podaci, ref error, TipDizanjaGreske.HubieDialog);
        }

        public Boolean OtkaziFakturuEF(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            // A null verzija leaves the version parameter out of the CancelSalesEF URL.
            return this.OtkaziFakturuEF(podaci, ref error, dizanjeGreske, null);
        }

        public Boolean OtkaziFakturuEF(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske, string verzija)
        {
            // Computed before validation because the Loguj calls below use it;
            // VratiStatusOtkazivanje666 also accepts a null fk_st_666.
            var izvrsenaRadnja = VratiStatusOtkazivanje666(podaci.fk_st_666);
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

            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)))
            {
                // When the refresh reports true, the work is redone with the data reloaded by id,
                // keeping the caller's error, dizanjeGreske and verzija.
                return this.OtkaziFakturuEF(new PodaciDokumentaEDI((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, 6120, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)), ref error, dizanjeGreske, verzija);
            }

            #region OTKAZANA FAKTURA
            // Type 7066 skips the reversal requirement, and every other type must be reversed or
            // reversing. The checks run in order, so a document that is not reversed but also has
            // a blocking status_ext gets the "not reversed" message.
            if (podaci.fk_st_666 != 7066 && (!podaci.storno.HasValue || podaci.storno == StornoStatus.NijeStorno))
            {
                error = "Dokument nije storniran.";
                this.Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);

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
            else if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno" || podaci.status_ext == "HubieServerErrorExport")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        error = "Dokument nije za EDI razmenu!";
                        break;

                    case "HubieStorno":
                        error = "Dokument je već otkazan!";
                        break;

                    case "HubieServerErrorExport":
                        error = "Dokument još čeka da bude poslat. Pokušajte ponovo prvo da ga pošaljete pa da ga otkažete..";
                        break;
                }

                this.Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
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
            else if (podaci.fk_st_666 != 7066 && (podaci.status_ext == null || podaci.status_ext == "" || podaci.status_ext == "HubieErrorExport"))
            {
                try
                {
                    if (podaci.storno == StornoStatus.Storniran)
                    {
                        this.AzurirajEDIStatus((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, 6120, "HubieNotForSending", DateTime.Now, podaci.fk_header, "", (Int64)podaci.fk_dokument_stornirajuci, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
                    }
                    else if (podaci.storno == StornoStatus.Stornirajuc)
                    {
                        this.AzurirajEDIStatus((Int64)podaci.fk_dokument_storniran, (Int32)podaci.fk_st_666, 6120, "HubieNotForSending", DateTime.Now, podaci.fk_header_izvorni, "", (Int64)podaci.fk_dokument, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
                    }
                }
                catch (Exception ex)
                {
                    // Here error is the bare exception message, and it is not passed to Loguj.
                    error = ex.Message;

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

                    case TipDizanjaGreske.ThrowException:
                        break;
                }

                return true;
            }
            #endregion



            #region NEOTKAZANA FAKTURA(SLANJE)
            // ZapocniKomunikaciju runs only on the path that reaches the service, after all the
            // early exits above.
            var greskaKomunikacije = "";

            // stavi activity
            this.ZapocniKomunikaciju((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, (Int32)podaci.fk_st_667, izvrsenaRadnja, podaci.pk_guid, ref greskaKomunikacije, (podaci.fk_st_706.HasValue?podaci.fk_st_706.Value:7592), "");

            // izvorni ili stornirani
            string IDext = "";
            var fk_header = (Int64?)null;
            var fk_dokument = 0L;
            var fk_dokument_stornirajuci = 0L;

            // fk_st_666 is compared with 7066 first, so storno.Value is not read for that type and
            // may be null there; for other types the check above has ensured storno has a value.
            // In this branch fk_dokument_stornirajuci falls back to 0 when absent.
            if (podaci.fk_st_666 == 7066 || podaci.storno.Value == StornoStatus.Storniran)
            {
                IDext = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = (Int64)podaci.fk_dokument;
                fk_dokument_stornirajuci = (podaci.fk_dokument_stornirajuci.HasValue ? (Int64)podaci.fk_dokument_stornirajuci : 0L);
            }
            else
            {
                IDext = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = (Int64)podaci.fk_dokument_storniran;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument;
            }


            // --------------------------------------------------------------------------
            try
            {
                // Example: verzija "2" and fk_header 15 add "&header_id=15" and "&version=2"; the
                // invoice id travels in the body, not in the URL.
                var clientpath = PutanjaAPI + "/api/Export/CancelSalesEF?user_id=" +
                        AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? "&header_id=" + fk_header : "") + "&connection_id=" + podaci.fk_Konekcija + (verzija != null && verzija != "" ? "&version=" + verzija : "");
                var client = new RestClient(clientpath);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                var jsonRequest = new JObject();

                // AspExt.AspToInt64 turns the external id text into a number for invoiceId;
                // komentar_storno and zaEvidenciju are sent as stored on podaci.
                jsonRequest.Add("invoiceId", AspExt.AspToInt64(IDext));
                jsonRequest.Add("cancelComments", podaci.komentar_storno);
                jsonRequest.Add("vatRecording", podaci.zaEvidenciju);

                // Indented formatting changes only the whitespace of the request body.
                var jsonBody = JsonConvert.SerializeObject(jsonRequest, Formatting.Indented);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // For types 7066, 8448 and 8846 the recorded status is "ReadyEDI"; for other
                    // types it is "HubieStorno".
                    this.AzurirajEDIStatus(fk_dokument, (Int32)podaci.fk_st_666, 6120, izvrsenaRadnja, DateTime.Now, fk_header, "", fk_dokument_stornirajuci, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));

                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziInfoPoruku("Dokument je otkazan.");
                            break;

                        case TipDizanjaGreske.ThrowException:
                            break;
                    }
                }
                else
                {
                    error = "Greška prilikom otkazivanja dokumenta: " + response.StatusDescription + "\n"
                        + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                        + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom otkazivanja dokumenta:\n" + ex.Message;

                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        break;
                }
            }
            // As in ObrisiFakturuEF, success means error stayed empty, so an exception from
            // AzurirajEDIStatus after a 200 response still yields false.
            if (error != "")
            {
                this.Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, error, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                return false;
            }
            return true;
            #endregion
        }

        /// <summary>
        /// Maps the document type to the status recorded after cancelling. Example: 8448 gives
        /// "ReadyEDI", while any type outside 7066, 8448 and 8846, or null, gives "HubieStorno".
        /// </summary>
        private String VratiStatusOtkazivanje666(Int32? fk_st_666)
        {
            if (fk_st_666.HasValue)
            {
                switch (fk_st_666.Value)
                {
                    case 7066:
                    case 8448:
                    case 8846:
                        return "ReadyEDI";
                    default:
                        return "HubieStorno";
                }
            }

            return "HubieStorno";
        }

        #endregion



        #region III_OTKAZIVANJE PREKO ZAHTEVA  ---------------------------------------------- 

        public long OtkaziFakturuEFZahtev(long fk_id, Int32 fk_st_666, int fk_st_706)
        {
            // Same wrapper shape as the OtkaziFakturuEF(long, int, int) overload, ending in the
            // single-argument request variant.
            var podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.OtkaziFakturuEFZahtev(podaci);
        }


        public long OtkaziFakturuEFZahtev(PodaciDokumentaEDI podaci)
        {
            // Request variant of cancelling: it always reports through dialogs, has no error
            // output, and returns the ActivityID from RequestCancelSalesEF, or 0. It records
            // "HubieStorno" for every type and has no exemption for 7066.
            var activity_id = 0L;
            var izvrsenaRadnja = "HubieStorno";
            var greska = "";

            if (!podaci.fk_dokument.HasValue || !podaci.fk_st_666.HasValue || !podaci.fk_st_667.HasValue)
            {
                greska = "Ne postoje osnovni podaci o dokumentu!";
                PorukaDlg.PrikaziGresku(greska);
                return 0;
            }

            if (this.OsvezavanjeEDIStatusa(podaci.fk_dokument.Value, podaci.pk_guid, podaci.fk_st_666.Value, podaci.fk_st_667.Value, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592)))
            {
                // The restart goes through the id overload, which builds fresh data and comes back
                // into this method.
                return this.OtkaziFakturuEFZahtev((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
            }

            // For every type, 7066 included, storno must be set and not NijeStorno.
            if (!podaci.storno.HasValue || podaci.storno == StornoStatus.NijeStorno)
            {
                greska = "Dokument nije storniran.";
                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, greska, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                PorukaDlg.PrikaziGresku(greska);
                return 0;
            }
            if (podaci.status_ext == "HubieNotForSending" || podaci.status_ext == "HubieStorno" || podaci.status_ext == "HubieServerErrorExport")
            {
                switch (podaci.status_ext)
                {
                    case "HubieNotForSending":
                        greska = "Dokument nije za EDI razmenu!";
                        break;

                    case "HubieStorno":
                        greska = "Dokument je već otkazan!";
                        break;

                    case "HubieServerErrorExport":
                        greska = "Dokument još čeka da bude poslat. Pokušajte ponovo prvo da ga pošaljete pa da ga otkažete..";
                        break;
                }

                Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, greska, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
                PorukaDlg.PrikaziGresku(greska);
                return 0;
            }
            // Unlike OtkaziFakturuEF, this path shows an info message rather than an error and
            // returns 0, the same value as a failure.
            if (podaci.status_ext == null || podaci.status_ext == "" || podaci.status_ext == "HubieErrorExport")
            {
                try
                {
                    if (podaci.storno == StornoStatus.Storniran)
                        AzurirajEDIStatus((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, 6120, "HubieNotForSending", DateTime.Now, podaci.fk_header, "", (Int64)podaci.fk_dokument_stornirajuci, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
                    else if (podaci.storno == StornoStatus.Stornirajuc)
                        AzurirajEDIStatus((Int64)podaci.fk_dokument_storniran, (Int32)podaci.fk_st_666, 6120, "HubieNotForSending", DateTime.Now, podaci.fk_header_izvorni, "", (Int64)podaci.fk_dokument, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
                }
                catch (Exception ex)
                {
                    // This exception is shown to the user but not passed to Loguj.
                    PorukaDlg.PrikaziGresku(ex.Message);
                    return 0;
                }

                PorukaDlg.PrikaziInfoPoruku("Aktivnost neće biti napravljena. Dokument je proglašen da nije za slanje");
                return 0;
            }

            var greskaKomunikacije = "";
            ZapocniKomunikaciju((Int64)podaci.fk_dokument, (Int32)podaci.fk_st_666, (Int32)podaci.fk_st_667, izvrsenaRadnja, podaci.pk_guid, ref greskaKomunikacije, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592), "");

            // izvorni ili stornirani
            string IDext = "";
            var fk_header = (Int64?)null;
            var fk_dokument = 0L;
            var fk_dokument_stornirajuci = 0L;

            // The check above has ensured storno is set, so it is compared without .Value; any
            // reversed state other than Storniran takes the original's data.
            if (podaci.storno == StornoStatus.Storniran)
            {
                IDext = podaci.IDext;
                fk_header = podaci.fk_header;
                fk_dokument = (Int64)podaci.fk_dokument;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument_stornirajuci;
            }
            else
            {
                IDext = podaci.IDext_izvorni;
                fk_header = podaci.fk_header_izvorni;
                fk_dokument = (Int64)podaci.fk_dokument_storniran;
                fk_dokument_stornirajuci = (Int64)podaci.fk_dokument;
            }
             
            // --------------------------------------------------------------------------
            try
            {

                // This path sends no version parameter and no vatRecording field.
                var client = new RestClient(PutanjaAPI + "/api/Export/RequestCancelSalesEF?user_id=" +
                        AktivanKorisnik.ID + (fk_header != null && fk_header > 0 ? "&header_id=" + fk_header : "") + "&connection_id=" + podaci.fk_Konekcija);

                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                var jsonRequest = new JObject();

                jsonRequest.Add("invoiceId", AspExt.AspToInt64(IDext));
                jsonRequest.Add("cancelComments", podaci.komentar_storno);

                var jsonBody = JsonConvert.SerializeObject(jsonRequest, Formatting.Indented);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Same double decoding as in ObrisiFakturuEFZahtev, with the same failure when
                    // ActivityID is missing.
                    var odg = JsonConvert.DeserializeObject<string>(response.Content);
                    var odgjson = JsonConvert.DeserializeObject<JObject>(odg);

                    activity_id = Convert.ToInt64(odgjson["ActivityID"].ToString());
                    this.AzurirajEDIStatus(fk_dokument, (Int32)podaci.fk_st_666, 6120, izvrsenaRadnja, DateTime.Now, fk_header, "", fk_dokument_stornirajuci, (podaci.fk_st_706.HasValue ? podaci.fk_st_706.Value : 7592));
                }
                else
                {
                    greska = "Greška prilikom slanja zahteva za otkazivanje fakture: " + response.StatusDescription + "\n"
                        + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")
                        + response.Content;

                    PorukaDlg.PrikaziGresku(greska);
                }
            }
            catch (Exception ex)
            {
                greska = "Greška prilikom slanja zahteva za otkazivanje fakture:\n" + ex.Message;
                PorukaDlg.PrikaziGresku(greska);
            }
            // Logs HTTP and exception failures here; the earlier exits either logged on their own
            // or returned without a log entry.
            if (greska != "")
            {
                this.Loguj(podaci.fk_dokument, podaci.fk_st_666, 6120, izvrsenaRadnja, greska, "error", podaci.pk_guid, podaci.IDext, podaci.fk_st_706);
            }

            // Nonzero only when ActivityID was parsed; it is 0 after every early exit.
            return activity_id;
        }
        #endregion
        #endregion


        #region STORNO FAKTURE  ------------------------------------------------------
        #region I
        /// <summary>
        /// Builds the document data from the id, with 6120 and the caller's fk_st_706, and passes
        /// storno_broj through unchanged.
        /// </summary>
        public Boolean StornirajFakturuEF(String storno_broj, Int64 fk_id, Int32 fk_st_666, int fk_st_706)
        {
            var podaci = new PodaciDokumentaEDI(fk_id, fk_st_666, 6120, fk_st_706);
            return this.StornirajFakturuEF(storno_broj, podaci);
        }

        public Boolean StornirajFakturuEF(String storno_broj, PodaciDokumentaEDI podaci)
        {
            var greska = "";
            // Uses dialog mode; greska is dropped, so the caller sees only the bool.
            return this.StornirajFakturuEF(storno_broj, podaci, ref greska, TipDizanjaGreske.HubieDialog);
        }
        #endregion
        #endregion
    }
}
