/*
 * Records and refreshes EDI document statuses by two paths: the stored procedure
 * sp_AzuriranjeDokumentaEDI on the local database, and GET or POST calls to the REST service under
 * PutanjaAPI. OsvezavanjeEDIStatusa chains them: it checks sp_GetEDIdokumentNedefinisan for a
 * matching document, fetches its status with GetStatusEDI, then stores that status through
 * AzurirajEDIStatus. The OsveziStatusFaktureEF families build endpoint URLs from
 * PodaciDokumentaEDI. Some only report the outcome, while the Zahtev variants return the service's
 * ActivityID, with 0 meaning failure. TipDizanjaGreske decides whether errors become dialogs or
 * only fill the ref error string.
 */
using Albeno.Init;
using Albeno.Kontroleri;
using StampeDokumenata;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using Newtonsoft.Json.Linq;
using RestSharp;
using Albeno.Windows.Controls.HubieDialogs;
using Albeno.PoslovneKlase;
using Albeno.Systems;
using Albeno.Systems.Configurations;
using Newtonsoft.Json;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        /// <summary>
        /// Writes one status change for document fk_id with the full parameter set, including the
        /// raw JSON request and an optional code. forsirajHO picks the route. Both routes return
        /// true only when no error text was produced; otherwise they show the error in a dialog and
        /// return false.
        /// </summary>
        public bool AzurirajEDIStatus(long fk_id, int fk_st_666, int fk_st_667, string Status, DateTime VremeRazmene, long? fk_header, string error, int fk_st_706, string podatak, bool forsirajHO, int? code, string JSON_request)
        {
            // With forsirajHO the call goes through HOToolboxHelper.API.G_ExecProcedure instead of
            // a direct SqlConnection. The procedure name is the same, so only the transport
            // differs.
            if (forsirajHO)
            {
                // Each optional value is mapped to DBNull here, so @fk_Header, @error, @Code and
                // @JSON_Zahteva are always sent. An empty error string is treated like null: error
                // "" and error null both reach the procedure as NULL.
                object[,] Parametri = new object[,]
                    {
                        {"@sifra_preduzeca",Albeno.Init.AktivnoPreduzece.Sifra},
                        {"@fk_id",fk_id},
                        {"@fk_st_666",fk_st_666},
                        {"@fk_st_667",fk_st_667},
                        {"@Status",Status},
                        {"@VremeRazmene",VremeRazmene},
                        {"@kor_id",Albeno.Init.AktivanKorisnik.ID},
                        {"@fk_Header",fk_header == null?System.Convert.DBNull:fk_header},
                        {"@error",(error==null||error=="")?System.Convert.DBNull:error},
                        {"@fk_st_706",fk_st_706},
                        {"@podatak",podatak},
                        {"@Code",code==null?System.Convert.DBNull:code},
                        {"@JSON_Zahteva",JSON_request==null?System.Convert.DBNull:JSON_request},
                    };

                // The returned string carries the error text. The check below treats exactly "" as
                // success, so a null return would also count as a failure.
                string greskaAzuriranja = BibliotekaKlasa.HOToolboxHelper.API.G_ExecProcedure("sp_AzuriranjeDokumentaEDI", Parametri, TipDizanjaGreske.Silent);

                if (greskaAzuriranja != "")
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Promena statusa EDI dokumenta nije uspela:\n" + greskaAzuriranja);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Direct route: the connection is created outside the try so the finally block can
                // close and dispose it even when setting the connection string or opening the
                // connection fails.
                SqlConnection con = new SqlConnection();

                string greskaAzuriranja = "";

                try
                {
                    con.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                    using (SqlCommand sqlInserCommand = new SqlCommand("sp_AzuriranjeDokumentaEDI", con))
                    {
                        sqlInserCommand.CommandType = CommandType.StoredProcedure;
                        // 2147483646 seconds is one below int.MaxValue, so in practice the command
                        // waits for the procedure however long it runs.
                        sqlInserCommand.CommandTimeout = 2147483646;
                        if (con.State != ConnectionState.Open) con.Open();

                        SqlParameter ReturnValue;

                        ReturnValue = sqlInserCommand.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                        ReturnValue.Direction = System.Data.ParameterDirection.ReturnValue;

                        sqlInserCommand.Parameters.Add("@sifra_preduzeca", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                        sqlInserCommand.Parameters.Add("@fk_id", System.Data.SqlDbType.BigInt).Value = fk_id;
                        sqlInserCommand.Parameters.Add("@fk_st_666", System.Data.SqlDbType.Int).Value = fk_st_666;
                        sqlInserCommand.Parameters.Add("@fk_st_667", System.Data.SqlDbType.Int).Value = fk_st_667;
                        sqlInserCommand.Parameters.Add("@Status", System.Data.SqlDbType.NVarChar).Value = Status;
                        sqlInserCommand.Parameters.Add("@VremeRazmene", System.Data.SqlDbType.DateTime).Value = VremeRazmene;
                        sqlInserCommand.Parameters.Add("@kor_id", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                        sqlInserCommand.Parameters.Add("@fk_Header", System.Data.SqlDbType.BigInt).Value = fk_header == null ? System.Convert.DBNull : fk_header;
                        // As in the forsirajHO branch, both null and "" become DBNull, so the
                        // procedure cannot tell them apart. Status and podatak, by contrast, are
                        // passed exactly as given.
                        sqlInserCommand.Parameters.Add("@error", System.Data.SqlDbType.NVarChar).Value = (error == "" || error == null) ? System.Convert.DBNull : error;
                        sqlInserCommand.Parameters.Add("@fk_st_706", System.Data.SqlDbType.Int).Value = fk_st_706;
                        sqlInserCommand.Parameters.Add("@podatak", System.Data.SqlDbType.NVarChar).Value = podatak;
                        // Unlike the forsirajHO branch, a null @Code or @JSON_Zahteva is left out
                        // of the command entirely rather than sent as DBNull, so the parameter is
                        // not supplied at all.
                        if (code != null) sqlInserCommand.Parameters.Add("@Code", System.Data.SqlDbType.Int).Value = code;
                        if (JSON_request != null) sqlInserCommand.Parameters.Add("@JSON_Zahteva", System.Data.SqlDbType.NVarChar).Value = JSON_request;

                        // The affected-row count is ignored. Success means only that no exception
                        // was raised.
                        sqlInserCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    // Any failure, from opening the connection to the procedure itself, is reduced
                    // to its message, and the exception does not leave the method.
                    greskaAzuriranja = e.Message;
                }
                finally
                {
                    // The Closed check avoids closing twice, and Dispose runs on every path.
                    if (con.State != ConnectionState.Closed) con.Close();
                    con.Dispose();
                }

                // The error dialog is shown no matter who the caller is, so this method offers no
                // silent mode.
                if (greskaAzuriranja != "")
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Promena statusa EDI dokumenta nije uspela:\n" + greskaAzuriranja);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool AzurirajEDIStatus(long fk_id, int fk_st_666, int fk_st_667, string Status, DateTime VremeRazmene, long? fk_header, string error, long fk_id_veza, int fk_st_706)
        {
            SqlConnection con = new SqlConnection();

            string greskaAzuriranja = "";

            try
            {
                con.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                using (SqlCommand sqlInserCommand = new SqlCommand("sp_AzuriranjeDokumentaEDI", con))
                {
                    sqlInserCommand.CommandType = CommandType.StoredProcedure;
                    sqlInserCommand.CommandTimeout = 2147483646;
                    if (con.State != ConnectionState.Open) con.Open();

                    SqlParameter ReturnValue;

                    ReturnValue = sqlInserCommand.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    ReturnValue.Direction = System.Data.ParameterDirection.ReturnValue;

                    sqlInserCommand.Parameters.Add("@sifra_preduzeca", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                    sqlInserCommand.Parameters.Add("@fk_id", System.Data.SqlDbType.BigInt).Value = fk_id;
                    sqlInserCommand.Parameters.Add("@fk_st_666", System.Data.SqlDbType.Int).Value = fk_st_666;
                    sqlInserCommand.Parameters.Add("@fk_st_667", System.Data.SqlDbType.Int).Value = fk_st_667;
                    sqlInserCommand.Parameters.Add("@Status", System.Data.SqlDbType.NVarChar).Value = Status;
                    sqlInserCommand.Parameters.Add("@VremeRazmene", System.Data.SqlDbType.DateTime).Value = VremeRazmene;
                    sqlInserCommand.Parameters.Add("@kor_id", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                    sqlInserCommand.Parameters.Add("@fk_Header", System.Data.SqlDbType.BigInt).Value = fk_header == null ? System.Convert.DBNull : fk_header;
                    sqlInserCommand.Parameters.Add("@error", System.Data.SqlDbType.NVarChar).Value = (error == "" || error == null) ? System.Convert.DBNull : error;
                    // fk_id_veza is sent as given, with no DBNull mapping, so a value of 0 reaches
                    // the procedure as 0.
                    sqlInserCommand.Parameters.Add("@fk_id_veza", System.Data.SqlDbType.BigInt).Value = fk_id_veza;
                    sqlInserCommand.Parameters.Add("@fk_st_706", System.Data.SqlDbType.Int).Value = fk_st_706;

                    sqlInserCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                greskaAzuriranja = e.Message;
            }
            finally
            {
                if (con.State != ConnectionState.Closed) con.Close();
                con.Dispose();
            }

            if (greskaAzuriranja != "")
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Promena statusa EDI dokumenta nije uspela:\n" + greskaAzuriranja);
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool AzurirajEDIStatus(long fk_id, int fk_st_666, int fk_st_667, string Status, DateTime VremeRazmene, long? fk_header, string error, int fk_stranistatus, int fk_st_706)
        {
            SqlConnection con = new SqlConnection();

            string greskaAzuriranja = "";

            try
            {
                con.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                using (SqlCommand sqlInserCommand = new SqlCommand("sp_AzuriranjeDokumentaEDI", con))
                {
                    sqlInserCommand.CommandType = CommandType.StoredProcedure;
                    sqlInserCommand.CommandTimeout = 2147483646;
                    if (con.State != ConnectionState.Open) con.Open();

                    SqlParameter ReturnValue;

                    ReturnValue = sqlInserCommand.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    ReturnValue.Direction = System.Data.ParameterDirection.ReturnValue;

                    sqlInserCommand.Parameters.Add("@sifra_preduzeca", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                    sqlInserCommand.Parameters.Add("@fk_id", System.Data.SqlDbType.BigInt).Value = fk_id;
                    sqlInserCommand.Parameters.Add("@fk_st_666", System.Data.SqlDbType.Int).Value = fk_st_666;
                    sqlInserCommand.Parameters.Add("@fk_st_667", System.Data.SqlDbType.Int).Value = fk_st_667;
                    sqlInserCommand.Parameters.Add("@Status", System.Data.SqlDbType.NVarChar).Value = Status;
                    sqlInserCommand.Parameters.Add("@VremeRazmene", System.Data.SqlDbType.DateTime).Value = VremeRazmene;
                    sqlInserCommand.Parameters.Add("@kor_id", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivanKorisnik.ID;
                    sqlInserCommand.Parameters.Add("@fk_Header", System.Data.SqlDbType.BigInt).Value = fk_header == null ? System.Convert.DBNull : fk_header;
                    sqlInserCommand.Parameters.Add("@error", System.Data.SqlDbType.NVarChar).Value = (error == "" || error == null) ? System.Convert.DBNull : error;
                    // @fk_stranistatus is always supplied with a value, never DBNull.
                    sqlInserCommand.Parameters.Add("@fk_stranistatus", System.Data.SqlDbType.Int).Value = fk_stranistatus;
                    sqlInserCommand.Parameters.Add("@fk_st_706", System.Data.SqlDbType.Int).Value = fk_st_706;
                    sqlInserCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                greskaAzuriranja = e.Message;
            }
            finally
            {
                if (con.State != ConnectionState.Closed) con.Close();
                con.Dispose();
            }

            if (greskaAzuriranja != "")
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Promena statusa EDI dokumenta nije uspela:\n" + greskaAzuriranja);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true only when the lookup procedure reports a matching EDI document and the
        /// status fetched through GetStatusEDI is then stored successfully. Every other case,
        /// including a failed lookup, returns false.
        /// </summary>
        public bool OsvezavanjeEDIStatusa(long fk_id, Guid? fk_guid, int fk_st_666, int fk_st_667, int fk_st_706)
        {
            bool updateDone = false;
            // Stays false if the lookup procedure throws, which skips the remote status fetch
            // entirely.
            bool ediDokumentNedefinsan = false;

            SqlConnection con = new SqlConnection();
            // Lookup errors are swallowed by the empty catch below. The method then reports false
            // without showing any dialog.
            try
            {
                con.ConnectionString = AppSettingsHelper.KonekcioniStringSaUserIDIPassword;
                using (SqlCommand sqlInserCommand = new SqlCommand("sp_GetEDIdokumentNedefinisan", con))
                {
                    sqlInserCommand.CommandType = CommandType.StoredProcedure;
                    sqlInserCommand.CommandTimeout = 2147483646;
                    if (con.State != ConnectionState.Open) con.Open();

                    SqlParameter ReturnValue;

                    ReturnValue = sqlInserCommand.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    ReturnValue.Direction = System.Data.ParameterDirection.ReturnValue;
                    sqlInserCommand.Parameters.Add("@sifra_preduzeca", System.Data.SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.Sifra;
                    sqlInserCommand.Parameters.Add("@fk_st_666", System.Data.SqlDbType.Int).Value = fk_st_666;
                    sqlInserCommand.Parameters.Add("@fk_id", System.Data.SqlDbType.BigInt).Value = fk_id;
                    // @fk_dok_EDI is output-only: the procedure fills it, and its value is read
                    // back after ExecuteNonQuery.
                    sqlInserCommand.Parameters.Add("@fk_dok_EDI", System.Data.SqlDbType.BigInt);
                    sqlInserCommand.Parameters["@fk_dok_EDI"].Direction = System.Data.ParameterDirection.Output;
                    sqlInserCommand.Parameters.Add("@fk_st_706", System.Data.SqlDbType.Int).Value = fk_st_706;

                    sqlInserCommand.ExecuteNonQuery();

                    // Any positive value counts as found. A result of 0 or less leaves the flag
                    // false.
                    ediDokumentNedefinsan = AspExt.AspToInt64(sqlInserCommand.Parameters["@fk_dok_EDI"].Value) > 0;
                }
            }
            catch
            { }
            finally
            {
                if (con.State != ConnectionState.Closed) con.Close();
                con.Dispose();
            }

            // Only a found document triggers the remote call and the write-back.
            if (ediDokumentNedefinsan)
            {
                InvoiceStatusDto result = GetStatusEDI(fk_id, fk_guid, fk_st_666, fk_st_667);

                // An error result always stores "HubieErrorExport". A success result stores
                // StatusExt, falling back to "HubieErrorExport" when StatusExt is null. Example:
                // isError false with StatusExt "Sent" stores "Sent"; isError false with StatusExt
                // null stores "HubieErrorExport".
                string status = result.isError ? "HubieErrorExport" : result.StatusExt != null ? result.StatusExt : "HubieErrorExport";

                // The error branch passes result.error and an empty trailing string. The success
                // branch passes an empty error and result.StatusID.Value. Both stamp DateTime.Now
                // as the exchange time and forward the header id from the result.
                if (result.isError)
                    updateDone = AzurirajEDIStatus(fk_id, fk_st_666, fk_st_667, status, DateTime.Now, result.HeaderID, result.error, fk_st_706, "");
                else
                    updateDone = AzurirajEDIStatus(fk_id, fk_st_666, fk_st_667, status, DateTime.Now, result.HeaderID, "", result.StatusID.Value, fk_st_706);
            }

            return updateDone;
        }

        /// <summary>
        /// Convenience entry: errors are shown as dialogs, and the local error string is discarded
        /// after the call.
        /// </summary>
        public void OsveziStatusFaktureEF(PodaciDokumentaEDI podaci)
        {
            string error = "";
            OsveziStatusFaktureEF(podaci, ref error, TipDizanjaGreske.HubieDialog);
        }

        /// <summary>
        /// Passes a null version, so the URL gets no &amp;version parameter.
        /// </summary>
        public void OsveziStatusFaktureEF(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            OsveziStatusFaktureEF(podaci, ref error, dizanjeGreske, null);
        }

        /// <summary>
        /// Asks the service to refresh the status of one invoice or VAT record. The outcome is not
        /// returned; it is only written to error on failure and, in dialog mode, shown. On success
        /// error keeps whatever the caller passed in, so callers should start from "".
        /// </summary>
        public void OsveziStatusFaktureEF(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske, string verzija)
        {
            try
            {
                // This guard runs before any URL is built. When both values render empty, the
                // message names the connection ID, because that check comes first.
                if (podaci.fk_Konekcija.ToString() == "" || podaci.IDext.ToString() == "")
                {
                    error = "Greška prilikom osvežavanja statusa! Nije prosleđen podatak: " + (podaci.fk_Konekcija.ToString() == "" ? "ID konekcije" : "Eksterni ID");
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziGresku(error);

                    return;
                }
                
                string putanja = "";

                // An fk_st_667 of 6121 routes to the Import purchase endpoint. Every other value
                // goes to an Export endpoint chosen by zaEvidenciju.
                if (podaci.fk_st_667 == 6121)
                    putanja = "Import/RefreshStatusPurchaseEF?invoiceID=";
                else
                {
                    // zaEvidenciju "1" selects the VAT record refresh, "2" the group VAT record
                    // refresh, and anything else, including null, the sales invoice refresh. The
                    // record endpoints take recordID rather than invoiceID.
                    if (podaci.zaEvidenciju == "1")
                        putanja = "Export/RefreshStatusVatRecordEF?recordID=";
                    else if (podaci.zaEvidenciju == "2")
                        putanja = "Export/RefreshStatusGroupVatRecordEF?recordID=";
                    else
                        putanja = "Export/RefreshStatusSalesEF?invoiceID=";
                }

                // Query parameters are appended straight onto the chosen path, which already opens
                // the query with "?". Example: a sales invoice with IDext 15, user 3, fk_header 7,
                // connection 2 and version "v2" gives PutanjaAPI +
                // "/api/Export/RefreshStatusSalesEF?invoiceID=15&user_id=3&header_id=7&connection_id=2&version=v2".
                // A header of null or 0 drops &header_id.
                RestClient klijent = new RestClient(PutanjaAPI + "/api/" + putanja + podaci.IDext + "&user_id=" + AktivanKorisnik.ID +
                    (podaci.fk_header.HasValue && podaci.fk_header.Value > 0 ? "&header_id=" + podaci.fk_header.Value : "") +
                    "&connection_id=" + podaci.fk_Konekcija.ToString() + (verzija != null && verzija != "" ? "&version=" + verzija : ""));
                // RestSharp timeouts are in milliseconds, so int.MaxValue lets the synchronous
                // Execute wait roughly 24 days, which is effectively no limit.
                klijent.Timeout = int.MaxValue;
                RestRequest request = new RestRequest(Method.GET);
                IRestResponse response = klijent.Execute(request);

                // Only 200 OK counts as success. Any other code, including other 2xx codes such as
                // 204, takes the error path.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziInfoPoruku("Status fakture je osvežen.");
                }
                else
                {
                    // The message joins the HTTP status description, the transport error when
                    // RestSharp reports one, and the raw response body, so both network failures
                    // and server-side error texts reach the user.
                    error = "Greška prilikom osvežavanja statusa: " + response.StatusDescription + "\n" +
                    ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? response.ErrorMessage + "\n" : "") + response.Content;
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziGresku(error);

                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a null podaci, land here and follow the same error and
                // dialog rules as HTTP failures.
                error = "Greška prilikom osvežavanja statusa:\n" + e.Message;
                if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                    PorukaDlg.PrikaziGresku(error);
            }
        }

        public void OsveziStatusFaktureEFMKD(PodaciDokumentaEDI podaci)
        {
            string error = "";
            OsveziStatusFaktureEFMKD(podaci, ref error, TipDizanjaGreske.HubieDialog);
        }

        public void OsveziStatusFaktureEFMKD(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            OsveziStatusFaktureEFMKD(podaci, ref error, dizanjeGreske, null);
        }

        /// <summary>
        /// MKD variant of the refresh: it POSTs to RequestCurrentStatusEFMKD with the external id
        /// as euid, using the same guard, error text and dialog behaviour as OsveziStatusFaktureEF.
        /// No header_id or version is added to the URL.
        /// </summary>
        public void OsveziStatusFaktureEFMKD(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske, string verzija)
        {
            try
            {
                if (podaci.fk_Konekcija.ToString() == "" || podaci.IDext.ToString() == "")
                {
                    error = "Greška prilikom osvežavanja statusa! Nije prosleđen podatak: " + (podaci.fk_Konekcija.ToString() == "" ? "ID konekcije" : "Eksterni ID");
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziGresku(error);

                    return;
                }

                string putanja = "";

                // Here only the Import/Export segment depends on fk_st_667; zaEvidenciju is not
                // consulted.
                if (podaci.fk_st_667 == 6121)
                    putanja = "Import";
                else
                {
                    putanja = "Export";
                }

                // Example: an export with IDext 15, user 3 and connection 2 gives PutanjaAPI +
                // "/api/Export/RequestCurrentStatusEFMKD?user_id=3&euid=15&connection_id=2".
                RestClient klijent = new RestClient(PutanjaAPI + "/api/" + putanja + "/RequestCurrentStatusEFMKD?user_id=" + AktivanKorisnik.ID +
                    "&euid=" + podaci.IDext + "&connection_id=" + podaci.fk_Konekcija.ToString());
                klijent.Timeout = int.MaxValue;
                RestRequest request = new RestRequest(Method.POST);
                IRestResponse response = klijent.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziInfoPoruku("Status fakture je osvežen.");
                }
                else
                {
                    error = "Greška prilikom osvežavanja statusa: " + response.StatusDescription + "\n" +
                    ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? response.ErrorMessage + "\n" : "") + response.Content;
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziGresku(error);

                    return;
                }
            }
            catch (Exception e)
            {
                error = "Greška prilikom osvežavanja statusa:\n" + e.Message;
                if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                    PorukaDlg.PrikaziGresku(error);
            }
        }

        /// <summary>
        /// Convenience entry that shows errors as dialogs and returns only the activity id.
        /// </summary>
        public long OsveziStatusFaktureEFZahtev(PodaciDokumentaEDI podaci)
        {
            string error = "";
            return OsveziStatusFaktureEFZahtev(podaci, ref error, TipDizanjaGreske.HubieDialog);
        }

        /// <summary>
        /// Requests a status check and returns the ActivityID assigned by the service, or 0 on any
        /// failure. Unlike the refresh methods it has no guard for an empty connection or external
        /// id, so those values go straight into the URL.
        /// </summary>
        public long OsveziStatusFaktureEFZahtev(PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            try
            {
                string putanja = "";

                // Same routing rules as the refresh call, but aimed at the Request endpoints. A
                // value of 6121 goes to Import purchase; otherwise zaEvidenciju "1" or "2" picks a
                // VAT record endpoint, and anything else picks sales.
                if (podaci.fk_st_667 == 6121)
                    putanja = "Import/RequestStatusPurchaseEF?invoiceID=";
                else
                {
                    if (podaci.zaEvidenciju == "1")
                        putanja = "Export/RequestStatusVatRecordEF?recordID=";
                    else if (podaci.zaEvidenciju == "2")
                        putanja = "Export/RequestStatusGroupVatRecordEF?recordID=";
                    else
                        putanja = "Export/RequestStatusSalesEF?invoiceID=";
                }

                RestClient klijent = new RestClient(PutanjaAPI + "/api/" + putanja + podaci.IDext + "&user_id=" + AktivanKorisnik.ID +
                    (podaci.fk_header.HasValue && podaci.fk_header.Value > 0 ? "&header_id=" + podaci.fk_header.Value : "") +
                    "&connection_id=" + podaci.fk_Konekcija.ToString());
                klijent.Timeout = int.MaxValue;
                RestRequest request = new RestRequest(Method.GET);
                IRestResponse response = klijent.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is a JSON string whose content is itself JSON, so it is decoded
                    // twice. Example: a quoted body wrapping {"ActivityID":42} first yields that
                    // inner text, which then parses to an object.
                    string JSON_response = JsonConvert.DeserializeObject<string>(response.Content);
                    JObject SaveResult = JsonConvert.DeserializeObject<JObject>(JSON_response);

                    // A missing ActivityID throws on ToString, and a non-numeric one throws in
                    // ToInt64. The catch below turns either into a 0 result.
                    return Convert.ToInt64(SaveResult["ActivityID"].ToString());
                }
                else
                {
                    error = "Greška prilikom osvežavanja statusa: " + response.StatusDescription + "\n" +
                    ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? response.ErrorMessage + "\n" : "") + response.Content;
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziGresku(error);

                    // 0 is the failure value for every Zahtev method, so callers must not treat 0
                    // as a valid activity.
                    return 0;
                }
            }
            catch (Exception e)
            {
                error = "Greška prilikom osvežavanja statusa:\n" + e.Message;
                if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                    PorukaDlg.PrikaziGresku(error);

                return 0;
            }
        }

        /// <summary>
        /// Convenience entry that shows errors as dialogs. filteri may be null.
        /// </summary>
        public long OsveziStatusFaktureEFZahtevMKD(GetFakture_Filteri filteri, PodaciDokumentaEDI podaci)
        {
            string error = "";
            return OsveziStatusFaktureEFZahtevMKD(filteri, podaci, ref error, TipDizanjaGreske.HubieDialog);
        }

        /// <summary>
        /// Requests a purchase status sweep for a whole connection over an optional date range,
        /// returning the ActivityID or 0. Only fk_Konekcija is used from podaci, so a null podaci
        /// fails and returns 0.
        /// </summary>
        public long OsveziStatusFaktureEFZahtevMKD(GetFakture_Filteri filteri, PodaciDokumentaEDI podaci, ref string error, TipDizanjaGreske dizanjeGreske)
        {
            try
            {
                // A date is added only when filteri is non-null and the matching bound has a
                // value. Dates are formatted as four-digit year, month and day joined by hyphens.
                // Each bound can appear without the other, and with filteri null neither &dateFrom
                // nor &dateTo is sent.
                RestClient klijent = new RestClient(PutanjaAPI + "/api/Import/RequestStatusPurchaseEFMKD?user_id=" + AktivanKorisnik.ID +
                    (filteri != null ? (filteri.datum_od.HasValue ? "&dateFrom=" + filteri.datum_od.Value.ToString("yyyy-MM-dd") : "") +
                    (filteri.datum_do.HasValue ? "&dateTo=" + filteri.datum_do.Value.ToString("yyyy-MM-dd") : "") : "") +
                    "&connection_id=" + podaci.fk_Konekcija.ToString());
                klijent.Timeout = int.MaxValue;
                RestRequest request = new RestRequest(Method.POST);
                IRestResponse response = klijent.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Same double decoding as in OsveziStatusFaktureEFZahtev: the body is a JSON
                    // string carrying a JSON object with ActivityID.
                    string JSON_response = JsonConvert.DeserializeObject<string>(response.Content);
                    JObject SaveResult = JsonConvert.DeserializeObject<JObject>(JSON_response);

                    return Convert.ToInt64(SaveResult["ActivityID"].ToString());
                }
                else
                {
                    error = "Greška prilikom osvežavanja statusa: " + response.StatusDescription + "\n" +
                    ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? response.ErrorMessage + "\n" : "") + response.Content;
                    if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                        PorukaDlg.PrikaziGresku(error);

                    return 0;
                }
            }
            catch (Exception e)
            {
                error = "Greška prilikom osvežavanja statusa:\n" + e.Message;
                if (dizanjeGreske == TipDizanjaGreske.HubieDialog)
                    PorukaDlg.PrikaziGresku(error);

                return 0;
            }
        }

        /// <summary>
        /// Registers the connection for notifications with a POST. Failures always produce an error
        /// dialog; PorukaUspesnoZavrseno only controls whether success is announced.
        /// </summary>
        public void SubscribeEF(int fk_Konekcija, bool PorukaUspesnoZavrseno)
        {
            try
            {
                RestClient klijent = new RestClient(PutanjaAPI + "/api/Global/SubscribeForNotifications?user_id=" + AktivanKorisnik.ID + "&connection_id=" + fk_Konekcija.ToString());
                klijent.Timeout = int.MaxValue;
                RestRequest request = new RestRequest(Method.POST);
                IRestResponse response = klijent.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (PorukaUspesnoZavrseno)
                        PorukaDlg.PrikaziInfoPoruku("Pretplata za notifikacije uspešno izvršena");
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom pretplate za notifikacije: " + response.StatusDescription + "\n" +
                    ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? response.ErrorMessage + "\n" : "") + response.Content);

                    return;
                }
            }
            catch (Exception e)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom pretplate za notifikacije:\n" + e.Message);
            }
        }

        /// <summary>
        /// Same subscription request as SubscribeEF, but it returns the ActivityID from the
        /// double-encoded JSON reply. On failure it shows an error dialog and returns 0; there is
        /// no silent mode.
        /// </summary>
        public long SubscribeEFZahtev(int fk_Konekcija)
        {
            try
            {
                RestClient klijent = new RestClient(PutanjaAPI + "/api/Global/SubscribeForNotifications?user_id=" + AktivanKorisnik.ID + "&connection_id=" + fk_Konekcija.ToString());
                klijent.Timeout = int.MaxValue;
                RestRequest request = new RestRequest(Method.POST);
                IRestResponse response = klijent.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The reply is decoded twice, first from a JSON string to text, then from that
                    // text to an object, as in the Zahtev status requests.
                    string JSON_response = JsonConvert.DeserializeObject<string>(response.Content);
                    JObject SaveResult = JsonConvert.DeserializeObject<JObject>(JSON_response);

                    return Convert.ToInt64(SaveResult["ActivityID"].ToString());
                }
                else
                {
                    PorukaDlg.PrikaziGresku("Greška prilikom slanja zahteva za pretplatu na notifikacije: " + response.StatusDescription + "\n" +
                    ((response.ErrorMessage != null && response.ErrorMessage.Length > 0) ? response.ErrorMessage + "\n" : "") + response.Content);

                    return 0;
                }
            }
            catch (Exception e)
            {
                PorukaDlg.PrikaziGresku("Greška prilikom slanja zahteva za pretplatu na notifikacije:\n" + e.Message);
                return 0;
            }
        }
    }
}
