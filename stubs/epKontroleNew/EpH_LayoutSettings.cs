// Stand-in of the host's column picker (epKontroleNew.EpH_LayoutSettings), which EpH_LayoutHelper
// opens with ShowDialog: the grid's columns as a checked list and the grid's saved templates
// (choosing one checks its columns). Confirming sets each item's XSelected and closes with
// DialogResult.Yes; cancelling closes with DialogResult.Cancel. Templates are not saved here.
using System.Collections.Generic;
using System.Windows.Forms;
using BibliotekaKlasa;

namespace epKontroleNew
{
    public class EpH_LayoutSettings : Europos.Forme.BaznaFormaApstract
    {
        private readonly EpH_ColumnPickerItemList stavke;
        private readonly ComboBox cmbTemplate = new ComboBox { Name = "cmbTemplate", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckedListBox clbKolone = new CheckedListBox { Name = "clbKolone", CheckOnClick = true };
        private readonly Button btnPotvrdi = new Button { Name = "btnPotvrdi", Text = "Potvrdi" };
        private readonly Button btnOdustani = new Button { Name = "btnOdustani", Text = "Odustani" };

        public EpH_LayoutSettings(EpH_ColumnPickerItemList items, bool noLayoutSave, List<EpH_DGV_Template> templates,
            int formId, string gridName, int? index, EpH_LayoutHelper helper)
        {
            stavke = items;
            Text = "Kolone: " + gridName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(280, 380);

            cmbTemplate.SetBounds(12, 12, 256, 22);
            cmbTemplate.Items.Add("(trenutni raspored)");
            foreach (EpH_DGV_Template t in templates)
                cmbTemplate.Items.Add(t);
            cmbTemplate.SelectedIndex = 0;
            clbKolone.SetBounds(12, 42, 256, 290);
            foreach (EpH_ColumnPickerItem s in items)
                clbKolone.Items.Add(s, s.XSelected);
            btnPotvrdi.SetBounds(12, 342, 124, 28);
            btnOdustani.SetBounds(144, 342, 124, 28);
            Controls.AddRange(new Control[] { cmbTemplate, clbKolone, btnPotvrdi, btnOdustani });
            AcceptButton = btnPotvrdi;
            CancelButton = btnOdustani;

            cmbTemplate.SelectedIndexChanged += (s, e) => PrimeniTemplate(cmbTemplate.SelectedItem as EpH_DGV_Template);
            btnPotvrdi.Click += (s, e) =>
            {
                for (int i = 0; i < stavke.Count; i++)
                    stavke[i].XSelected = clbKolone.GetItemChecked(i);
                DialogResult = DialogResult.Yes;
            };
            btnOdustani.Click += (s, e) => DialogResult = DialogResult.Cancel;
        }

        /// <summary>Označava kolone template-a (po DataPropertyName); bez template-a vraća trenutni raspored.</summary>
        private void PrimeniTemplate(EpH_DGV_Template t)
        {
            for (int i = 0; i < stavke.Count; i++)
                clbKolone.SetItemChecked(i, t == null ? stavke[i].XSelected : t.KOLONE.Contains(stavke[i].XDataPropertyName));
        }
    }
}
