/*
 * Runs EpH_FilterConditionBuilder against the Artikli sample table shown through its DefaultView
 * in a DataGridView. Each test registers column filters in the shared EpH_DGV_State through
 * Kolona, then changes the returned state objects. Primeni applies every registered filter and
 * reads back the row keys in view order. xUnit creates a new instance for each test, so the table,
 * grid and state start fresh and filters never leak between tests.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class FilterEngineTests
    {
        private readonly DataTable dt = Podaci.Artikli();
        private readonly DataGridView dgv = new DataGridView();
        private readonly EpH_DGV_State stanje = new EpH_DGV_State();

        public FilterEngineTests()
        {
            dgv.DataSource = dt.DefaultView;
        }

        /// <summary>
        /// Binds the filter to the table column by DataPropertyName and turns HasFilter on. The
        /// duzina value sets how much of a date takes part in comparison: 10 compares whole days,
        /// 19 compares to the second.
        /// </summary>
        private EpH_GridFilterState Kolona(string naziv, EpDataTypes tip, int duzina = 0)
        {
            var fs = new EpH_GridFilterState
            {
                Column = new DataGridViewTextBoxColumn { DataPropertyName = naziv, ValueType = dt.Columns[naziv].DataType },
                ValueType = tip, HasFilter = true, SubstringValueForDateTime = duzina
            };
            stanje.ColumnFilters.Add(fs);
            return fs;
        }

        /// <summary>
        /// Returns Sifra of the visible rows in the view's current order, so a sort change shows up
        /// as a different order.
        /// </summary>
        private int[] Primeni()
        {
            EpH_FilterConditionBuilder.ApplyAllFilters(dgv, stanje);
            return dt.DefaultView.Cast<DataRowView>().Select(r => (int)r["Sifra"]).ToArray();
        }

        [Fact]
        public void TextModesMatchAsNamed()
        {
            var fs = Kolona("Naziv", EpDataTypes.Text);
            fs.HasTextFilter = true;
            fs.TextValue = "olov";
            // With no mode set, the text matches anywhere in the value.
            Assert.Equal(new[] { 1, 5 }, Primeni());
            fs.TextMode = EpH_Sort_FilterComponentTipFiltriranja.ZavrsavaSa;
            fs.TextValue = "ka";
            Assert.Equal(new[] { 1 }, Primeni());
            fs.TextMode = EpH_Sort_FilterComponentTipFiltriranja.NeSadrzi;
            fs.TextValue = "olov";
            Assert.Equal(new[] { 2, 3, 4 }, Primeni());
            fs.TextMode = EpH_Sort_FilterComponentTipFiltriranja.Jednako;
            fs.TextValue = "GUMICA";
            // Equality ignores case: "GUMICA" matches row 3.
            Assert.Equal(new[] { 3 }, Primeni());
            // LIKE wildcards typed by the user are plain characters.
            fs.TextMode = EpH_Sort_FilterComponentTipFiltriranja.PocinjeSa;
            fs.TextValue = "Olovka*";
            Assert.Empty(Primeni());
        }

        [Fact]
        public void CheckedDatesCompareByDayOrSecondAndAllowNullAddsEmptyRows()
        {
            var fs = Kolona("Datum", EpDataTypes.Date, 10);
            fs.CheckedValues.Add(new DateTime(2026, 1, 10));
            // Day comparison: rows 1 and 2 fall on the checked day at different times. AllowNull
            // adds row 4, whose date is empty.
            Assert.Equal(new[] { 1, 2 }, Primeni());
            fs.AllowNull = true;
            Assert.Equal(new[] { 1, 2, 4 }, Primeni());

            fs.ValueType = EpDataTypes.DateTime;
            fs.SubstringValueForDateTime = 19;
            fs.AllowNull = false;
            fs.CheckedValues[0] = new DateTime(2026, 1, 10, 17, 0, 5);
            // At 19 characters the checked value must match to the second, which leaves only row
            // 2.
            Assert.Equal(new[] { 2 }, Primeni());

            fs.CheckedValues.Clear();
            fs.AllowNull = true;
            // With no checked values, AllowNull still filters, leaving only the row with no date.
            Assert.Equal(new[] { 4 }, Primeni());
        }

        [Fact]
        public void RangesIncludeTheirEndsAndSeveralColumnsCombineOverTheHostFilterAndSort()
        {
            var datum = Kolona("Datum", EpDataTypes.Date, 10);
            datum.IsRangeActive = true;
            datum.RangeFrom = new DateTime(2026, 1, 10, 12, 0, 0);
            datum.RangeTo = new DateTime(2026, 2, 1, 9, 0, 0);
            // Rows 1 and 2 both lie on the start day, and row 2's time is after the noon bound.
            // Both pass together with row 3, so the bounds are inclusive at day granularity.
            Assert.Equal(new[] { 1, 2, 3 }, Primeni());

            var cena = Kolona("Cena", EpDataTypes.Decimal);
            cena.IsRangeActive = true;
            cena.RangeFrom = 30m;
            cena.RangeTo = 45.5m;
            cena.SortDesc = true;
            // Column filters combine with AND, and SortDesc becomes the view's sort.
            Assert.Equal(new[] { 1, 3 }, Primeni());

            // The host's own filter stays under the user's; clearing the columns gives it back.
            dt.DefaultView.RowFilter = "Oznacen = false";
            // The host filter and the user's filters both apply, leaving row 1.
            Assert.Equal(new[] { 1 }, Primeni());
            Assert.Equal("Cena DESC", dt.DefaultView.Sort);
            // Turning HasFilter off drops a column from the condition even though it stays in
            // ColumnFilters.
            datum.HasFilter = cena.HasFilter = cena.SortDesc = false;
            Assert.Equal(new[] { 1, 2, 4, 5 }, Primeni());
            // The host's RowFilter text comes back unchanged once no column filter is active.
            Assert.Equal("Oznacen = false", dt.DefaultView.RowFilter);
        }

        [Fact]
        public void TimeColumnsFilterOnTheirTextColumn()
        {
            dt.Columns.Add("Sat", typeof(TimeSpan));
            for (int i = 0; i < dt.Rows.Count; i++)
                dt.Rows[i]["Sat"] = new TimeSpan(8 + i, 30, 0);
            dt.Columns.Add("EpH_ISO_Sat", typeof(string), "Convert(Sat, 'System.String')");
            var sat = Kolona("Sat", EpDataTypes.Time, 10);
            sat.InternalColumnName = "EpH_ISO_Sat";
            // A checked value may be text in the form of the text column or a TimeSpan. Both
            // match, giving rows 2 and 5.
            sat.CheckedValues.Add("PT9H30M");
            sat.CheckedValues.Add(new TimeSpan(12, 30, 0));
            Assert.Equal(new[] { 2, 5 }, Primeni());
            sat.CheckedValues.Clear();
            sat.IsRangeActive = true;
            sat.RangeFrom = new TimeSpan(10, 0, 0);
            // A range with only a lower bound of 10:00 keeps 10:30, 11:30 and 12:30.
            Assert.Equal(new[] { 3, 4, 5 }, Primeni());
        }

        [Fact]
        public void MasterDetailWithoutMatchingGroupShowsNoRowsAndWithoutColumnsFiltersRows()
        {
            var cena = Kolona("Cena", EpDataTypes.Decimal);
            cena.IsRangeActive = true;
            cena.RangeFrom = 100m;
            // Without master and ID columns, master-detail filtering acts like a plain filter and
            // leaves the one row priced from 100.
            EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, stanje);
            Assert.Single(dt.DefaultView);

            var glavni = new DataGridViewCheckBoxColumn { DataPropertyName = "Oznacen" };
            var id = new DataGridViewTextBoxColumn { DataPropertyName = "Sifra" };
            // Once a master flag and an ID column are given, no group in the view matches, so no
            // rows show.
            stanje.MD_ARGS = new EpH_DatagridViewExtensions.EpH_MasterDetailInitializeEventArgs(null, null, null, null, glavni, id, null);
            EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, stanje);
            Assert.Empty(dt.DefaultView);
        }

        /// <summary>
        /// A date format without time gives Date, while one with hours or no format gives DateTime.
        /// A nullable int unwraps to Int32, and double maps to Decimal.
        /// </summary>
        [Theory]
        [InlineData(typeof(DateTime), "dd.MM.yyyy", EpDataTypes.Date)]
        [InlineData(typeof(DateTime), "dd.MM.yyyy HH:mm", EpDataTypes.DateTime)]
        [InlineData(typeof(DateTime), "", EpDataTypes.DateTime)]
        [InlineData(typeof(TimeSpan), "", EpDataTypes.Time)]
        [InlineData(typeof(double), "", EpDataTypes.Decimal)]
        [InlineData(typeof(int?), "", EpDataTypes.Int32)]
        [InlineData(typeof(string), "", EpDataTypes.Text)]
        public void FilterTypeFollowsTheColumnTypeAndFormat(Type tip, string format, EpDataTypes ocekivan)
        {
            var kol = new DataGridViewTextBoxColumn();
            kol.DefaultCellStyle.Format = format;
            Assert.Equal(ocekivan, EpH_FilterConditionBuilder.EpH_GetDataTypeOfFilterString(tip, dgv, kol));
        }
    }
}
