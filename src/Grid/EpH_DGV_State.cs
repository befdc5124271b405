using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Stanje sortiranja i filtriranja jednog grida u EpH_DGV_Sort_Filter_Component.
    /// </summary>
    public class EpH_DGV_State
    {
        /// <summary>Filter po kolonama (jedan po koloni, nastaje na prvi desni klik).</summary>
        public List<EpH_GridFilterState> ColumnFilters { get; } = new List<EpH_GridFilterState>();

        /// <summary>Filter i sort izvora koje je postavio domaćin; korisnički filter se dodaje na njih.</summary>
        public string DefaultFilterString { get; set; } = "";
        public string DefaultSortString { get; set; } = "";

        /// <summary>Korisnički deo filtera koji je poslednji primenjen.</summary>
        public string LastUserFilterString { get; set; } = "";

        /// <summary>Filter forma je primenila filter: sledeća promena izvora ga ponovo primenjuje umesto da ga briše.</summary>
        public bool PokrenuoSamFilterForm { get; set; }

        public bool IsMasterDetailMode { get; set; }
        public bool IsInSleepMode { get; set; }

        /// <summary>Kolone master-detail režima (poslednje iz EpH_MasterDetailInitialize).</summary>
        public EpH_DatagridViewExtensions.EpH_MasterDetailInitializeEventArgs MD_ARGS { get; set; }
    }

    /// <summary>
    /// Grid na koji je filter primenjen i broj redova koji posle filtera ostaju vidljivi.
    /// </summary>
    public class EpH_FilterAppliedEventArgs : EventArgs
    {
        public DataGridView DGV { get; private set; }
        public int RowsCount { get; private set; }

        public EpH_FilterAppliedEventArgs(DataGridView dgv, int rowsCount)
        {
            DGV = dgv;
            RowsCount = rowsCount;
        }
    }

    /// <summary>
    /// Filter forma kolone: dok je neki njen padajući prozor otvoren ona se ne zatvara kada izgubi fokus.
    /// </summary>
    public interface IEpH_DGV_Sort_Filter
    {
        bool IsPopupOpen { get; }
    }
}
