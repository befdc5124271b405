/*
 * Holds one registered grid set-up: a DataGridView, an optional index that separates several
 * column sets kept for grids of the same name, and that combination's list of column-picker items.
 * Both constructors run the parameterless one, which nulls the grid and index and creates an empty
 * item list, so XITEMS is never null right after construction. The grid reference is left out when
 * an instance is serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    [Serializable]
    public class EpH_DGV_Item : INotifyPropertyChanged
    {
        #region ---------PROPERTIES--------

        [NonSerialized]
        private DataGridView dgv;
        /// <summary>
        /// Null means no index; EpH_DGV_ItemList compares it with ==, so null matches only null.
        /// </summary>
        private int? index;
        private EpH_ColumnPickerItemList itemList;

        public DataGridView XDataGridView
        {
            get { return dgv; }
            set { dgv = value; }
        }

        public int? XIndex
        {
            get { return index; }
            set { index = value; }
        }

        public EpH_ColumnPickerItemList XITEMS
        {
            get { return itemList; }
            set { itemList = value; }
        }

        #endregion

        #region --------Constructor-----------

        public EpH_DGV_Item(DataGridView dgv, int? index, List<string> alternateColumns)
            : this()
        {
            this.XDataGridView = dgv;
            this.XIndex = index;
        }

        public EpH_DGV_Item(){
            Anuliraj();
        }

        private void Anuliraj()
        {
            XDataGridView = null;
            XIndex = null;
            XITEMS = new EpH_ColumnPickerItemList();
        }
        #endregion

        #region -----------IMPLEMENT INTERFACE-----------

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
