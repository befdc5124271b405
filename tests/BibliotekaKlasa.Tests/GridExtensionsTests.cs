/*
 * Checks the DataGridView extension helpers on real grids hosted by Prozor, which exposes the grid
 * as p.Grid, binds it to the given source or lets a callback build it, and is disposed after each
 * test. Klik builds the mouse events. The checkbox test also moves Cursor.Position to the same
 * spot the event reports. Prozor.Pumpaj processes pending window messages, so work that completes
 * after a helper returns has happened before the asserts. Several tests rely on the sample rows'
 * Sifra being 1 to 5 in table order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class GridExtensionsTests
    {
        /// <summary>
        /// A left single click at (x, y) inside the cell; red set to -1 addresses the column
        /// header.
        /// </summary>
        private static DataGridViewCellMouseEventArgs Klik(int kol, int red, int x = 5, int y = 5)
        {
            return new DataGridViewCellMouseEventArgs(kol, red, x, y, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>
        /// Row r, column k holds r*10+k, so row 2, column 1 holds 21.
        /// </summary>
        private static DataTable Brojevi(int kolona, int redova)
        {
            var dt = new DataTable();
            for (int k = 0; k < kolona; k++) dt.Columns.Add("K" + k, typeof(int));
            for (int r = 0; r < redova; r++) dt.Rows.Add(Enumerable.Range(0, kolona).Select(k => (object)(r * 10 + k)).ToArray());
            return dt;
        }

        [Fact]
        public void CheckBoxClickTogglesAndCommitsTheClickedRowOfASortedView()
        {
            var dt = Podaci.Artikli();
            // Sorting by name descending makes view indexes differ from table indexes, which shows
            // whether the helper maps the clicked view row back correctly.
            using (var p = new Prozor(new DataView(dt) { Sort = "Naziv DESC" }))
            {
                var g = p.Grid;
                int kol = g.Columns["Oznacen"].Index;
                Rectangle c = g.GetCellDisplayRectangle(kol, 0, false);
                Action<int> klikni = x =>
                {
                    // The cursor goes to the point the event reports, so whichever position the
                    // helper reads, it sees the same spot.
                    Cursor.Position = g.PointToScreen(new Point(c.X + x, c.Y + c.Height / 2));
                    g.EpH_CheckBoxColumnMouseUp(Klik(kol, 0, x, c.Height / 2), "Oznacen");
                };
                // Leaves table row 0 Modified beforehand, so the asserts can show the click
                // committed only its own row and left other pending edits alone.
                dt.Rows[0]["Cena"] = 1m;

                // View row 0 is "Sveska A4", table row 1: only that row changes and is committed.
                klikni(c.Width / 2);
                Assert.True((bool)dt.Rows[1]["Oznacen"]);
                Assert.Equal(DataRowState.Unchanged, dt.Rows[1].RowState);
                Assert.Equal(DataRowState.Modified, dt.Rows[0].RowState);
                Assert.False((bool)dt.Rows[0]["Oznacen"]);

                // A click near the cell's right edge, outside the box, leaves the value as it was.
                klikni(c.Width - 2);
                Assert.True((bool)dt.Rows[1]["Oznacen"]);
            }
        }

        [Fact]
        public void HeaderAndCellClicksSelectAndScrollingBringsTheRowIntoView()
        {
            using (var p = new Prozor(Brojevi(3, 60)))
            {
                var g = p.Grid;
                // With column 0 hidden, a header click on column 2 makes (2, 0) current and
                // selects row 0.
                g.Columns[0].Visible = false;
                g.EpH_CellMouseDownHeader(Klik(2, -1));
                Assert.Equal(new Point(2, 0), g.CurrentCellAddress);
                Assert.True(g.Rows[0].Selected);
                g.EpH_CellMouseDown(Klik(1, 5));
                Assert.Equal(new Point(1, 5), g.CurrentCellAddress);
                g.EpH_SetSpecificRow(7, 2);
                // Row 70 is past the 60 data rows, so the call changes nothing and (2, 7) stays
                // current.
                g.EpH_SetSpecificRow(70, 2);
                Assert.Equal(new Point(2, 7), g.CurrentCellAddress);

                // With no column given, the helper uses the first visible column (1). After
                // pumping, row 40 is the top displayed row and is selected.
                g.EpH_DGV_ScrollToRow(40, null);
                Prozor.Pumpaj();
                Assert.Equal(new Point(1, 40), g.CurrentCellAddress);
                Assert.Equal(40, g.FirstDisplayedScrollingRowIndex);
                Assert.True(g.Rows[40].Selected);
                // Passing the new-row index lands on the last data row, 59.
                g.EpH_DGV_ScrollToRow(g.NewRowIndex, 2);
                Assert.Equal(new Point(2, 59), g.CurrentCellAddress);
            }
        }

        [Fact]
        public void EnterMovesOverReadOnlyCellsToTheNextRowAndWrapsAfterTheLast()
        {
            using (var p = new Prozor(Brojevi(5, 3)))
            {
                var g = p.Grid;
                // Without the new row only rows 0 to 2 exist. Read-only columns 0, 2 and 4 leave 1
                // and 3 as stops within the range passed below.
                g.AllowUserToAddRows = false;
                foreach (int k in new[] { 0, 2, 4 }) g.Columns[k].ReadOnly = true;
                Func<Keys, Func<DataGridView, DataGridViewCell, bool>, bool> taster = (k, v) =>
                {
                    var e = new KeyEventArgs(k);
                    g.EpH_DGV_EnterTabNavigation(e, 1, 3, v);
                    return e.SuppressKeyPress;
                };

                g.CurrentCell = g[1, 0];
                Assert.True(taster(Keys.Enter, null));
                // Enter from column 1 skips read-only column 2 and stops at 3.
                Assert.Equal(new Point(3, 0), g.CurrentCellAddress);
                Assert.True(taster(Keys.Tab, null));
                // Tab past the last stop moves to the first stop of the next row.
                Assert.Equal(new Point(1, 1), g.CurrentCellAddress);
                g.CurrentCell = g[3, 2];
                taster(Keys.Enter, null);
                // Enter on the last stop of the last row wraps to the first row.
                Assert.Equal(new Point(1, 0), g.CurrentCellAddress);
                // Shift+Tab is not handled here: the key press isn't suppressed and the cell
                // stays.
                Assert.False(taster(Keys.Shift | Keys.Tab, null));
                Assert.Equal(new Point(1, 0), g.CurrentCellAddress);

                // A cell that fails validation keeps the focus and is marked.
                Assert.True(taster(Keys.Enter, (d, c) => false));
                Assert.Equal(new Point(1, 0), g.CurrentCellAddress);
                // The Tag set to true marks the cell that failed validation.
                Assert.Equal(true, g[1, 0].Tag);
            }
        }

        [Fact]
        public void ColumnQueriesBulkSettingsStylePresetsCloneAndDoubleBuffering()
        {
            using (var p = new Prozor(Podaci.Artikli()))
            {
                var g = p.Grid;
                g.AllowUserToAddRows = false;
                // The lookup by DataPropertyName trims spaces and ignores case; an unknown name
                // gives null.
                Assert.Same(g.Columns["Cena"], g.EpH_GetColumnByDataPropertyName(" CENA "));
                Assert.Null(g.EpH_GetColumnByDataPropertyName("Nema"));
                g.Columns["Naziv"].DisplayIndex = 4;
                g.Columns["Oznacen"].Visible = false;
                // Five columns minus the hidden one leave 4. The last visible column is taken by
                // DisplayIndex, so Naziv moved to display index 4 comes last.
                Assert.Equal(4, g.EpH_GetDatagridViewVisibleColumnCount());
                Assert.Same(g.Columns["Naziv"], g.EpH_GetLastVisibleDatagridViewColumn());

                g.EpH_DGV_SetAllColumnsReadOnly(true);
                g.EpH_DGV_SetAllColumnsSortMode(DataGridViewColumnSortMode.NotSortable);
                g.EpH_DGV_SetAllColumnsMinimumWidth(30);
                g.Columns["Cena"].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                g.EpH_DGV_SetAllColumnsResizable(DataGridViewTriState.True);
                Assert.All(g.Columns.Cast<DataGridViewColumn>(), c =>
                {
                    Assert.True(c.ReadOnly);
                    Assert.Equal(DataGridViewColumnSortMode.NotSortable, c.SortMode);
                    Assert.Equal(30, c.MinimumWidth);
                    // The bulk resizable setting also resets Cena's AllCells auto-size to NotSet.
                    Assert.Equal(DataGridViewAutoSizeColumnMode.NotSet, c.AutoSizeMode);
                });
                g.EpH_DGV_SetAllColumnsVisible(true);
                Assert.True(g.Columns["Oznacen"].Visible);

                // A culture with "." for groups and "," for decimals formats with its own separators.
                var kultura = EpAplUtilities.CULTURE;
                var sr = new System.Globalization.CultureInfo("sr-Latn-RS");
                // CULTURE is static, so it is restored right after the style is built to keep
                // other tests unaffected.
                EpAplUtilities.CULTURE = new EpH_CultureInfo(sr.LCID);
                var decimalni = new DataGridViewCellStyle().EpH_CellStyleDecimalCustom(3);
                EpAplUtilities.CULTURE = kultura;
                // The same culture renders the format with 3 decimals and its own group and
                // decimal separators.
                Assert.Equal("1.234,500", 1234.5m.ToString(decimalni.Format, sr));
                Assert.Equal(EpH_ExportToAnyTagState.CustomDecimalFormat, decimalni.Tag);
                // The int-to-time format shows 930 as 09:30, with the last two digits as minutes.
                Assert.Equal("09:30", 930.ToString(new DataGridViewCellStyle().EpH_CellStyleIntToTime().Format));
                // A blank argument gives the day format "dd.MM.yyyy".
                Assert.Equal("dd.MM.yyyy", new DataGridViewCellStyle().EpH_CellStyleDate(" ").Format);
                var barkod = new DataGridViewCellStyle().EpH_CellStyleFont3Of9(0);
                Assert.Equal(EpH_ExportToAnyTagState.Font3Of9, barkod.Tag);
                // The barcode style is tagged for export, and with argument 0 its font size is 20.
                Assert.Equal(20f, barkod.Font.Size);

                // The clone copies columns and rows as values into an unbound grid. It has 5 rows
                // because the new row is off, and it keeps the row order.
                var kopija = g.EpH_CloneDataGrid(true);
                Assert.Equal(g.Columns.Count, kopija.Columns.Count);
                Assert.Equal(5, kopija.Rows.Count);
                Assert.Equal("Gumica", kopija.Rows[2].Cells["Naziv"].Value);
                Assert.Null(kopija.DataSource);

                g.EpH_DGV_DoubleBuffered(true);
                // DoubleBuffered is protected on Control, so the test reads it through reflection.
                Assert.Equal(true, typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g));
            }
        }

        [Fact]
        public void GroupHeadBoxCollapsesAndExpandsItsColumnsAndGroupsTakeTheirColour()
        {
            using (var p = new Prozor(null, g =>
            {
                // The head column's box governs the next GroupColumnCount columns (G1 and G2);
                // Ostalo is outside the group.
                g.Columns.Add(new EpDGV_TextBoxColumnHeader { Name = "Grupa", CollapseExpandBox = true, GroupColumnCount = 2, GroupColor = Color.LightGreen });
                g.Columns.Add(new EpDGV_TextBoxColumnHeader { Name = "G1" });
                g.Columns.Add(new EpDGV_TextBoxColumnHeader { Name = "G2" });
                g.Columns.Add(new DataGridViewTextBoxColumn { Name = "Ostalo" });
                g.Rows.Add("a", "b", "c", "d");
            }))
            {
                var g = p.Grid;
                // The group colour fills slot 2 of HEADER_COLORS for the head column and each of
                // its grouped columns.
                g.EpH_DGV_SetAllColumnsHeaderColor();
                foreach (string k in new[] { "Grupa", "G1", "G2" })
                    Assert.Equal(Color.LightGreen, ((IEpDGV_TextBoxColumnHeader)g.Columns[k]).HEADER_COLORS[2]);

                // x = 30 lies outside the box, so nothing changes. x = 8 toggles the group, and a
                // second click expands it again.
                g.EpH_DGV_ColumnCollapseExpandBoxMouseClick(Klik(0, -1, 30, 8));
                Assert.True(g.Columns["G1"].Visible);
                g.EpH_DGV_ColumnCollapseExpandBoxMouseClick(Klik(0, -1, 8, 8));
                Assert.False(g.Columns["G1"].Visible || g.Columns["G2"].Visible);
                Assert.True(((EpDGV_TextBoxColumnHeader)g.Columns["Grupa"]).IsCollapsed);
                Assert.True(g.Columns["Ostalo"].Visible);
                g.EpH_DGV_ColumnCollapseExpandBoxMouseClick(Klik(0, -1, 8, 8));
                Assert.True(g.Columns["G1"].Visible && g.Columns["G2"].Visible);

                // A data-cell click at the same spot does nothing.
                g.EpH_DGV_ColumnCollapseExpandBoxMouseClick(Klik(0, 0, 8, 8));
                Assert.True(g.Columns["G1"].Visible);
            }
        }

        [Fact]
        public void FlagColumnSelectionWorksOnTheRowsTheGridShows()
        {
            var dt = Podaci.Artikli();
            // The filter hides table row 1, so the selection helpers below only touch the four
            // rows the grid shows.
            var bs = new BindingSource { DataSource = dt, Filter = "Cena < 100" };
            using (var p = new Prozor(bs))
            {
                var g = p.Grid;
                g.EpH_SelectAll("Oznacen");
                Assert.Equal(4, g.EpH_GetSelectedRowsCount("Oznacen"));
                Assert.False((bool)dt.Rows[1]["Oznacen"]);
                // The predicate limits unselecting to Sifra above 3, leaving rows 1 and 3 flagged.
                g.EpH_UnselectAll("Oznacen", r => (int)r["Sifra"] > 3);
                Assert.Equal(2, g.EpH_GetSelectedRowsCount("Oznacen"));

                // Rows sharing the clicked row's ID (here its name) toggle together.
                dt.Rows[2]["Naziv"] = "Olovka";
                // Rows with the same Naziv as row 0 toggle together, so rows 0 and 2 both clear.
                g.EpH_ToggleCurrent(0, "Oznacen", "Naziv");
                Assert.False((bool)dt.Rows[0]["Oznacen"]);
                Assert.False((bool)dt.Rows[2]["Oznacen"]);
                g.EpH_ToggleCurrent(0, "Oznacen", "Naziv", r => (int)r["Sifra"] == 3);
                Assert.Equal(0, g.EpH_GetSelectedRowsCount("Oznacen"));
                g.EpH_SelectAll("Oznacen", "Oznacen", false);
                // Row 2 stays out of the result because the filter hides it.
                Assert.Equal(new[] { 1, 3, 4, 5 }, g.EpH_GetSelectedRows("Oznacen").AsEnumerable().Select(r => r.Field<int>("Sifra")));
            }
        }

        [Fact]
        public void SelectedRowsMapIntoAPredefinedTableAndBadValuesAreReported()
        {
            var dt = Podaci.Artikli();
            dt.Columns.Add("Kolicina", typeof(string));
            dt.Rows[0]["Kolicina"] = "5";
            dt.Rows[1]["Kolicina"] = "x";
            dt.Rows[0]["Oznacen"] = dt.Rows[1]["Oznacen"] = true;
            dt.Rows[2]["Oznacen"] = false;
            // Maps source columns into zzTabela4 columns. t4_nema does not exist in that table.
            var mape = new List<EpH_TableColumnMapping>
            {
                new EpH_TableColumnMapping("t4_int_0", "Sifra"),
                new EpH_TableColumnMapping("t4_nvarchar0", "Naziv"),
                new EpH_TableColumnMapping("t4_decimal_0", "Kolicina"),
                new EpH_TableColumnMapping("t4_bit_0", "Oznacen", true),
                new EpH_TableColumnMapping("t4_nema", "Sifra")
            };
            var bs = new BindingSource { DataSource = dt };
            using (var p = new Prozor(bs))
            {
                var r = p.Grid.EpH_GetMappedDataTableFromSelection_Result("Oznacen", mape, EpH_zzTabele.zzTabela4);
                Assert.True(r.Success);
                // Only the two flagged rows are processed.
                Assert.Equal(2, r.ProcessedRows);
                Assert.Equal(5m, r.ResultTable.Rows[0]["t4_decimal_0"]);
                Assert.Equal(true, r.ResultTable.Rows[0]["t4_bit_0"]);
                Assert.Equal(DBNull.Value, r.ResultTable.Rows[1]["t4_decimal_0"]);
                // "x" can't convert, so it becomes DBNull and is reported as an error at row index
                // 1, yet Success stays true.
                var greska = Assert.Single(r.Errors);
                Assert.Equal("CONVERSION_FAILED", greska.ErrorType);
                Assert.Equal(1, greska.RowIndex);
                Assert.Equal("Kolicina", greska.ColumnName);
                // The missing destination column is reported as warnings, not errors.
                Assert.Equal(2, r.Warnings.Count(w => w.ErrorType == "DEST_COLUMN_MISSING"));

                var bezTabele = p.Grid.EpH_GetMappedDataTableFromSelection_Result("Oznacen", mape, EpH_zzTabele.zzTabela2);
                Assert.False(bezTabele.Success);
                // Against zzTabela2 these mappings don't fit: the result fails and the plain
                // variant returns a table with no columns.
                Assert.Empty(p.Grid.EpH_GetMappedDataTableFromSelection("Oznacen", mape, EpH_zzTabele.zzTabela2).Columns);
                // Maps every row of the binding source regardless of the flag column.
                var sve = bs.EpH_MapAllRowsFromBindingSource(Table_Helper.zzGetTabela0(),
                    new List<EpH_TableColumnMapping> { new EpH_TableColumnMapping("t0_int_0", "Sifra") });
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, sve.ResultTable.AsEnumerable().Select(x => x.Field<int>(0)));
            }
        }

        [Fact]
        public void GridPositionIsRestoredAfterAnActionAndTheSourceTableIsFoundBehindAnyBinding()
        {
            var dt = Podaci.Artikli();
            var bs = new BindingSource { DataSource = dt };
            using (var p = new Prozor(bs))
            {
                var g = p.Grid;
                g.CurrentCell = g[2, 3];
                g.EpH_DGV_PreserveGridState(() => bs.Sort = "Naziv DESC");
                Prozor.Pumpaj();
                // After the sort and a pump, the same cell address is current again. The record
                // under it may differ.
                Assert.Equal(new Point(2, 3), g.CurrentCellAddress);
                // The helper returns the callback's result and restores the position after the
                // filter change.
                Assert.True(g.EpH_DGV_PreserveCellEdit(g.CurrentCell, bs, (c, b) => { b.Filter = "Sifra > 1"; return true; }));
                Prozor.Pumpaj();
                Assert.Equal(new Point(2, 3), g.CurrentCellAddress);

                Assert.True(g.EpH_DGV_ValidateCellOnly(g.CurrentCell, bs, null));
                // A null callback counts as valid. A throwing callback gives false instead of
                // propagating.
                Assert.False(g.EpH_DGV_ValidateCellOnly(g.CurrentCell, bs, (c, b) => { throw new InvalidOperationException(); }));
                Assert.Same(dt, EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(g));
                // For a BindingSource, the grid view is the binding source's own list.
                Assert.Same(bs.List, EpH_DatagridViewExtensions.EpH_GetGridView(g));
            }

            var ds = new DataSet();
            ds.Tables.Add(new DataTable("A"));
            ds.Tables.Add(dt);
            var dgv = new DataGridView { DataSource = ds, DataMember = "Artikli" };
            // With a DataSet and DataMember, the named table is found even when it isn't the first
            // table.
            Assert.Same(dt, EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv));
            dgv.DataSource = new BindingSource { DataSource = ds, DataMember = "Artikli" };
            Assert.Same(dt, EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv));
            dgv.DataSource = dt.DefaultView;
            Assert.Same(dt.DefaultView, EpH_DatagridViewExtensions.EpH_GetGridView(dgv));
            dgv.DataSource = dt;
            // For a bound DataTable, the view found is its DefaultView.
            Assert.Same(dt.DefaultView, EpH_DatagridViewExtensions.EpH_GetGridView(dgv));
        }
    }
}
