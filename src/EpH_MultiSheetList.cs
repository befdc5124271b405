using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Klasa za rad sa EpH_MultiSheetObject listom
    /// </summary>
    [System.Serializable]
    public class EpH_MultiSheetList : System.Collections.Generic.List<EpH_MultiSheetObject>
    {
        /// <summary>
        /// Kolone za multisheet
        /// </summary>
        public DataGridViewColumn[] SHEET_COLUMNS = null;
    }
}
