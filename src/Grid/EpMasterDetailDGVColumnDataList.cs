using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Kolona master-detail grida i da li njene vrednosti nose redovi detalja (inače master redovi).
    /// </summary>
    public class EpMasterDetailDGVColumnData
    {
        public DataGridViewColumn XColumn { get; set; }
        public bool XIsDetailColumn { get; set; }
    }

    /// <summary>
    /// Kolone master-detail grida. Filter na koloni detalja propušta grupu (master sa detaljima)
    /// kada mu odgovara bar jedan red detalja; filter na ostalim kolonama proverava master red.
    /// </summary>
    public class EpMasterDetailDGVColumnDataList : List<EpMasterDetailDGVColumnData>
    {
        public bool EpH_IsDetailColumn(DataGridViewColumn column)
        {
            return this.Any(p => p.XIsDetailColumn && p.XColumn == column);
        }
    }
}
