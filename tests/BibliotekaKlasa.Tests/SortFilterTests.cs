/*
 * Tests drive the sort and filter component through a grid hosted in a Prozor window. A right
 * click on a column header opens an EpH_DGV_Sort_Filter_Form, and the test fills that form's
 * controls, found by name, and clicks its buttons. After each step the test compares the resulting
 * row codes from Podaci.Sifre. Each test builds its own component and grid. Any per-grid state is
 * read back through the static GetFiltersForGrid and GetGridState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using epKontroleNew;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class SortFilterComponentTests
    {
        /// <summary>
        /// Lists the forms already open before the click, so the new filter form is the one not in
        /// that list. SingleOrDefault returns null when no form opened, which the suspension check
        /// relies on, and throws if two opened.
        /// </summary>
        private static EpH_DGV_Sort_Filter_Form Otvori(TestGrid grid, string kolona)
        {
            var pre = Application.OpenForms.OfType<Form>().ToList();
            grid.KlikZaglavlja(grid.Columns[kolona].Index, MouseButtons.Right);
            // Messages are pumped here so the click's handling has run before the open forms are
            // searched.
            Prozor.Pumpaj();
            return Application.OpenForms.OfType<EpH_DGV_Sort_Filter_Form>().SingleOrDefault(f => !pre.Contains(f));
        }

        /// <summary>
        /// Sets every item's check state, checking only items whose text is among the given texts,
        /// so anything checked beforehand is cleared.
        /// </summary>
        private static void Oznaci(Form f, params string[] tekstovi)
        {
            var lista = Prozor.Kontrola<CheckedListBox>(f, "clbVrednosti");
            for (int i = 0; i < lista.Items.Count; i++)
                lista.SetItemChecked(i, tekstovi.Contains(lista.Items[i].ToString()));
        }

        [Fact]
        public void HeaderRightClickFiltersRowsCombinesColumnsShowsIconAndClearingRestores()
        {
            var dt = Podaci.Artikli();
            var komp = new EpH_DGV_Sort_Filter_Component();
            // The host paints its headers; the component's icon goes on top of them.
            using (var p = new Prozor(new BindingSource { DataSource = dt }, g =>
            {
                // The host's own header painting is hooked before filtering is enabled, which
                // matches the comment above about the icon going on top.
                g.CellPainting += (s, e) => g.EpH_CustomPaintColumnHeader(e);
                komp.SetXEnableDGVFilter(g, true);
            }))
            {
                // A solid magenta icon is placed into the private _filterImage field, so the icon
                // can be found by colour in the rendered grid. Renaming that field makes GetField
                // return null and the test fail.
                var ikonica = new Bitmap(14, 14);
                using (var g = Graphics.FromImage(ikonica)) g.Clear(Color.Magenta);
                typeof(EpH_DGV_Sort_Filter_Component).GetField("_filterImage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(komp, ikonica);
                var primenjeni = new List<EpH_FilterAppliedEventArgs>();
                // Every FilterApplied event is kept. The final count of 5 covers both applies,
                // both clears and the ascending sort.
                komp.FilterApplied += (s, e) => primenjeni.Add(e);

                var forma = Otvori(p.Grid, "Naziv");
                // The value list is distinct and alphabetical, so the two "Olovka" entries appear
                // once each.
                Assert.Equal(new[] { "Gumica", "Lenjir", "Olovka", "Olovka HB", "Sveska A4" },
                    Prozor.Kontrola<CheckedListBox>(forma, "clbVrednosti").Items.Cast<object>().Select(o => o.ToString()));
                Oznaci(forma, "Olovka", "Olovka HB", "Lenjir");
                Prozor.Kontrola<Button>(forma, "btnPrimeni").PerformClick();
                Prozor.Pumpaj();
                // The three checked names leave codes 1, 4 and 5, and the event reports the same 3
                // rows and the same grid.
                Assert.Equal(new[] { 1, 4, 5 }, Podaci.Sifre(p.Grid));
                Assert.Equal(3, primenjeni.Last().RowsCount);
                Assert.Same(p.Grid, primenjeni.Last().DGV);

                // The filter icon is painted on the filtered column's header only.
                using (var slika = new Bitmap(p.Grid.Width, p.Grid.Height))
                {
                    p.Grid.DrawToBitmap(slika, new Rectangle(0, 0, slika.Width, slika.Height));
                    // Row index -1 gives the header cell's rectangle, so only header pixels are
                    // searched for the icon colour.
                    Assert.True(Podaci.ImaBoju(slika, p.Grid.GetCellDisplayRectangle(p.Grid.Columns["Naziv"].Index, -1, true), Color.Magenta));
                    Assert.False(Podaci.ImaBoju(slika, p.Grid.GetCellDisplayRectangle(p.Grid.Columns["Cena"].Index, -1, true), Color.Magenta));
                }

                // A second column's range combines with the first filter; its list offers only the rows left.
                forma = Otvori(p.Grid, "Cena");
                // Only 3 values are offered, one per row left by the Naziv filter, not the 5 of
                // the whole table.
                Assert.Equal(3, Prozor.Kontrola<CheckedListBox>(forma, "clbVrednosti").Items.Count);
                Prozor.Kontrola<TextBox>(forma, "txtOd").Text = "50";
                Prozor.Kontrola<TextBox>(forma, "txtDo").Text = "100";
                Prozor.Kontrola<Button>(forma, "btnPrimeni").PerformClick();
                // The 50 to 100 range, combined with the names chosen above, drops code 1.
                Assert.Equal(new[] { 4, 5 }, Podaci.Sifre(p.Grid));

                forma = Otvori(p.Grid, "Naziv");
                Prozor.Kontrola<Button>(forma, "btnObrisi").PerformClick();
                // Clearing Naziv leaves the Cena range in force, and that range alone still gives
                // 4 and 5.
                Assert.Equal(new[] { 4, 5 }, Podaci.Sifre(p.Grid));
                forma = Otvori(p.Grid, "Cena");
                Prozor.Kontrola<Button>(forma, "btnRastuce").PerformClick();
                Assert.Equal(new[] { 5, 4 }, Podaci.Sifre(p.Grid));
                // Sorting is written to the BindingSource's Sort as "column ASC".
                Assert.Equal("Cena ASC", ((BindingSource)p.Grid.DataSource).Sort);
                forma = Otvori(p.Grid, "Cena");
                Prozor.Kontrola<Button>(forma, "btnObrisi").PerformClick();
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Podaci.Sifre(p.Grid));
                Assert.DoesNotContain(EpH_DGV_Sort_Filter_Component.GetFiltersForGrid(p.Grid), f => f.HasFilter);
                Assert.Equal(5, primenjeni.Count);
            }
        }

        [Fact]
        public void FilterFormClosesWhenTheHostWindowTakesTheFocus()
        {
            var komp = new EpH_DGV_Sort_Filter_Component();
            using (var p = new Prozor(Podaci.Artikli().DefaultView, g => komp.SetXEnableDGVFilter(g, true)))
            {
                // The Sifra column is used here because this test checks only focus, not any
                // filtering.
                var forma = Otvori(p.Grid, "Sifra");
                Assert.True(forma.Visible);
                // The focus goes back to the grid; without a window manager Xvfb sends no
                // activation change, so the form's Deactivate is raised as Windows would raise it.
                p.Forma.Activate();
                p.Grid.Focus();
                Prozor.Pumpaj();
                Assert.False(forma.ContainsFocus);
                // OnDeactivate is invoked by reflection because, as noted above, no activation
                // change arrives without a window manager.
                typeof(Form).GetMethod("OnDeactivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(forma, new object[] { EventArgs.Empty });
                Prozor.Pumpaj(10);
                Assert.True(forma.IsDisposed);
            }
        }

        [Fact]
        public void MasterDetailModeKeepsWholeGroupsAndDetailColumnsMatchOnDetails()
        {
            // Rows with Glavni true head groups keyed by IdMaster. Kolicina is empty on heads and
            // set on detail rows.
            var dt = new DataTable();
            dt.Columns.Add("Sifra", typeof(int));
            dt.Columns.Add("IdMaster", typeof(int));
            dt.Columns.Add("Glavni", typeof(bool));
            dt.Columns.Add("Naziv", typeof(string));
            dt.Columns.Add("Kolicina", typeof(int));
            dt.Rows.Add(1, 1, true, "Olovke", DBNull.Value);
            dt.Rows.Add(2, 1, false, "HB", 10);
            dt.Rows.Add(3, 1, false, "2B", 5);
            dt.Rows.Add(4, 2, true, "Sveske", DBNull.Value);
            dt.Rows.Add(5, 2, false, "A4", 7);
            dt.Rows.Add(6, 3, true, "Gumice", DBNull.Value);
            dt.Rows.Add(7, 3, false, "Bela", 1);
            var komp = new EpH_DGV_Sort_Filter_Component();
            using (var p = new Prozor(new BindingSource { DataSource = dt }, g =>
            {
                komp.SetXEnableDGVFilter(g, true);
                komp.SetXIsMasterDetailMode(g, true);
            }))
            {
                var c = p.Grid.Columns;
                // Kolicina is marked as the detail column, and Glavni and IdMaster are passed as
                // the head and group columns.
                var detalji = new EpMasterDetailDGVColumnDataList { new EpMasterDetailDGVColumnData { XColumn = c["Kolicina"], XIsDetailColumn = true } };
                p.Grid.EpH_MasterDetailInitialize(new EpH_DatagridViewExtensions.EpH_MasterDetailInitializeEventArgs(
                    detalji, null, null, null, c["Glavni"], c["IdMaster"], null));
                Assert.True(komp.GetXIsMasterDetailMode(p.Grid));

                var forma = Otvori(p.Grid, "Naziv");
                Prozor.Kontrola<TextBox>(forma, "txtTekst").Text = "ke";
                Prozor.Kontrola<Button>(forma, "btnPrimeni").PerformClick();
                // "ke" matches the heads "Olovke" and "Sveske", so whole groups 1 and 2 stay,
                // codes 1 to 5. Group 3 matches nowhere.
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Podaci.Sifre(p.Grid));

                forma = Otvori(p.Grid, "Kolicina");
                Prozor.Kontrola<TextBox>(forma, "txtOd").Text = "8";
                Prozor.Kontrola<Button>(forma, "btnPrimeni").PerformClick();
                // Kolicina from 8 matches only "HB" (10), so only group 1 stays. The empty
                // Kolicina of the heads does not remove them.
                Assert.Equal(new[] { 1, 2, 3 }, Podaci.Sifre(p.Grid));

                // A header left click in this mode lets the host's rebinding keep the filters.
                p.Grid.KlikZaglavlja(0, MouseButtons.Left);
                // The grid is rebound after the left click, and the filters must survive the new
                // BindingSource.
                p.Grid.DataSource = new BindingSource { DataSource = dt };
                Prozor.Pumpaj();
                Assert.Equal(new[] { 1, 2, 3 }, Podaci.Sifre(p.Grid));
            }
        }

        [Fact]
        public void ReapplySuspendSleepAndNewDataSourceFollowTheHost()
        {
            var dt = Podaci.Artikli();
            var komp = new EpH_DGV_Sort_Filter_Component();
            var bs = new BindingSource { DataSource = dt };
            using (var p = new Prozor(bs, g => komp.SetXEnableDGVFilter(g, true)))
            {
                var forma = Otvori(p.Grid, "Naziv");
                Prozor.Kontrola<TextBox>(forma, "txtTekst").Text = "olov";
                Prozor.Kontrola<Button>(forma, "btnPrimeni").PerformClick();
                // The lowercase "olov" matches "Olovka" and "Olovka HB", so the text match ignores
                // case.
                Assert.Equal(new[] { 1, 5 }, Podaci.Sifre(p.Grid));

                // The host sets its own filter; the user's filter is put back on top of it.
                bs.Filter = "Cena > 50";
                // The host's filter replaces what the component set, giving 2, 4 and 5 from price
                // alone.
                Assert.Equal(new[] { 2, 4, 5 }, Podaci.Sifre(p.Grid));
                EpH_DGV_Sort_Filter_Component.EpH_ReApplyLastFilter(p.Grid);
                // Reapplying puts the user's filter over the host's: price over 50 and "olov"
                // leaves only 5.
                Assert.Equal(new[] { 5 }, Podaci.Sifre(p.Grid));
                // Another grid of the component enabled and disabled: this one still follows the host.
                var drugi = new DataGridView();
                // Enabling and then disabling another grid must not unhook this grid from the
                // shared component.
                komp.SetXEnableDGVFilter(drugi, true);
                komp.SetXEnableDGVFilter(drugi, false);
                bs.Filter = "Cena < 50";
                p.Grid.EpH_TriggerRowFilterChanged();
                // Price under 50 together with "olov" leaves code 1.
                Assert.Equal(new[] { 1 }, Podaci.Sifre(p.Grid));
                // After a host-triggered reapply, the grid state's PokrenuoSamFilterForm reads
                // false.
                Assert.False(EpH_DGV_Sort_Filter_Component.GetGridState(p.Grid).PokrenuoSamFilterForm);

                // Asleep, a new data source leaves the filters; waking up applies them to it.
                p.Grid.EpH_TriggerLocSleep(true);
                var nova = Podaci.Artikli();
                // The added row 6, "Olovka 2B", matches "olov", so waking up shows it next to 1
                // and 5.
                nova.Rows.Add(6, "Olovka 2B", 60m, DBNull.Value, false);
                p.Grid.DataSource = new BindingSource { DataSource = nova };
                p.Grid.EpH_TriggerLocSleep(false);
                Assert.Equal(new[] { 1, 5, 6 }, Podaci.Sifre(p.Grid));

                // While suspended a right click opens nothing.
                komp.XIsFilerSuspended = true;
                Assert.Null(Otvori(p.Grid, "Cena"));
                komp.XIsFilerSuspended = false;

                // A new data source from the host, after the filter form was used, resets the column filters.
                forma = Otvori(p.Grid, "Naziv");
                // "olovka 2" matches only the row added above, code 6.
                Prozor.Kontrola<TextBox>(forma, "txtTekst").Text = "olovka 2";
                Prozor.Kontrola<Button>(forma, "btnPrimeni").PerformClick();
                Assert.Equal(new[] { 6 }, Podaci.Sifre(p.Grid));
                // A bare DataTable is set instead of a BindingSource, and after the form was used
                // this clears the column filters.
                p.Grid.DataSource = Podaci.Artikli();
                Prozor.Pumpaj();
                Assert.Empty(EpH_DGV_Sort_Filter_Component.GetFiltersForGrid(p.Grid));
                // The placeholder new row is subtracted when AllowUserToAddRows is on, so 5 means
                // every data row is shown again.
                Assert.Equal(5, p.Grid.Rows.Count - (p.Grid.AllowUserToAddRows ? 1 : 0));
            }
        }
    }
}
