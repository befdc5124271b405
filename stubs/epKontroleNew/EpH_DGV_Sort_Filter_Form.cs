// Stand-in of the host's column sort and filter form (epKontroleNew.EpH_DGV_Sort_Filter_Form), which
// EpH_DGV_Sort_Filter_Component opens on a right click on a column header: sort ascending or
// descending, a checked list of the column's distinct values, a text filter, a from/to range for
// numbers, dates and times, and clear. It fills the column's EpH_GridFilterState, applies the grid's
// filters through EpH_FilterConditionBuilder and raises FilterApplied through the component.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using BibliotekaKlasa;

namespace epKontroleNew
{
    /// <summary>
    /// The constructor places the controls at fixed positions. Popuni then lists the column's
    /// distinct values from the rows that the other filters let through and checks the ones already
    /// chosen. Apply, sort and clear each rewrite the column's EpH_GridFilterState and end in
    /// Primeni. Primeni reapplies all grid filters with PokrenuoSamFilterForm set, raises
    /// FilterApplied with the visible row count and closes the form.
    /// </summary>
    public class EpH_DGV_Sort_Filter_Form : Europos.Forme.BaznaFormaApstract, IEpH_DGV_Sort_Filter
    {
        /// <summary>Vrednost u listi: null je stavka "(Prazno)".</summary>
        private class Stavka
        {
            public object Vrednost;
            public string Tekst;
            public override string ToString() { return Tekst; }
        }

        private readonly DataGridView dgv;
        private readonly DataGridViewColumn kolona;
        private readonly DataTable tabela;
        private readonly EpH_GridFilterState filter;
        private readonly EpH_DGV_State stanje;
        private readonly EpH_DGV_Sort_Filter_Component komponenta;

        private readonly Button btnRastuce = new Button { Name = "btnRastuce", Text = "Sortiraj rastuće" };
        private readonly Button btnOpadajuce = new Button { Name = "btnOpadajuce", Text = "Sortiraj opadajuće" };
        private readonly Button btnObrisi = new Button { Name = "btnObrisi", Text = "Obriši filter kolone" };
        private readonly ComboBox cmbNacin = new ComboBox { Name = "cmbNacin", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtTekst = new TextBox { Name = "txtTekst" };
        private readonly TextBox txtOd = new TextBox { Name = "txtOd" };
        private readonly TextBox txtDo = new TextBox { Name = "txtDo" };
        private readonly CheckBox chkSve = new CheckBox { Name = "chkSve", Text = "(Označi sve)" };
        private readonly CheckedListBox clbVrednosti = new CheckedListBox { Name = "clbVrednosti", CheckOnClick = true };
        private readonly Button btnPrimeni = new Button { Name = "btnPrimeni", Text = "Primeni" };
        private readonly Button btnOdustani = new Button { Name = "btnOdustani", Text = "Odustani" };

        public EpH_DGV_Sort_Filter_Form(DataGridView dgv, DataGridViewColumn col, DataTable sourceTable,
            EpH_GridFilterState colFilter, EpH_DGV_State gridState, EpH_DGV_Sort_Filter_Component component)
        {
            this.dgv = dgv;
            kolona = col;
            tabela = sourceTable;
            filter = colFilter;
            stanje = gridState;
            komponenta = component;

            Text = col.HeaderText;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            KeyPreview = true;
            ClientSize = new System.Drawing.Size(250, 430);

            Rasporedi(btnRastuce, 5, 225);
            Rasporedi(btnOpadajuce, 33, 225);
            Rasporedi(btnObrisi, 61, 225);
            cmbNacin.Items.AddRange(new object[] { "Sadrži", "Počinje sa", "Završava sa", "Jednako", "Ne sadrži" });
            Rasporedi(cmbNacin, 95, 100);
            txtTekst.SetBounds(117, 95, 118, 22);
            Controls.Add(txtTekst);
            Controls.Add(new Label { Text = "Od / do:", Left = 12, Top = 126, Width = 50 });
            txtOd.SetBounds(65, 123, 83, 22);
            txtDo.SetBounds(152, 123, 83, 22);
            Controls.Add(txtOd);
            Controls.Add(txtDo);
            Rasporedi(chkSve, 150, 225);
            clbVrednosti.SetBounds(12, 172, 225, 210);
            Controls.Add(clbVrednosti);
            btnPrimeni.SetBounds(12, 392, 110, 28);
            btnOdustani.SetBounds(127, 392, 110, 28);
            Controls.Add(btnPrimeni);
            Controls.Add(btnOdustani);

            btnRastuce.Click += (s, e) => Sortiraj(true);
            btnOpadajuce.Click += (s, e) => Sortiraj(false);
            btnObrisi.Click += (s, e) => Obrisi();
            btnPrimeni.Click += (s, e) => PrimeniIzbor();
            btnOdustani.Click += (s, e) => Close();
            chkSve.Click += (s, e) =>
            {
                for (int i = 0; i < clbVrednosti.Items.Count; i++)
                    clbVrednosti.SetItemChecked(i, chkSve.Checked);
            };
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };

            Popuni();
        }

        /// <summary>Padajuća lista načina filtriranja je otvorena: forma se tada ne zatvara.</summary>
        public bool IsPopupOpen
        {
            get { return cmbNacin.DroppedDown; }
        }

        private void Rasporedi(Control c, int top, int sirina)
        {
            c.SetBounds(12, top, sirina, c is Button ? 26 : 22);
            Controls.Add(c);
        }

        private bool ImaOpseg
        {
            get { return filter.ValueType != EpDataTypes.Text && filter.ValueType != EpDataTypes.None; }
        }

        private int Duzina
        {
            get { return filter.ValueType == EpDataTypes.Date || filter.ValueType == EpDataTypes.DateTime || filter.ValueType == EpDataTypes.Time ? filter.SubstringValueForDateTime : 0; }
        }

        /// <summary>
        /// Lista vrednosti iz redova koje propuštaju filter domaćina i filteri ostalih kolona.
        /// </summary>
        private void Popuni()
        {
            string polje = string.IsNullOrEmpty(filter.InternalColumnName) ? kolona.DataPropertyName : filter.InternalColumnName;
            DataView dv;
            try { dv = new DataView(tabela, EpH_FilterConditionBuilder.EpH_GetRowFilter(dgv, stanje, filter), "", DataViewRowState.CurrentRows); }
            catch { dv = new DataView(tabela); }

            bool imaPrazno = false;
            Dictionary<string, object> vrednosti = new Dictionary<string, object>();
            foreach (DataRowView r in dv)
            {
                object v = r[polje];
                if (v == null || v == DBNull.Value) { imaPrazno = true; continue; }
                string kljuc = EpH_FilterConditionBuilder.EpH_GetTekstVrednosti(v, Duzina);
                if (!vrednosti.ContainsKey(kljuc))
                    vrednosti.Add(kljuc, Normalizuj(v, kljuc));
            }

            HashSet<string> oznaceni = new HashSet<string>(filter.CheckedValues.Select(v => EpH_FilterConditionBuilder.EpH_GetTekstVrednosti(v, Duzina)));
            bool deo = filter.CheckedValues.Count > 0 || filter.AllowNull;
            foreach (var par in vrednosti.OrderBy(p => p.Value, Comparer<object>.Create(System.Collections.Comparer.Default.Compare)))
                clbVrednosti.Items.Add(new Stavka { Vrednost = par.Value, Tekst = Prikaz(par.Key) }, !deo || oznaceni.Contains(par.Key));
            if (imaPrazno)
                clbVrednosti.Items.Add(new Stavka { Vrednost = null, Tekst = "(Prazno)" }, !deo || filter.AllowNull);
            chkSve.Checked = clbVrednosti.CheckedItems.Count == clbVrednosti.Items.Count;

            cmbNacin.SelectedIndex = filter.TextMode == EpH_Sort_FilterComponentTipFiltriranja.None ? 0 : (int)filter.TextMode - 1;
            txtTekst.Text = filter.HasTextFilter ? filter.TextValue : "";
            txtOd.Enabled = txtDo.Enabled = ImaOpseg;
            txtOd.Text = Tekst(filter.RangeFrom ?? filter.LastRangeFrom);
            txtDo.Text = Tekst(filter.RangeTo ?? filter.LastRangeTo);
        }

        /// <summary>Vreme se u listi pokazuje kao hh:mm:ss (ključ je ISO oblik, npr. PT9H30M).</summary>
        private string Prikaz(string kljuc)
        {
            if (filter.ValueType != EpDataTypes.Time) return kljuc;
            try { return System.Xml.XmlConvert.ToTimeSpan(kljuc).ToString(); }
            catch (FormatException) { return kljuc; }
        }

        private object Normalizuj(object v, string kljuc)
        {
            if (v is DateTime)
            {
                DateTime d = (DateTime)v;
                return Duzina >= 19 ? new DateTime(d.Ticks - d.Ticks % TimeSpan.TicksPerSecond) : d.Date;
            }
            return filter.ValueType == EpDataTypes.Time ? kljuc : v;
        }

        private string Tekst(object v)
        {
            if (v == null) return "";
            if (v is DateTime) return EpH_FilterConditionBuilder.EpH_GetTekstVrednosti(v, Duzina);
            return Convert.ToString(v, CultureInfo.CurrentCulture);
        }

        /// <summary>Granica opsega iz teksta, po tipu kolone; prazan ili neispravan tekst je bez granice.</summary>
        private object Procitaj(string tekst)
        {
            tekst = tekst.Trim();
            if (tekst.Length == 0 || !ImaOpseg) return null;
            switch (filter.ValueType)
            {
                case EpDataTypes.Date:
                case EpDataTypes.DateTime:
                    DateTime d;
                    if (DateTime.TryParse(tekst, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
                        || DateTime.TryParse(tekst, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                        return d;
                    return null;
                case EpDataTypes.Time:
                case EpDataTypes.TimeDuration:
                    TimeSpan t;
                    return TimeSpan.TryParse(tekst, CultureInfo.InvariantCulture, out t) ? (object)t : null;
                default:
                    decimal b;
                    if (decimal.TryParse(tekst, NumberStyles.Any, CultureInfo.CurrentCulture, out b)
                        || decimal.TryParse(tekst, NumberStyles.Any, CultureInfo.InvariantCulture, out b))
                        return b;
                    return null;
            }
        }

        private void PrimeniIzbor()
        {
            if (clbVrednosti.Items.Count > 0 && clbVrednosti.CheckedItems.Count == 0)
                return;

            filter.CheckedValues.Clear();
            filter.AllowNull = false;
            if (clbVrednosti.CheckedItems.Count < clbVrednosti.Items.Count)
            {
                foreach (Stavka s in clbVrednosti.CheckedItems)
                {
                    if (s.Vrednost == null) filter.AllowNull = true;
                    else filter.CheckedValues.Add(s.Vrednost);
                }
            }

            filter.HasTextFilter = txtTekst.Text.Trim().Length > 0;
            filter.TextValue = filter.HasTextFilter ? txtTekst.Text.Trim() : null;
            filter.TextMode = (EpH_Sort_FilterComponentTipFiltriranja)(cmbNacin.SelectedIndex + 1);

            filter.RangeFrom = Procitaj(txtOd.Text);
            filter.RangeTo = Procitaj(txtDo.Text);
            filter.IsRangeActive = filter.RangeFrom != null || filter.RangeTo != null;
            filter.LastRangeFrom = filter.RangeFrom;
            filter.LastRangeTo = filter.RangeTo;

            filter.HasFilter = filter.CheckedValues.Count > 0 || filter.AllowNull || filter.HasTextFilter || filter.IsRangeActive;
            Primeni();
        }

        private void Sortiraj(bool rastuce)
        {
            foreach (EpH_GridFilterState f in stanje.ColumnFilters)
                f.SortAsc = f.SortDesc = false;
            filter.SortAsc = rastuce;
            filter.SortDesc = !rastuce;
            Primeni();
        }

        private void Obrisi()
        {
            filter.CheckedValues.Clear();
            filter.AllowNull = false;
            filter.HasTextFilter = false;
            filter.TextValue = null;
            filter.IsRangeActive = false;
            filter.RangeFrom = filter.RangeTo = null;
            filter.SortAsc = filter.SortDesc = false;
            filter.HasFilter = false;
            Primeni();
        }

        private void Primeni()
        {
            // Set while this apply runs and cleared after it, as the component's own apply does.
            stanje.PokrenuoSamFilterForm = true;
            try
            {
                if (stanje.IsMasterDetailMode)
                    EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, stanje);
                else
                    EpH_FilterConditionBuilder.ApplyAllFilters(dgv, stanje);
            }
            finally { stanje.PokrenuoSamFilterForm = false; }
            dgv.Invalidate();

            DataView dv = EpH_DatagridViewExtensions.EpH_GetGridView(dgv);
            komponenta.OnFilterApplied(new EpH_FilterAppliedEventArgs(dgv, dv != null ? dv.Count : dgv.Rows.Count));
            Close();
        }
    }
}
