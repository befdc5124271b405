/*
 * Two serializable data holders for an article request. RequestArticlesDataList carries one item's
 * station code, id and name and nests a RequestArticlesData with the label fields. All fields are
 * kept as text, so whatever format the filling code writes is what goes out.
 */
using System;

namespace BibliotekaKlasa.TelsaTo
{
    /// <summary>
    /// Jedna stavka Solum zahteva: prodavnica (stationCode), identifikator i naziv artikla, podaci etikete.
    /// </summary>
    [Serializable]
    public class RequestArticlesDataList
    {
        /// <summary>
        /// Property names, including their letter case, are the names a name-based serializer
        /// writes, so renaming one changes the output.
        /// </summary>
        public string stationCode { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Stays null until set; the item's label fields live here rather than on the item itself.
        /// </summary>
        public RequestArticlesData data { get; set; }
    }

    /// <summary>
    /// Polja etikete artikla kako ih popunjavaju profili SolumPricerManager-a (tekstovi; null se ne šalje).
    /// </summary>
    [Serializable]
    public class RequestArticlesData
    {
        public string STORE_CODE { get; set; }
        public string ITEM_NAME { get; set; }
        public string ALIAS { get; set; }
        public string ARTICLE_ID { get; set; }
        public string BARCODE { get; set; }
        public string R_MARKER { get; set; }
        public string NFC_URL { get; set; }
        public string DISPLAY_TYPE { get; set; }
        public string DISPLAY_TYPE2 { get; set; }
        public string DISPLAY_TYPE3 { get; set; }
        /// <summary>
        /// Prices are strings here, so the decimal separator and the number of decimals are chosen
        /// by the code that fills them.
        /// </summary>
        public string LIST_PRICE { get; set; }
        public string SALE_PRICE { get; set; }
        public string A_MARKER { get; set; }
        public string CATEGORY1 { get; set; }
        public string CATEGORY2 { get; set; }
        public string CATEGORY3 { get; set; }
        public string CATEGORY4 { get; set; }
        public string CATEGORY5 { get; set; }
        public string UNIT_PRICE_UNIT { get; set; }
        /// <summary>
        /// ETC_0 to ETC_9 are numbered text slots with no meaning fixed by this class.
        /// </summary>
        public string ETC_0 { get; set; }
        public string ETC_1 { get; set; }
        public string ETC_2 { get; set; }
        public string ETC_3 { get; set; }
        public string ETC_4 { get; set; }
        public string ETC_5 { get; set; }
        public string ETC_6 { get; set; }
        public string ETC_7 { get; set; }
        public string ETC_8 { get; set; }
        public string ETC_9 { get; set; }
    }
}
