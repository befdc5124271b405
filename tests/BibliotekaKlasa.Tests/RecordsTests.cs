/*
 * Checks that record classes load themselves from ADO.NET rows (DataRow, DataRowView and
 * DataGridViewRow) and fall back to defaults for null values, and that the list classes filter and
 * look up their items. Most tables are built by TabelaZa from the record's own public members, so
 * the columns follow the record's shape without being listed by hand. Each test sets only the
 * columns it cares about and leaves the rest DBNull. In the grid-row cases, a DataGridView gets
 * its own BindingContext and is placed on a Form, so the bound table produces grid rows without
 * the form being shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class RecordsTests
    {
        /// <summary>A table with one column per public field/property of the record, named and typed like it.</summary>
        internal static DataTable TabelaZa(Type t)
        {
            var dt = new DataTable();
            foreach (var m in t.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                // A field always yields its type and a writable property yields its property type.
                // Read-only properties, methods and other members yield null and are skipped.
                Type tip = m is FieldInfo ? ((FieldInfo)m).FieldType : m is PropertyInfo && ((PropertyInfo)m).CanWrite ? ((PropertyInfo)m).PropertyType : null;
                // Column names in a DataTable compare case-insensitively, so members that differ
                // only in case collapse into the first one found instead of making Add throw on a
                // duplicate.
                if (tip == null || dt.Columns.Contains(m.Name)) continue;
                // DataColumn cannot hold Nullable<T>, so int? becomes int, and a missing value is
                // then held as DBNull.
                tip = Nullable.GetUnderlyingType(tip) ?? tip;
                // Members of type object or Type get string columns.
                dt.Columns.Add(m.Name, tip == typeof(object) || tip == typeof(Type) ? typeof(string) : tip);
            }
            return dt;
        }

        [Fact]
        public void ArticleIsReadFromARowViewAndNullsKeepDefaults()
        {
            // Columns that are not set stay DBNull. The constructor maps them to defaults: an
            // empty string for Autor and DateTime.MinValue for D_Upd.
            var dt = TabelaZa(typeof(EpH_ArtikalKnjiga));
            var r = dt.NewRow();
            r["Id"] = 7; r["Naziv"] = "Na Drini cuprija"; r["Sifra_RobnaGrupa"] = "010"; r["Prevedena"] = true;
            r["D_Ins"] = new DateTime(2026, 3, 1);
            dt.Rows.Add(r);

            var a = new EpH_ArtikalKnjiga(dt.DefaultView[0]);
            Assert.Equal(7, a.Id);
            Assert.Equal("Na Drini cuprija", a.Naziv);
            Assert.Equal("010", a.Sifra_RobnaGrupa);
            Assert.True(a.Prevedena);
            Assert.Equal(new DateTime(2026, 3, 1), a.D_Ins);
            Assert.Equal("", a.Autor);
            Assert.Equal(DateTime.MinValue, a.D_Upd);
            // Passing null, cast to object, gives a record with empty strings instead of throwing.
            Assert.Equal("", new EpH_ArtikalKnjiga((object)null).Naziv);
        }

        [Fact]
        public void DocumentTypeFromGridRowAndItsPaymentGroups()
        {
            var dt = TabelaZa(typeof(EpDok6_VSL));
            var r = dt.NewRow();
            foreach (DataColumn c in dt.Columns)
                r[c] = c.DataType == typeof(bool) ? (object)false : c.DataType == typeof(int) ? (object)0 : c.DataType == typeof(string) ? (object)"" : DBNull.Value;
            // The payment-group list yields exactly 3 and 5, in first-seen order. The spaces are
            // tolerated, and the repeated 3, "x", 0, -2 and "05" add nothing.
            r["ID"] = 4; r["Sifra_Prikaz"] = "FA"; r["Naziv"] = "Faktura"; r["DozvoljeneGrupePlacanja"] = "3, 5,3,x,0,-2,05";
            dt.Rows.Add(r);
            using (var f = new Form())
            {
                var grid = new DataGridView { BindingContext = new BindingContext(), DataSource = dt };
                f.Controls.Add(grid);
                var vsl = new EpDok6_VSL(grid.Rows[0]);
                // ToString has the form "[Sifra_Prikaz] Naziv".
                Assert.Equal("[FA] Faktura", vsl.ToString());
                Assert.Equal(new List<short> { 3, 5 }, vsl.GrupePlacanja);
                Assert.False(vsl.DaliSveGrupe);
            }

            r["DozvoljeneGrupePlacanja"] = "0,x";
            // "0,x" has no usable group, and DaliSveGrupe becomes true. A list with usable groups
            // left it false. The plain DataRow overload behaves like the grid-row one.
            Assert.True(new EpDok6_VSL(r).DaliSveGrupe);
            // A required flag that is NULL resets the whole record.
            r["UnosiSe"] = DBNull.Value;
            Assert.Equal("", new EpDok6_VSL(r).ToString());
        }

        [Fact]
        public void CommissionHolderAndItemExtraDataClearIncompleteOptionalParts()
        {
            var dt = TabelaZa(typeof(EpDok6_NosilacKomisiona));
            var r = dt.NewRow();
            // Integer columns get 1 and all others get "x", so every optional part starts filled.
            // Setting Fk_ID_Dodatno to 0 then empties Naziv_ID_Dodatno, while the unrelated
            // Naziv_28 keeps "x".
            foreach (DataColumn c in dt.Columns) r[c] = c.DataType == typeof(int) ? (object)1 : "x";
            r["Id"] = 7; r["Sifra_ID"] = 12; r["Naziv_ID"] = "Glavni"; r["Fk_ID_Dodatno"] = 0;
            dt.Rows.Add(r);
            var n = new EpDok6_NosilacKomisiona(r);
            Assert.Equal("[12] Glavni", n.ToString());
            Assert.Equal("", n.Naziv_ID_Dodatno);
            Assert.Equal("x", n.Naziv_28);

            var dt2 = TabelaZa(typeof(EpDok6_DodatniPodatakStavke566));
            var r2 = dt2.NewRow();
            // Long columns get 9, so the long ID read back can be told apart from the int columns
            // set to 1.
            foreach (DataColumn c in dt2.Columns) r2[c] = c.DataType == typeof(int) ? (object)1 : c.DataType == typeof(long) ? (object)9L : "x";
            r2["Naziv"] = "Boja";
            dt2.Rows.Add(r2);
            var s = new EpDok6_DodatniPodatakStavke566(r2);
            Assert.Equal(9L, s.ID);
            Assert.Equal("Boja", s.ToString());
            // With Fk_ID at 0, the record treats itself as incomplete and ToString returns an
            // empty string.
            r2["Fk_ID"] = 0;
            Assert.Equal("", new EpDok6_DodatniPodatakStavke566(r2).ToString());
        }

        [Fact]
        public void DeregistrationFromGridRowAndItsTitles()
        {
            var dt = TabelaZa(typeof(EpH_Odjava));
            var r = dt.NewRow();
            // Only four columns are set. The expected titles take lexeme 20883 and replace "#"
            // with Broj and "$" with the culture's short date. "%" then becomes lexeme 168 for the
            // items title and lexeme 8816 for the linked-documents title.
            r["Fk_Dokument"] = 11L; r["Broj"] = 15L; r["Datum"] = new DateTime(2026, 5, 4); r["Naziv_Partner"] = "Kupac";
            dt.Rows.Add(r);
            using (var f = new Form())
            {
                var grid = new DataGridView { BindingContext = new BindingContext(), DataSource = dt };
                f.Controls.Add(grid);
                var o = new EpH_Odjava(grid.Rows[0]);
                Assert.Equal(11L, o.Fk_Dokument);
                Assert.Equal("Kupac", o.Naziv_Partner);
                string ocekivano = Class1.EpH_GetTekstLekseme(20883).Replace("#", "15").Replace("$", new DateTime(2026, 5, 4).ToShortDateString());
                Assert.Equal(ocekivano.Replace("%", Class1.EpH_GetTekstLekseme(168)), o.Naslov_Stavke);
                Assert.Equal(ocekivano.Replace("%", Class1.EpH_GetTekstLekseme(8816)), o.Naslov_PovezanaDokumenta);
                Assert.NotEqual(o.Naslov_Stavke, o.Naslov_PovezanaDokumenta);
            }
            // A record built without a row has empty titles, not the lexeme template.
            Assert.Equal("", new EpH_Odjava().Naslov_Stavke);
        }

        [Fact]
        public void ColumnsCertificatesAndConfigurationParametersFromRows()
        {
            var dt = new DataTable();
            dt.Columns.Add("Id_Kolone", typeof(int));
            dt.Columns.Add("NazivKolone", typeof(string));
            dt.Columns.Add("DaLiDodatniPodatak", typeof(bool));
            dt.Columns.Add("Komentar", typeof(string));
            dt.Rows.Add(5, "Cena", true, DBNull.Value);
            // The DBNull Komentar comes back as an empty string.
            var k = new EpH_DodatnaKolona_BWS(dt.Rows[0]);
            Assert.Equal(5, k.Id_Kolone);
            Assert.Equal("Cena", k.NazivKolone);
            Assert.True(k.DaLiDodatniPodatak);
            Assert.Equal("", k.Komentar);

            var ds = new DataTable();
            ds.Columns.Add("serijski_broj", typeof(string));
            ds.Columns.Add("istice", typeof(DateTime));
            ds.Rows.Add("AB12", new DateTime(2030, 1, 1));
            // EpH_Sertifikat is filled after construction through SetCustomPodatak. It takes
            // serijski_broj as Naziv and istice as the date.
            var s = new EpH_Sertifikat();
            s.SetCustomPodatak(ds.Rows[0]);
            Assert.Equal("AB12", s.Naziv);
            Assert.Equal(new DateTime(2030, 1, 1), s.istice);

            // The numeric code is stored in Sifra as its string form, the text goes to Naziv
            // unchanged, and the third argument goes to Fk_staticneStavke.
            var p = new EpH_ParametarKonfiguracijeSS(42, "0800~^1600", 9378);
            Assert.Equal("42", p.Sifra);
            Assert.Equal("0800~^1600", p.Naziv);
            Assert.Equal(9378, p.Fk_staticneStavke);

            // A new partner starts with ID 0 and empty strings, not nulls.
            var partner = new EpH_PartnerOsnovno();
            Assert.Equal(0, partner.ID);
            Assert.Equal("", partner.Maticni_Broj);
        }
    }

    public class ListsTests
    {
        [Fact]
        public void ColorItemsRightsAndArticleGroupings()
        {
            // The second item's text is not a color. Both that item and id 9, which is not in the
            // list, give Color.Transparent. EpH_GetItem returns an item with id 0 for a missing id
            // instead of null.
            var boje = new EpH_ColorItemList { new EpH_ColorItem(1, "#FF0000", "crveno"), new EpH_ColorItem(2, "nije boja") };
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), boje.EpH_GetItemColor(1).ToArgb());
            Assert.Equal(System.Drawing.Color.Transparent, boje.EpH_GetItemColor(2));
            Assert.Equal(System.Drawing.Color.Transparent, boje.EpH_GetItemColor(9));
            Assert.Equal("crveno", boje.EpH_GetItem(1).ItemColorText);
            Assert.Equal(0, boje.EpH_GetItem(9).ItemColorId);

            var prava = new DataTable();
            prava.Columns.Add("fk_St_765", typeof(int));
            // The values are 1, 2 and 1. The two rows with 1 give a count of 2, so duplicates are
            // kept, and a value that is absent gives an empty list, not null.
            prava.Rows.Add(1); prava.Rows.Add(2); prava.Rows.Add(1);
            var lista = new EpH_ListaPrava_UI_Objekata();
            lista.FillListaPrava_UI_Objekata(prava);
            Assert.Equal(2, lista.Get_fk_St_765_List(1).Count);
            Assert.Empty(lista.Get_fk_St_765_List(3));

            var grupe = new DataTable();
            grupe.Columns.Add("id", typeof(int)); grupe.Columns.Add("naziv"); grupe.Columns.Add("sifra"); grupe.Columns.Add("FK_VG_Artikal", typeof(int));
            // Groups are filtered by FK_VG_Artikal. Key 3 matches A and C in table order, and a
            // null key gives an empty sequence.
            grupe.Rows.Add(1, "A", "01", 3); grupe.Rows.Add(2, "B", "02", 5); grupe.Rows.Add(3, "C", "03", 3);
            var g = new EpH_StavkeGrupisanjaArtikala_List();
            g.EpH_FillStavkeGrupisanjaArtikala_List(grupe);
            Assert.Equal(new[] { "A", "C" }, g.GetStavkeGrupisanjaArtikala(3).Select(x => x.Naziv));
            Assert.Empty(g.GetStavkeGrupisanjaArtikala(null));
        }
    }
}
