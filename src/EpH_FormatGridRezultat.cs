using System.Collections.Generic;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Klasa za rad sa formatiranjem kolona i grupama kolona rezultata (load podataka) u gridu
    /// </summary>
    [System.Serializable]
    public class EpH_FormatGridRezultat
    {

        /// <summary>
        /// Inicijalizuje novu instancu
        /// </summary>
        public EpH_FormatGridRezultat()
        {
            // -1 means not set. Real column indexes are 0 or greater, so check for -1 before
            // indexing a column collection.
            PrvaEditabilnaKolonaIndex = -1;
            PoslednjaEditabilnaKolonaIndex = -1;
            // Lists start empty rather than null, so callers can add items without a null check.
            GrupeKolona = new List<EpH_GrupaKolonaGrida>();
            MultiHeader = new EpH_DGV_MultiHeaderList();
        }

        /// <summary>
        /// Index prve kolone na koju se ukucava vrednost unosa (-1 ako nije setovana)
        /// </summary>
        public int PrvaEditabilnaKolonaIndex { get; set; }

        /// <summary>
        /// Index poslednje kolone na koju se ukucava vrednost unosa (-1 ako nije setovana)
        /// </summary>
        public int PoslednjaEditabilnaKolonaIndex { get; set; }

        /// <summary>
        /// Lista grupa kolona (prve tri kolone)
        /// </summary>
        public List<EpH_GrupaKolonaGrida> GrupeKolona { get; set; }

        /// <summary>
        /// Multiheader
        /// </summary>
        public EpH_DGV_MultiHeaderList MultiHeader { get; set; }

    }
}
