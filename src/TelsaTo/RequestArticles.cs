using System.Collections.Generic;

namespace BibliotekaKlasa.TelsaTo
{
    /// <summary>
    /// Top-level Solum request body shape, e.g. 
    /// { "dataList": [ RequestArticlesDataList, ... ] }
    /// </summary>
    [System.Serializable]
    public class RequestArticles
    {
        /// <summary>
        /// Holds one entry per table row. An empty list serializes as [].
        /// </summary>
        public List<RequestArticlesDataList> dataList { get; set; }
    }
}
