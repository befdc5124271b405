/*
 * A bindable list of EpH_DGV_Item that finds a registered grid by name, compared
 * case-insensitively after trimming, so ' Grid1' matches 'grid1'. Each overload returns the first
 * match, and First() throws InvalidOperationException when nothing matches; EpH_LayoutHelper
 * catches that to mean the grid is not registered yet.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    [Serializable]
    public class EpH_DGV_ItemList : BindingList<EpH_DGV_Item>
    {
        #region ----------LIST METHODS-------

        public EpH_DGV_Item EpH_GetItem(DataGridView dgv)
        {
            return this.OfType<EpH_DGV_Item>().Where(p =>
                p.XDataGridView.Name.ToLower().Trim().Equals(dgv.Name.ToLower().Trim())).First();
        }

        /// <summary>
        /// The index overloads also need XIndex to equal the given index; the others ignore it and
        /// return whichever matching item was added first.
        /// </summary>
        public EpH_DGV_Item EpH_GetItem(DataGridView dgv, int? index)
        {
            return this.OfType<EpH_DGV_Item>().Where(p =>
                p.XDataGridView.Name.ToLower().Trim().Equals(dgv.Name.ToLower().Trim()) &&
                p.XIndex == index).First();
        }

        public EpH_DGV_Item EpH_GetItem(string dgv)
        {
            return this.OfType<EpH_DGV_Item>().Where(p =>
                p.XDataGridView.Name.ToLower().Trim().Equals(dgv.ToLower().Trim())).First();
        }

        public EpH_DGV_Item EpH_GetItem(string dgv, int? index)
        {
            return this.OfType<EpH_DGV_Item>().Where(p =>
                p.XDataGridView.Name.ToLower().Trim().Equals(dgv.ToLower().Trim()) &&
                p.XIndex == index).First();
        }

        #endregion
    }
}
