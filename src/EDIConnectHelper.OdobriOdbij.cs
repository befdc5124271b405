/*
 * Sends accept or reject decisions for incoming electronic invoices to a REST service at
 * PutanjaAPI, runs the matching approval steps as SQL Server stored procedures, and triggers
 * synchronisation of invoices, statuses and notices as well as notice PDF downloads. The
 * summary-based methods keep all input and results in one AcceptRejectInvoiceSummary passed by
 * ref. A start procedure fills in ids and the final comment, the API call records isError and
 * message, and an optional extra-activities procedure runs last. The database steps only set
 * isError to true on failure, so callers check it between steps. The other methods report through
 * PorukaDlg dialogs or a ref error string and signal success with a bool, a number or an empty
 * string.
 */
using Albeno.Windows.Controls.HubieDialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        #region ODOBRI/ODBIJ

        #region Novo

        /// <summary>
        /// Posts the decision held in summary to AcceptRejectPurchaseEFMKD and writes the outcome
        /// into summary.isError and summary.message instead of showing a dialog, so it can run
        /// inside the summary-driven chains below. It needs euid, headerId and connectionID already
        /// set, which ZapocniOdobravanjeEDI_Likvidatura does in the Likvidatura path.
        /// </summary>
        public void PrihvatiOdbijFakturuEFMKD(ref AcceptRejectInvoiceSummary summary)
        {
            JObject parametri = new JObject();
            parametri.Add("accepted", summary.accepted);
            parametri.Add("euid", summary.euid.ToString());
            // An empty comment is sent as JSON null rather than an empty string, and a null
            // comment also ends up null; rejectReasonCode is handled the same way.
            parametri.Add("comment", summary.comment == "" ? null : summary.comment);
            parametri.Add("rejectReasonCode", summary.rejectReasonCode == "" ? null : summary.rejectReasonCode);
            try
            {
                // header_id is added only for a positive headerId: headerId 42 adds
                // "&header_id=42", while 0 or a negative value leaves it out. user_id comes from
                // the active user, and connection_id is appended last.
                var client = new RestClient(this.PutanjaAPI + "/api/Import/AcceptRejectPurchaseEFMKD?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + (summary.headerId > 0 ? "&header_id=" + summary.headerId.ToString() : "") + "&connection_id=" + summary.connectionID);
                // RestSharp takes this timeout in milliseconds, and Int32.MaxValue keeps the
                // client from cutting off a slow server operation.
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // The indented JSON is sent as the raw request body under the application/json
                // content type.
                var jsonParams = JsonConvert.SerializeObject(parametri, Formatting.Indented);
                request.AddParameter("application/json", jsonParams, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // Only 200 OK counts as success; any other status, including other 2xx codes, is
                // treated as an error.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    summary.isError = false;
                    summary.message = "OK";
                }
                else
                {
                    summary.isError = true;
                    // The message combines the status description, RestSharp's ErrorMessage when
                    // it is non-empty, and the raw response body, each on its own line, so
                    // server-side error text reaches the user.
                    summary.message = "Greška prilikom " + (summary.accepted ? "prihvatanja" : "odbijanja") + "fakture: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or executing the request become an error in summary, so
                // this method does not throw to its caller.
                summary.isError = true;
                summary.message = "Greška prilikom " + (summary.accepted ? "prihvatanja" : "odbijanja") + "fakture:\n" + ex.Message;
            }
        }

        /// <summary>
        /// Runs the Likvidatura flow in order: the start procedure first and, only if it left
        /// isError false, the API call through PrihvatiOdbijFakturuEF followed by the extra
        /// activities. A summary that arrives with isError already true skips everything after the
        /// start procedure.
        /// </summary>
        public void PrihvatiOdbijFakturuEF_IzLikvidature(ref AcceptRejectInvoiceSummary summary)
        {
            ZapocniOdobravanjeEDI_Likvidatura(ref summary);
            if (!summary.isError)
            {
                PrihvatiOdbijFakturuEF(ref summary);
                // Runs whatever the API call reported. If the extra-activities procedure fails, it
                // sets isError and overwrites message, replacing the earlier API result.
                AcceptRejectDodatneAktivnosti_Likvidatura(ref summary);
            }
        }

        /// <summary>
        /// Same sequence as PrihvatiOdbijFakturuEF_IzLikvidature but with the MKD endpoint, which
        /// uses the headerId, connectionID and euid that ZapocniOdobravanjeEDI_Likvidatura writes
        /// into summary.
        /// </summary>
        public void PrihvatiOdbijFakturuEFMKD_IzLikvidature(ref AcceptRejectInvoiceSummary summary)
        {
            ZapocniOdobravanjeEDI_Likvidatura(ref summary);
            if (!summary.isError)
            {
                PrihvatiOdbijFakturuEFMKD(ref summary);
                AcceptRejectDodatneAktivnosti_Likvidatura(ref summary);
            }
        }

        /// <summary>
        /// Approval without the Likvidatura steps: ZapocniOdobravanjeEDI records the decision and
        /// returns invoiceId and the comment, then the decision goes to PrihvatiOdbijFakturuEF. No
        /// extra activities run.
        /// </summary>
        public void PrihvatiOdbijFakturuEF_Direktno(ref AcceptRejectInvoiceSummary summary)
        {
            ZapocniOdobravanjeEDI(ref summary);
            if (!summary.isError)
            {
                PrihvatiOdbijFakturuEF(ref summary);
            }
        }

        #endregion

        /// <summary>
        /// Dialog-driven variant of the MKD accept/reject call. It takes its values as arguments
        /// instead of a summary, returns nothing, and reports the result only through PorukaDlg.
        /// </summary>
        public void PrihvatiOdbijFakturuEFMKD(bool prihvati, string komentar, string rejectReasonCode, PodaciDokumentaEDI podaci, bool PorukaUspesnoZavrseno)
        {
            JObject parametri = new JObject();
            parametri.Add("accepted", prihvati);
            parametri.Add("euid", podaci.IDext.ToString());
            parametri.Add("comment", komentar == "" ? null : komentar);
            parametri.Add("rejectReasonCode", rejectReasonCode == "" ? null : rejectReasonCode);
            try
            {
                // header_id is added only when fk_header has a value greater than zero; null, 0 or
                // a negative value omits it. Example: fk_header 7 and fk_Konekcija 3 end the URL
                // with "&header_id=7&connection_id=3".
                var client = new RestClient(this.PutanjaAPI + "/api/Import/AcceptRejectPurchaseEFMKD?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() +
                    (podaci.fk_header.HasValue ? podaci.fk_header.Value <= 0 ? "" : "&header_id=" + podaci.fk_header.Value.ToString() : "") + "&connection_id=" + podaci.fk_Konekcija);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var jsonParams = JsonConvert.SerializeObject(parametri, Formatting.Indented);
                request.AddParameter("application/json", jsonParams, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Success is announced only when PorukaUspesnoZavrseno is true; failures are
                    // always shown.
                    if (PorukaUspesnoZavrseno)
                        PorukaDlg.PrikaziInfoPoruku("Faktura uspešno " + (prihvati ? "prihvaćena" : "odbijena"));
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom " + (prihvati ? "prihvatanja" : "odbijanja") + "fakture: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom " + (prihvati ? "prihvatanja" : "odbijanja") + "fakture:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Runs sp_ZapocniOdobravanjeEDI for summary.headerId with the decision, comment, active
        /// company, language and user. It reads back the external invoice id into invoiceId and the
        /// procedure's final comment into summary.comment. The returned comment replaces the one
        /// the user entered, so later steps send the procedure's version. On an exception, isError
        /// is set and message holds the exception text; on success, isError is left unchanged.
        /// </summary>
        private void ZapocniOdobravanjeEDI(ref AcceptRejectInvoiceSummary summary)
        {
            // The connection is created outside the try so the finally block can close and dispose
            // it on every path, including an exception thrown before Open.
            SqlConnection conn = new SqlConnection();
            try
            {
                conn.ConnectionString = Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                using (SqlCommand cmd = new SqlCommand("sp_ZapocniOdobravanjeEDI", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // CommandTimeout is in seconds, so this value lets the call wait for the
                    // procedure to finish.
                    cmd.CommandTimeout = Int32.MaxValue - 1;
                    // The connection is new here, so this opens it once before ExecuteNonQuery.
                    if (conn.State != ConnectionState.Open) conn.Open();
                    SqlParameter retValPar = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    retValPar.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                    cmd.Parameters.Add("@jezik_id", SqlDbType.Int).Value = Albeno.Init.AktivanJezik.ID;
                    cmd.Parameters.Add("@daLiOdobreno", SqlDbType.Bit).Value = summary.accepted;
                    cmd.Parameters.Add("@komentar", SqlDbType.NVarChar).Value = summary.comment;
                    cmd.Parameters.Add("@header_id", SqlDbType.BigInt).Value = summary.headerId;
                    cmd.Parameters.Add("@Kor_id", SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                    // The size of 100 bounds the external id text the procedure can return.
                    cmd.Parameters.Add("@externalID", SqlDbType.NVarChar, 100);
                    cmd.Parameters["@externalID"].Direction = ParameterDirection.Output;
                    // komentar_out is an output of up to 500 characters, and its value after
                    // execution becomes summary.comment.
                    cmd.Parameters.Add("@komentar_out", SqlDbType.NVarChar, 500).Value = summary.comment;
                    cmd.Parameters["@komentar_out"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    summary.invoiceId = AspExt.AspToInt64(cmd.Parameters["@externalID"].Value);
                    // A database NULL in the output turns into an empty string through DBNull's
                    // ToString, not into null.
                    summary.comment = cmd.Parameters["@komentar_out"].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                summary.isError = true;
                summary.message = ex.Message;
            }
            finally
            {
                if (conn.State != ConnectionState.Closed) conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Likvidatura counterpart of ZapocniOdobravanjeEDI. It identifies the document by level
        /// and fk_delovodnikEDI instead of headerId, and the procedure returns headerId,
        /// connectionID, the external id and the final comment. PrihvatiOdbijFakturuEFMKD needs
        /// these outputs to build its URL and body, which is why the Likvidatura chains call this
        /// method first.
        /// </summary>
        private void ZapocniOdobravanjeEDI_Likvidatura(ref AcceptRejectInvoiceSummary summary)
        {
            SqlConnection conn = new SqlConnection();
            try
            {
                conn.ConnectionString = Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                using (SqlCommand cmd = new SqlCommand("sp_ZapocniOdobravanjeEDI_Likvidatura", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = Int32.MaxValue - 1;
                    if (conn.State != ConnectionState.Open) conn.Open();
                    SqlParameter retValPar = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    retValPar.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                    cmd.Parameters.Add("@jezik_id", SqlDbType.Int).Value = Albeno.Init.AktivanJezik.ID;
                    cmd.Parameters.Add("@daLiOdobreno", SqlDbType.Bit).Value = summary.accepted;
                    cmd.Parameters.Add("@komentar", SqlDbType.NVarChar).Value = summary.comment;
                    // level is passed as its underlying int value.
                    cmd.Parameters.Add("@nivo", SqlDbType.Int).Value = (int)summary.level;
                    cmd.Parameters.Add("@fk_delovodnikEDI", SqlDbType.BigInt).Value = summary.fk_delovodnikEDI;
                    cmd.Parameters.Add("@Kor_id", SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                    cmd.Parameters.Add("@externalID", SqlDbType.NVarChar, 100);
                    cmd.Parameters["@externalID"].Direction = ParameterDirection.Output;
                    // header_id and connection_id are outputs only here, so whatever headerId the
                    // summary held is overwritten after execution.
                    cmd.Parameters.Add("@header_id", SqlDbType.BigInt);
                    cmd.Parameters["@header_id"].Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@connection_id", SqlDbType.Int);
                    cmd.Parameters["@connection_id"].Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@komentar_out", SqlDbType.NVarChar, 500).Value = summary.comment;
                    cmd.Parameters["@komentar_out"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    summary.headerId = AspExt.AspToInt64(cmd.Parameters["@header_id"].Value);
                    summary.invoiceId = AspExt.AspToInt64(cmd.Parameters["@externalID"].Value);
                    summary.connectionID = AspExt.AspToInt32(cmd.Parameters["@connection_id"].Value);
                    summary.comment = cmd.Parameters["@komentar_out"].Value.ToString();
                    // The same external id fills both invoiceId, as a number, and euid, as text,
                    // so the numeric and string-based API calls get one value.
                    summary.euid = cmd.Parameters["@externalID"].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                summary.isError = true;
                summary.message = ex.Message;
            }
            finally
            {
                if (conn.State != ConnectionState.Closed) conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Runs sp_AcceptRejectDodatneAktivnosti_Likvidatura for summary.fk_delovodnikEDI with the
        /// chosen extra activity, passed as its int value. When the activity is Nista, it returns
        /// at once without opening a connection and leaves summary untouched. Failures set isError
        /// and message like the other procedure wrappers.
        /// </summary>
        public void AcceptRejectDodatneAktivnosti_Likvidatura(ref AcceptRejectInvoiceSummary summary)
        {
            if (summary.dodatneAktivnostiLikvidatura == AcceptRejectDodatneAktivnosti.Nista)
                return;
            SqlConnection conn = new SqlConnection();
            try
            {
                conn.ConnectionString = Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                using (SqlCommand cmd = new SqlCommand("sp_AcceptRejectDodatneAktivnosti_Likvidatura", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = Int32.MaxValue - 1;
                    if (conn.State != ConnectionState.Open) conn.Open();
                    SqlParameter retValPar = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    retValPar.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                    cmd.Parameters.Add("@jezik_id", SqlDbType.Int).Value = Albeno.Init.AktivanJezik.ID;
                    cmd.Parameters.Add("@Kor_id", SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                    cmd.Parameters.Add("@fk_delovodnikEDI", SqlDbType.BigInt).Value = summary.fk_delovodnikEDI;
                    cmd.Parameters.Add("@id_aktivnosti", SqlDbType.Int).Value = (int)summary.dodatneAktivnostiLikvidatura;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                summary.isError = true;
                summary.message = ex.Message;
            }
            finally
            {
                if (conn.State != ConnectionState.Closed) conn.Close();
                conn.Dispose();
            }

        }

        #endregion

        #region ZAHTEV

        /// <summary>
        /// Sends an accept or reject request for a purchase invoice to
        /// RequestAcceptRejectPurchaseEF and returns the ActivityID the server assigns. It returns
        /// 0, after showing an error dialog, when the status is not OK or an exception occurs.
        /// </summary>
        public long PrihvatiOdbijFakturuEFZahtev(bool prihvati, string komentar, PodaciDokumentaEDI podaci, bool PorukaUspesnoZavrseno)
        {
            JObject parametri = new JObject();
            parametri.Add("accepted", prihvati);
            // IDext is converted to a number for invoiceId here, while the MKD calls send it as
            // the euid string.
            parametri.Add("invoiceId", AspExt.AspToInt64(podaci.IDext));
            parametri.Add("comment", komentar == "" ? null : komentar);
            try
            {
                var client = new RestClient(this.PutanjaAPI + "/api/Import/RequestAcceptRejectPurchaseEF?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() +
                    (podaci.fk_header.HasValue ? podaci.fk_header.Value <= 0 ? "" : "&header_id=" + podaci.fk_header.Value.ToString() : "") + "&connection_id=" + podaci.fk_Konekcija);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var jsonParams = JsonConvert.SerializeObject(parametri, Formatting.Indented);
                request.AddParameter("application/json", jsonParams, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is a JSON string whose content is itself JSON, so it is decoded
                    // twice: first to the inner text, then to a JObject. Example: the quoted body
                    // "{\"ActivityID\":15}" becomes the text {"ActivityID":15}, and the method
                    // returns 15.
                    string returnFromWebApi = JsonConvert.DeserializeObject<string>(response.Content);
                    JObject dataFromWebApi = JsonConvert.DeserializeObject<JObject>(returnFromWebApi);
                    // If ActivityID is missing, the indexer yields null and ToString throws, which
                    // lands in the catch and returns 0.
                    return Convert.ToInt64(dataFromWebApi["ActivityID"].ToString());
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom slanja zahteva za " + (prihvati ? "prihvatanje" : "odbijanje") + "fakture: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom slanja zahteva za " + (prihvati ? "prihvatanje" : "odbijanje") + "fakture:\n" + ex.Message);
                return 0;
            }
        }

        #endregion

        #region GET

        /// <summary>
        /// Asks the API group chosen by filteri to fetch invoices for one connection with a GET to
        /// GetInvoices. The response body is not read; only the status decides the dialog shown and
        /// the result, which is true only on 200 OK.
        /// </summary>
        public bool GetFaktureEF(GetFakture_Filteri filteri, int fk_Konekcija)
        {
            try
            {
                // Query parameters are added only for filters that are set: status when
                // getStatusStr is non-null, date_from and date_to as yyyy-MM-dd, and only_new
                // through bool.ToString, which gives "True" or "False". Example: with only
                // samo_nove set to true, user 5 and connection 2 give
                // "GetInvoices?user_id=5&only_new=True&connection_id=2".
                var client = new RestClient(this.PutanjaAPI + "/api/" + filteri.getGetAPIGroup() + "/GetInvoices?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + (filteri != null ?
                    (filteri.getStatusStr() != null ? "&status=" + filteri.getStatusStr() : "") +
                    (filteri.datum_od.HasValue ? "&date_from=" + filteri.datum_od.Value.ToString("yyyy-MM-dd") : "") +
                    (filteri.datum_do.HasValue ? "&date_to=" + filteri.datum_do.Value.ToString("yyyy-MM-dd") : "") : "") +
                    (filteri.samo_nove.HasValue ? "&only_new=" + filteri.samo_nove.Value.ToString() : "") + "&connection_id=" + fk_Konekcija);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    PorukaDlg.PrikaziInfoPoruku("Sinhronizacija dokumenata u periodu uspešno završena.");
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    return false;
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu:\n" + ex.Message);
                return false;
            }
            // Reached only after the OK branch, because both failure paths return false earlier.
            return true;
        }

        /// <summary>
        /// MKD variant of GetFaktureEF. It sends the date range as a JSON body in a POST to
        /// GetInvoicesMKD and does not use the status or only-new filters.
        /// </summary>
        public bool GetFaktureEFMKD(GetFakture_Filteri filteri, int fk_Konekcija)
        {
            JObject parametri = new JObject();
            // Both datum_od and datum_do must have values. Reading .Value on an empty nullable
            // throws here, before the try, so that exception reaches the caller instead of a
            // dialog.
            parametri.Add("date_from", filteri.datum_od.Value.ToString("yyyy-MM-dd"));
            parametri.Add("date_to", filteri.datum_do.Value.ToString("yyyy-MM-dd"));
            try
            {
                var client = new RestClient(this.PutanjaAPI + "/api/" + filteri.getGetAPIGroup() + "/GetInvoicesMKD?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + "&connection_id=" + fk_Konekcija);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var jsonParams = JsonConvert.SerializeObject(parametri, Formatting.Indented);
                request.AddParameter("application/json", jsonParams, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    PorukaDlg.PrikaziInfoPoruku("Sinhronizacija dokumenata u periodu uspešno završena.");
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    return false;
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu:\n" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Triggers synchronisation of VAT notices for a date range. Only fk_st_667 equal to 6121
        /// is handled, and it maps to the Import API group. Any other value sets error to a
        /// not-implemented message, shows it only in HubieDialog mode, and returns false without a
        /// request. The HTTP outcome is reported through dialogs, not through error.
        /// </summary>
        public bool GetObavestenjaEF(DateTime datum_od, DateTime datum_do, int fk_Konekcija, int fk_st_667, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            string metod;
            if (fk_st_667 == 6121)
                metod = "Import";
            else
            {
                error = "Metoda još nije implementirana!";
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog: PorukaDlg.PrikaziGresku(error); break;
                    case TipDizanjaGreske.Exception: break;
                }
                return false;
            }
            try
            {
                // Both dates are always sent as yyyy-MM-dd, together with the user and connection
                // ids.
                var client = new RestClient(this.PutanjaAPI + "/api/" + metod + "/GetVATNoticesInPeriod?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() +
                    "&date_from=" + datum_od.ToString("yyyy-MM-dd") + "&date_to=" + datum_do.ToString("yyyy-MM-dd") + "&connection_id=" + fk_Konekcija);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    PorukaDlg.PrikaziInfoPoruku("Sinhronizacija obaveštenja u periodu uspešno završena.");
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije obaveštenja u periodu: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    return false;
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije obaveštenja u periodu:\n" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads a notice PDF from Global/GetNoticePDF_EF and returns the response body decoded
        /// as a JSON string. Every failure returns an empty string and puts the reason into error.
        /// A dialog is shown only in HubieDialog mode, and the Exception mode leaves reporting to
        /// the caller.
        /// </summary>
        public string PreuzmiPDFObavestenja(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            string metod;
            try
            {
                // Guard for missing identifiers: the message names the connection id when that
                // text is empty, and the external id otherwise.
                if (podaci.fk_Konekcija.ToString() == "" || podaci.IDext.ToString() == "")
                {
                    error = "Greška prilikom preuzimanja PDF-a! Nije prosleđen podatak: " + (podaci.fk_Konekcija.ToString() == "" ? "ID konekcije" : "Eksterni ID");
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog: PorukaDlg.PrikaziGresku(error); break;
                        case TipDizanjaGreske.Exception: break;
                    }
                    return "";
                }
                metod = "";
                // fk_st_667 selects the isSent flag: 6120 sends isSent=false and 6121 sends
                // isSent=true. Any other value leaves metod empty, and the check below rejects it.
                switch (podaci.fk_st_667)
                {
                    case 6120:
                        metod = "&isSent=false";
                        break;
                    case 6121:
                        metod = "&isSent=true";
                        break;
                }
                if (metod == "")
                {
                    error = "Greška prilikom dohvatanja parametra metoda. Smer i tip obaveštenja nisu dobro definisani!";
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog: PorukaDlg.PrikaziGresku(error); break;
                        case TipDizanjaGreske.Exception: break;
                    }
                    return "";
                }

                // The URL carries connection_id first, header_id only for a positive fk_header,
                // and notice_id only for a non-empty IDext, then user_id and the isSent flag held
                // in metod. Example: connection 4, no header, IDext "N1", user 9 and fk_st_667
                // 6121 give "?connection_id=4&notice_id=N1&user_id=9&isSent=true".
                var client = new RestClient(this.PutanjaAPI + "/api/Global/GetNoticePDF_EF?connection_id=" + podaci.fk_Konekcija +
                    (podaci.fk_header.HasValue ? podaci.fk_header.Value <= 0 ? "" : "&header_id=" + podaci.fk_header.Value.ToString() : "") +
                    (string.IsNullOrEmpty(podaci.IDext) ? "" : "&notice_id=" + podaci.IDext) + "&user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + metod);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A body that is not a JSON string throws here, and the catch then reports the
                    // error and the method returns an empty string.
                    return JsonConvert.DeserializeObject<string>(response.Content);
                }
                else
                {
                    error = "Greška prilikom preuzimanja pdf-a: " + response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ?
                        response.ErrorMessage + "\n" : "") + response.Content;
                    switch (dizanjeGreske)
                    {
                        case TipDizanjaGreske.HubieDialog: PorukaDlg.PrikaziGresku(error); break;
                        case TipDizanjaGreske.Exception: break;
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom preuzimanja pdf-a:\n" + ex.Message;
                switch (dizanjeGreske)
                {
                    case TipDizanjaGreske.HubieDialog: PorukaDlg.PrikaziGresku(error); break;
                    case TipDizanjaGreske.Exception: break;
                }
            }
            // Shared exit for the non-OK and exception paths.
            return "";
        }

        #region NULTI KOLOR

        /// <summary>
        /// Requests a status refresh of MKD purchase invoices through a POST to
        /// RequestStatusPurchaseEFMKD with no body, so all input goes in the query string. It
        /// returns true only on 200 OK and shows a dialog for both outcomes.
        /// </summary>
        public bool GetStatusFaktureEFMKD(GetFakture_Filteri filteri, int fk_Konekcija)
        {
            try
            {
                // A null filteri falls back to the Import API group and sends no dates. Otherwise
                // dateFrom and dateTo, camelCase here unlike date_from in the other calls, are
                // added only when set.
                var client = new RestClient(this.PutanjaAPI + "/api/" + (filteri != null ? filteri.getGetAPIGroup() : "Import") + "/RequestStatusPurchaseEFMKD?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + (filteri != null ?
                    (filteri.datum_od.HasValue ? "&dateFrom=" + filteri.datum_od.Value.ToString("yyyy-MM-dd") : "") +
                    (filteri.datum_do.HasValue ? "&dateTo=" + filteri.datum_do.Value.ToString("yyyy-MM-dd") : "") : "") + "&connection_id=" + fk_Konekcija);
                client.Timeout = Int32.MaxValue;
                var request = new RestRequest(Method.POST);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    PorukaDlg.PrikaziInfoPoruku("Sinhronizacija dokumenata u periodu uspešno završena.");
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu: " + response.StatusDescription + "\n" +
                        (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    return false;
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu:\n" + ex.Message);
                return false;
            }
            return true;
        }

        #endregion

        #endregion
    }
}
