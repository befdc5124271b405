using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Jedno nadređeno zaglavlje (nivo) iznad grupe kolona: prva kolona i ostale kolone grupe po
    /// indeksu, nivo (0 = gornji red), tekst, boje gradijenta i da li nosi kutiju za skupljanje.
    /// </summary>
    public class EpH_DGV_MultiHeader
    {
        public int FirstColumn { get; set; }
        public List<int> COLLAPSE_FROM_TO_LIST { get; set; } = new List<int>();
        public int Level { get; set; }
        public string Text { get; set; } = "";
        public bool CollapseExpandBox { get; set; }
        /// <summary>Najmanje tri boje ili null (podrazumevana paleta).</summary>
        public Color[] HEADER_COLORS { get; set; }
    }

    /// <summary>
    /// Nadređena zaglavlja grida; svaki nivo je visok EpH_DGV_HeaderRowHeight piksela, a visina
    /// zaglavlja grida treba da primi sve nivoe i red sa nazivom kolone.
    /// </summary>
    public class EpH_DGV_MultiHeaderList : List<EpH_DGV_MultiHeader>
    {
        public int EpH_DGV_HeaderRowHeight { get; set; } = 20;

        /// <summary>
        /// Zaglavlja koja pokrivaju kolonu (njena prva kolona ili kolona iz liste grupe), po nivou.
        /// </summary>
        public List<EpH_DGV_MultiHeader> GetColumnHeaders(int columnIndex)
        {
            return this.Where(h => h.FirstColumn == columnIndex || h.COLLAPSE_FROM_TO_LIST.Contains(columnIndex))
                .OrderBy(h => h.Level).ToList();
        }
    }
}
