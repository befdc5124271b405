using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Kolona grida u listi za izbor kolona (picker): naziv, naslov, podatak i da li je izabrana (vidljiva).
    /// </summary>
    [Serializable]
    public class EpH_ColumnPickerItem
    {
        public string XColumnName { get; set; }
        public string XHeaderText { get; set; }
        public string XDataPropertyName { get; set; }
        public bool XSelected { get; set; }

        public EpH_ColumnPickerItem(DataGridViewColumn column)
        {
            XColumnName = column.Name;
            XHeaderText = column.HeaderText;
            XDataPropertyName = column.DataPropertyName;
            XSelected = column.Visible;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(XHeaderText) ? XColumnName : XHeaderText;
        }
    }

    [Serializable]
    public class EpH_ColumnPickerItemList : BindingList<EpH_ColumnPickerItem>
    {
    }
}
