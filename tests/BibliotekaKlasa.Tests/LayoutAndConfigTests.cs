/*
 * Exercises the grid layout tools. These are the column picker of EpH_LayoutHelper, the layout
 * templates built from procedure rows or loaded from the database, and the captions, comments,
 * data types and column groups read from a grid configuration. Grids come from Prozor over
 * Podaci.Artikli, whose columns are Sifra, Naziv, Cena, Datum and Oznacen. The picker is a modal
 * form, so each picker test arms OdgovoriPickeru before opening it, and the timer answers from
 * inside the modal loop. The database test runs in the "Servers" collection and seeds
 * DataGridColumnsLayout itself before building the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using epKontroleNew;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class LayoutHelperTests
    {
        /// <summary>Answers the picker when it opens (ShowDialog is modal): runs odgovor on it.</summary>
        private static void OdgovoriPickeru(Action<EpH_LayoutSettings> odgovor)
        {
            // A Windows Forms timer ticks on the UI thread, and the modal loop keeps pumping
            // messages, so the callback runs while the caller is still blocked in the picker call.
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                var f = Application.OpenForms.OfType<EpH_LayoutSettings>().FirstOrDefault();
                // Until the picker exists and is visible, the tick just returns and polling
                // continues every 50 ms.
                if (f == null || !f.Visible) return;
                // Stopping and disposing the timer before answering makes the callback run only
                // once, even if the form stays open for another tick.
                t.Stop();
                t.Dispose();
                odgovor(f);
            };
            t.Start();
        }

        private static void Oznaci(Form f, string kolona, bool da)
        {
            var lista = Prozor.Kontrola<CheckedListBox>(f, "clbKolone");
            // Ticks or unticks every row whose XColumnName equals kolona; the other rows keep
            // their state.
            for (int i = 0; i < lista.Items.Count; i++)
                if (((EpH_ColumnPickerItem)lista.Items[i]).XColumnName == kolona)
                    lista.SetItemChecked(i, da);
        }

        [Fact]
        public void PickerShowsTheGridColumnsAndAppliesTheChoice()
        {
            var forma = new Europos.Forme.BaznaFormaApstract();
            using (var p = new Prozor(Podaci.Artikli(), null, forma))
            {
                // Hiding Datum first shows that the picker marks each column by its current
                // visibility: "+" for visible, "-" for hidden.
                p.Grid.Columns["Datum"].Visible = false;
                var helper = new EpH_LayoutHelper { XOwner = forma, DGV = p.Grid };
                var primenjeno = new List<EpH_LayoutColumnsAppliedEventArgs>();
                helper.EpLayoutColumnsApplied += (s, e) => primenjeno.Add(e);
                List<string> ponudjene = null;
                // This must be armed before the call below, because EpH_ShowPickerList does not
                // return until the picker closes.
                OdgovoriPickeru(f =>
                {
                    ponudjene = Prozor.Kontrola<CheckedListBox>(f, "clbKolone").Items.Cast<EpH_ColumnPickerItem>()
                        .Select(i => i.XColumnName + (i.XSelected ? "+" : "-")).ToList();
                    Oznaci(f, "Naziv", false);
                    Oznaci(f, "Datum", true);
                    Prozor.Kontrola<Button>(f, "btnPotvrdi").PerformClick();
                });
                helper.EpH_ShowPickerList();

                // With XOwner and DGV set, every grid column is offered in grid order, including
                // the hidden Datum.
                Assert.Equal(new[] { "Sifra+", "Naziv+", "Cena+", "Datum-", "Oznacen+" }, ponudjene);
                Assert.False(p.Grid.Columns["Naziv"].Visible);
                Assert.True(p.Grid.Columns["Datum"].Visible);
                // Confirming raises EpLayoutColumnsApplied once, and the event carries the grid it
                // changed.
                Assert.Same(p.Grid, Assert.Single(primenjeno).DGV);

                // The grid keeps its list: applying it again gives the same columns.
                p.Grid.Columns["Naziv"].Visible = true;
                // Naziv was shown by hand just above; reapplying the kept list hides it again.
                helper.EpH_SetDGVColumns(p.Grid);
                Assert.False(p.Grid.Columns["Naziv"].Visible);
            }
        }

        [Fact]
        public void AlternateColumnsFromTheHostJoinTheVisibleOnesAndCancelChangesNothing()
        {
            using (var p = new Prozor(Podaci.Artikli()))
            {
                var c = p.Grid.Columns;
                c["Datum"].Visible = c["Oznacen"].Visible = false;
                // No owner or DGV is set here; the grid and the 2 are passed straight to
                // EpH_ShowPickerList.
                var helper = new EpH_LayoutHelper();
                // The host adds the hidden Datum through the alternate-list event, while Oznacen,
                // also hidden, is not added.
                helper.EpAlternateLayoutColumnsList += (s, e) => e.COLUMN_LIST.Add(c["Datum"]);
                bool primenjeno = false;
                helper.EpLayoutColumnsApplied += (s, e) => primenjeno = true;
                List<string> ponudjene = null;
                OdgovoriPickeru(f =>
                {
                    ponudjene = Prozor.Kontrola<CheckedListBox>(f, "clbKolone").Items.Cast<EpH_ColumnPickerItem>().Select(i => i.XColumnName).ToList();
                    Oznaci(f, "Datum", true);
                    Prozor.Kontrola<Button>(f, "btnOdustani").PerformClick();
                });
                helper.EpH_ShowPickerList(p.Grid, 2);

                Assert.Equal(new[] { "Sifra", "Naziv", "Cena", "Datum" }, ponudjene);
                // Datum was ticked, but the dialog was cancelled, so the grid keeps it hidden and
                // no applied event fires.
                Assert.False(c["Datum"].Visible);
                Assert.False(primenjeno);
            }
        }

        [Fact]
        public void TemplatesAreBuiltFromTheProcedureRowsPerGridAndIndex()
        {
            // The table has one row per template column, and the id groups rows into templates.
            var dt = new DataTable();
            foreach (string k in new[] { "id", "DataGridName", "DataGridIndex", "TemplateName", "DaLiDefault", "ColumnName" })
                dt.Columns.Add(k, k == "id" || k == "DataGridIndex" ? typeof(int) : k == "DaLiDefault" ? typeof(bool) : typeof(string));
            // Rows sharing id 1 form one template whose columns keep row order: Naziv, then Cena.
            dt.Rows.Add(1, "dgvTest", DBNull.Value, "Osnovni", true, "Naziv");
            dt.Rows.Add(1, "dgvTest", DBNull.Value, "Osnovni", true, "Cena");
            dt.Rows.Add(2, "dgvTest", DBNull.Value, "Datumi", false, "Datum");
            // DataGridIndex 1 puts this template in a separate set from the null-index templates
            // of the same grid.
            dt.Rows.Add(3, "dgvTest", 1, "Drugi set", true, "Sifra");
            dt.Rows.Add(4, "dgvDrugi", DBNull.Value, "Drugi grid", true, "Naziv");
            // Only "DGVTEST" is registered; "dgvDrugi" is not.
            var registrovani = new EpH_DGV_ItemList { new EpH_DGV_Item(new DataGridView { Name = "DGVTEST" }, null, null) };

            var lista = new EpH_DGV_TemplateList();
            lista.FillTemplateList(dt, registrovani);
            // The lookup with " dgvtest" still finds templates 1 and 2, so grid names are compared
            // trimmed and ignoring case. Template 3 belongs to index 1 and is left out.
            Assert.Equal(new[] { 1, 2 }, lista.Get_DGV_Templates(" dgvtest", null).Select(t => t.ID));
            var osnovni = lista.Get_DefaultTemplate("dgvTest", null);
            Assert.Equal(new[] { "Naziv", "Cena" }, osnovni.KOLONE);
            Assert.True(osnovni.POPUNIO_IF_DEFAULT);
            Assert.Equal("Sifra", lista.Get_DefaultTemplate("dgvTest", 1).KOLONE.Single());
            // "dgvDrugi" is not registered, so POPUNIO_IF_DEFAULT is false although its row is
            // marked default.
            Assert.False(lista.Get_DefaultTemplate("dgvDrugi", null).POPUNIO_IF_DEFAULT);
            // An index with no templates still returns a template, with an empty column list.
            Assert.Empty(lista.Get_DefaultTemplate("dgvTest", 7).KOLONE);
        }
    }

    public class GridConfigurationTests
    {
        /// <summary>
        /// Builds a configuration row from a column name, its parent group name and the group's
        /// lexeme id.
        /// </summary>
        private static EpH_GridKonfiguracijaPodatak Podatak(string kolona, string nadredjena, int idLex = 0)
        {
            return new EpH_GridKonfiguracijaPodatak { COLUMN_NAME = kolona, NadredjenaKolona = nadredjena, ID_lex_nadredjena = idLex };
        }

        [Fact]
        public void ConfigurationGivesCaptionsCommentsTypesAndColumnGroupsOfAGrid()
        {
            var konf = new EpH_GridKonfiguracija();
            // Naziv and Cena share the parent "Artikal" but have different ids, 26 and 99, so the
            // group id shows which member it is taken from.
            var naziv = Podatak("Naziv", "Artikal", 26);
            naziv.SetCaption("Naziv artikla");
            naziv.KOMENTAR_KOLONE = "Naziv iz šifarnika";
            var cena = Podatak("Cena", "Artikal", 99);
            cena.SetDataType(4);
            var datum = Podatak("Datum", "Vreme");
            datum.SetDataType(6);
            var oznacen = Podatak("Oznacen", "");
            oznacen.SetDataType(11);
            // "Nema" has no grid column and Oznacen has an empty parent, so neither should form or
            // join a group.
            konf.PODACI_MS.AddRange(new IEpH_CustomPodatak[] { naziv, cena, Podatak("Nema", "Artikal"), datum, oznacen });

            using (var p = new Prozor(Podaci.Artikli()))
            {
                var rezultat = new EpH_FormatGridRezultat();
                foreach (DataGridViewColumn c in p.Grid.Columns)
                {
                    string naslov = konf.GetCaption(c.DataPropertyName);
                    // An empty caption means the configuration has none, so the grid keeps its own
                    // header text.
                    if (naslov.Length > 0) c.HeaderText = naslov;
                    c.ToolTipText = konf.GetKomentar(c.DataPropertyName);
                }
                rezultat.GrupeKolona = EpH_GrupaKolonaGridaHelper.EpH_FormirajGrupeKolonaGrida(konf, p.Grid.Columns);

                Assert.Equal("Naziv artikla", p.Grid.Columns["Naziv"].HeaderText);
                Assert.Equal("Naziv iz šifarnika", p.Grid.Columns["Naziv"].ToolTipText);
                Assert.Equal("", konf.GetCaption("Nepostojeca"));
                // Nothing sets the editable-column index, so a new result reports -1.
                Assert.Equal(-1, rezultat.PrvaEditabilnaKolonaIndex);
                var artikal = rezultat.GrupeKolona.Single(g => g.DodatniPodatak1 == "Artikal");
                // The group takes id 26 from Naziv, its first matched member, not 99 from Cena.
                Assert.Equal(26, artikal.ID_Lex_Grupe);
                Assert.Same(p.Grid.Columns["Naziv"], artikal.PrvaKolona);
                Assert.Same(p.Grid.Columns["Cena"], artikal.DrugaKolona);
                // With two members, the second column and the last column are the same.
                Assert.Same(p.Grid.Columns["Cena"], artikal.PoslednjaKolona);
                var vreme = rezultat.GrupeKolona.Single(g => g.DodatniPodatak1 == "Vreme");
                Assert.Same(vreme.PrvaKolona, vreme.PoslednjaKolona);
                // Only Artikal and Vreme form groups: Oznacen's empty parent makes none, and the
                // unmatched Nema adds nothing.
                Assert.Equal(2, rezultat.GrupeKolona.Count);

                // Naziv never had SetDataType called and is expected to read as Text.
                Assert.Equal(EpDataTypes.Text, naziv.EP_DATA_TYPE);
                Assert.Equal(EpDataTypes.Decimal, cena.EP_DATA_TYPE);
                Assert.Equal(EpDataTypes.Date, datum.EP_DATA_TYPE);
                Assert.Equal(EpDataTypes.None, oznacen.EP_DATA_TYPE);
                // The code set for Datum agrees with the type EpH_GetEpDataType gives for the grid
                // column's ValueType.
                Assert.Equal(p.Grid.Columns["Datum"].ValueType.EpH_GetEpDataType(), datum.EP_DATA_TYPE);
            }
        }

        [Fact]
        public void ImportTableGroupsByItsGroupNameAndRowsWithoutParentMakeNoGroup()
        {
            var grid = new DataGridView();
            foreach (string k in new[] { "A", "B", "C" })
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = k, DataPropertyName = k });
            var uvoz = new EpH_TabelaZaImport();
            // Rows are added in the order C, A, B, which differs from the grid order A, B, C.
            uvoz.PODACI_MS.Add(new EpH_TabelaZaImportPodatak { COLUMN_NAME = "C", DodatniPodatak1 = "Grupa" });
            uvoz.PODACI_MS.Add(new EpH_TabelaZaImportPodatak { COLUMN_NAME = "A", DodatniPodatak1 = "Grupa" });
            uvoz.PODACI_MS.Add(new EpH_TabelaZaImportPodatak { COLUMN_NAME = "B", DodatniPodatak1 = null });
            var grupa = Assert.Single(EpH_GrupaKolonaGridaHelper.EpH_FormirajGrupeKolonaGrida(uvoz, grid.Columns));
            // Members follow the import table order, not the grid order: C comes first, then A as
            // both second and last.
            Assert.Equal(new[] { "C", "A", "A" }, new[] { grupa.PrvaKolona.Name, grupa.DrugaKolona.Name, grupa.PoslednjaKolona.Name });

            var konf = new EpH_GridKonfiguracija();
            konf.PODACI_MS.Add(Podatak("A", ""));
            // An empty parent name and a null one both leave the row ungrouped.
            konf.PODACI_MS.Add(Podatak("B", null));
            Assert.Empty(EpH_GrupaKolonaGridaHelper.EpH_FormirajGrupeKolonaGrida(konf, grid.Columns));
            // A null configuration yields an empty list rather than an exception.
            Assert.Empty(EpH_GrupaKolonaGridaHelper.EpH_FormirajGrupeKolonaGrida((EpH_GridKonfiguracija)null, grid.Columns));
        }
    }
}

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class LayoutTemplatesFromDatabaseTests
    {
        private readonly ServersFixture srv;
        public LayoutTemplatesFromDatabaseTests(ServersFixture srv) { this.srv = srv; }

        [Fact]
        public void TemplatesLoadOnTheOwnerFormsLoadAndTheDefaultOneIsApplied()
        {
            // There are three dgvTest rows: the default "Osnovni" with kor_id NULL showing only
            // Datum, and two non-default templates under kor_id 1 and 2.
            srv.Sql("DELETE FROM DataGridColumnsLayout;"
                + "INSERT INTO DataGridColumnsLayout (id, sifra_preduzeca, fk_forma, kor_id, DataGridName, TemplateName, DaLiDefault, ColumnName) VALUES (1, 1, 0, NULL, N'dgvTest', N'Osnovni', 1, N'Datum');"
                + "INSERT INTO DataGridColumnsLayout (id, sifra_preduzeca, fk_forma, kor_id, DataGridName, TemplateName, DaLiDefault, ColumnName) VALUES (2, 1, 0, 1, N'dgvTest', N'Moj', 0, N'Naziv');"
                + "INSERT INTO DataGridColumnsLayout (id, sifra_preduzeca, fk_forma, kor_id, DataGridName, TemplateName, DaLiDefault, ColumnName) VALUES (3, 1, 0, 2, N'dgvTest', N'Tudji', 0, N'Naziv');");
            var forma = new Europos.Forme.BaznaFormaApstract { KoristimLayoutDGV_Helper = true };
            var helper = new EpH_LayoutHelper { XOwner = forma };
            // The grid starts with Datum hidden, so seeing it visible later can only come from the
            // default template.
            using (var p = new Prozor(Podaci.Artikli(), g => g.Columns["Datum"].Visible = false, forma))
            {
                helper.EpH_SetDGVColumns(p.Grid);
                // The default "Osnovni" lists only Datum, so applying it shows Datum and hides
                // Naziv.
                Assert.True(p.Grid.Columns["Datum"].Visible);
                Assert.False(p.Grid.Columns["Naziv"].Visible);
                // "Tudji", stored under kor_id 2, is expected to be left out, leaving the
                // company-wide default and the kor_id 1 template.
                Assert.Equal(new[] { "Osnovni", "Moj" }, helper.EpH_RefreshTemplateList("dgvTest", null).Select(t => t.TemplateName));
            }
        }
    }
}
