/*
 * HOToolboxHelper is a single shared client for a remote HTTP service whose base URL is read once
 * from static configuration item 8966; if that read fails, the URL stays empty and each
 * service-calling method stops early with a "not initialized" message. Most methods follow one
 * path: FormirajParam turns caller key/value arrays into ParametriSPDto objects, Newtonsoft.Json
 * serializes them, and RestSharp sends them with an effectively unlimited timeout. The JSON reply
 * is then rebuilt into a DataSet by jsonToDataSet and ConvertJsonTableToDataTable, or into a typed
 * result DTO. Failures come back as a returned or ref error string, and the TipDizanjaGreske
 * argument decides whether they are also shown with PorukaDlg or raised as exceptions.
 * GetEventName, GetAutentificationFromDB and GetIdKonekcijeFromSifra go straight to SQL Server
 * through the application's connection string. ExportCenovnika_UploadDirectToAzure writes a block
 * blob with a raw HTTP PUT to a container SAS URL read from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;
using RestSharp;
using Albeno.Dokumenti.ReferentneTabele.domen;
using Albeno.Systems;
using PorukaDlg = Albeno.Windows.Controls.HubieDialogs.PorukaDlg;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Sealed, with a private constructor, so instances only come from GetInstance. Callers reach
    /// the shared object through the API property, and the public methods read the base URL from
    /// that same cached object.
    /// </summary>
    public sealed class HOToolboxHelper
    {
        /// <summary>
        /// Stays null until the first GetInstance call. The configuration lookup in the constructor
        /// therefore runs at first use, not at type load.
        /// </summary>
        private static HOToolboxHelper _instance = null;
        /// <summary>
        /// Shorthand for GetInstance(); the service methods read API.PutanjaAPI through it.
        /// </summary>
        public static HOToolboxHelper API
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// Base URL of the service with no trailing path; every endpoint is appended to it as
        /// "/api/...". An empty value means configuration could not be read, and it is the value
        /// each service method tests before building a request.
        /// </summary>
        private string PutanjaAPI = "";

        /// <summary>
        /// Nested DTO pairing a nullable header id with an error message, shaped for a JSON reply.
        /// </summary>
        public class ExportDataDto
        {
            public System.Nullable<long> header_id { get; set; }
            public string error { get; set; }
        }


        /// <summary>
        /// Private, so that GetInstance controls creation and the configuration read below happens
        /// once per cached instance.
        /// </summary>
        private HOToolboxHelper()
        {
            try
            {
                // Takes the Naziv of the first item returned for static configuration 8966 as the
                // base URL. An empty list makes [0] throw, and any exception is swallowed, leaving
                // PutanjaAPI empty. Because the instance is cached, that empty value then stays
                // for the rest of the process and every service method reports the missing URL.
                PutanjaAPI = EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(8966)[0].Naziv; //URL servisa za komunikaciju
            }
            catch { }
        }
        /// <summary>
        /// Vraća instancu singleton objekta HOToolboxHelper-a
        /// </summary>
        /// <returns></returns>
        public static HOToolboxHelper GetInstance()
        {
            // Lazy creation: the first caller builds the instance and every later caller gets the
            // same object back.
            if (_instance == null)
            {
                _instance = new HOToolboxHelper();
            }
            return _instance;
        }

        /// <summary>
        /// Konverzija JSON tabele u DataTable
        /// </summary>
        /// <param name="tableJson"></param>
        /// <returns></returns>
        private static DataTable ConvertJsonTableToDataTable(JToken tableJson)
        {
            // Expects a token shaped as {TableName, Columns:[{ColumnName, DataType}],
            // Rows:[{column: value, ...}]}. A missing Columns or Rows property casts to null and
            // makes the foreach below throw, which jsonToDataSet reports as ArgumentException.
            var columnsArr = (JArray)tableJson["Columns"];
            var rowsArr = (JArray)tableJson["Rows"];
            DataTable table = new DataTable();
            table.TableName = tableJson["TableName"].ToString();
            foreach (var col in columnsArr)
            {
                // Column types come from NadjiTip. A DataType text the switch does not know, for
                // example a full name such as "System.Int32", produces a string column instead of
                // an int one.
                table.Columns.Add(col["ColumnName"].ToString(), NadjiTip(col["DataType"].ToString()));
            }

            // Each row is read by column name, not by position, so property order inside a row
            // object does not matter. A row that lacks a column's property yields a null token,
            // the .Type access below throws, and the whole conversion fails.
            foreach (JObject row in rowsArr)
            {
                DataRow r = table.NewRow();
                foreach (DataColumn col in table.Columns)
                {
                    // JSON null becomes DBNull.Value, the DataTable representation of an empty
                    // cell.
                    if(row[col.ColumnName].Type == JTokenType.Null )
                        r[col.ColumnName] = DBNull.Value;
                    else 
                    {
                        // Binary cells travel as Base64 text and are decoded back to byte[] here;
                        // text that is not valid Base64 throws FormatException.
                        if (col.DataType == typeof(byte[]))
                        {
                            r[col.ColumnName] = Convert.FromBase64String(row[col.ColumnName].ToString());
                        }
                        else if (col.DataType == typeof(Guid) )
                        {
                            // Guid cells arrive as strings and are parsed here; a malformed value
                            // throws FormatException.
                            r[col.ColumnName] = new Guid(row[col.ColumnName].ToString());
                        }
                        else 
                        { 
                            // Any other type is stored as the raw JValue content, for example a
                            // JSON integer as Int64. The DataRow setter then converts it to the
                            // column's type and throws if it cannot.
                            r[col.ColumnName] = row[col.ColumnName].Value<object>();
                        }
                    }
                }
                table.Rows.Add(r);
            }
            return table;
        }

        /// <summary>
        /// Pomocna funckija za konverziju .NET tipa u DataTable [NET string tip -> .NET Type ]
        /// </summary>
        /// <param name="nazivTipa"></param>
        /// <returns></returns>
        private static Type NadjiTip(string nazivTipa)
        {
            // String is the fallback column type; the switch below only overrides it for the exact
            // names listed.
            Type tipKolone = typeof(String);
            // Uzmi cisti tip kolone
            switch (nazivTipa)
            {
                // Names are matched case-sensitively against short CLR type names. "Int32" gives
                // int, while "int" or "System.Int32" fall to the default and give string.
                case "Int32": tipKolone = typeof(int); break;
                case "Int64": tipKolone = typeof(long); break;
                case "Int16": tipKolone = typeof(Int16); break;
                case "DateTime": tipKolone = typeof(DateTime); break;
                case "TimeSpan": tipKolone = typeof(TimeSpan); break;
                case "Boolean": tipKolone = typeof(Boolean); break;
                case "Decimal": tipKolone = typeof(Decimal); break;
                case "Byte[]": tipKolone = typeof(byte[]); break;
                case "Byte": tipKolone = typeof(byte); break;
                case "XmlDocument": tipKolone = typeof(XmlDocument); break;
                // Guid and Byte[] are the two column types that ConvertJsonTableToDataTable parses
                // specially; all others rely on the generic branch there.
                case "Guid": tipKolone = typeof(Guid); break;
                default:
                    tipKolone = typeof(string); break;
            }
            return tipKolone;
        }

        /// <summary>
        /// Maps the runtime type of a parameter value to the name of a SqlDbType member, returned
        /// as text so it can travel in JSON. For example, 5 gives "Int", 5L gives "BigInt", a
        /// byte[] gives "Image", and DBNull or a double gives "NVarChar". Matching uses the exact
        /// type, so a subclass of DataTable or XmlDocument falls through to NVarChar. The argument
        /// must not be null, and FormirajParam ensures this by substituting DBNull first.
        /// </summary>
        private static string NadjiTipBaza(object o)
        {
            SqlDbType baza_tip_kolone = SqlDbType.NVarChar;
            // Uzmi cisti tip kolone
            if (o.GetType() == typeof(int))
            {
                baza_tip_kolone = SqlDbType.Int;
            }
            else if (o.GetType() == typeof(long))
            {
                baza_tip_kolone = SqlDbType.BigInt;
            }
            else if (o.GetType() == typeof(Int16))
            {
                baza_tip_kolone = SqlDbType.SmallInt;
            }
            else if (o.GetType() == typeof(byte))
            {
                baza_tip_kolone = SqlDbType.TinyInt;
            }
            else if (o.GetType() == typeof(DateTime))
            {
                baza_tip_kolone = SqlDbType.DateTime;
            }
            else if (o.GetType() == typeof(string))
            {
                baza_tip_kolone = SqlDbType.NVarChar;
            }
            else if (o.GetType() == typeof(Boolean))
            {
                baza_tip_kolone = SqlDbType.Bit;
            }
            else if (o.GetType() == typeof(decimal))
            {
                baza_tip_kolone = SqlDbType.Decimal;
            }
            else if (o.GetType() == typeof(DataTable))
            {
                // Structured is the SqlDbType used for table-valued parameters; NajiCustomTabelu
                // supplies the matching type name for the same value.
                baza_tip_kolone = SqlDbType.Structured;
            }
            else if (o.GetType() == typeof(Guid))
            {
                baza_tip_kolone = SqlDbType.UniqueIdentifier;
            }

            else if (o.GetType() == typeof(byte[]))
            {
                // byte[] is typed Image, so binary values are described to the service with that
                // legacy type name.
                baza_tip_kolone = SqlDbType.Image;
            }
            else if (o.GetType() == typeof(XmlDocument))
            {
                baza_tip_kolone = SqlDbType.Xml;
            }

            else if(o.GetType() == typeof(DataTable ))
            {
                baza_tip_kolone = SqlDbType.Structured ;
            }
            else
                baza_tip_kolone = SqlDbType.NVarChar;
            // Enum ToString yields the member name, for example "UniqueIdentifier", which is what
            // ParametriSPDto.SqlTip carries.
            return baza_tip_kolone.ToString();
        }

        /// <summary>
        /// Only DataTable values get a custom type name: the table's TableName with "dbo." in
        /// front, so a table named "tvp_Stavke" yields "dbo.tvp_Stavke". Any other value yields an
        /// empty string. The DataTable's TableName is therefore expected to name the table type in
        /// the dbo schema.
        /// </summary>
        private static string NajiCustomTabelu(object o)
        {
            if (o.GetType() == typeof(DataTable))
                return "dbo." + ((DataTable)o).TableName; 
            else 
                return "";

        }


        /// <summary>
        /// Builds one transport parameter. SqlTip and CustomTip describe the type, Naziv the name,
        /// and at most one Vrednost* property carries the value, chosen by exact-type tests in the
        /// same style as NadjiTipBaza. Supporting a new CLR type needs a branch both here and in
        /// NadjiTipBaza, or the value goes out as text typed NVarChar.
        /// </summary>
        public static ParametriSPDto FormirajParam(object param, string naziv)
        {
            ParametriSPDto sqlp = new ParametriSPDto();
            // A null value is replaced by DBNull so that the GetType calls below cannot throw.
            // Such a parameter is typed NVarChar and no Vrednost* property is filled, so all of
            // them stay null in the JSON.
            if (param == null) param = DBNull.Value;
            sqlp.SqlTip = NadjiTipBaza(param);
            sqlp.CustomTip = NajiCustomTabelu(param);
            sqlp.Naziv = naziv;
            // DBNull.Value is a single shared instance, so this reference comparison detects the
            // null case set above as well as a DBNull passed in by the caller.
            if (param != DBNull.Value)
            {
                if (param.GetType() == typeof(int))
                {
                    
                    sqlp.VrednostInt32 = param.AspToInt32();
                }
                else if (param.GetType() == typeof(long))
                {
                    sqlp.VrednostInt64 = param.AspToInt64();
                }
                else if (param.GetType() == typeof(Int16))
                {

                    sqlp.VrednostInt16 = param.AspToInt16();
                }
                else if (param.GetType() == typeof(DateTime))
                {
                    sqlp.VrednostDateTime = param.AspToDateTime();
                }
                else if (param.GetType() == typeof(bool))
                {
                    sqlp.VrednostBool = param.AspToBoolean();
                }
                else if (param.GetType() == typeof(decimal))
                {
                    sqlp.VrednostDecimal = param.AspToDecimal();
                }
                else if (param.GetType() == typeof(Guid))
                {
                    try
                    {
                        sqlp.VrednostGuid = (Guid)param;
                    }
                    catch { }

                }
                else if (param.GetType() == typeof(byte[]))
                {
                    try
                    {
                        sqlp.VrednostB64ByteArray = Convert.ToBase64String((byte[])param);
                    }
                    catch (Exception) { }
                }
                else if (param.GetType() == typeof(XmlDocument))
                {
                    try
                    {
                        sqlp.VrednostXML = (XmlDocument)param;
                    }
                    catch (Exception) { }
                }
                else if (param.GetType() == typeof(DataTable))
                {
                    // An empty table is sent as null rather than as JSON. The parameter then still
                    // carries SqlTip "Structured" and CustomTip, but no rows. A non-empty table is
                    // serialized by Json.NET as an array of row objects.
                    sqlp.VrednostDataTable = ((DataTable)param).Rows.Count == 0 ? null : JsonConvert.SerializeObject((DataTable)param);
                }

                else
                    sqlp.VrednostString = param.ToString();
            }
            return sqlp;
        }

        /// <summary>
        /// Pretvara objekat JSON formata u DataSet
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        private static DataSet jsonToDataSet(string jsonString)
        {
            // Expects a JSON object with a "Tables" array. Each element is converted by
            // ConvertJsonTableToDataTable in order, so table indexes in the DataSet match the
            // order in the reply.
            try
            {
                // The text is deserialized and then turned back into text with ToString before
                // JObject.Parse. An empty reply leaves jsonObject null and throws, and a JSON
                // array or scalar reply fails in JObject.Parse.
                object jsonObject = JsonConvert.DeserializeObject(jsonString);
                DataSet dataSet = new DataSet();

                var data = JObject.Parse(jsonObject.ToString());
                // A reply without a "Tables" property yields null here and the foreach throws; a
                // "Tables" value with no elements produces an empty DataSet.
                foreach (var elem in data["Tables"])
                {
                    var table = ConvertJsonTableToDataTable(elem);
                    dataSet.Tables.Add(table);
                }
                return dataSet;
            }
            catch (Exception ex)
            {
                // Every parsing failure is rethrown as ArgumentException carrying only the
                // original message. The service methods catch it and use that message as their
                // error text.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Proverava dostupnost HO Toolbox servisa
        /// </summary>
        /// <returns>true/false</returns>
        public bool ProveriDostupnost()
        {
            // Returns true only when GET /api/Global/Attention answers 200 OK. An empty URL, any
            // other status, a timeout or an exception all give false, and nothing is shown to the
            // user or thrown.
            bool dostupnost = false;
            // Without a base URL no request is attempted.
            if (PutanjaAPI == "") return dostupnost;
            try
            {
                // A new RestClient is created per call, like in every method of this class; no
                // client state is shared between requests.
                var client = new RestClient(PutanjaAPI + "/api/Global/Attention");
                // A service that does not answer within five seconds counts as unreachable.
                client.Timeout = 5000;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                // Redirect or other 2xx codes are not accepted; only exactly 200 counts as
                // reachable.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dostupnost = true;
                }
            }
            catch
            {   
            }
            return dostupnost;
        }

        /// <summary>
        /// Vracanje rezultata upita bilo koje vrste
        /// </summary>
        /// <param name="command_text">SELECT nad bazama poslovne godine ili matične evidencije (kataloški podaci)</param>
        /// <param name="error">Prazan string ukoliko nema greški, inače ispisan sadržaj greške</param>
        /// <returns>Vraća DataSet</returns>
        public DataSet G_GetDatasetExecText(string command_text, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Runs with a null org unit and no database, so the request carries only isHO=True.
            return G_GetDatasetExecText(null, command_text, null, tipDizanjaGreske, ref error);
        }

        /// <summary>
        /// Vracanje rezultata upita bilo koje vrste u tekucoj poslovnoj godini kancelarije ili bazi <param name="baza">naziv baze u kojoj se izvršava upit</param>
        /// </summary>
        /// <param name="command_text">SELECT nad bazama poslovne godine ili matične evidencije (kataloški podaci)</param>
        /// <param name="error">Prazan string ukoliko nema greški, inače ispisan sadržaj greške</param>
        /// <returns>Vraća DataSet</returns>
        public DataSet G_GetDatasetExecText(string command_text, string baza, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Adds &database=baza to the query when baza is not empty; the org unit stays null, so
            // isHO is True.
            return G_GetDatasetExecText(null, command_text, baza, tipDizanjaGreske, ref error);
        }

        /// <summary>
        /// Vracanje rezultata upita bilo koje vrste u tekucoj poslovnoj godini kancelarije
        /// </summary>
        /// <param name="fk_orgjed">Kancelarija u kojoj je izvršena komanda. Null za izvršavanje u matičnoj evidenciji</param>
        /// <param name="command_text">SELECT nad bazama poslovne godine ili matične evidencije (kataloški podaci)</param>
        /// <param name="error">Niz grešaka</param>
        /// <returns>Vraća DataSet</returns>
        public DataSet G_GetDatasetExecText(int? fk_orgjed, string command_text, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Positive fk_orgjed values become Fk_OJ with isHO=False. Zero or negative values
            // behave like null and give isHO=True.
            return G_GetDatasetExecText(fk_orgjed, command_text, null, tipDizanjaGreske, ref error);
        }

        /// <summary>
        /// Vracanje rezultata upita bilo koje vrste ili bazi <param name="baza">naziv baze u kojoj se izvršava upit</param>
        /// </summary>
        /// <param name="fk_orgjed">Kancelarija u kojoj je izvršena komanda. Null za izvršavanje u matičnoj evidenciji</param>
        /// <param name="command_text">SELECT nad bazama poslovne godine ili matične evidencije (kataloški podaci)</param>
        /// <param name="error">Prazan string ukoliko nema greški, inače ispisan sadržaj greške</param>
        /// <returns>Vraća DataSet</returns>
        public DataSet G_GetDatasetExecText(int? fk_orgjed, string command_text, string baza, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Starts with an empty DataSet, so a failure that does not throw returns an empty set,
            // while the missing-URL branch returns null; callers need to handle both. The ref
            // error is only assigned on failure and keeps the caller's value after a successful
            // call.
            DataSet ds = new DataSet();
            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                // The URL is read through the API property. ThrowException raises an exception,
                // HubieDialog shows a dialog, and any other mode only sets error.
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }
            try
            {
                // Query composition: isHO is the bool text "True" when fk_orgjed is null or not
                // positive, otherwise "False" followed by Fk_OJ. For fk_orgjed = 28 and baza =
                // "Arhiva", the query is ?isHO=False&Fk_OJ=28&database=Arhiva. For null fk_orgjed
                // and an empty baza, it is just ?isHO=True.
                var client = new RestClient(API.PutanjaAPI + "/api/Global/GetDatasetExecText?isHO=" + ((!fk_orgjed.HasValue || fk_orgjed.Value<=0) ? true:false).ToString() + (fk_orgjed.HasValue && fk_orgjed.Value > 0 ? "&Fk_OJ=" + fk_orgjed.Value.ToString() : "").ToString()+(string.IsNullOrEmpty(baza)?"":"&database="+baza));
                // int.MaxValue milliseconds effectively disables the RestSharp timeout. Execute is
                // synchronous, so a slow query blocks the calling thread until the server answers
                // or the connection drops.
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "text/plain");
                // The command text is sent unchanged as the raw text/plain body. Only the org unit
                // and database travel in the query.
                request.AddParameter("text/plain", command_text, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                // Any status other than 200 is a failure, including a transport failure that
                // RestSharp reports as status 0. The error text is the status description, then
                // the transport message if there is one, then the response body.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" +  (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "")  + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                        case TipDizanjaGreske.ThrowException:
                            // Thrown inside the try, so the catch below receives it. The catch
                            // copies the same message into error and throws a new Exception with
                            // it, so the caller sees the text built above.
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                // Also reached when jsonToDataSet fails on a 200 reply. An unreadable body is then
                // reported like a transport failure, and ds stays the empty DataSet.
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            // Either the converted reply or the empty DataSet created at the start; null only
            // comes from the missing-URL branch.
            return ds;
        }

        /// <summary>
        /// Vracanje rezultata upita bilo koje vrste u tekucoj poslovnoj godini kancelarije
        /// </summary>
        /// <param name="naziv_procedure">Naziv procedure</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: niz_filtera[2,2] = { {"p_sifra_preduzeca",1}, {"p_jezik_id",1}}       </param>
        /// <param name="error">Niz grešaka</param>
        /// <returns>Vraća DataSet</returns>
        public DataSet G_ExecDataAdapterProcedure(string naziv_procedure, object[,] filteri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Home-context variant: null org unit and no database name.
            return G_ExecDataAdapterProcedure(null, naziv_procedure, filteri, tipDizanjaGreske, ref error);
        }

        public DataSet G_ExecDataAdapterProcedure(int? fk_orgjed, string naziv_procedure, object[,] filteri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Org-unit variant with no database name; see the five-argument overload for the query
            // rules.
            return G_ExecDataAdapterProcedure(fk_orgjed, naziv_procedure, filteri, null, tipDizanjaGreske, ref error);
        }
        /// <summary>
        /// Vracanje rezultata izvršavanje sa parametrima u tekucoj poslovnoj godini 
        /// </summary>
        /// <param name="naziv_procedure">Naziv procedure</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: niz_filtera[2,2] = { {"p_sifra_preduzeca",1}, {"p_jezik_id",1}}       </param>
        /// <param name="error">Niz grešaka</param>
        /// <param name="baza">naziv baze</param>
        /// <returns>Vraća DataSet</returns>
        public DataSet G_ExecDataAdapterProcedure(string naziv_procedure, object[,] filteri,string baza, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Database variant in the home context; baza is appended only when it is not empty.
            return G_ExecDataAdapterProcedure(null, naziv_procedure, filteri,baza, tipDizanjaGreske, ref error);
        }

        public DataSet G_ExecDataAdapterProcedure(int? fk_orgjed, string naziv_procedure, object[,] filteri,string baza, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Collects the converted parameters, which are sent as one JSON array.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }
            try
            {
                // Each row of filteri is one parameter, with column 0 as the name and column 1 as
                // the value. Length counts all cells, so Length / 2 is the row count of a
                // two-column array. For example, {{"@p_a",1},{"@p_b","x"}} has Length 4 and yields
                // two parameters, Int and NVarChar.
                for (int i = 0; i < filteri.Length / 2; i++)
                {
                    // A null name makes ToString throw; the catch then reports that message as the
                    // error.
                    ParametriSPDto p = FormirajParam(filteri[i, 1], filteri[i, 0].ToString());
                    lspd.Add(p);
                }
                // Indented formatting only adds whitespace. The service receives a JSON array of
                // ParametriSPDto objects with their nullable value fields.
                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // The procedure name travels in the query as stored_proc, with the same isHO,
                // Fk_OJ and database rules as G_GetDatasetExecText.
                var client = new RestClient(API.PutanjaAPI + "/api/Global/ExecDataAdapterProcedure?isHO=" + ((!fk_orgjed.HasValue || fk_orgjed.Value <= 0) ? true : false).ToString() + "&stored_proc=" + naziv_procedure + (fk_orgjed.HasValue && fk_orgjed.Value > 0 ? "&Fk_OJ=" + fk_orgjed.Value.ToString() : "").ToString() + (string.IsNullOrEmpty(baza) ? "" : "&database=" + baza));
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                // A non-200 reply leaves ds empty; with ThrowException the exception passes
                // through the catch and is rethrown with the same text.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;

                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            // Result sets come back in the order the procedure produced them, as arranged by
            // jsonToDataSet.
            return ds;
        }


        /// <summary>
        /// Izvrsavanje procedure u tekucoj poslovnoj godini kancelarije. 
        /// </summary>
        /// <param name="naziv_procedure">Naziv procedure</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: niz_filtera[2,2] = { {"p_sifra_preduzeca",1}, {"p_jezik_id",1}}       </param>
        /// <returns>Vraća string ukoliko nema poruka</returns>
        public string G_ExecProcedure(string naziv_procedure, object[,] filteri, TipDizanjaGreske tipDizanjaGreske)
        {
            // Home-context variant with no database; the returned string is empty on success.
            return G_ExecProcedure(null, naziv_procedure, filteri, tipDizanjaGreske);
        }

        /// <summary>
        /// Izvrsavanje procedure u poslovoj godini kancelarije
        /// </summary>
        /// <param name="fk_orgjed">Organizaciona jedinica u kojoj je izvršena komanda. Null za izvršavanje u matičnoj evidenciji. Vrednost -1 znači da je navedena komandu u jednoj od kancelarija {0,28,29,30} treba da se izvrsi. Ako je bar jedna izvršena vratiće vrednost 0 (NO ERROR). Ako procedura u svim org.jedinicama vrati poruku greške, onda će se ispisati ostale  poruke greške razlicite od XX_STRINGa </param>
        /// <param name="naziv_procedure">Naziv procedure</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: niz_filtera[2,2] = { {"p_sifra_preduzeca",1}, {"p_jezik_id",1}}       </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>Vraća string ukoliko nema poruka</returns>
        public string G_ExecProcedure(int? fk_orgjed, string naziv_procedure, object[,] filteri, TipDizanjaGreske tipDizanjaGreske)
        {
            // Org-unit variant with no database name; the return value is the only status report.
            return G_ExecProcedure(fk_orgjed, naziv_procedure, filteri, null, tipDizanjaGreske);
        }

        /// <summary>
        /// Izvrsavanje procedure u bazi        
        /// </summary>
        /// <param name="naziv_procedure">Naziv procedure</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: niz_filtera[2,2] = { {"p_sifra_preduzeca",1}, {"p_jezik_id",1}}       </param>
        /// <param name="baza">Naziv baze u kojoj se izvršava procedura</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>Vraća string ukoliko nema poruka</returns>
        public string G_ExecProcedure(string naziv_procedure, object[,] parametri, string baza, TipDizanjaGreske tipDizanjaGreske)
        {
            // Database variant with a null org unit, so the request carries isHO=True.
            return G_ExecProcedure(null, naziv_procedure, parametri, baza, tipDizanjaGreske);
        }


        /// <summary>
        /// Izvrsavanje procedure u poslovoj godini kancelarije
        /// </summary>
        /// <param name="fk_orgjed">Organizaciona jedinica u kojoj je izvršena komanda. Null za izvršavanje u matičnoj evidenciji. Vrednost -1 znači da je navedena komandu u jednoj od kancelarija {0,28,29,30} treba da se izvrsi. Ako je bar jedna izvršena vratiće vrednost 0 (NO ERROR). Ako procedura u svim org.jedinicama vrati poruku greške, onda će se ispisati ostale  poruke greške razlicite od XX_STRINGa </param>
        /// <param name="naziv_procedure">Naziv procedure</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: niz_filtera[2,2] = { {"p_sifra_preduzeca",1}, {"p_jezik_id",1}}       </param>
        /// <param name="baza">Naziv baze u kojoj se izvršava procedura</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>Vraća string ukoliko nema poruka</returns>
        public string G_ExecProcedure(int? fk_orgjed, string naziv_procedure, object[,] parametri,string baza, TipDizanjaGreske tipDizanjaGreske)
        {
            // Success is signalled by returning the empty string; any failure returns its message
            // text.
            string error = "";

            List<ParametriSPDto> lspd = new List<ParametriSPDto>();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                // Returns the message instead of null, so the string result stays the single
                // status channel.
                return error;
            }

            try
            {
                // Same two-column convention as the other procedure calls: name in column 0, value
                // in column 1.
                for (int i = 0; i < parametri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(parametri[i, 1], parametri[i, 0].ToString());
                    lspd.Add(p);
                }
                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // Calls ExecProcedure. Only the status code of the reply is used; its body is
                // never read on success.
                var client = new RestClient(API.PutanjaAPI + "/api/Global/ExecProcedure?isHO=" + ((!fk_orgjed.HasValue || fk_orgjed.Value <= 0) ? true : false).ToString() + "&stored_proc=" + naziv_procedure + (fk_orgjed.HasValue && fk_orgjed.Value > 0 ? "&Fk_OJ=" + fk_orgjed.Value.ToString() : "").ToString() + (string.IsNullOrEmpty(baza) ? "" : "&database=" + baza));
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                // On a non-200 status only HubieDialog reacts. There is no ThrowException case
                // here or in the catch, so after the URL check this method reports errors only
                // through its return value, whatever mode is passed.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {                
                // Conversion and transport exceptions become the returned message in the same way.
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }
            // "" means the service answered 200; anything else is a message.
            return error;
        }

        /// <summary>
        /// Home-context variant; passes a null org unit.
        /// </summary>
        public RetValAzu G_ExecProcedureRetVal(ElementiProcedure_Dto elementi_proc,string baza, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            return G_ExecProcedureRetVal(null, elementi_proc, baza, tipDizanjaGreske, ref error);
        }

        /// <summary>
        /// Sends a prepared ElementiProcedure_Dto, for example one filled by
        /// FormirajElementeProcedure, and returns the procedure's output values keyed by parameter
        /// name in a RetValAzu.
        /// </summary>
        public RetValAzu G_ExecProcedureRetVal(int? fk_orgjed, ElementiProcedure_Dto elementi_proc, string baza, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            error = "";
            // A new RetValAzu already holds @RETVAL with a DBNull value. That is what the caller
            // receives after a missing URL or a failure that does not throw, so getRetval then
            // returns 0.
            RetValAzu retVal = new RetValAzu();
            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return retVal;
            }
            try
            {
                // The whole descriptor goes in the body: procedure name, typed parameters and the
                // names listed in OutParametri.
                var jsonstring = JsonConvert.SerializeObject(elementi_proc, Formatting.Indented);

                // elementi_proc must not be null, because its Procedura is read here for the
                // stored_proc query value. A null descriptor throws and is reported by the catch.
                var client = new RestClient(API.PutanjaAPI + "/api/Global/ExecProcedureRetVal?isHO=" + ((!fk_orgjed.HasValue || fk_orgjed.Value <= 0) ? true : false).ToString() + "&stored_proc=" + elementi_proc.Procedura + (fk_orgjed.HasValue && fk_orgjed.Value > 0 ? "&Fk_OJ=" + fk_orgjed.Value.ToString() : "").ToString() + (string.IsNullOrEmpty(baza) ? "" : "&database=" + baza));
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                {
                    // Json.NET creates the RetValAzu through its constructor, so the @RETVAL entry
                    // exists even when the reply does not mention it.
                    retVal = JsonConvert.DeserializeObject<RetValAzu>(response.Content);
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Resolves an Automatika_Event to the event name stored in the database. Only
        /// WakeEventName is mapped to a type string; every other value returns "" without touching
        /// the database.
        /// </summary>
        string GetEventName(Automatika_Event a_event)
        {
            string typ = "";
            string eventname = "";
            switch (a_event)
            {
                // typ is the text the stored procedure receives in @type.
                case Automatika_Event.WakeEventName: typ = "WakeEventName";  break;
                default:
                    return "";
            }
            
            // A direct SQL Server connection built from the application's connection string, not a
            // call to the HTTP service.
            SqlConnection konekcija = new SqlConnection();  

            try
            {
                konekcija.ConnectionString = Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword;    
                using (SqlCommand command = new SqlCommand("sp_GetEventNameByType_Automatika", konekcija))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // int.MaxValue - 1 seconds effectively removes the command timeout.
                    command.CommandTimeout = int.MaxValue - 1;

                    // Parses as (State == Open) == false, so the connection is opened only when it
                    // is not already open.
                    if (konekcija.State == ConnectionState.Open == false) konekcija.Open();


                    // The return value is registered but not read; only the output parameter is
                    // used.
                    SqlParameter ReturnValue = command.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    ReturnValue.Direction = ParameterDirection.ReturnValue;

                    command.Parameters.Add("@type", SqlDbType.NVarChar).Value = typ;
                    // @value is an nvarchar(100) output, so an event name longer than 100
                    // characters comes back cut to that size.
                    SqlParameter eventname_text = command.Parameters.Add("@value", SqlDbType.NVarChar,100);
                    eventname_text.Direction = ParameterDirection.Output;

                    //pozivanje procedure 
                    command.ExecuteNonQuery();
               

                    // If the procedure leaves @value NULL, DBNull.ToString gives "".
                    // G_SendEventAutomatika treats that as an event that was not started.
                    eventname = eventname_text.Value.ToString();
                }
            }
            catch (Exception e)
            {
                // Rethrown as a plain Exception carrying only the message, so SqlException details
                // such as error numbers are not passed on.
                throw new Exception(e.Message);
            }
            finally
            {
                // Runs on every path, including after an exception, so the connection is closed
                // and disposed once the lookup ends.
                if (konekcija.State == ConnectionState.Closed == false) 
                    konekcija.Close();
                konekcija.Dispose(); 
            }
            return eventname;
        }

                
        /// <summary>
        /// Pokretanje automatike
        /// </summary>
        /// <param name="a_event">Event automatike koji se pokreće</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>Vraća string ukoliko nema poruka</returns>
        public string G_SendEventAutomatika(Automatika_Event a_event, TipDizanjaGreske tipDizanjaGreske)
        {
            // Wakes a named automation event on the service. Returns "" on success and the message
            // text on failure.
            string error = "";

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            try
            {
                // Looked up inside the try, so a database error from GetEventName becomes the
                // returned error text instead of escaping.
                string eventname = GetEventName(a_event);
                if (eventname == "")
                {
                    error = "Event nije pokrenut: " + a_event.ToString();
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            // This throw, like the one after a bad status, lands in the catch
                            // below, which has no ThrowException case. After the URL check, the
                            // method therefore returns errors as strings in every mode.
                            throw new Exception(error);
                    }
                    return error;
                }

                // The event name goes in the query string and the POST has no body.
                var client = new RestClient(API.PutanjaAPI + "/api/Global/WakeUpAuto?EventName=" + eventname);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                }
            }
            // "" only when the name was found and the service answered 200.
            return error;
        }


        /// <summary>
        /// Pokretanje novog Eventa za izvrsenje automatike
        /// </summary>
        /// <param name="zadatak">Parametri zadatka koji se izvršava</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>Nazive eventa vraca u gresku, ukoliko uspje vraca prazan string</returns>
        public string G_ExecEventAutomatika(IzvrsenjeZadatkaParamDto zadatak, TipDizanjaGreske tipDizanjaGreske)
        {
            // Posts a task description to IzvrsiZadatak_Kalendar; an empty return means the
            // service accepted it.
            string error = "";

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return error;
            }

            try
            {
                // The nullable ids of the task are sent as JSON, and unset ones are written as
                // null.
                var jsonstring = JsonConvert.SerializeObject(zadatak, Formatting.Indented);
                var client = new RestClient(API.PutanjaAPI + "/api/Global/IzvrsiZadatak_Kalendar");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);
                // 202 Accepted counts as success along with 200, so a reply that only queues the
                // task is not reported as an error.
                if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.Accepted)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            // Here, unlike G_SendEventAutomatika, the catch rethrows, so ThrowException also
            // reaches the caller for status errors.
            return error;
        }


        // **************************************************************
        // *                             IZLAZ                          *
        // **************************************************************


        /// <summary>
        /// Vracanje podataka ze izlazne otpremnice
        /// </summary>
        /// <param name="fk_oj">Organizaciona jedinica</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer : object[,] filteri = { {"@p_sifra_preduzeca" , Param.AktivnoPreduzece.ID},{"@p_jezik_id", Param.AktivanJezik.ID},  {"@p_guid_dokumenta", guid_dokumenta}}</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>Vraća DataSet sa potrebnim kolonama</returns>
        public DataSet SEOP_VratiPodatkeIzlazneOtpremnice_BO(int? fk_oj, object[,] filteri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // The filter array is converted in the same way as in G_ExecDataAdapterProcedure.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }
            try
            {
                for (int i = 0; i < filteri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(filteri[i, 1], filteri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // A fixed endpoint: there is no isHO or database query here.
                var client = new RestClient(API.PutanjaAPI + "/api/SEOP/VratiIzlazneOtpremnice");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // The org unit goes as an fk_OJ header, not in the query, and is sent whenever it
                // has a value, including zero or negative.
                if (fk_oj.HasValue)
                    request.AddHeader("fk_OJ", fk_oj.ToString());
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // A non-200 status leaves ds as the empty set created above.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }


        // **************************************************************
        // *                        REKLAMACIJE                         *
        // **************************************************************

        /// <summary>
        /// Prikaz zaglavlja reklamacija
        /// </summary>
        /// <param name="tip">1 - Prijem, 2 - Odgovor, 3 - Reklamacija</param>
        /// <param name="filteri">Niz filtera. Filteri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: object[,] filteri = { {"p_sifra_preduzeca", Param.AktivnoPreduzece.ID},{"p_jezik_id", Param.AktivanJezik.ID},{"kor_id", Prijava.ID_korisnika},{"Prikaz", 6494}}        </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_VratiPodatke_Prikaz(IR_Entitet tip, object[,] filteri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // UrlRest holds the endpoint name chosen from tip below.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();
            string UrlRest = "";

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }


            // The entity selects the endpoint. Any value other than Prijem or Odgovor, Reklamacija
            // included, goes to VratiReklamacije.
            switch (tip)
            {
                case IR_Entitet.Prijem: UrlRest = "VratiPrijeme"; break;
                case IR_Entitet.Odgovor: UrlRest = "VratiOdgovore"; break;
                case IR_Entitet.Reklamacija: default: UrlRest = "VratiReklamacije"; break;
            }

            try
            {
                for (int i = 0; i < filteri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(filteri[i, 1], filteri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // The parameter list is the request body, and the endpoint alone tells the service
                // which entity is meant.
                var client = new RestClient(API.PutanjaAPI + "/api/InterneReklamacije/" + UrlRest);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }

        /// <summary>
        /// Prikaz detalja reklamacija
        /// </summary>
        /// <param name="tip">1 - Prijem, 2 - Odgovor, 3 - Reklamacija</param>
        /// <param name="parametri">Niz parametara. Parametri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: object[,] parametri = { {"@sifra_preduzeca", PAR.Sifra_Preduzeca},{"@jezik_id", PAR.AktivanJezik},{"@kor_id", PAR.ID_korisnika},{"@fk_id", row["pk_id"]}} </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_VratiDetalje_Prikaz(IR_Entitet tip, object[,] parametri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Same flow as IR_VratiPodatke_Prikaz, with detail endpoints.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();
            string UrlRest = "";

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }

            // Prijem and Odgovor have their own detail endpoints; every other value goes to
            // DetaljiReklamacije.
            switch (tip)
            {
                case IR_Entitet.Prijem: UrlRest = "DetaljiPrijema"; break;
                case IR_Entitet.Odgovor: UrlRest = "DetaljiOdgovora"; break;
                case IR_Entitet.Reklamacija: default: UrlRest = "DetaljiReklamacije"; break;
            }

            try
            {
                for (int i = 0; i < parametri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(parametri[i, 1], parametri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                var client = new RestClient(API.PutanjaAPI + "/api/InterneReklamacije/" + UrlRest);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }


        /// <summary>
        /// Prikaz detalja reklamacija
        /// </summary>
        /// <param name="parametri">Niz parametara. Parametri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: object[,] parametri = { {"@sifra_preduzeca", PAR.Sifra_Preduzeca},{"@jezik_id", PAR.AktivanJezik},{"@kor_id", PAR.ID_korisnika},{"@fk_id", row["pk_id"]}} </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_VratiArtikalNijeNaPrijemu(object[,] parametri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Same request and reply handling as the other IR readers, with a single fixed
            // endpoint.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();
           
            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }

           
            try
            {
                for (int i = 0; i < parametri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(parametri[i, 1], parametri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // The parameters are sent unchanged; their names, such as @fk_id, must match what
                // the service expects.
                var client = new RestClient(API.PutanjaAPI + "/api/InterneReklamacije/VratiArtikalNijeNaPrijemu");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }

            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }


        /// <summary>
        /// Vraca podatke o operaciji
        /// </summary>
        /// <param name="parametri">Niz parametara. Parametri se prosleđuju kao niz litere "key", "value". Prvo se alociraju redovi pa kolone. Primer: object[,] parametri = { {"@p_kljuc_operacije", IR_Konstante.KljucOperacije_Azuriraj},{"@fk_st_891",IR_Konstante.St891_Reklamacija},{"@kor_id", PAR.ID_korisnika}}    </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_GetOperacijaPodaci(IR_Entitet tip, object[,] parametri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Only two endpoints exist for operation data, chosen below from tip.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();
            string UrlRest = "";

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }

            
            // Only Odgovor has its own endpoint. Prijem falls into the default and is sent to
            // GetOperacijaPodaci_Reklamacija.
            switch (tip)
            {
                case IR_Entitet.Odgovor: UrlRest = "GetOperacijaPodaci_Odgovor"; break;
                case IR_Entitet.Reklamacija: default: UrlRest = "GetOperacijaPodaci_Reklamacija"; break;
            }
            
            
            try
            {
                for (int i = 0; i < parametri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(parametri[i, 1], parametri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                var client = new RestClient(API.PutanjaAPI + "/api/InterneReklamacije/" + UrlRest); 
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody); // ParameterType.RequestBody
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }

        /// <summary>
        /// Izvrsavanje operacija nad reklamacijama
        /// </summary>
        /// <param name="operacija">Operacija_Wizard_Dto</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns>IR_RetVal_Dto</returns>
        public IR_RetVal_Dto IR_IzvrsiOperaciju_Reklamacija(Operacija_Wizard_Dto operacija, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Returned unchanged, with all properties null, when the URL is missing or a failure
            // does not throw.
            IR_RetVal_Dto retVal = new IR_RetVal_Dto();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return retVal;
            }

            try
            {
                // Serializes the whole wizard descriptor: flags, the start and finish procedure
                // elements, and each step with its own ParametriSPDto list.
                var jsonstring = JsonConvert.SerializeObject(operacija, Formatting.Indented);

                // Uses this instance's PutanjaAPI field directly; the check above read it through
                // API.
                var client = new RestClient(PutanjaAPI + "/api/InterneReklamacije/IzvrsiOperaciju_Reklamacija");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;


                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }

                }
                else
                {
                    // JObject.Parse needs the reply to be a JSON object. ID_64, ID_32 and Name are
                    // copied by name, and any that are missing stay null.
                    retVal = Newtonsoft.Json.Linq.JObject.Parse(response.Content).ToObject<IR_RetVal_Dto>();
                }
            }
            catch (Exception ex)
            {
                // The prefix is added here, so a ThrowException raised in the status branch above
                // reaches the caller with "Greška prilikom slanja: " in front of its text.
                error = "Greška prilikom slanja: " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Kreiranje posledičnog dokumenta za operacije Odgovor, Knjiženje, Dodela/Ažuriranje
        /// </summary>
        /// <param name="parametri">Niz parametara. Parametri se prosleđuju kao niz litere "naziv", "vrednost". Prvo se alociraju redovi pa kolone.
        /// </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_KreirajPosledicnaDokumenta(object[,] parametri, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // The parameters are given as name and value rows, as in the other array-based calls.
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();
            DataSet ds = new DataSet();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }


            try
            {
                for (int i = 0; i < parametri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(parametri[i, 1], parametri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // The reply is read as a DataSet, like the query methods.
                var client = new RestClient(PutanjaAPI + "/api/InterneReklamacije/KreirajPosledicnaDokumenta");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                // Prefixes the message, as in IR_IzvrsiOperaciju_Reklamacija.
                error = "Greška prilikom slanja: " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }


        /// <summary>
        /// Vraća podatke za kreirajne posledičnih dokumenata reklamacije na osnovu  pk_id i pk_guid_id
        /// </summary>
        /// <param name="fk_id">pk_id</param>
        /// <param name="guid_id">pk_guid_id</param>
        /// <param name="fk_St_448">Vrsta entiteta- Preuzmi prvo vrednost_checbox sa klase HubieObjekti.Preduzece_IR </param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_VratiReklamacijaPosledicnaDokumenta(int fk_St_448, long fk_id, string guid_id, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // This call takes no parameter array; all values travel in the query string.
            DataSet ds = new DataSet();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }

            try
            {
                // A GET whose query carries the active company code, language id and user id from
                // the application's Init state, then fk_st_448, fk_id and guid_id. Every value is
                // appended as its ToString text.
                var client = new RestClient(PutanjaAPI + "/api/InterneReklamacije/VratiReklamacijaPosledicnaDokumenta?sifra_preduzeca=" + Albeno.Init.AktivnoPreduzece.Sifra + "&jezik_id=" + Albeno.Init.AktivanJezik.ID + "&kor_id=" + Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id + "&fk_st_448=" + fk_St_448.ToString() + "&fk_id=" + fk_id + "&guid_id=" + guid_id);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = "Greška prilikom slanja: " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return ds;
        }

        /// <summary>
        /// Vraća podatke za kreirane posledičnih dokumenata reklamacije na osnovu guid_dokumenta
        /// </summary>
        /// <param name="fk_St_448">Vrsta entiteta- Preuzmi prvo vrednost_checbox sa klase HubieObjekti.Preduzece_IR </param>
        /// <param name="guid_id">guid vrednost reklamacije</param>
        /// <param name="guid_dokumenta">guid vrednost izabranog dokumenta</param>
        /// <param name="tipDizanjaGreske"></param>
        /// <returns></returns>
        public DataSet IR_VratiPovezanaDokumenta(int? fk_St_448, string guid_id, string guid_dokumenta, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Like IR_VratiReklamacijaPosledicnaDokumenta, but some query values are optional.
            DataSet ds = new DataSet();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return null;
            }

            try
            {
                // fk_st_448 is added only when it is positive, and guid_id only when it is not
                // empty. guid_dokumenta is always appended, so a null value yields an empty
                // "guid_dokumenta=".
                var client = new RestClient(PutanjaAPI + "/api/InterneReklamacije/VratiPovezanaDokumenta" + "?sifra_preduzeca=" + Albeno.Init.AktivnoPreduzece.Sifra + "&jezik_id=" + Albeno.Init.AktivanJezik.ID + "&kor_id=" + Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id + (fk_St_448.HasValue && fk_St_448.Value > 0 ? "&fk_st_448=" + fk_St_448.Value.ToString() : "") + (string.IsNullOrEmpty(guid_id) ? "" : "&guid_id=" + guid_id) + "&guid_dokumenta=" + guid_dokumenta);
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                    ds = jsonToDataSet(response.Content);
            }
            catch (Exception ex)
            {
                error = "Greška prilikom slanja: " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }

            }
            return ds;
        }


        /// <summary>
        /// Cancels a complaint entity through the Storniranje endpoint. Returns "" on success or
        /// the message text on failure.
        /// </summary>
        public string IR_Storniranje(int fk_St_448, long fk_id, string guid_id, TipDizanjaGreske tipDizanjaGreske)
        {
            string error = "";
            List<ParametriSPDto> lspd = new List<ParametriSPDto>();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                // Returns null rather than the message in a mode that does not throw, so a null
                // result is the only sign of a missing URL unless a dialog was shown.
                return null;
            }


            try
            {
                // Parameters are built from the active context. fk_id, a long, becomes BigInt and
                // fk_St_448, an int, becomes Int. guid_id, being a string, goes as NVarChar rather
                // than UniqueIdentifier.
                object[,] parametri = { {"@sifra_preduzeca", Albeno.Init.AktivnoPreduzece.Sifra }, 
                                      {"@jezik_id", Albeno.Init.AktivanJezik.ID},
                                      {"@kor_id", Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id}, 
                                      {"@guid", guid_id},
                                      {"@fk_id", fk_id},
                                      {"@fk_st_448", fk_St_448}
                };

                for (int i = 0; i < parametri.Length / 2; i++)
                {
                    ParametriSPDto p = FormirajParam(parametri[i, 1], parametri[i, 0].ToString());
                    lspd.Add(p);
                }

                var jsonstring = JsonConvert.SerializeObject(lspd, Formatting.Indented);

                // The reply body is not read; only the status decides success.
                var client = new RestClient(PutanjaAPI + "/api/InterneReklamacije/Storniranje");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom slanja: " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            // "" after a 200 reply; otherwise the message, prefixed when it came through the
            // catch.
            return error;
        }

        // **************************************************
        // *                    SLANJE MAIL-a               *
        // **************************************************
        public string IR_SlanjeMaila(int fk_St_448, long fk_id, bool DaLiZakljucan, TipDizanjaGreske tipDizanjaGreske)
        {
            // Asks the service to send mail for a complaint entity. Returns "" on success, the
            // message on failure, or null for a missing URL.
            string error = "";

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = "Putanja servisa nije inicijalizovana!";
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                // As in IR_Storniranje, a missing URL yields null rather than the message.
                return null;
            }

            // Built before the try, so a failure while reading or converting the active company,
            // language or user reaches the caller whatever tipDizanjaGreske says. DaLiOdgovor is
            // true only when fk_St_448 equals 2488.
            IR_Mail_Dto PAR = new IR_Mail_Dto
            {
                sifra_preduzeca = Albeno.Init.AktivnoPreduzece.Sifra.ToString().AspToInt32(),
                jezik_id = Albeno.Init.AktivanJezik.ID.ToString().AspToInt32(),
                kor_id = Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id.ToString().AspToInt32(),
                DaLiZakljucan = DaLiZakljucan,
                DaLiOdgovor = (fk_St_448 == 2488) ? true : false,
                Fk_Id = fk_id
            };

            try
            {
                var jsonstring = JsonConvert.SerializeObject(PAR, Formatting.Indented);

                // The DTO goes as a JSON object, not as a parameter list.
                var client = new RestClient(PutanjaAPI + "/api/InterneReklamacije/SlanjeMaila");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Greška prilikom slanja: " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            // Same string convention as IR_Storniranje after the URL check.
            return error;
        }






        // **************************************************************
        // *                         KURSNA LISTA NBS                   *
        // **************************************************************

        /// <summary>
        /// Uvoz kursne liste sa Narodne banke
        /// </summary>
        /// <param name="datum">Datum za koji se kursna lista uvozi</param>
        /// <param name="tipDizanjaGreske">Tip dizanja greške</param>
        /// <returns>KursnaListaNBSImportResultDto</returns>
        public KursnaListaNBSImportResultDto NBS_UvozKursneListe(DateTime? datum, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // The default result has Uspesno false, zero counts and empty strings. Callers get it
            // back on a missing URL or on a failure that does not throw.
            KursnaListaNBSImportResultDto retVal = new KursnaListaNBSImportResultDto();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                // This group takes its message texts from Class1.EpH_GetTekstPoruke by number
                // instead of using literals.
                error = Class1.EpH_GetTekstPoruke(8807);
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return retVal;
            }

            try
            {
                // The request identifies the active company, language and user. A null datum is
                // sent as JSON null.
                var request_dto = new KursnaListaNBSImportRequestDto
                {
                    SifraPreduzeca = Albeno.Init.AktivnoPreduzece.Sifra.ToString().AspToInt32(),
                    JezikId = Albeno.Init.AktivanJezik.ID.ToString().AspToInt32(),
                    KorId = Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id.ToString().AspToInt32(),
                    Datum = datum
                };

                var jsonstring = JsonConvert.SerializeObject(request_dto, Formatting.Indented);

                var client = new RestClient(API.PutanjaAPI + "/api/KursnaListaNBS/ImportKursnaListe");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // The body is parsed before the status is checked, so an error reply shaped as a
                // result object still fills retVal and its GreskaDetalji. A body that is not a
                // JSON object throws and ends in the catch with message 8808.
                if (!string.IsNullOrEmpty(response.Content))
                {
                    retVal = Newtonsoft.Json.Linq.JObject.Parse(response.Content).ToObject<KursnaListaNBSImportResultDto>();
                }

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Prefers the service's GreskaDetalji. Only when that is empty does the
                    // generic status, transport and body text become the error.
                    error = !string.IsNullOrEmpty(retVal.GreskaDetalji) ? retVal.GreskaDetalji : (response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message 8808 text comes first, followed by the exception message, also for
                // exceptions raised in the status branch above.
                error = Class1.EpH_GetTekstPoruke(8808) + " " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Provera da li je kursna lista već uvezena za preduzeće
        /// </summary>
        /// <param name="datum">Datum za koji se proverava (opciono)</param>
        /// <param name="tipDizanjaGreske">Tip dizanja greške</param>
        /// <param name="error">Poruka o grešci</param>
        /// <returns>True ako je već uvezena, false ako nije</returns>
        public bool NBS_DaLiVecUvezeno(DateTime? datum, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // False is also the result of every failure, so callers tell "not imported" from an
            // error by the error text.
            bool vecUvezeno = false;

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = Class1.EpH_GetTekstPoruke(8807);
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return vecUvezeno;
            }

            try
            {
                // The date goes as yyyy-MM-dd and is left out when null. Only the company code is
                // sent, not the language or user.
                var client = new RestClient(API.PutanjaAPI + "/api/KursnaListaNBS/DaLiVecUvezeno?" +
                    "sifra_preduzeca=" + Albeno.Init.AktivnoPreduzece.Sifra.ToString() +
                    (datum.HasValue ? "&datum=" + datum.Value.ToString("yyyy-MM-dd") : ""));
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                // Unlike the import call, the body is not parsed on an error status, so the error
                // is always the generic text.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    error = response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                else
                {
                    var jsonResponse = Newtonsoft.Json.Linq.JObject.Parse(response.Content);
                    // True only when the reply has a VecUvezeno property whose value is true; a
                    // missing property gives false. A value that cannot be read as bool throws and
                    // ends in the catch with message 8809.
                    vecUvezeno = jsonResponse["VecUvezeno"] != null && jsonResponse["VecUvezeno"].Value<bool>();
                }
            }
            catch (Exception ex)
            {
                // The message 8809 text is prefixed to the exception message.
                error = Class1.EpH_GetTekstPoruke(8809) + " " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return vecUvezeno;
        }

        /// <summary>
        /// Pregled valuta u vremenskom periodu
        /// </summary>
        /// <param name="sifraAlfa">Šifra valute (ostavi prazno za sve)</param>
        /// <param name="datumOd">Datum OD</param>
        /// <param name="datumDo">Datum DO</param>
        /// <param name="tipDizanjaGreske">Tip dizanja greške</param>
        /// <param name="error">Poruka o grešci</param>
        /// <returns>NBSPreviewValutaPeriodResultDto</returns>
        public NBSPreviewValutaPeriodResultDto NBS_PreviewValutaPeriod(string sifraAlfa, DateTime datumOd, DateTime datumDo, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            // Redovi starts as an empty list, so a result that was never filled can be enumerated
            // without a null check.
            NBSPreviewValutaPeriodResultDto retVal = new NBSPreviewValutaPeriodResultDto();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = Class1.EpH_GetTekstPoruke(8807);
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return retVal;
            }

            try
            {
                // DatumOd and DatumDo are cut to midnight with .Date, so a time of day chosen in
                // the UI does not shift the period bounds.
                var request_dto = new NBSPreviewValutaPeriodRequestDto
                {
                    SifraPreduzeca = Albeno.Init.AktivnoPreduzece.Sifra.ToString().AspToInt32(),
                    JezikId = Albeno.Init.AktivanJezik.ID.ToString().AspToInt32(),
                    SifraAlfa = sifraAlfa,
                    DatumOd = datumOd.Date,
                    DatumDo = datumDo.Date
                };

                var jsonstring = JsonConvert.SerializeObject(request_dto, Formatting.Indented);

                var client = new RestClient(API.PutanjaAPI + "/api/KursnaListaNBS/PreviewValutaPeriod");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // Parsed before the status check, as in NBS_UvozKursneListe, so the service's own
                // GreskaDetalji can become the error.
                if (!string.IsNullOrEmpty(response.Content))
                {
                    retVal = Newtonsoft.Json.Linq.JObject.Parse(response.Content).ToObject<NBSPreviewValutaPeriodResultDto>();
                }

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Falls back to the status, transport and body text when the service gave no
                    // details.
                    error = !string.IsNullOrEmpty(retVal.GreskaDetalji) ? retVal.GreskaDetalji : (response.StatusDescription + "\n" + (response.ErrorMessage != null && response.ErrorMessage.Length > 0 ? response.ErrorMessage + "\n" : "") + response.Content);
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message 8810 text is prefixed to the exception message.
                error = Class1.EpH_GetTekstPoruke(8810) + " " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends the price-list file to /api/cenovnik/upload inside a JSON body. Json.NET writes
        /// FileBytes as a Base64 string, so a 3 MB file makes a body of about 4 MB.
        /// </summary>
        public UploadCenovnikaResultDto ExportCenovnika_UploadToAzure(
            byte[] fileBytes, string fileName,int fkst876, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            UploadCenovnikaResultDto ret = new UploadCenovnikaResultDto();
            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = Class1.EpH_GetTekstPoruke(8807);
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return ret;
            }

            try
            {
                // Data is not set, so it is serialized as null next to the file bytes. The company
                // name is trimmed, and a null Naziv throws and is reported by the catch.
                var request_dto = new UploadCenovnikaRequestDto
                {
                    SifraPreduzeca = Albeno.Init.AktivnoPreduzece.Sifra.ToString().AspToInt32(),
                    JezikId = Albeno.Init.AktivanJezik.ID.ToString().AspToInt32(),
                    NazivPreduzeca=Albeno.Init.AktivnoPreduzece.Naziv.Trim(),
                    FileName = fileName,
                    KorisnikId = Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id.ToString().AspToInt32(),
                    FkSt876 = fkst876,
                    FileBytes = fileBytes
                };

                // The whole request, including the Base64 file content, is built as one string in
                // memory before sending.
                var jsonstring = JsonConvert.SerializeObject(request_dto, Formatting.Indented);
                var client = new RestClient(API.PutanjaAPI + "/api/cenovnik/upload");
                client.Timeout = int.MaxValue;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonstring, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // transport-level greška
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    // A timeout, DNS or connection failure returns here with only the transport
                    // message. There is no dialog and no exception, whatever tipDizanjaGreske is,
                    // and ret keeps its defaults.
                    error = response.ErrorMessage; // npr. Timeout
                    return ret;
                }

                // Keeps a parse failure so that the status branch below can report it when the
                // service gave no GreskaDetalji.
                string greskaCitanja = null;
                if (!string.IsNullOrEmpty(response.Content))
                {
                    try
                    {
                        ret = Newtonsoft.Json.Linq.JObject.Parse(response.Content).ToObject<UploadCenovnikaResultDto>();
                    }
                    catch (Exception jsonEx)
                    {
                        // With a 200 status, a body that fails to parse still leaves this text in
                        // error while ret stays the default result, so callers need to check both.
                        error = greskaCitanja = response.Content +" "+jsonEx.Message;
                    }
                }

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Takes the first available text: the service's GreskaDetalji, then the parse
                    // failure, then message 8899. For a 500 reply with an HTML body, parsing fails
                    // and the error becomes the HTML followed by the parser's message.
                    error = ret != null && !string.IsNullOrEmpty(ret.GreskaDetalji)
                        ? ret.GreskaDetalji                        
                        : greskaCitanja ?? Class1.EpH_GetTekstPoruke(8899);

                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;
                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, including one raised above in ThrowException mode, is
                // reported with message 8899 in front.
                error = Class1.EpH_GetTekstPoruke(8899) + " " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }

            return ret;
        }

        /// <summary>
        /// Sends the same data as a multipart form: the file goes as a part named "file" with
        /// content type text/csv, and company, language, user, file name and FkSt876 go as separate
        /// form fields, so no Base64 is involved.
        /// </summary>
        public UploadCenovnikaResultDto ExportCenovnika_UploadAsFileToAzure(
    byte[] fileBytes, string fileName, int fkst876, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            UploadCenovnikaResultDto ret = new UploadCenovnikaResultDto();

            if (string.IsNullOrEmpty(API.PutanjaAPI))
            {
                error = Class1.EpH_GetTekstPoruke(8807);
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return ret;
            }

            try
            {
                // A separate endpoint, uploadfile, receives the multipart request.
                var client = new RestClient(API.PutanjaAPI + "/api/cenovnik/uploadfile");
                client.Timeout = int.MaxValue;

                var request = new RestRequest(Method.POST);

                // ----------------------------
                // 1. FILE
                // ----------------------------
                request.AddFile(
                    "file",
                    fileBytes,
                    fileName,
                    "text/csv"
                );

                // ----------------------------
                // 2. OSTALI PARAMETRI
                // ----------------------------
                request.AddParameter("SifraPreduzeca", Albeno.Init.AktivnoPreduzece.Sifra.ToString().AspToInt32());
                // Values are added as request parameters next to the file part; the integers are
                // sent as their text form.
                request.AddParameter("NazivPreduzeca", Albeno.Init.AktivnoPreduzece.Naziv.Trim());
                request.AddParameter("JezikId", Albeno.Init.AktivanJezik.ID.ToString().AspToInt32());
                request.AddParameter("FileName", fileName);
                request.AddParameter("FkSt876", fkst876);
                request.AddParameter("KorisnikId", Albeno.Init.AktivanKorisnik.GetAktivniKorisnik.Id.ToString().AspToInt32());

                // ----------------------------
                // 3. EXECUTE
                // ----------------------------
                IRestResponse response = client.Execute(request);

                // transport-level greška
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    // Transport failures return at once with no dialog or exception, as in the
                    // JSON variant.
                    error = response.ErrorMessage;
                    return ret;
                }

                string greskaCitanja = null;
                if (!string.IsNullOrEmpty(response.Content))
                {
                    try
                    {
                        // A reply that is not a JSON object is kept as text in greskaCitanja and
                        // also written to error.
                        ret = Newtonsoft.Json.Linq.JObject.Parse(response.Content)
                            .ToObject<UploadCenovnikaResultDto>();
                    }
                    catch (Exception jsonEx)
                    {
                        error = greskaCitanja = response.Content + " " + jsonEx.Message;
                    }
                }

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Unlike the JSON variant, the error is taken from ret.Poruka, not
                    // GreskaDetalji, then from the parse failure, then from message 8899.
                    error = ret != null && !string.IsNullOrEmpty(ret.Poruka)
                        ? ret.Poruka
                        : greskaCitanja ?? Class1.EpH_GetTekstPoruke(8899);

                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from the ThrowException branch get the 8899 text
                // in front.
                error = Class1.EpH_GetTekstPoruke(8899) + " " + ex.Message;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;

                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
            }

            return ret;
        }

        /// <summary>
        /// Bypasses the service: it fetches a container SAS URL with GetAutentificationFromDB and
        /// PUTs the bytes straight into blob storage, without checking PutanjaAPI. Success shows as
        /// StatusCode 200 with Poruka holding the blob URL, while Uspesno keeps its default.
        /// fkst876 is not used in the request.
        /// </summary>
        public UploadCenovnikaResultDto ExportCenovnika_UploadDirectToAzure(byte[] fileBytes, string fileName, int fkst876, TipDizanjaGreske tipDizanjaGreske, ref string error)
        {
            UploadCenovnikaResultDto ret = new UploadCenovnikaResultDto();
            string  server = "";
            string greskaStr = "";
            bool Greska = false;
            // Fills server, greskaStr and Greska. The empty initial values matter because
            // GetAutentificationFromDB reads greskaStr.Length and server.Length.
            GetAutentificationFromDB(ref server, ref greskaStr, ref Greska);
            // Continues only when no error was flagged and a URL came back.
            if(!Greska && !string.IsNullOrEmpty(server))
            {
                string containerSasUrl = server;

                try
                {
                    // 1️⃣ Sastavi blob URL
                    string blobUrl = BuildBlobUrl(containerSasUrl, fileName);

                    // 2️⃣ Napravi HTTP PUT request (raw)
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(blobUrl);
                    request.Method = "PUT";
                    // ContentLength must equal the number of bytes written below. A null fileBytes
                    // throws here and is reported by the catch.
                    request.ContentLength = fileBytes.Length;
                    request.ContentType = "text/csv";

                    // Blob storage requires x-ms-blob-type on a Put Blob request. BlockBlob stores
                    // the file as a block blob and replaces any blob with the same name.
                    request.Headers.Add("x-ms-blob-type", "BlockBlob");

                    // 3️⃣ Upload bajtova
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(fileBytes, 0, fileBytes.Length);
                    }

                    // 4️⃣ Odgovor
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // 201 Created is the success status of Put Blob and is recorded as 200, so
                        // callers test a single value; any other status is stored as it is.
                        ret.StatusCode = (int)(response.StatusCode == System.Net.HttpStatusCode.Created ? HttpStatusCode.OK : response.StatusCode);
                        // GetResponse throws WebException for 4xx and 5xx replies, so those reach
                        // the catch with StatusCode still 0. This branch only sees other statuses
                        // that do not throw.
                        if (response.StatusCode != System.Net.HttpStatusCode.Created)
                        {
                            ret.GreskaDetalji = "Azure upload failed. Status: " + response.StatusCode;
                            error = ret.GreskaDetalji;
                            switch (tipDizanjaGreske)
                            {
                                case TipDizanjaGreske.HubieDialog:
                                    PorukaDlg.PrikaziGresku(error);
                                    break;

                                case TipDizanjaGreske.ThrowException:
                                    throw new Exception(error);
                            }
                        }
                        else
                        {
                            // The blob URL, including its SAS query, is returned in Poruka as the
                            // success marker.
                            ret.Poruka = blobUrl; // marker

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception message becomes the error; ret keeps whatever was set before
                    // the failure.
                    error = ex.Message;
                    switch (tipDizanjaGreske)
                    {
                        case TipDizanjaGreske.HubieDialog:
                            PorukaDlg.PrikaziGresku(error);
                            break;

                        case TipDizanjaGreske.ThrowException:
                            throw new Exception(error);
                    }
                }
                return ret;
            } else
            {
                // Configuration failures report the message that GetAutentificationFromDB
                // produced.
                error = greskaStr;
                switch (tipDizanjaGreske)
                {
                    case TipDizanjaGreske.HubieDialog:
                        PorukaDlg.PrikaziGresku(error);
                        break;
                    case TipDizanjaGreske.ThrowException:
                        throw new Exception(error);
                }
                return ret;

            }

        }

        /// <summary>
        /// Looks up the blob container URL in three steps. Static configuration 9664 gives a
        /// connection code, GetIdKonekcijeFromSifra turns that code into a connection id, and
        /// sp_VratiParametreKonekcije returns the parameter rows of that connection. The Podatak of
        /// the row with Fk_Stat_Stavke 6999 becomes server. Results come back through the ref
        /// arguments, and server and greskaStr must be non-null on entry because their Length is
        /// read.
        /// </summary>
        public void GetAutentificationFromDB(ref string server, ref string greskaStr, ref bool greska)
        {
            int sifraKonekcije = 0;
            // Only the first returned item is used; an empty list goes to the configuration
            // message at the end.
            var stavke = EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(9664);
            if (stavke.Count > 0)
            {

                try
                {

                    // A Naziv that is not an integer skips the lookup silently. The check further
                    // down then reports the missing server.
                    if (int.TryParse(stavke[0].Naziv, out sifraKonekcije))
                    {
                        // 3. Dohvati ID konekcije
                        int idKonekcije = GetIdKonekcijeFromSifra(sifraKonekcije);

                        // 4. Izvučenje podataka ugovora iz baze
                        try
                        {
                            SqlCommand cmdVratiParametreKonekcije = new SqlCommand();
                            cmdVratiParametreKonekcije.CommandText = "sp_VratiParametreKonekcije";
                            // A new connection on the application's connection string;
                            // SqlDataAdapter.Fill opens it and closes it again.
                            cmdVratiParametreKonekcije.Connection = new SqlConnection(Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                            cmdVratiParametreKonekcije.CommandType = CommandType.StoredProcedure;

                            // This call passes AktivnoPreduzece.ID, whereas the service calls send
                            // AktivnoPreduzece.Sifra.
                            cmdVratiParametreKonekcije.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = Albeno.Init.AktivnoPreduzece.ID;
                            cmdVratiParametreKonekcije.Parameters.Add("@jezik_id", SqlDbType.Int).Value = Albeno.Init.AktivanJezik.ID;
                            // A connection id of 0 from GetIdKonekcijeFromSifra is passed on
                            // unchanged.
                            cmdVratiParametreKonekcije.Parameters.Add("@fk_Konekcija", SqlDbType.Int).Value = idKonekcije;
                            cmdVratiParametreKonekcije.Parameters.Add("@fk_st_708", SqlDbType.Int).Value = 9689;
                            cmdVratiParametreKonekcije.Parameters.Add("@Sort", SqlDbType.Int).Value = 0;

                            SqlDataAdapter da = new SqlDataAdapter(cmdVratiParametreKonekcije);
                            DataSet ds = new DataSet();
                            da.Fill(ds);

                            // ds.Tables[0] throws when the procedure returns no result set, and
                            // the surrounding catch turns that into greska.
                            if (ds != null && ds.Tables != null && ds.Tables[0].Rows.Count > 0)
                            {
                                try
                                {
                                    // First throws when no row matches. The empty catch then
                                    // leaves server as it came in, so the length check below
                                    // reports a missing server.
                                    server = ds.Tables[0].AsEnumerable().Where(p => p["Fk_Stat_Stavke"].AspToInt32() == 6999).First()["Podatak"].ToString();
                                }
                                catch { }
                            }
                        }
                        catch (Exception e)
                        {
                            greska = true;
                            greskaStr = e.Message;
                        }
                    }
                }
                catch (Exception e)
                {
                    greska = true;
                    greskaStr = e.Message;
                }

                // ✅ 5. Provera da li server postoji
                if (greskaStr.Length == 0)
                {
                    // Only checked when no exception was recorded, so an empty server after an
                    // exception keeps the exception's text.
                    if (server.Length == 0)
                    {
                        greska = true;
                        greskaStr = "Nije definisan Azure blob server! ";
                    }
                }

            }
            else
            {
                // No configuration item means no blob connection. The message says where the
                // connection is set up.
                greska = true;
                greskaStr = "Nije podešena Azure blob storage konekcija.\n" +
                    "Forma Ažuriranje EDI konekcije i\n"+
                    "ST[876] SS[9664] - Za ministarstvo. " ;
            }
        }


        /// <summary>
        /// Returns the connection id for a code by running fn_GetIdKonekcije as a stored procedure
        /// and reading its return value. Any failure, including a missing parameter or a result
        /// that is not int, yields 0.
        /// </summary>
        private int GetIdKonekcijeFromSifra(int sifra)
        {
            int id = 0;

            try
            {
                // The connection is disposed when the block ends, on success or on an exception.
                using (SqlConnection conn = new SqlConnection(Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("fn_GetIdKonekcije", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 30;

                        // DeriveParameters asks the server for the routine's parameter list. It
                        // needs the connection opened above, and it supplies @RETURN_VALUE and
                        // @sifra_konekcije by name.
                        SqlCommandBuilder.DeriveParameters(cmd);
                        cmd.Parameters["@sifra_konekcije"].Value = sifra;

                        cmd.ExecuteNonQuery();

                        // The unboxing cast needs an int; a DBNull return value throws, which the
                        // catch turns into 0.
                        id = (int)cmd.Parameters["@RETURN_VALUE"].Value;
                    }
                }
            }
            catch
            {
                // ignore
            }

            // 0 stands for any failure, and the caller passes it on to sp_VratiParametreKonekcije.
            return id;
        }


        /// <summary>
        /// Inserts the file name between the container path and the SAS query. With containerSasUrl
        /// "base?q" and fileName "a.csv", the result is "base/a.csv?q". The file name is appended
        /// as given.
        /// </summary>
        public string BuildBlobUrl(string containerSasUrl, string fileName)
        {
            // A URL without '?' makes IndexOf return -1, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException, which the upload method reports through its catch.
            var sasSeparatorIndex = containerSasUrl.IndexOf('?');
            string baseUrl = containerSasUrl.Substring(0, sasSeparatorIndex);
            string sasQuery = containerSasUrl.Substring(sasSeparatorIndex);

            string fileUrl = baseUrl + "/" + fileName + sasQuery;

            return fileUrl;
        }



    }
}
