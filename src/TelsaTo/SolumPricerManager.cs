/*
 * Sends article price data from a DataTable to a Solum label service as JSON. Initialize must run
 * first: it builds the ISolumRequest client from the element's URL, credentials and timeout, and
 * it stores the store code and mapping code that later sends use. SendData turns each row into a
 * RowPriceData and passes it to the mapping profile chosen by the mapping code. It then wraps each
 * mapped spec with the store code, an id and a name, serializes the whole list, and maps the
 * returned status to outcome code 99 or 2. The three private profiles share the row extraction and
 * the id rule but differ in culture and in which label fields they fill.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BibliotekaKlasa.TelsaTo
{

    public class SolumPricerManager : IPricerManager
    {
        private const string clearBuffer = "";

        /// <summary>
        /// Created by Initialize; if SendData runs before Initialize, the rows are still mapped but
        /// the Request call on this null field throws a NullReferenceException.
        /// </summary>
        private ISolumRequest solumRequest;

        /// <summary>
        /// Taken from DodatniPodatak1 in Initialize and written into each item's stationCode and
        /// into the spec's STORE_CODE.
        /// </summary>
        private string storeCode;
        /// <summary>
        /// Taken from DodatniPodatak2 in Initialize; ResolveProfile compares it with "1" and "2" to
        /// pick the mapping profile.
        /// </summary>
        private string mappingCode;

        public void Initialize(EpElektronskeEtiketeElement KojiElement, int Fk_OrgJed)
        {
            // A new client is built on every Initialize call, replacing any earlier one.
            RestfulWebServiceManager service = new RestfulWebServiceManager();

            this.solumRequest = service.Create(new ApiConfiguration
            {
                PrimaryUrl = KojiElement.zBaseURL,
                ServiceModelTag = KojiElement.Model,
                ServiceUserName = KojiElement.zUserName,
                ServicePassword = KojiElement.zPassword,
                ServiceTimeout = KojiElement.zTimeout
            });

            storeCode = KojiElement.DodatniPodatak1;
            mappingCode = KojiElement.DodatniPodatak2;
        }

        public PricerManagerReceived SendData(TelsaToRequest PricerRequest)
        {
            RequestArticles listaEP = this.GetListaTelsaToSlog(PricerRequest.Podaci, storeCode, PricerRequest.ModelId, mappingCode);

            // serialize the request body to a JSON string
            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(
                                    listaEP,
                                    new Newtonsoft.Json.JsonSerializerSettings
                                    {
                                        DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore,
                                        DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat
                                    }
                                );
            // The GUID exists only locally: the request carries only the JSON body, so this id is
            // returned in the result but never reaches the service.
            string requestId = Guid.NewGuid().ToString();
            SolumResult result = this.solumRequest.Request(new RequestParametersArticles(jsonString));
            
            // A status from 1 to 299 yields 99, and anything else, including 0 or 404, yields 2;
            // for example, 200 gives 99. DisplayMessageStatus shows 99 as info and any other code
            // as an error.
            int krajnjiRezultat = 2;
            if((int)result.StatusCode > 0 &&  ((int)result.StatusCode) < 300)
            {
                krajnjiRezultat = 99;  
            }
            // The service's Description becomes the Error text on success as well as on failure.
            return new PricerManagerReceived(result.Description, requestId, krajnjiRezultat);
        }

        /// <summary>
        /// Build a "dd.MM.yyyy - dd.MM.yyyy" range from two DateTime columns.
        /// When both columns are set, the From date is shortened to "dd.MM.".
        /// Returns string.Empty if both columns are null.
        /// </summary>
        private static string BuildDateRange(DataRow r, string fromCol, string toCol)
        {
            string range = string.Empty;
            // IsNull throws if the column is missing from the table, and Convert.ToDateTime throws
            // on a non-date value; neither is caught here or in ExtractRowPriceData.
            if (!r.IsNull(fromCol))
            {
                range = Convert.ToDateTime(r[fromCol]).ToString("dd.MM.yyyy");
            }
            if (!r.IsNull(toCol))
            {
                if (!string.IsNullOrEmpty(range))
                {
                    // Keeps the first six characters, "dd.MM.", of the From date, which drops its
                    // year.
                    range = range.Substring(0, 6);
                }
                // When From is null the result starts with the separator, as " - dd.MM.yyyy"; when
                // To is null, the full From date stands alone.
                range = range + " - " + Convert.ToDateTime(r[toCol]).ToString("dd.MM.yyyy");
            }
            return range;
        }

        /// <summary>
        /// Extract all the price/markup nullable columns from the DataTable row
        /// in a single place, so the mappers don't repeat them.
        /// Missing or invalid values default to price=0 and date=DateTime.Now.
        /// </summary>
        private RowPriceData ExtractRowPriceData(System.Data.DataRow r)
        {
            RowPriceData p = new RowPriceData();
            // Each cast unboxes, so it succeeds only when the column holds a boxed decimal;
            // DBNull, a missing column or another numeric type such as double throws and falls
            // back to 0.
            try { p.Regular     = (decimal)r["Cena"]; }                  catch { p.Regular     = 0; }
            try { p.Akcija      = (decimal)r["Cena_Akcija"]; }           catch { p.Akcija      = 0; }
            try { p.Precrtana   = (decimal)r["Cena_Precrtana"]; }        catch { p.Precrtana   = 0; }
            try { p.Loyalty     = (decimal)r["Cena_Akcija_Loyalty"]; }   catch { p.Loyalty     = 0; }
            try { p.Koeficient  = (decimal)r["DodatniPodatakNUMERIC1"]; } catch { p.Koeficient  = 0; }
            try { p.Bodovi      = (decimal)r["DodatniPodatakNUMERIC2"]; } catch { p.Bodovi      = 0; }
            try { p.TopArtikal  = (decimal)r["DodatniPodatakNUMERIC3"]; } catch { p.TopArtikal  = 0; }
            // A missing or unconvertible PAC date becomes the current local time, which the
            // default and Idea profiles print as dd.MM.yyyy.
            try { p.DatumPAC    = Convert.ToDateTime(r["DatumPAC"]); }   catch { p.DatumPAC    = DateTime.Now; }

            p.DatumAkcijaRange  = BuildDateRange(r, "DatumOD_Akcija",         "DatumDO_Akcija");
            p.DatumLoyaltyRange = BuildDateRange(r, "DatumOD_Akcija_Loyalty", "DatumDO_Akcija_Loyalty");
            p.DatumBodoviRange  = BuildDateRange(r, "DodatniPodatakDATETIME1", "DodatniPodatakDATETIME2");
            // This call is not wrapped in try, so a missing DodatniPodatakSTRING2 column throws; a
            // DBNull value becomes an empty string before formatting.
            p.NajnizaCena       = FormatHelper.ToDecimalString(r["DodatniPodatakSTRING2"].ToString());
            return p;
        }

        /// <summary>
        /// Picks the article identifier by model id:
        /// 1 = Sifra, 2 = Barkod, anything else = Fk_Artikal.
        /// </summary>
        private static string ResolveDataListId(DataRow r, int modelId)
        {
            // The default and Idea profiles also use this for ARTICLE_ID, so with those profiles
            // the spec id and the dataList id match.
            if (modelId == 1) return r["Sifra"].ToString();
            if (modelId == 2) return r["Barkod"].ToString();
            return r["Fk_Artikal"].ToString();
        }

        /// <summary>
        /// Centralized mapper lookup keyed by the mappingCode setting
        /// ("1" ClientA, "2" Idea, anything else default).
        /// </summary>
        private static IArticleMappingProfile ResolveProfile(string mappingCode)
        {
            // Uses ordinal equality, so null, "0", " 1" or any other value falls through to the
            // default profile.
            if (mappingCode == "1") return new ClientAMappingProfile();
            if (mappingCode == "2") return new IdeaMappingProfile();
            return new DefaultMappingProfile();
        }

        private RequestArticles GetListaTelsaToSlog(DataTable xTabela, string storeCode, int ModelId, string mappingCode)
        {
            // dataList is always initialized, so even a null table serializes as an empty list,
            // and SendData still sends it.
            RequestArticles listaPricer = new RequestArticles();
            listaPricer.dataList = new List<RequestArticlesDataList>();

            if (xTabela == null) return listaPricer;

            // One profile instance serves every row of this call.
            IArticleMappingProfile profile = ResolveProfile(mappingCode);

            foreach (DataRow r in xTabela.Rows)
            {
                RowPriceData priceData = ExtractRowPriceData(r);
                // Price data is extracted before mapping, so every profile sees the same fallbacks
                // for bad or missing values.
                RequestArticlesData spec = profile.Map(r, priceData, storeCode, ModelId);

                RequestArticlesDataList dataListItem = new RequestArticlesDataList();
                dataListItem.stationCode = storeCode;
                // The outer id follows ModelId even when the profile picks a different ARTICLE_ID.
                dataListItem.id = ResolveDataListId(r, ModelId);
                dataListItem.name = r["Naziv"].ToString();
                dataListItem.data = spec;

                listaPricer.dataList.Add(dataListItem);
            }

            return listaPricer;
        }
        /// <summary>
        /// Matches model 2 in TelsaToManagerFactory.
        /// </summary>
        public int ModelElektronskihEtiketa { get { return 2; } }

        public PricerManagerReceived ProveraStatusaPoRequestu(string PricerRequestId)
        {
            // Returns code 2, so DisplayMessageStatus shows this fixed message as an error.
            return new PricerManagerReceived("Metod nije predviđen za ovaj model automatskog upravljana etiketama", PricerRequestId, 2);
        }


        public void DisplayMessageStatus(PricerManagerReceived received)
        {
            // Only 99 shows an info dialog; every other code, including the 2 from
            // ProveraStatusaPoRequestu, shows the text as an error.
            if (received.KrajnjiRezultat == 99)
            {
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku(received.Error);
            }
            else
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(received.Error);
        }

        /// <summary>
        /// Bundles the (Cena, Cena_Akcija, Cena_Precrtana, Cena_Akcija_Loyalty),
        /// plus markup coefficient, loyalty points, TOP flag, date range strings
        /// and the lowest price formatted string, all extracted from one DataRow.
        /// </summary>
        private class RowPriceData
        {
            public decimal Regular;
            public decimal Akcija;
            public decimal Precrtana;
            public decimal Loyalty;
            /// <summary>
            /// The mappers multiply each price by this to fill the markup fields; it is 0 when
            /// missing, which leaves those fields blank.
            /// </summary>
            public decimal Koeficient;
            public decimal Bodovi;
            /// <summary>
            /// Only its sign matters to the mappers: a value above 0 prints "*" as A_MARKER.
            /// </summary>
            public decimal TopArtikal;
            public DateTime DatumPAC;
            public string DatumAkcijaRange;
            public string DatumLoyaltyRange;
            public string DatumBodoviRange;
            /// <summary>
            /// Produced by FormatHelper.ToDecimalString from a text column; the mappers only test
            /// it for emptiness.
            /// </summary>
            public string NajnizaCena;
        }

        /// <summary>
        /// Substitutes <c>{Token}</c> placeholders in a template with values from
        /// a dictionary. If any placeholder that appears in the template has a
        /// matching entry whose value is empty, the whole template returns string.Empty.
        /// </summary>
        private static class LabelText
        {
            public static string Format(string template, System.Collections.Generic.Dictionary<string, string> values)
            {
                string result = template;
                foreach (System.Collections.Generic.KeyValuePair<string, string> kv in values)
                {
                    string token = "{" + kv.Key + "}";
                    // Tokens that are absent from the template are skipped even when their value
                    // is empty, so an empty PROC does not blank TplRegularText.
                    if (result.IndexOf(token, System.StringComparison.Ordinal) < 0) continue;
                    // A null value counts as empty too: for "-{PROC}%", PROC "15" gives "-15%",
                    // while PROC "" returns string.Empty at once.
                    if (string.IsNullOrEmpty(kv.Value)) return string.Empty;
                    result = result.Replace(token, kv.Value);
                }
                // Placeholders that have no dictionary key stay in the output unchanged.
                return result;
            }
        }

        /// <summary>
        /// The base mapper. mappingCode "0" = default.
        /// </summary>
        private class DefaultMappingProfile : IArticleMappingProfile
        {
            private readonly System.Globalization.CultureInfo _culture;

            public DefaultMappingProfile()
            {
                // In de-DE, N2 output uses "." for thousands and "," for decimals, so 1234.5
                // becomes "1.234,50".
                _culture = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
            }

            public System.Globalization.CultureInfo Culture { get { return _culture; } }

            public string ResolveArticleId(DataRow r, int modelId)
            {
                return SolumPricerManager.ResolveDataListId(r, modelId);
            }

            public RequestArticlesData Map(DataRow r, RowPriceData p, string storeCode, int modelId)
            {
                RequestArticlesData spec = new RequestArticlesData();
                spec.STORE_CODE           = storeCode;
                spec.ITEM_NAME            = r["Naziv"].ToString();
                spec.ALIAS                = r["DodatniPodatakSTRING3"].ToString();
                spec.ARTICLE_ID           = ResolveArticleId(r, modelId);
                spec.BARCODE              = r["Barkod"].ToString();
                spec.R_MARKER             = r["Sifra"].ToString();   // assigned to be printed as MPN number
                spec.NFC_URL              = r["DodatniPodatakSTRING1"].ToString();
                spec.DISPLAY_TYPE         = r["Stat_JME"].ToString();
                // LIST_PRICE is always filled, even as "0,00" when Cena was missing; the other
                // prices stay blank unless they are positive.
                spec.LIST_PRICE           = p.Regular.ToString("N2", Culture);
                spec.SALE_PRICE           = p.Akcija > 0 ? p.Akcija.ToString("N2", Culture) : "";
                spec.CATEGORY1            = p.Loyalty > 0 ? p.Loyalty.ToString("N2", Culture) : "";
                spec.A_MARKER             = p.TopArtikal > 0 ? "*" : "";
                spec.DISPLAY_TYPE2        = p.Precrtana > 0 ? p.Precrtana.ToString("N2", Culture) : "";
                spec.DISPLAY_TYPE3        = r["Fk_Artikal"].ToString();   // assigned to be printed as position number
                spec.ETC_0                = p.DatumPAC.ToString("dd.MM.yyyy");
                spec.ETC_1                = !string.IsNullOrEmpty(p.DatumAkcijaRange) ? p.DatumAkcijaRange : "";
                spec.ETC_2                = !string.IsNullOrEmpty(p.DatumLoyaltyRange) ? p.DatumLoyaltyRange : "";
                // Each markup is the coefficient times a price: a coefficient of 2 and a price of
                // 3.50 give "7,00"; a zero coefficient or price leaves the field blank.
                spec.ETC_3                = (p.Koeficient * p.Regular) > 0 ? (p.Koeficient * p.Regular).ToString("N2", Culture) : "";
                spec.ETC_4                = (p.Koeficient * p.Akcija) > 0 ? (p.Koeficient * p.Akcija).ToString("N2", Culture) : "";
                spec.ETC_5                = (p.Koeficient * p.Loyalty) > 0 ? (p.Koeficient * p.Loyalty).ToString("N2", Culture) : "";
                spec.ETC_6                = (p.Koeficient * p.Precrtana) > 0 ? (p.Koeficient * p.Precrtana).ToString("N2", Culture) : "";
                if (p.Bodovi > 0)
                {
                    // N0 is formatted without Culture, so it follows the thread's current culture;
                    // the points date range is written only when there are positive points.
                    spec.ETC_7 = p.Bodovi.ToString("N0");
                    spec.ETC_8 = !string.IsNullOrEmpty(p.DatumBodoviRange) ? p.DatumBodoviRange : "";
                }
                else
                {
                    spec.ETC_7     = "";
                    spec.ETC_8 = "";
                }
                // An empty or null lowest price is passed through as it is rather than prefixed.
                spec.ETC_9 = !string.IsNullOrEmpty(p.NajnizaCena) ? ("Najniža cena " + p.NajnizaCena) : p.NajnizaCena;
                return spec;
            }
        }

        private class IdeaMappingProfile : IArticleMappingProfile
        {
            // Label template format strings. A placeholder with an empty value
            // makes LabelText.Format return string.Empty for that whole line.
            private const string TplRegularText  = "Redovna cena: {CENA} {VAL}/{JME}";
            private const string TplLowestText      = "Najniža cena: {CENA} {VAL}/{JME}";
            /// <summary>
            /// The unit price uses STATJME, not JME; CATEGORY3 to CATEGORY5 fill it with the markup
            /// prices.
            /// </summary>
            private const string TplUnitPrice = "{CENA} {VAL}/{STATJME}";
            private const string TplDiscount  = "-{PROC}%";
            private readonly System.Globalization.CultureInfo _culture;

            public IdeaMappingProfile()
            {
                _culture = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
            }

            public System.Globalization.CultureInfo Culture { get { return _culture; } }

            public string ResolveArticleId(DataRow r, int modelId)
            {
                return SolumPricerManager.ResolveDataListId(r, modelId);
            }

            private string Money(decimal v)
            {
                // empty string unless positive, otherwise N2.
                return v > 0 ? v.ToString("N2", Culture) : "";
            }

            // 100 - (promo * 100 / regular), rounded with MidpointRounding.AwayFromZero.
            private static string Percent(decimal regular, decimal promo)
            {
                // Blank unless both prices are positive and the promo price is below the regular
                // price.
                if (regular <= 0 || promo <= 0 || promo >= regular) return "";
                // Regular 3 and promo 2 give 100 - 66.67 = 33.33, which becomes 33; regular 8 and
                // promo 7 give exactly 12.5, which rounds away from zero to 13.
                int percent = (int)Math.Round(100m - ((promo * 100m) / regular), 0, MidpointRounding.AwayFromZero);
                // Tiny discounts that round to 0 are blank too: regular 1000 and promo 999.99 give
                // 0.001, which rounds to 0.
                return percent > 0 ? percent.ToString() : "";
            }

            private static System.Collections.Generic.Dictionary<string, string> Tokens(
                string cena, string val, string jme, string statJme, string proc)
            {
                // All five keys are always present; Format ignores those the template does not
                // use, so an empty value blanks only templates that contain its token.
                var d = new System.Collections.Generic.Dictionary<string, string>();
                d["CENA"]     = cena;
                d["VAL"]      = val;
                d["JME"]      = jme;
                d["STATJME"]  = statJme;
                d["PROC"]     = proc;
                return d;
            }

            public RequestArticlesData Map(DataRow r, RowPriceData p, string storeCode, int modelId)
            {
                RequestArticlesData spec = new RequestArticlesData();

                string val     = r["DodatniPodatakSTRING1"].ToString().Trim();
                string jme     = r["JME"].ToString().Trim();                          // osnovna mera
                string statJme = r["Stat_JME"].ToString().Trim();                     // statistička mera
                // Trimmed, case-insensitive comparison: "kg" and " KG" count as equal, so no
                // unit-price texts are produced for them.
                bool   isMultiple        = string.Compare(jme, statJme, StringComparison.OrdinalIgnoreCase) != 0;

                spec.STORE_CODE    = storeCode;
                spec.ITEM_NAME     = r["Naziv"].ToString();
                spec.ALIAS        = r["DodatniPodatakSTRING3"].ToString();
                spec.ARTICLE_ID    = ResolveArticleId(r, modelId);
                spec.BARCODE       = r["Barkod"].ToString();
                spec.R_MARKER      = r["Sifra"].ToString();
                // Unlike the default profile, this profile sends the trimmed unit.
                spec.DISPLAY_TYPE  = statJme;
                spec.DISPLAY_TYPE2 = Money(p.Precrtana);
                spec.DISPLAY_TYPE3 = r["Fk_Artikal"].ToString();
                spec.LIST_PRICE    = p.Regular.ToString("N2", Culture);
                spec.SALE_PRICE    = Money(p.Akcija);
                spec.CATEGORY1     = Money(p.Loyalty);
                spec.A_MARKER      = p.TopArtikal > 0 ? "*" : "";

                spec.ETC_0 = p.DatumPAC.ToString("dd.MM.yyyy");
                spec.ETC_1 = !string.IsNullOrEmpty(p.DatumAkcijaRange)  ? p.DatumAkcijaRange  : "";
                spec.ETC_2 = !string.IsNullOrEmpty(p.DatumLoyaltyRange) ? p.DatumLoyaltyRange : "";

                // Computed once and reused both as ETC_3 to ETC_5 and as the prices inside the
                // unit-price texts.
                string markupCena  = Money(p.Koeficient * p.Regular);
                string markupAkcija = Money(p.Koeficient * p.Akcija);
                string markupLoyalty = Money(p.Koeficient * p.Loyalty);
                spec.ETC_3 = markupCena;
                spec.ETC_4 = markupAkcija;
                spec.ETC_5 = markupLoyalty;

                // Label texts; an empty discount percentage leaves the line empty.
                spec.ETC_6 = LabelText.Format(TplRegularText,
                    Tokens(p.Regular.ToString("N2", Culture), val, jme, statJme, ""));
                // ETC_7 and ETC_8 hold the promo and loyalty discounts against the regular price
                // as "-N%", built by Percent.
                spec.ETC_7 = LabelText.Format(TplDiscount,
                    Tokens("", "", "", "", Percent(p.Regular, p.Akcija)));
                spec.ETC_8 = LabelText.Format(TplDiscount,
                    Tokens("", "", "", "", Percent(p.Regular, p.Loyalty)));
                // ETC_9 is blank when the lowest price, val or jme is empty; ETC_6 blanks only on
                // an empty val or jme, because its CENA is always formatted, even as "0,00".
                spec.ETC_9 = LabelText.Format(TplLowestText,
                    Tokens(p.NajnizaCena, val, jme, statJme, ""));

                // CATEGORY2: PROMO_LOYALTY when both promo and loyalty prices exist, then PROMO, else REGULAR.
                string category2;
                // A loyalty price without a promo price still gives REGULAR.
                if (p.Akcija > 0 && p.Loyalty > 0) category2 = "PROMO_LOYALTY";
                else if (p.Akcija > 0)             category2 = "PROMO";
                else                               category2 = "REGULAR";
                spec.CATEGORY2 = category2;

                // Unit-price texts -- only when JME differs from STATJME.
                spec.CATEGORY3 = isMultiple ? LabelText.Format(TplUnitPrice, Tokens(markupCena,  val, jme, statJme, "")) : "";
                // Each unit-price text is also blank when its markup is blank, because Format
                // returns empty for an empty CENA.
                spec.CATEGORY4 = isMultiple ? LabelText.Format(TplUnitPrice, Tokens(markupAkcija, val, jme, statJme, "")) : "";
                spec.CATEGORY5 = isMultiple ? LabelText.Format(TplUnitPrice, Tokens(markupLoyalty, val, jme, statJme, "")) : "";
                spec.UNIT_PRICE_UNIT = jme;
                // NFC_URL is sent explicitly empty; this profile uses DodatniPodatakSTRING1 as the
                // VAL token instead.
                spec.NFC_URL = "";
                return spec;
            }
        }

        private class ClientAMappingProfile : IArticleMappingProfile
        {
            private readonly System.Globalization.CultureInfo _culture;
            public ClientAMappingProfile()
            {
                _culture = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
                // Each constructor creates its own culture instance, so these changes affect only
                // this profile: 1234.5 formats as "1234.50".
                _culture.NumberFormat.NumberGroupSeparator = "";
                _culture.NumberFormat.NumberDecimalSeparator = ".";
            }

            public System.Globalization.CultureInfo Culture { get { return _culture; } }

            public string ResolveArticleId(DataRow r, int modelId)
            {
                // Always Sifra, whatever modelId is. The dataList id in GetListaTelsaToSlog still
                // follows modelId.
                return r["Sifra"].ToString();
            }

            public RequestArticlesData Map(DataRow r, RowPriceData p, string storeCode, int modelId)
            {
                RequestArticlesData spec = new RequestArticlesData();
                spec.STORE_CODE           = storeCode;
                spec.ITEM_NAME            = r["Naziv"].ToString();
                spec.ARTICLE_ID           = ResolveArticleId(r, modelId);
                spec.BARCODE              = r["Barkod"].ToString();
                spec.R_MARKER             = r["Sifra"].ToString();   // assigned to be printed as MPN number
                spec.DISPLAY_TYPE         = r["Stat_JME"].ToString();
                spec.LIST_PRICE           = p.Regular.ToString("N2", Culture);
                // Without a promo price, the sale price repeats the regular price instead of
                // staying blank.
                spec.SALE_PRICE           = p.Akcija > 0 ? p.Akcija.ToString("N2", Culture) : p.Regular.ToString("N2", Culture);
                if (p.Akcija > 0)
                {
                    // Left unset when there is no promo price; ALIAS, NFC_URL and DISPLAY_TYPE3
                    // are never assigned by this profile.
                    spec.CATEGORY1 = "2"; // assigned to be switched between standard and special layouts                    
                }
                spec.A_MARKER             = p.TopArtikal > 0 ? "*" : "";
                spec.DISPLAY_TYPE2        = p.Precrtana > 0 ? p.Precrtana.ToString("N2", Culture) : "";
                // ETC_0 carries the same "2"/"0" switch as CATEGORY1 instead of the PAC date,
                // which this profile does not use.
                spec.ETC_0                = p.Akcija > 0 ? "2" : "0";
                spec.ETC_1                = !string.IsNullOrEmpty(p.DatumAkcijaRange) ? p.DatumAkcijaRange : "";
                spec.ETC_2                = !string.IsNullOrEmpty(p.DatumLoyaltyRange) ? p.DatumLoyaltyRange : "";
                spec.ETC_3                = (p.Koeficient * p.Regular) > 0 ? (p.Koeficient * p.Regular).ToString("N2", Culture) : "";
                spec.ETC_4                = (p.Koeficient * p.Akcija) > 0 ? (p.Koeficient * p.Akcija).ToString("N2", Culture) : "";
                spec.ETC_5                = (p.Koeficient * p.Loyalty) > 0 ? (p.Koeficient * p.Loyalty).ToString("N2", Culture) : "";
                spec.ETC_6                = (p.Koeficient * p.Precrtana) > 0 ? (p.Koeficient * p.Precrtana).ToString("N2", Culture) : "";
                if (p.Bodovi > 0)
                {
                    // Same points handling as the default profile, with N0 in the current culture.
                    spec.ETC_7 = p.Bodovi.ToString("N0");
                    spec.ETC_8 = !string.IsNullOrEmpty(p.DatumBodoviRange) ? p.DatumBodoviRange : "";
                }
                else
                {
                    spec.ETC_7     = "";
                    spec.ETC_8 = "";
                }
                spec.ETC_9 = !string.IsNullOrEmpty(p.NajnizaCena) ? ("Najniža cena " + p.NajnizaCena) : p.NajnizaCena;
                return spec;
            }
        }

        /// <summary>
        /// Strategy for mapping an article row to the label data fields:
        /// culture for numeric formatting, article id resolution and field mapping
        /// can differ between profiles without changing the DTO schema.
        /// Profiles are selected by ResolveProfile.
        /// </summary>
        private interface IArticleMappingProfile
        {
            /// <summary>
            /// Each implementation builds its own culture in its constructor and formats its N2
            /// price strings with it.
            /// </summary>
            System.Globalization.CultureInfo Culture { get; }
            string ResolveArticleId(DataRow r, int modelId);
            RequestArticlesData Map(DataRow r, RowPriceData p, string storeCode, int modelId);
        }
    }
}
