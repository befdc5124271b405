using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    public delegate void EpH_LayoutAlternateColumnsListEventHandler(object sender, EpH_LayoutAlternateColumnsListEventArgs e);

    public delegate void EpH_LayoutColumnsAppliedEventHandler(object sender, EpH_LayoutColumnsAppliedEventArgs e);

    /// <summary>
    /// Pitanje domaćinu pri prvom prikazu grida u pickeru: koje kolone su alternativne (dodaje ih u
    /// COLUMN_LIST) ili da nema dodatnih kolona (BEZ_DODATNIH_KOLONA: nude se samo vidljive).
    /// Bez odgovora nude se sve kolone grida.
    /// </summary>
    public class EpH_LayoutAlternateColumnsListEventArgs : EventArgs
    {
        public List<DataGridViewColumn> COLUMN_LIST { get; private set; }
        public DataGridView DGV { get; private set; }
        public int? INDEX { get; private set; }
        public bool BEZ_DODATNIH_KOLONA { get; set; }

        public EpH_LayoutAlternateColumnsListEventArgs(List<DataGridViewColumn> columnList, DataGridView dgv, int? index, bool bezDodatnihKolona)
        {
            COLUMN_LIST = columnList ?? new List<DataGridViewColumn>();
            DGV = dgv;
            INDEX = index;
            BEZ_DODATNIH_KOLONA = bezDodatnihKolona;
        }
    }

    /// <summary>
    /// Kolone izabrane u pickeru su primenjene na grid.
    /// </summary>
    public class EpH_LayoutColumnsAppliedEventArgs : EventArgs
    {
        public DataGridView DGV { get; private set; }
        public int? INDEX { get; private set; }

        public EpH_LayoutColumnsAppliedEventArgs(DataGridView dgv, int? index)
        {
            DGV = dgv;
            INDEX = index;
        }
    }
}
