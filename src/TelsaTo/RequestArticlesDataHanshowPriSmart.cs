/*
 * A flat serializable holder for one article of a PriSmart request. It has text fields for names,
 * codes and descriptions, decimal prices and reserved decimals, and reserved integers, with names
 * kept exactly as a name-based serializer will write them.
 */
using System;

namespace BibliotekaKlasa.TelsaTo
{
    /// <summary>
    /// Jedan artikal PriSmart zahteva: tekstovi, cene (price1-4, rsrvDec1-5) i celi brojevi (rsrvInt1-5)
    /// kako ih popunjava HanshowPrismartPricerManager.
    /// </summary>
    [Serializable]
    public class RequestArticlesDataHanshowPriSmart
    {
        /// <summary>
        /// Its upper-case name differs from the camelCase of the rest; a name-based serializer
        /// writes it as it stands.
        /// </summary>
        public string IIS_COMMAND { get; set; }
        public string sku { get; set; }
        public string ean { get; set; }
        public string itemShortName { get; set; }
        public string itemName { get; set; }
        public string freshItemCode { get; set; }
        public string unit { get; set; }
        /// <summary>
        /// The numbered rsrvTxt fields are text slots whose meaning is set by the code that fills
        /// them.
        /// </summary>
        public string rsrvTxt1 { get; set; }
        public string rsrvTxt2 { get; set; }
        public string rsrvTxt3 { get; set; }
        public string rsrvTxt5 { get; set; }
        public string rsrvTxt6 { get; set; }
        public string rsrvTxt7 { get; set; }
        public string rsrvTxt8 { get; set; }
        public string rsrvTxt9 { get; set; }
        public string rsrvTxt10 { get; set; }
        public string rsrvTxt11 { get; set; }
        public string rsrvTxt12 { get; set; }
        public string rsrvTxt13 { get; set; }
        public string rsrvTxt14 { get; set; }
        public string rsrvTxt15 { get; set; }
        public string rsrvTxt16 { get; set; }
        public string rsrvTxt17 { get; set; }
        public string price1Description { get; set; }
        public string price2Description { get; set; }
        public string price3Description { get; set; }
        public string price4Description { get; set; }
        public string customerStoreCode { get; set; }
        public string storeCode { get; set; }
        /// <summary>
        /// The strings stay null when not set, but the decimal and int fields default to 0. So a
        /// serializer writes 0 for an unfilled price where an unfilled text gives null.
        /// </summary>
        public decimal price1 { get; set; }
        public decimal price2 { get; set; }
        public decimal price3 { get; set; }
        public decimal price4 { get; set; }
        public decimal rsrvDec1 { get; set; }
        public decimal rsrvDec2 { get; set; }
        public decimal rsrvDec3 { get; set; }
        public decimal rsrvDec4 { get; set; }
        public decimal rsrvDec5 { get; set; }
        /// <summary>
        /// The rsrvInt fields hold whole numbers, so a fractional value has to be rounded or
        /// truncated before it is assigned.
        /// </summary>
        public int rsrvInt1 { get; set; }
        public int rsrvInt2 { get; set; }
        public int rsrvInt3 { get; set; }
        public int rsrvInt4 { get; set; }
        public int rsrvInt5 { get; set; }
    }
}
