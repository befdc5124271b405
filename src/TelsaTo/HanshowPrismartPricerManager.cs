/*
 * Converts article price rows from a DataTable into PriSmart requests for electronic shelf labels,
 * posts them through a REST client and reports the outcome. Initialize must run first: it builds
 * the request client from the element's settings and stores the store codes and batch flag that
 * every later call reads. SendData picks one of two paths, and both build the request object
 * through GetListaTelsaToSlog. The full path posts everything in one call, while the batch path
 * splits the items into packets of at most 10000 and posts them one after another. Both return a
 * PricerManagerReceived whose result code is 99 on success and 2 on failure, and
 * DisplayMessageStatus shows its message as info or error by that same code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Albeno.Windows.Controls;
using Newtonsoft.Json;
using System.Text;

namespace BibliotekaKlasa.TelsaTo
{
    public class HanshowPrismartPricerManager : IPricerManager
    {
        private const string clearBuffer = "";
        /// <summary>
        /// Assigned only in Initialize; until then it is null and any SendData call fails on it.
        /// </summary>
        private IHanshowPriSmartRequest request;
        private string storeCode;
        private string customerStoreCode; // Po specifikaciji: customerStoreCode = UserName
        /// <summary>
        /// True only when DodatniPodatak2 is exactly "1"; any other value, including null, selects
        /// the single-call full send.
        /// </summary>
        private bool useBatch; // DodatniPodatak2 = "1" za batch mod

        public void Initialize(EpElektronskeEtiketeElement KojiElement, int Fk_OrgJed)
        {
            RestfulWebServiceManager manager = new RestfulWebServiceManager();
            // Every connection setting comes from the element, so one manager instance talks to
            // one endpoint with one set of credentials.
            request = manager.CreatePriSmart(new ApiConfiguration()
            {
                PrimaryUrl = KojiElement.zBaseURL,
                ServiceModelTag = KojiElement.Model,
                ServiceUserName = KojiElement.zUserName,
                ServicePassword = KojiElement.zPassword,
                ServiceTimeout = KojiElement.zTimeout
            });

            this.storeCode = KojiElement.DodatniPodatak1;
            this.customerStoreCode = KojiElement.zUserName; // Po specifikaciji: customerStoreCode mora biti isti kao userName
            // These three fields are read later by GetListaTelsaToSlog and SendData, which is why
            // Initialize has to precede them.
            this.useBatch = KojiElement.DodatniPodatak2 == "1";
        }

        /// <summary>
        /// Puni slanje svih artikala u jednom API pozivu (za tačno 1 paket)
        /// </summary>
        private PricerManagerReceived SendDataFull(TelsaToRequest PricerRequest)
        {
            ReguestArticlesHanshowPriSmart zahtev = GetListaTelsaToSlog(PricerRequest.Podaci, storeCode, PricerRequest.ModelId);
            // DefaultValueHandling.Ignore leaves out properties at their default value, so zero
            // prices and null strings are not written, while empty strings such as callbackUrl ""
            // are still serialized.
            var settings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            string json = JsonConvert.SerializeObject(zahtev, settings);
            // This GUID is made locally and is not part of the posted JSON; it is only returned as
            // the request identifier.
            string uniqueIdentifier = Guid.NewGuid().ToString();

            var result = request.Request(new RequestParametersHanshowPriSmart(json));

            // The result starts as failure code 2 and becomes 99 only on a Success status. There
            // is no empty check here, so a null or empty table still posts a request with an empty
            // item list.
            int finalResult = 2;
            if(result.StatusCode == HttpHanshowPriSmartStatusCode.Success) finalResult = 99;

            return new PricerManagerReceived(result.Description, uniqueIdentifier, finalResult);
        }

        /// <summary>
        /// Batch slanje - deli artikle na pakete od maksimalno 10000 (za izmenu 1 po potrebi, više paketa)
        /// </summary>
        private PricerManagerReceived SendDataBatch(TelsaToRequest PricerRequest)
        {
            const int batchSize = 10000;

            ReguestArticlesHanshowPriSmart zahtev = GetListaTelsaToSlog(PricerRequest.Podaci, storeCode, PricerRequest.ModelId);
            // Nothing is posted when there are no items; the call reports 99 with an empty
            // identifier.
            if (zahtev == null || zahtev.items == null || zahtev.items.Count == 0)
            {
                return new PricerManagerReceived("Nema podataka za slanje.", string.Empty, 99);
            }

            // Items are grouped by index / batchSize while keeping their order, e.g. 25000 items
            // give groups 0, 1 and 2 of 10000, 10000 and 5000 items.
            var batches = zahtev.items
                .Select((item, index) => new { item, index })
                .GroupBy(x => x.index / batchSize)
                .Select(g => g.Select(x => x.item).ToList())
                .ToList();

            // Taken before the loop because the loop replaces zahtev.items with each packet,
            // leaving only the last packet there afterwards.
            int totalItems = zahtev.items.Count;
            int successCount = 0;
            int errorCount = 0;
            StringBuilder errorMessages = new StringBuilder();

            var settings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };

            for (int i = 0; i < batches.Count; i++)
            {
                // Each packet has its own try, so a thrown exception is counted as one failed
                // packet and the loop goes on with the next.
                try
                {
                    zahtev.items = batches[i];
                    // The same header object is reused for every packet, and each packet gets a
                    // fresh batchNo before it is serialized.
                    zahtev.batchNo = Guid.NewGuid().ToString();
                    
                    string json = JsonConvert.SerializeObject(zahtev, settings);
                    var result = request.Request(new RequestParametersHanshowPriSmart(json));

                    if (result.StatusCode == HttpHanshowPriSmartStatusCode.Success)
                    {
                        successCount++;
                    }
                    else
                    {
                        errorCount++;
                        errorMessages.AppendLine(string.Format("Paket {0}/{1} ({2} artikala) - GREŠKA: {3}", 
                            i + 1, batches.Count, batches[i].Count, result.Description));
                    }
                }
                catch (Exception ex)
                {
                    errorCount++;
                    errorMessages.AppendLine(string.Format("Paket {0}/{1} ({2} artikala) - IZUZETAK: {3}", 
                        i + 1, batches.Count, batches[i].Count, ex.Message));
                }

                // The pause follows every packet, the last one included, so three packets add
                // about 600 ms.
                Thread.Sleep(200);
            }

            // All packets succeeding gives 99 with a new GUID; any failure gives 2 with an empty
            // identifier, and the message tells whether all or only some packets failed.
            if (errorCount == 0)
                return new PricerManagerReceived(string.Format("Uspešno poslato {0} artikala u {1} paketa.", totalItems, batches.Count), Guid.NewGuid().ToString(), 99);
            else if (successCount == 0)
                return new PricerManagerReceived(string.Format("Svi paketi neuspešni ({0}/{1}):\n{2}", errorCount, batches.Count, errorMessages.ToString()), string.Empty, 2);
            else
                return new PricerManagerReceived(string.Format("Delimično uspešno. Uspešno: {0} paketa, Neuspešno: {1} paketa.\n{2}", successCount, errorCount, errorMessages.ToString()), string.Empty, 2);
        }

        public PricerManagerReceived SendData(TelsaToRequest PricerRequest)
        {
            // The mode was fixed in Initialize, so all calls on one instance take the same path.
            if (useBatch)
                return SendDataBatch(PricerRequest);
            return SendDataFull(PricerRequest);
        }

        /// <summary>
        /// Pretvara DataTable u ReguestArticlesHanshowPriSmart objekat sa svim podacima za PriSmart API
        /// </summary>
        private ReguestArticlesHanshowPriSmart GetListaTelsaToSlog(DataTable xTabela, string storeCode, int ModelId)
        {
            // Header fields are shared by all packets; customerStoreCode and storeCode are also
            // copied into every item further down.
            var restClientParametarData = new ReguestArticlesHanshowPriSmart();
            
            // Po specifikaciji: customerStoreCode = UserName
            restClientParametarData.customerStoreCode = customerStoreCode;
            // storeCode = DodatniPodatak1
            restClientParametarData.storeCode = storeCode;
            restClientParametarData.callbackUrl = string.Empty; // Po specifikaciji: uvek callbackUrl: ""

            List<RequestArticlesDataHanshowPriSmart> lstArtikli = new List<RequestArticlesDataHanshowPriSmart>();
            RequestArticlesDataHanshowPriSmart artikal;
            // The de-DE culture writes N2 text with a dot for thousands and a comma for decimals,
            // e.g. 1234.5 becomes "1.234,50".
            var hrCulture = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");

            // A null table yields an empty, non-null items list.
            if (xTabela != null)
            {
                foreach (DataRow rw in xTabela.Rows)
                {
                    artikal = new RequestArticlesDataHanshowPriSmart();
                    artikal.IIS_COMMAND = "COMPLETE_UPDATE";
                    
                    // Postavi SKU u zavisnosti od modela
                    if (ModelId == 1)
                    {
                        // ModelId picks the sku source: 1 uses Sifra, 2 uses Barkod, any other
                        // value uses Fk_Artikal.
                        artikal.sku = rw["Sifra"].ToString();
                    }
                    else if (ModelId == 2)
                    {
                        artikal.sku = rw["Barkod"].ToString();
                    }
                    else
                    {
                        artikal.sku = rw["Fk_Artikal"].ToString();
                    }
                    
                    artikal.ean = rw["Barkod"].ToString();
                    artikal.itemShortName = rw["Naziv"].ToString();
                    artikal.itemName = rw["DodatniPodatakSTRING3"].ToString();//dopuna naziva
                    artikal.freshItemCode = rw["Sifra"].ToString();
                    artikal.rsrvTxt14 = rw["DodatniPodatakSTRING1"].ToString();//barkodovi za artikle koja dele cenu
                    artikal.unit = rw["JME"].ToString(); // prodajna jedinica mere - kg, kom, m3 itd
                    artikal.rsrvTxt5 = rw["Stat_JME"].ToString(); // statistička jedinica mere 
                    artikal.rsrvDec5 = 0.0M; // cena dobavljača bez poreza

                    // All price inputs start at zero so that later checks against > 0 treat
                    // missing values as absent.
                    decimal dCena_Akcija = 0.0M, dCena = 0.0M , dCena_Uvecana = 0.0M, dCena_Akcija_Loyalty = 0.0M, dDodatniPodatakNUMERIC3 = 0.0M, dMarzaProcenat = 0.0M;
                    
                    // Cena iz cenovnika
                    // Cena iz cenovnika - price1
                    try { dCena = (decimal)rw["Cena"]; }
                    catch { dCena = 0.0M; }
                    // The cast throws for DBNull, a missing column or a non-decimal column type,
                    // and the catch turns that into 0. Rounding is away from zero, so 2.345
                    // becomes 2.35; the N2 text is made from the unrounded value but also shows
                    // two decimals.
                    artikal.price1 = decimal.Round(dCena, 2, MidpointRounding.AwayFromZero);
                    artikal.price1Description = "cena cenovnik";
                    artikal.rsrvTxt6 = dCena.ToString("N2", hrCulture);
                    
                    // Akcijska cena za ceo asortiman (price2)
                    try { dCena_Akcija = (decimal)rw["Cena_Akcija"]; }
                    catch { dCena_Akcija = 0.0M; }
                    if (dCena_Akcija > 0)
                    {
                        artikal.price2 = decimal.Round(dCena_Akcija, 2, MidpointRounding.AwayFromZero);
                        artikal.price2Description = "akcijska cena";
                        artikal.rsrvTxt7 = dCena_Akcija.ToString("N2", hrCulture);
                        // Discount percent relative to the list price: price 200 and promo 150
                        // give 100 - 75 = 25. A zero list price gives 0 instead of dividing by
                        // zero.
                        artikal.rsrvInt4 = dCena != 0 ? (int)decimal.Round(100 - (dCena_Akcija * 100 / dCena), 0, MidpointRounding.AwayFromZero) : 0;
                    }
                    else
                    {
                        artikal.price2 = 0.0M;
                        artikal.price2Description = string.Empty;
                        artikal.rsrvTxt7 = string.Empty;
                        artikal.rsrvInt4 = 0;
                    }
                    
                    // Akcijska cena Loyalty za ceo asortiman (price3)
                    try { dCena_Akcija_Loyalty = (decimal)rw["Cena_Akcija_Loyalty"]; }
                    catch { dCena_Akcija_Loyalty = 0.0M; }
                    if (dCena_Akcija_Loyalty > 0)
                    {
                        artikal.price3 = decimal.Round(dCena_Akcija_Loyalty, 2, MidpointRounding.AwayFromZero);
                        artikal.price3Description = "loyalty cena";
                        artikal.rsrvTxt8 = dCena_Akcija_Loyalty.ToString("N2", hrCulture);
                        artikal.rsrvInt5 = dCena != 0 ? (int)decimal.Round(100 - (dCena_Akcija_Loyalty * 100 / dCena), 0, MidpointRounding.AwayFromZero) : 0;
                    }
                    else
                    {
                        artikal.price3 = 0.0M;
                        // The chained assignment sets both the description and the text to empty.
                        artikal.rsrvTxt8 = artikal.price3Description = string.Empty;
                        artikal.rsrvInt5 = 0;
                    }

                    // Uvecana cena bez poreza
                    try { dDodatniPodatakNUMERIC3 = (decimal)rw["DodatniPodatakNUMERIC3"]; }
                    catch { dDodatniPodatakNUMERIC3 = 0.0M; }
                    if (dDodatniPodatakNUMERIC3 > 0)
                    {
                        // Convert.ToInt32 on a decimal rounds to the nearest even number, so 12.5
                        // gives 12 and 13.5 gives 14, unlike the away-from-zero rounding used for
                        // prices.
                        artikal.rsrvInt2 = Convert.ToInt32(dDodatniPodatakNUMERIC3);
                    }
                    else
                    {
                        artikal.rsrvInt2 = 0;
                    }

                    // Uvećana cena / Preračunata cena po cenovniku sa CC (price4)
                    try { dCena_Uvecana = (decimal)rw["Cena_Precrtana"]; }
                    catch { dCena_Uvecana = 0.0M; }
                    // price4 is always set; when it is zero the Ignore setting leaves it out of
                    // the JSON, and its description and text stay empty.
                    artikal.price4 = decimal.Round(dCena_Uvecana, 2, MidpointRounding.AwayFromZero);
                    artikal.price4Description = dCena_Uvecana > 0 ? "cena precrtana" : "";
                    artikal.rsrvTxt9 = dCena_Uvecana > 0 ? dCena_Uvecana.ToString("N2", hrCulture) : "";

                    // Unlike the price columns, this conversion has no fallback, so a value
                    // Convert.ToInt32 cannot handle ends the whole conversion with an exception.
                    artikal.rsrvInt1 = Convert.ToInt32(rw["Fk_Artikal"]);

                    // Datum promene cene - DatumPAC
                    DateTime dDate;
                    // A null or unconvertible date falls back to the current local date; all dates
                    // are sent as dd.MM.yyyy text.
                    try { dDate = Convert.ToDateTime(rw["DatumPAC"]); }
                    catch { dDate = DateTime.Now; }
                    artikal.rsrvTxt1 = dDate.ToString("dd.MM.yyyy");

                    // Akcijski period
                    
                    // Akcija standard
                    if (!rw.IsNull("DatumOD_Akcija"))
                    {
                        // Each promotion date is checked for DBNull first, and an absent date
                        // becomes an empty string rather than a fallback date.
                        artikal.rsrvTxt2 = Convert.ToDateTime(rw["DatumOD_Akcija"]).ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        artikal.rsrvTxt2 = "";
                    }
                    
                    if (!rw.IsNull("DatumDO_Akcija"))
                    {
                        artikal.rsrvTxt15 = Convert.ToDateTime(rw["DatumDO_Akcija"]).ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        artikal.rsrvTxt15 = "";
                    }
                    
                    // Akcija Loyalty
                    if (!rw.IsNull("DatumOD_Akcija_Loyalty"))
                    {
                        artikal.rsrvTxt3 = Convert.ToDateTime(rw["DatumOD_Akcija_Loyalty"]).ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        artikal.rsrvTxt3 = "";
                    }
                    
                    if (!rw.IsNull("DatumDO_Akcija_Loyalty"))
                    {
                        artikal.rsrvTxt16 = Convert.ToDateTime(rw["DatumDO_Akcija_Loyalty"]).ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        artikal.rsrvTxt16 = "";
                    }

                    artikal.rsrvTxt17 = FormatHelper.ToDecimalString(rw["DodatniPodatakSTRING2"].ToString()); //VreoceneAkcije

                    //IZRAČUNATE cene za daje jedinice mere (jer je label za kompariranje)
                    decimal dKolicinaZaPodelu = 0.0M;
                    try { dKolicinaZaPodelu = (decimal)rw["DodatniPodatakNUMERIC1"]; }
                    catch { dKolicinaZaPodelu = 0.0M; }
                    // Each unit price is the quantity times the matching price, e.g. 0.5 times
                    // 10.00 gives 5.00. A zero or negative product gives 0 and an empty text, so
                    // missing promo prices produce no unit price.
                    artikal.rsrvDec1 = dKolicinaZaPodelu * dCena > 0 ? decimal.Round(dKolicinaZaPodelu * dCena, 2, MidpointRounding.AwayFromZero) : 0.0M;
                    artikal.rsrvTxt10 = (dKolicinaZaPodelu * dCena > 0) ? (dKolicinaZaPodelu * dCena).ToString("N2", hrCulture) : "";
                    artikal.rsrvDec2 = dKolicinaZaPodelu * dCena_Akcija > 0 ? decimal.Round(dKolicinaZaPodelu * dCena_Akcija, 2, MidpointRounding.AwayFromZero) : 0.0M;
                    artikal.rsrvTxt11 = (dKolicinaZaPodelu * dCena_Akcija > 0) ? (dKolicinaZaPodelu * dCena_Akcija).ToString("N2", hrCulture) : "";
                    artikal.rsrvDec3 = dKolicinaZaPodelu * dCena_Akcija_Loyalty > 0 ? decimal.Round(dKolicinaZaPodelu * dCena_Akcija_Loyalty, 2, MidpointRounding.AwayFromZero) : 0.0M;
                    artikal.rsrvTxt12 = (dKolicinaZaPodelu * dCena_Akcija_Loyalty > 0) ? (dKolicinaZaPodelu * dCena_Akcija_Loyalty).ToString("N2", hrCulture) : "";
                    artikal.rsrvDec4 = dKolicinaZaPodelu * dCena_Uvecana > 0 ? decimal.Round((dKolicinaZaPodelu * dCena_Uvecana), 2, MidpointRounding.AwayFromZero) : 0.0M;
                    artikal.rsrvTxt13 = (dKolicinaZaPodelu * dCena_Uvecana > 0) ? (dKolicinaZaPodelu * dCena_Uvecana).ToString("N2", hrCulture) : "";

                    //ostale info
                    try { dMarzaProcenat = (decimal)rw["DodatniPodatakNUMERIC2"]; }
                    catch { dMarzaProcenat = 0.0M; }
                    if (dMarzaProcenat > 0)
                    {
                        // Same nearest-even integer conversion as rsrvInt2, and non-positive
                        // values become 0.
                        artikal.rsrvInt3 = Convert.ToInt32(dMarzaProcenat);
                    }
                    else
                    {
                        artikal.rsrvInt3 = 0;
                    }
                    // Per-item copies of the same store codes set on the header.
                    artikal.customerStoreCode = customerStoreCode;
                    artikal.storeCode = storeCode;
                    
                    lstArtikli.Add(artikal);
                }
            }
            restClientParametarData.items = lstArtikli;
            
            return restClientParametarData;
        }

        public int ModelElektronskihEtiketa
        {
            // Fixed model number identifying this manager among the IPricerManager
            // implementations.
            get { return 3; }
        }

        /// <summary>
        /// Provera statusa po PrimaryRequestId - nije predviđeno za ovaj model
        /// </summary>
        public PricerManagerReceived ProveraStatusaPoRequestu(string PricerRequestId)
        {
            // Status lookup is not supported here; it always returns failure code 2 and echoes the
            // given request id.
            return new PricerManagerReceived("Metod nije predviđen za ovaj model automatskog upravljana etiketama", PricerRequestId, 2);
        }

        public void DisplayMessageStatus(PricerManagerReceived received)
        {
            // Code 99 is the success code set by both send paths, so only those results are shown
            // as info; everything else is shown as an error with the same text.
            if (received.KrajnjiRezultat == 99)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku(received.Error);
            }
            else Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(received.Error);
        }
    }
}
