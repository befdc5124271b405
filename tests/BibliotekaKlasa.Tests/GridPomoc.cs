/*
 * Helpers shared by the grid tests. TestGrid raises header clicks directly, and Prozor hosts one
 * grid on a shown form and pumps messages so that layout and painting finish before assertions.
 * Podaci supplies the article table and reads rows and pixels. A test builds a Prozor in a using
 * block, acts on Grid and asserts; Dispose then closes the host and any form the test opened.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BibliotekaKlasa.Tests
{
    /// <summary>A grid whose mouse events the tests raise with the arguments a grid raises.</summary>
    public class TestGrid : DataGridView
    {
        /// <summary>Mono's grid sorts on a header click of any button; .NET's only on the left one.</summary>
        public void KlikZaglavlja(int kolona, MouseButtons dugme, int x = 5, int y = 5)
        {
            // The saved mode is put back in finally, so the column is unchanged even if a click
            // handler throws.
            DataGridViewColumnSortMode m = Columns[kolona].SortMode;
            if (dugme != MouseButtons.Left) Columns[kolona].SortMode = DataGridViewColumnSortMode.Programmatic;
            // Row -1 marks a header cell; calling the protected handler runs the grid's click
            // logic and subscribers without real mouse input.
            try { OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(kolona, -1, x, y, new MouseEventArgs(dugme, 1, x, y, 0))); }
            finally { Columns[kolona].SortMode = m; }
        }
    }

    /// <summary>A shown host window with one grid (under Xvfb).</summary>
    public sealed class Prozor : IDisposable
    {
        public readonly Form Forma;
        /// <summary>
        /// The fixed name lets Kontrola find the grid by name.
        /// </summary>
        public readonly TestGrid Grid = new TestGrid { Dock = DockStyle.Fill, Name = "dgvTest" };

        public Prozor(object izvor, Action<TestGrid> prePrikaza = null, Form forma = null)
        {
            Forma = forma ?? new Form();
            Forma.Width = 700;
            Forma.Height = 400;
            Forma.Controls.Add(Grid);
            Grid.DataSource = izvor;
            // Runs after binding and before Show, so settings and handlers made here apply from
            // the first paint.
            if (prePrikaza != null) prePrikaza(Grid);
            Forma.Show();
            Pumpaj();
        }

        public static void Pumpaj(int puta = 5)
        {
            for (int i = 0; i < puta; i++)
            {
                // Each pass handles queued messages and then sleeps 10 ms, giving messages posted
                // late a chance to arrive.
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public static T Kontrola<T>(Form f, string naziv) where T : Control
        {
            // Searches child controls recursively; Single throws when no control, or more than
            // one, has that name.
            return (T)f.Controls.Find(naziv, true).Single();
        }

        public void Dispose()
        {
            // The matches are copied to a list before any form is closed.
            foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f != Forma).ToList())
                f.Close();
            Forma.Close();
            Forma.Dispose();
            Pumpaj(2);
        }
    }

    public static class Podaci
    {
        /// <summary>Artikli: Sifra, Naziv, Cena, Datum (ponegde prazan), Oznacen.</summary>
        public static DataTable Artikli()
        {
            var dt = new DataTable("Artikli");
            dt.Columns.Add("Sifra", typeof(int));
            dt.Columns.Add("Naziv", typeof(string));
            dt.Columns.Add("Cena", typeof(decimal));
            dt.Columns.Add("Datum", typeof(DateTime));
            dt.Columns.Add("Oznacen", typeof(bool));
            dt.Rows.Add(1, "Olovka", 45.5m, new DateTime(2026, 1, 10, 8, 30, 0), false);
            dt.Rows.Add(2, "Sveska A4", 120m, new DateTime(2026, 1, 10, 17, 0, 5), false);
            dt.Rows.Add(3, "Gumica", 30m, new DateTime(2026, 2, 1), true);
            dt.Rows.Add(4, "Lenjir", 99m, DBNull.Value, false);
            dt.Rows.Add(5, "Olovka HB", 52m, new DateTime(2026, 3, 5), false);
            // AcceptChanges leaves every row Unchanged; the row with Sifra 4 has no Datum.
            dt.AcceptChanges();
            return dt;
        }

        public static int[] Sifre(DataGridView dgv)
        {
            // Skips the new-row placeholder and keeps display order, so after a descending sort on
            // Sifra the result is 5, 4, 3, 2, 1.
            return dgv.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (int)r.Cells["Sifra"].Value).ToArray();
        }

        public static bool ImaBoju(Bitmap b, Rectangle r, Color c)
        {
            // The rectangle is clipped to the bitmap, and an empty or fully outside one finds
            // nothing; colors must match exactly, alpha included.
            for (int x = Math.Max(r.Left, 0); x < Math.Min(r.Right, b.Width); x++)
                for (int y = Math.Max(r.Top, 0); y < Math.Min(r.Bottom, b.Height); y++)
                    if (b.GetPixel(x, y).ToArgb() == c.ToArgb())
                        return true;
            return false;
        }
    }
}
