/*
 * Renders a shown grid whose CellPainting handler sends each cell to a different EpH_ painting
 * method, chosen by row, column name and current row. It then checks the rendered bitmap for each
 * method's marker color inside the matching cell rectangles. Any exception thrown in the handler
 * goes into greske, which is asserted empty after each render. A second render flips tamno and
 * swaps the shared header colors to purple, and the finally block restores the saved table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class GridPainterTests
    {
        [Fact]
        public void ShownGridPaintsCellsRowHeadersAndLightAndDarkMultiLevelHeaders()
        {
            // Aktivan becomes column 5 and only row 1 gets true; the other rows stay DBNull, so
            // the image is expected in row 1 and not in row 0.
            var dt = Podaci.Artikli();
            dt.Columns.Add("Aktivan", typeof(bool));
            dt.Rows[1]["Aktivan"] = true;
            var slika = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(slika)) g.Clear(Color.Magenta);
            // The 20-pixel band height is reused below as the height of the strip searched for the
            // group color.
            var zaglavlja = new EpH_DGV_MultiHeaderList { EpH_DGV_HeaderRowHeight = 20 };
            var greske = new List<Exception>();
            bool tamno = false;
            Color[] tema = EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderBackColor;

            // The setup callback runs before the form is shown, so the fixed header height and the
            // handler apply from the first paint.
            using (var p = new Prozor(dt, g =>
            {
                g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                g.ColumnHeadersHeight = 46;
                g.CellPainting += (s, e) =>
                {
                    try
                    {
                        // Row -1 is the column header row; tamno is read on every paint, so
                        // changing it between renders switches the header painter.
                        if (e.RowIndex == -1)
                        {
                            if (tamno) g.EpH_CustomPaintColumnHeaderDark(e, zaglavlja);
                            else g.EpH_CustomPaintColumnMultiHeader(e, zaglavlja);
                            return;
                        }
                        if (e.ColumnIndex == -1) { g.EpH_CustomPaintRowHeaderColumn(e, Color.Aqua); return; }
                        // Cena gets the colored tooltip painter only off the current row;
                        // current-row cells of columns without their own branch fall to the
                        // current-cell painter.
                        string k = g.Columns[e.ColumnIndex].Name;
                        if (k == "Oznacen") g.EpH_CheckBoxCellPaintingColored(e, k, Color.Red);
                        else if (k == "Naziv") g.EpH_TextBoxCellPaintingWithColorMark(e, k, Color.Lime);
                        else if (k == "Sifra") g.EpH_ComboBoxCellPaintingColored(e, k, Color.Yellow, true);
                        else if (k == "Datum") g.EpH_CustomPaintCellToolTipMark(e, Color.Blue);
                        else if (k == "Aktivan") g.EpH_CheckBoxCellPaintingImage(e, k, slika);
                        else if (k == "Cena" && e.RowIndex != g.CurrentCell.RowIndex) g.EpH_TextBoxCellPaintingColoredWithToolTipMarker(e, k, Color.White, false, Color.Green);
                        else if (e.RowIndex == g.CurrentCell.RowIndex) g.EpH_CustomPaintCurrentCell(e);
                    }
                    catch (Exception ex) { greske.Add(ex); }
                };
            }))
            {
                var c = p.Grid.Columns;
                // These widths are set before the first render; the tooltip assertions below read
                // the ToolTipText the painters leave on Datum and Cena cells.
                c["Datum"].Width = 40;
                c["Cena"].Width = 15;
                // Groups Naziv through Cena (columns 1 and 2) in orange, so column 0's header must
                // stay free of orange.
                zaglavlja.Add(new EpH_DGV_MultiHeader
                {
                    FirstColumn = c["Naziv"].Index, COLLAPSE_FROM_TO_LIST = new List<int> { c["Cena"].Index },
                    Text = "Artikal", HEADER_COLORS = new[] { Color.Orange, Color.Orange, Color.Orange }
                });
                Func<int, int, Rectangle> celija = (kol, red) => p.Grid.GetCellDisplayRectangle(kol, red, true);

                Bitmap slikaGrida = new Bitmap(p.Grid.Width, p.Grid.Height);
                // Invalidating and pumping lets the paint handlers run before DrawToBitmap
                // overwrites the same bitmap.
                Action nacrtaj = () => { p.Grid.Invalidate(); Prozor.Pumpaj(); p.Grid.DrawToBitmap(slikaGrida, new Rectangle(Point.Empty, slikaGrida.Size)); };
                nacrtaj();
                Assert.Empty(greske);
                // Column 4 is Oznacen: row 2 holds true and gets the red mark, while row 1 holds
                // false and must not.
                Assert.True(Podaci.ImaBoju(slikaGrida, celija(4, 2), Color.Red));
                Assert.False(Podaci.ImaBoju(slikaGrida, celija(4, 1), Color.Red));
                Assert.True(Podaci.ImaBoju(slikaGrida, celija(5, 1), Color.Magenta));
                Assert.False(Podaci.ImaBoju(slikaGrida, celija(5, 0), Color.Magenta));
                Assert.True(Podaci.ImaBoju(slikaGrida, celija(1, 0), Color.Lime));
                Assert.True(Podaci.ImaBoju(slikaGrida, celija(0, 3), Color.Yellow));
                Assert.True(Podaci.ImaBoju(slikaGrida, celija(3, 0), Color.Blue));
                Assert.Equal(Class1.EpH_GetTekstLekseme(19071), p.Grid.Rows[0].Cells["Datum"].ToolTipText);
                Assert.True(Podaci.ImaBoju(slikaGrida, celija(2, 1), Color.Green));
                Assert.Equal(Class1.EpH_GetTekstLekseme(19071), p.Grid.Rows[1].Cells["Cena"].ToolTipText);
                Assert.True(Podaci.ImaBoju(slikaGrida, p.Grid.GetCellDisplayRectangle(-1, 2, true), Color.Aqua));
                Rectangle grupa = Rectangle.Union(celija(1, -1), celija(2, -1));
                // Only the top 20 pixels of the two grouped header cells are searched.
                Assert.True(Podaci.ImaBoju(slikaGrida, new Rectangle(grupa.X, 0, grupa.Width, 20), Color.Orange));
                Assert.False(Podaci.ImaBoju(slikaGrida, celija(0, -1), Color.Orange));

                try
                {
                    // The dark painter takes the shared table's color, so the column 0 header and
                    // the group band both turn purple despite the group's orange HEADER_COLORS.
                    tamno = true;
                    EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderBackColor = new[] { Color.Purple, Color.Purple, Color.Purple };
                    nacrtaj();
                    Assert.Empty(greske);
                    Assert.True(Podaci.ImaBoju(slikaGrida, celija(0, -1), Color.Purple));
                    Assert.True(Podaci.ImaBoju(slikaGrida, new Rectangle(grupa.X, 0, grupa.Width, 20), Color.Purple));
                }
                finally { EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderBackColor = tema; }
            }
        }
    }
}
