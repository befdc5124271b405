/*
 * Builds the input data for EDI sending and printing in two ways: stored procedures fill DataSets,
 * and the EDI web API is called for daily sales refreshes. Each Formiraj* method fills a DataSet
 * from one procedure and usually renames the result tables in the order the procedure returns
 * them. It writes a JSON copy into the ref Jparam and reports failure through the ref greska
 * string and a null result. The document builders read through HOToolboxHelper.API when forsirajHO
 * is true, or otherwise through a direct SqlCommand built from the Europos.Init session globals
 * and the configured connection string. The public refresh and sync methods send a RestSharp
 * request to PutanjaAPI and show errors in a dialog instead of throwing. They return nothing, an
 * activity id, or a two-table DataSet describing unsynchronized days.
 */
using System;
using System.Collections.Generic;
using System.Data;
using StampeDokumenata;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Formatting = Newtonsoft.Json.Formatting;
using HtmlAgilityPack;
using RestSharp.Deserializers;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Ionic.Zlib;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        #region tehnički servisi

        /// <summary>
        /// Runs sp_Vrati_eDokumentPodaciObavestenjaEDI for one e-document and returns its five
        /// result sets under fixed names, with the whole DataSet serialized into Jparam. greska is
        /// cleared first, so an empty greska after the call means success. Any exception, including
        /// a procedure that returns fewer than five result sets, sets greska to the exception
        /// message and returns null, leaving Jparam as the caller passed it.
        /// </summary>
        private DataSet FormirajParametreEDokumentOstaloObavestenja(long fk_eDokument, ref string Jparam, ref string greska)
        {
            DataSet dat = new DataSet();
            greska = "";
            string DohvProc = "sp_Vrati_eDokumentPodaciObavestenjaEDI";
            try
            {
                System.Data.SqlClient.SqlCommand komanda = new System.Data.SqlClient.SqlCommand();
                komanda.CommandText = DohvProc;
                // Fill opens and closes this connection itself when it finds it closed, so the
                // command never opens it explicitly.
                komanda.Connection = new System.Data.SqlClient.SqlConnection(Europos.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                komanda.CommandType = CommandType.StoredProcedure;
                // Company, language and user come from the Europos.Init session globals, not from
                // a parameter object, so the result depends on the active company and logged-in
                // user.
                komanda.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = Europos.Init.AktivnoPreduzece.Sifra;
                komanda.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = Europos.Init.AktivanJezik.ID;
                komanda.Parameters.Add("@kor_id", SqlDbType.Int).Value = Europos.Init.AktivanKorisnik.ID;
                komanda.Parameters.Add("@fk_eDokument", SqlDbType.BigInt).Value = fk_eDokument;
                // The other online document builders also pass 2 here, while
                // FormirajParametreOffline passes 0 to the parameter of the same name.
                komanda.Parameters.Add("@DaliSamoSelect", SqlDbType.Int).Value = 2;
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(komanda);
                adapter.Fill(dat);
                // Names are assigned by position and must follow the procedure's result set order.
                // Json.NET writes a DataSet as an object keyed by table name, so these names
                // become the top-level keys of Jparam. Tables[4] throws when fewer than five sets
                // come back, which lands in the catch.
                dat.Tables[0].TableName = "Zaglavlje";
                dat.Tables[1].TableName = "PodaciDokumenta";
                dat.Tables[2].TableName = "Posiljalac";
                dat.Tables[3].TableName = "Primalac";
                dat.Tables[4].TableName = "VezanaDokumenta";
                Jparam = JsonConvert.SerializeObject(dat, Formatting.Indented);
            }
            catch (Exception ex)
            {
                greska = ex.Message;
                return null;
            }
            return dat;
        }

        /// <summary>
        /// Same pattern for an evidencija record: verzija "2" picks sp_VratiEvidencijaV2PodaciEDI,
        /// and any other value, including null, picks sp_VratiEvidencijaPodaciEDI. Tables keep
        /// their default adapter names here. Jparam is produced by SpakujPodatkeZaSlanjeZE with the
        /// same verzija, so any exception it throws is also reported through greska with a null
        /// result.
        /// </summary>
        private DataSet FormirajParametreZE_EF(long fk_evidencija, ref string Jparam, ref string greska, string verzija)
        {
            DataSet dat = new DataSet();
            greska = "";
            string DohvProc = (verzija == "2" ? "sp_VratiEvidencijaV2PodaciEDI": "sp_VratiEvidencijaPodaciEDI");
            try
            {
                System.Data.SqlClient.SqlCommand komanda = new System.Data.SqlClient.SqlCommand();
                komanda.CommandText = DohvProc;
                komanda.Connection = new System.Data.SqlClient.SqlConnection(Europos.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                komanda.CommandType = CommandType.StoredProcedure;
                komanda.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = Europos.Init.AktivnoPreduzece.Sifra;
                komanda.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = Europos.Init.AktivanJezik.ID;
                komanda.Parameters.Add("@kor_id", SqlDbType.Int).Value = Europos.Init.AktivanKorisnik.ID;
                // Unlike the document builders, no @DaliSamoSelect is sent to either procedure.
                komanda.Parameters.Add("@fk_evidencija", SqlDbType.BigInt).Value = fk_evidencija;
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(komanda);
                adapter.Fill(dat);
                Jparam = SpakujPodatkeZaSlanjeZE(dat, verzija);
            }
            catch (Exception ex)
            {
                greska = ex.Message;
                return null;
            }
            return dat;
        }
        /// <summary>
        /// Fills the EPP data for one evidencija and names its first three tables Zaglavlje,
        /// OsnovniPodaci and Stavke; this procedure receives no user id, only company and language.
        /// </summary>
        private DataSet FormirajParametreEPP_EF(long fk_evidencija, ref string Jparam, ref string greska)
        {
            DataSet dat = new DataSet();
            greska = "";
            string DohvProc = "sp_VratiEPPPodaciEDI";
            try
            {
                System.Data.SqlClient.SqlCommand komanda = new System.Data.SqlClient.SqlCommand();
                komanda.CommandText = DohvProc;
                komanda.Connection = new System.Data.SqlClient.SqlConnection(Europos.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                komanda.CommandType = CommandType.StoredProcedure;
                komanda.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = Europos.Init.AktivnoPreduzece.Sifra;
                komanda.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = Europos.Init.AktivanJezik.ID;
                komanda.Parameters.Add("@fk_evidencija", SqlDbType.BigInt).Value = fk_evidencija;
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(komanda);
                adapter.Fill(dat);
                dat.Tables[0].TableName = "Zaglavlje";
                dat.Tables[1].TableName = "OsnovniPodaci";
                dat.Tables[2].TableName = "Stavke";
            }
            catch (Exception ex)
            {
                greska = ex.Message;
                return null;
            }
            // Serialization runs after the try block, so an exception here does not go to greska
            // but propagates to the caller. Jparam is set only when the fill and renaming
            // succeeded.
            Jparam = JsonConvert.SerializeObject(dat, Formatting.Indented);
            return dat;
        }

        /// <summary>
        /// Convenience overload that always reads through the direct SqlCommand path, with
        /// forsirajHO false.
        /// </summary>
        private DataSet FormirajParametre(ParametriZaStampu paramss, int? fk_st666, int? fk_st706, ref string Jparam, ref string greska)
        {
            return FormirajParametre( paramss,  fk_st666,  fk_st706, ref  Jparam, ref  greska, false);
        }

        /// <summary>
        /// Fills the full document data for sending from sp_VratiDokumentPodaciEDI, through
        /// HOToolboxHelper.API when forsirajHO is true or a direct SqlCommand otherwise; both paths
        /// send the same parameters taken from paramss. fk_st706 must have a value, since .Value on
        /// an empty nullable throws InvalidOperationException, while a null fk_st666 is sent as
        /// DBNull. After filling, tables 0 to 11 are required and 12 to 14 are optional, then the
        /// DataSet is serialized into Jparam.
        /// </summary>
        private DataSet FormirajParametre(ParametriZaStampu paramss, int? fk_st666, int? fk_st706, ref string Jparam, ref string greska, bool forsirajHO)
        {
            DataSet dat = new DataSet();
            greska = "";
            if (forsirajHO)
            {
                // Name/value pairs for the helper, without SQL types. The array is built outside
                // any try block, so on this path the fk_st706 precondition surfaces as an
                // exception leaving the method rather than through greska.
                object[,] param = 
                {
                    {"@Sifra_Preduzeca", paramss.SifraPreduzeca},
                    {"@Jezik_Id",  paramss.JezikID},
                    {"@fk_dokument", paramss.Fk_Dokument},
                    {"@fk_EDI_format_706", fk_st706.Value},
                    {"@nazivReporta", Convert.DBNull},
                    {"@fk_st_666_EDISistemRazmene", fk_st666.HasValue?fk_st666.Value:Convert.DBNull},
                    {"@DaliSamoSelect", 2} };

                // With TipDizanjaGreske.Silent the helper's failure is read from greska, and a
                // non-empty greska right after the call returns null.
                dat = HOToolboxHelper.API.G_ExecDataAdapterProcedure("sp_VratiDokumentPodaciEDI", param, TipDizanjaGreske.Silent, ref greska);
                if (!string.IsNullOrEmpty(greska))
                {
                    return null;
                }
            }
            else
            {
                string DohvProc = "sp_VratiDokumentPodaciEDI";
                try
                {
                    System.Data.SqlClient.SqlCommand komanda = new System.Data.SqlClient.SqlCommand();
                    komanda.CommandText = DohvProc;
                    komanda.Connection = new System.Data.SqlClient.SqlConnection(Europos.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                    komanda.CommandType = CommandType.StoredProcedure;
                    komanda.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = paramss.SifraPreduzeca;
                    komanda.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = paramss.JezikID;
                    komanda.Parameters.Add("@fk_dokument", SqlDbType.BigInt).Value = paramss.Fk_Dokument;
                    komanda.Parameters.Add("@fk_EDI_format_706", SqlDbType.Int).Value = fk_st706.Value;
                    komanda.Parameters.Add("@nazivReporta", SqlDbType.NVarChar).Value = DBNull.Value;
                    // Convert.DBNull and DBNull.Value are the same value, so an absent exchange
                    // system is passed as SQL NULL.
                    komanda.Parameters.Add("@fk_st_666_EDISistemRazmene", SqlDbType.Int).Value = fk_st666.HasValue ? fk_st666.Value : Convert.DBNull;
                    komanda.Parameters.Add("@DaliSamoSelect", SqlDbType.Int).Value = 2;
                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(komanda);
                    adapter.Fill(dat);
                }
                catch (Exception ex)
                {
                    greska = ex.Message;
                    return null;
                }
            }
            // These twelve result sets are required. If the procedure returns fewer, the indexing
            // throws, greska gets the message, and null is returned before Jparam is touched.
            try 
            {
                dat.Tables[0].TableName = "Zaglavlje";
                dat.Tables[1].TableName = "PodaciDokumenta";
                dat.Tables[2].TableName = "Posiljalac";
                dat.Tables[3].TableName = "Primalac";
                dat.Tables[4].TableName = "MestoIsporuke";
                dat.Tables[5].TableName = "NaciniPlacanja";
                dat.Tables[6].TableName = "RekapitulacijaPoreza";
                dat.Tables[7].TableName = "Stavke";
                dat.Tables[8].TableName = "StavkeRabatiTroskovi";
                dat.Tables[9].TableName = "KonacniRacunEkstenzija";
                dat.Tables[10].TableName = "VezanaDokumenta";
                dat.Tables[11].TableName = "Attachmenti";
            }
            catch (Exception ex)
            {
                greska = ex.Message;
                return null;
            }
            // Tables 12 to 14 are optional, and the empty catch swallows a missing one. For
            // example, with 13 result sets table 12 becomes PodaciOtpreme and Tables[13] throws.
            // The DataSet is still returned and serialized, without FazeOtpreme or
            // StetneMaterijeEkstenzija.
            try
            {
                dat.Tables[12].TableName = "PodaciOtpreme";
                dat.Tables[13].TableName = "FazeOtpreme";
                dat.Tables[14].TableName = "StetneMaterijeEkstenzija";
            }
            catch { }
            // Serialized outside any try block, so an exception from Json.NET reaches the caller
            // instead of greska.
            Jparam = JsonConvert.SerializeObject(dat, Formatting.Indented);
            return dat;

        }

        /// <summary>
        /// Overload that reads through the direct SqlCommand path and sends no organizational unit,
        /// with fk_oj null.
        /// </summary>
        private DataSet FormirajParametre_AppResponse(ParametriZaStampu paramss, PodaciDokumentaEDI podaci, Application_Response_Data app_data, ref string Jparam, ref string greska)
        {
            return FormirajParametre_AppResponse(paramss, podaci, app_data, ref Jparam, ref greska,false,null);
        }

        /// <summary>
        /// Fills the data for an application response from
        /// sp_Vrati_SEOP_ApplicationResponsePodaciEDI. It combines the print parameters, the
        /// document identifiers in podaci, and the response type, comment and file in app_data.
        /// Nullable identifiers become SQL NULL when absent, except fk_st_667, which falls back to
        /// 6120. An empty or null comment or base64 file is also sent as NULL. The result must hold
        /// at least eight tables, which are renamed before serialization into Jparam.
        /// </summary>
        private DataSet FormirajParametre_AppResponse(ParametriZaStampu paramss, PodaciDokumentaEDI podaci, Application_Response_Data app_data, ref string Jparam, ref string greska, bool forsirajHO, int? fk_oj)
        {
            DataSet dat = new DataSet();
            greska = "";
            if (forsirajHO)
            {
                // @fk_OJ is always in this array, as DBNull when fk_oj is null, whereas the direct
                // path omits the parameter entirely.
                object[,] param = 
                {
                    {"@Sifra_Preduzeca", paramss.SifraPreduzeca},
                    {"@Jezik_Id",  paramss.JezikID},
                    {"@Kor_id",  paramss.Kor_id},
                    {"@fk_Header",  podaci.fk_header.HasValue?podaci.fk_header.Value:Convert.DBNull},
                    {"@fk_st_667",  podaci.fk_st_667.HasValue?podaci.fk_st_667.Value:6120},
                    {"@fk_dokument", paramss.Fk_Dokument},
                    {"@guid", podaci.pk_guid.HasValue?podaci.pk_guid.Value:Convert.DBNull},
                    {"@fk_st_666_EDISistemRazmene",podaci.fk_st_666.HasValue?podaci.fk_st_666.Value:Convert.DBNull},
                    {"@app_resp_type", (int)app_data.type},
                    {"@comment",string.IsNullOrEmpty(app_data.comment)?Convert.DBNull:app_data.comment},
                    {"@Fajl",string.IsNullOrEmpty(app_data.base64file)?Convert.DBNull:app_data.base64file},
                    {"@DaliSamoSelect", 2} ,
                    {"@fk_OJ", fk_oj.HasValue?fk_oj.Value:Convert.DBNull}};
                dat = HOToolboxHelper.API.G_ExecDataAdapterProcedure("sp_Vrati_SEOP_ApplicationResponsePodaciEDI", param, TipDizanjaGreske.Silent, ref greska);
                if (!string.IsNullOrEmpty(greska))
                {
                    return null;
                }
            }
            else
            {
                string DohvProc = "sp_Vrati_SEOP_ApplicationResponsePodaciEDI";
                try
                {
                    System.Data.SqlClient.SqlCommand komanda = new System.Data.SqlClient.SqlCommand();
                    komanda.CommandText = DohvProc;
                    komanda.Connection = new System.Data.SqlClient.SqlConnection(Europos.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                    komanda.CommandType = CommandType.StoredProcedure;
                    komanda.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = paramss.SifraPreduzeca;
                    komanda.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = paramss.JezikID;
                    komanda.Parameters.Add("@Kor_id", SqlDbType.Int).Value = paramss.Kor_id;
                    komanda.Parameters.Add("@fk_Header", SqlDbType.BigInt).Value = podaci.fk_header.HasValue ? podaci.fk_header.Value : Convert.DBNull;
                    komanda.Parameters.Add("@fk_st_667", SqlDbType.Int).Value = podaci.fk_st_667.HasValue ? podaci.fk_st_667.Value : 6120;
                    komanda.Parameters.Add("@fk_dokument", SqlDbType.BigInt).Value = paramss.Fk_Dokument;
                    komanda.Parameters.Add("@guid", SqlDbType.UniqueIdentifier).Value = podaci.pk_guid.HasValue ? podaci.pk_guid.Value : Convert.DBNull;
                    komanda.Parameters.Add("@fk_st_666_EDISistemRazmene", SqlDbType.Int).Value = podaci.fk_st_666.HasValue ? podaci.fk_st_666.Value : Convert.DBNull;
                    // The response type enum is sent as its underlying integer value.
                    komanda.Parameters.Add("@app_resp_type", SqlDbType.Int).Value = (int)app_data.type;
                    komanda.Parameters.Add("@comment", SqlDbType.NVarChar).Value = string.IsNullOrEmpty(app_data.comment) ? Convert.DBNull : app_data.comment;
                    komanda.Parameters.Add("@Fajl", SqlDbType.NVarChar).Value = string.IsNullOrEmpty(app_data.base64file) ? Convert.DBNull : app_data.base64file;
                    komanda.Parameters.Add("@DaliSamoSelect", SqlDbType.Int).Value = 2;
                    // When fk_oj is null the parameter is not added at all, so the procedure's own
                    // declared default for @fk_OJ applies. SQL Server rejects the call if that
                    // parameter has no default.
                    if (fk_oj.HasValue)
                        komanda.Parameters.Add("@fk_OJ", SqlDbType.Int).Value = fk_oj.Value;
                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(komanda);
                    adapter.Fill(dat);
                }
                catch (Exception ex)
                {
                    greska = ex.Message;
                    return null;
                }
            }
            // Eight result sets are required here; fewer makes the indexing throw and the method
            // return null with greska set. The order differs from FormirajParametre: PodaciOtpreme
            // and FazeOtpreme come before VezanaDokumenta and Attachmenti.
            try
            {
                dat.Tables[0].TableName = "Zaglavlje";
                dat.Tables[1].TableName = "PodaciDokumenta";
                dat.Tables[2].TableName = "Posiljalac";
                dat.Tables[3].TableName = "Primalac";
                dat.Tables[4].TableName = "PodaciOtpreme";
                dat.Tables[5].TableName = "FazeOtpreme";
                dat.Tables[6].TableName = "VezanaDokumenta";
                dat.Tables[7].TableName = "Attachmenti";
            }
            catch (Exception ex)
            {
                greska = ex.Message;
                return null;
            }

            Jparam = JsonConvert.SerializeObject(dat, Formatting.Indented);
            return dat;

        }


        /// <summary>
        /// Offline overload defaulting to the direct SqlCommand path.
        /// </summary>
        private DataSet FormirajParametreOffline(ParametriZaStampu paramss, int? fk_st666, int? fk_st706, ref string Jparam, ref string greska)
        {
            return FormirajParametreOffline( paramss,  fk_st666,  fk_st706, ref Jparam, ref greska,false);
        }

        private DataSet FormirajParametreOffline(ParametriZaStampu paramss, int? fk_st666, int? fk_st706, ref string Jparam, ref string greska, bool forsirajHO)
        {
            DataSet dat = new DataSet();
            greska = "";
            if (forsirajHO)
            {
                object[,] param = 
                {
                    {"@Sifra_Preduzeca", paramss.SifraPreduzeca},
                    {"@Jezik_Id",  paramss.JezikID},
                    {"@fk_dokument", paramss.Fk_Dokument},
                    {"@fk_EDI_format_706", fk_st706.Value},
                    {"@nazivReporta", Convert.DBNull},
                    {"@fk_st_666_EDISistemRazmene", fk_st666.HasValue?fk_st666.Value:Convert.DBNull},
                    {"@DaliSamoSelect", 0} };

                dat = HOToolboxHelper.API.G_ExecDataAdapterProcedure("sp_VratiDokumentPodaciEDI",param, TipDizanjaGreske.Silent, ref greska);
                if (!string.IsNullOrEmpty(greska))
                {
                    return null;
                }
            }
            else
            {
                string DohvProc = "sp_VratiDokumentPodaciEDI";
                try
                {
                    System.Data.SqlClient.SqlCommand komanda = new System.Data.SqlClient.SqlCommand();
                    komanda.CommandText = DohvProc;
                    komanda.Connection = new System.Data.SqlClient.SqlConnection(Europos.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                    komanda.CommandType = CommandType.StoredProcedure;
                    komanda.Parameters.Add("@Sifra_Preduzeca", SqlDbType.Int).Value = paramss.SifraPreduzeca;
                    komanda.Parameters.Add("@Jezik_Id", SqlDbType.Int).Value = paramss.JezikID;
                    komanda.Parameters.Add("@fk_dokument", SqlDbType.BigInt).Value = paramss.Fk_Dokument;
                    komanda.Parameters.Add("@fk_EDI_format_706", SqlDbType.Int).Value = fk_st706.Value;
                    komanda.Parameters.Add("@nazivReporta", SqlDbType.NVarChar).Value = DBNull.Value;
                    komanda.Parameters.Add("@fk_st_666_EDISistemRazmene", SqlDbType.Int).Value = fk_st666.HasValue ? fk_st666.Value : Convert.DBNull;
                    komanda.Parameters.Add("@DaliSamoSelect", SqlDbType.Int).Value = 0;
                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(komanda);
                    adapter.Fill(dat);
                }
                catch (Exception ex)
                {
                    greska = ex.Message;
                    return null;
                }
            }
            Jparam = JsonConvert.SerializeObject(dat, Formatting.Indented);
            return dat;

        }

        /// <summary>
        /// Asks the API to refresh daily sales for one day and connection with a GET to
        /// /api/Export/GetDailySales. Only HTTP 200 counts as success, and the info dialog then
        /// appears only when PorukaUspesnoZavrseno is true. Every other outcome shows an error
        /// dialog, and the caller gets no result to check.
        /// </summary>
        public void DnevnoOsvezavanjeIzlazEF(DateTime dan, int fk_Konekcija, bool PorukaUspesnoZavrseno)
        {
            try
            {
                // The day is sent as yyyy-MM-dd regardless of the current culture, while the
                // dialogs use the culture's short date format.
                var client = new RestClient(PutanjaAPI + "/api/Export/GetDailySales"
                                            + "?user_id=" + Europos.Init.AktivanKorisnik.ID
                                            + "&day=" + dan.ToString("yyyy-MM-dd")
                                            + "&connection_id=" + fk_Konekcija);
                // Timeout is in milliseconds. int.MaxValue is 2,147,483,647 ms, about 24.8 days,
                // so the synchronous Execute in practice blocks the calling thread until the
                // server answers.
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if(PorukaUspesnoZavrseno) Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Završeno osvežavanje za dan " + dan.ToShortDateString());
                }
                else
                {
                    // RestSharp's Execute reports transport failures through the response, with
                    // status 0 and an ErrorMessage, rather than by throwing, so they land here
                    // too. The text joins the status description, the ErrorMessage line only when
                    // it is non-empty, and the raw body.
                    Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                        + (response.ErrorMessage == null || response.ErrorMessage.Length == 0 ? "" : (response.ErrorMessage + "\n"))
                        + response.Content);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Covers exceptions thrown while building or running the request, shown with just
                // the exception message.
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ":\n"
                    + ex.Message);
            }
        }
        /// <summary>
        /// Daily refresh variant with the same query parameters and dialogs, which POSTs an empty
        /// request to /api/Import/GetDailySalesMKD instead of GETting the Export endpoint.
        /// </summary>
        public void DnevnoOsvezavanjeIzlazEFMKD(DateTime dan, int fk_Konekcija, bool PorukaUspesnoZavrseno)
        {
            try
            {
                var client = new RestClient(PutanjaAPI + "/api/Import/GetDailySalesMKD"
                                            + "?user_id=" + Europos.Init.AktivanKorisnik.ID
                                            + "&day=" + dan.ToString("yyyy-MM-dd")
                                            + "&connection_id=" + fk_Konekcija);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (PorukaUspesnoZavrseno) Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Završeno osvežavanje za dan " + dan.ToShortDateString());
                }
                else
                {
                    Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                        + (response.ErrorMessage == null || response.ErrorMessage.Length == 0 ? "" : (response.ErrorMessage + "\n"))
                        + response.Content);
                    return;
                }
            }
            catch (Exception ex)
            {
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ":\n"
                    + ex.Message);
            }
        }

        /// <summary>
        /// Starts a daily sales refresh as a request and returns the ActivityID the API assigns to
        /// it. Zero is the failure value: a non-200 status, an unparsable body or a missing
        /// ActivityID all show an error dialog and return 0. Callers must treat 0 as no activity
        /// started.
        /// </summary>
        public long DnevnoOsvezavanjeIzlazEFZahtev(DateTime dan, int fk_Konekcija)
        {
            try
            {
                var client = new RestClient(PutanjaAPI + "/api/Export/RequestGetDailySales"
                                        + "?user_id=" + Europos.Init.AktivanKorisnik.ID
                                        + "&day=" + dan.ToString("yyyy-MM-dd")
                                        + "&connection_id=" + fk_Konekcija);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The body is a JSON string whose content is itself JSON, so it is decoded
                    // twice. For example, a body holding the quoted string "{\"ActivityID\":17}"
                    // first becomes the text {"ActivityID":17}, and the second pass reads 17 from
                    // it.
                    string responseContent = JsonConvert.DeserializeObject<string>(response.Content);
                    var jsonObj = JsonConvert.DeserializeObject<JObject>(responseContent);
                    // jsonObj["ActivityID"] is null when the key is absent, and the resulting
                    // NullReferenceException is caught below and turned into 0.
                    return System.Convert.ToInt64(jsonObj["ActivityID"].ToString());
                }
                else
                {
                    Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                        + (response.ErrorMessage == null || response.ErrorMessage.Length == 0 ? "" : (response.ErrorMessage + "\n"))
                        + response.Content);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom osvežavanja na dan " + dan.ToShortDateString() + ":\n"
                    + ex.Message);
                return 0;
            }

        }

        /// <summary>
        /// Asks the API which days up to dan are synchronized and turns that list into a two-table
        /// DataSet. PoslednjaSinhronizacija holds a single row with the last synced day and a
        /// warning text. Nesinhronizovano holds one pre-checked row per unsynced day. Errors are
        /// shown in a dialog and return null.
        /// </summary>
        public DataSet NesinhronizovanIzlazDaniEF(DateTime dan, int fk_Konekcija)
        {
            try
            {
                List<DayForSync> lista = new List<DayForSync>();
                DataSet DS = new DataSet();
                var client = new RestClient(PutanjaAPI + "/api/Export/SynchronizeSalesGetDays"
                                            + "?user_id=" + Europos.Init.AktivanKorisnik.ID
                                            + "&until_day=" + dan.ToString("yyyy-MM-dd")
                                            + "&connection_id=" + fk_Konekcija);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // If the body is the JSON literal null, lista becomes null and the Where below
                    // throws ArgumentNullException, which the outer catch reports before returning
                    // null.
                    lista = JsonConvert.DeserializeObject<List<DayForSync>>(response.Content);
                    DataTable dtPoslednjaSinhronizacija = new DataTable();
                    dtPoslednjaSinhronizacija.TableName = "PoslednjaSinhronizacija";
                    dtPoslednjaSinhronizacija.Columns.Add("DatumPoslednjeSinh", typeof(DateTime));
                    dtPoslednjaSinhronizacija.Columns.Add("PorukaNesinhronizovano", typeof(string));
                    DataTable dtNesinhronizovano = new DataTable();
                    dtNesinhronizovano.TableName = "Nesinhronizovano";
                    dtNesinhronizovano.Columns.Add("oznaci", typeof(bool));
                    dtNesinhronizovano.Columns.Add("dan", typeof(DateTime));
                    dtNesinhronizovano.Columns.Add("saGreskom", typeof(bool));
                    // The latest day with synced_OUT above zero. When no day qualifies,
                    // FirstOrDefault yields default(DateTime), which is DateTime.MinValue, and
                    // that value is stored as the last sync date.
                    DateTime datPoslSinh = lista.Where(d=>d.synced_OUT > 0).OrderByDescending(d => d.day).Select(d => d.day).FirstOrDefault();
                    // synced_OUT of zero or below counts as unsynced, and below zero also marks
                    // the row saGreskom. Rows keep the order the API returned.
                    var nesinh = lista.Where(d => d.synced_OUT <= 0);
                    bool imaRazlike = false;
                    string poruka = "";
                    foreach (DayForSync dfs in nesinh)
                    {
                        var row = dtNesinhronizovano.NewRow();
                        row["oznaci"] = true;
                        row["dan"] = dfs.day;
                        row["saGreskom"] = dfs.synced_OUT < 0 ? true : false;
                        dtNesinhronizovano.Rows.Add(row);
                        // A gap exists when an unsynced day lies before the last synced one.
                        // Example: days D1 < D2 < D3 with synced_OUT 1, -1 and 1 give a last sync
                        // of D3 and one row for D2 with saGreskom true. Since D2 < D3, the warning
                        // text is set. When nothing was synced, no day is earlier than
                        // DateTime.MinValue, so no warning appears.
                        if (dfs.day < datPoslSinh)
                            imaRazlike = true;
                    }
                    if (imaRazlike)
                        poruka = "Postoje nesinhronizovani dani pre poslednje sinhronizacije. Proverite tabelu ispod...";
                    var rowPoslednjaSinh = dtPoslednjaSinhronizacija.NewRow();
                    rowPoslednjaSinh["DatumPoslednjeSinh"] = datPoslSinh;
                    rowPoslednjaSinh["PorukaNesinhronizovano"] = poruka;
                    dtPoslednjaSinhronizacija.Rows.Add(rowPoslednjaSinh);
                    DS.Tables.Add(dtPoslednjaSinhronizacija);
                    DS.Tables.Add(dtNesinhronizovano);
                    return DS;
                }
                else
                {
                    Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom dohvatanja dana za sinhronizaciju do dana " + 
                        dan.ToShortDateString() + ": " + response.StatusDescription + "\n"
                        + (response.ErrorMessage == null || response.ErrorMessage.Length == 0 ? "" : (response.ErrorMessage + "\n"))
                        + response.Content);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom dohvatanja dana za sinhronizaciju do dana " + dan.ToShortDateString() + ":\n"
                    + ex.Message);
                return null;
            }
            
        }

        /// <summary>
        /// Overload that passes false as the fourth argument of the four-argument UploadRequest and
        /// returns its string unchanged.
        /// </summary>
        public string UploadRequest(PodaciDokumentaEDI podaci, ParametriZaStampu param, TipDizanjaGreske dizanjeGreske)
        {
            return UploadRequest( podaci,  param,  dizanjeGreske, false);
        }
        #endregion


    }
}
