using System.Collections.Generic;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Klasa za rad sa multi sheetovima
    /// </summary>
    [System.Serializable]
    public class EpH_MultiSheetObject
    {
        /// <summary>
        /// Filter koji se primenjuje na red podaci (u row stiuaciji to je uvek sheet same polje) i dinamicke zaglavlje.
        /// </summary>
        public string ROW_FILTER { get; set; }

        /// <summary>
        /// Puno ime
        /// </summary>
        public string SHEET_NAME { get; set; }

        /// <summary>
        /// Sheet broj
        /// </summary>
        public int SHEET { get; private set; }

        /// <summary>
        /// Rows in sheet (izgled data sheeta)
        /// </summary>
        public List<DataGridViewRow> SHEET_ROWS = new List<DataGridViewRow>();

        /// <summary>
        /// Konstruktor, kreira novu instancu i setuje vrednosti svojstava.
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="rows"></param>
        /// <param name="sheetName"></param>
        /// <param name="rowFilter"></param>
        public EpH_MultiSheetObject(int sheet, List<DataGridViewRow> rows, string sheetName, string rowFilter)
        {
            SHEET = sheet;
            // The caller's list is stored by reference. Later changes the caller makes appear in
            // SHEET_ROWS, and a null argument leaves SHEET_ROWS null.
            SHEET_ROWS = rows;
            // When EpH_IsNullOrWhiteSpace reports the name blank, a numbered name is used instead.
            // Example: sheet 3 becomes "Sheet 3".
            SHEET_NAME = sheetName.EpH_IsNullOrWhiteSpace() ? "Sheet " + sheet.ToString() : sheetName;
            ROW_FILTER = rowFilter;
        }

        /// <summary>
        /// Konstruktor, kreira novu instancu i setuje vrednosti svojstava.
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="sheetName"></param>
        /// <param name="rowFilter"></param>
        public EpH_MultiSheetObject(int sheet, string sheetName, string rowFilter)
        {
            SHEET = sheet;
            SHEET_NAME = sheetName.EpH_IsNullOrWhiteSpace() ? "Sheet " + sheet.ToString() : sheetName;
            // This overload always starts with a new empty row list, never null.
            SHEET_ROWS = new List<DataGridViewRow>();
            ROW_FILTER = rowFilter;
        }
    }

}
