/*
 * Builds filter and sort strings in DataColumn-expression form for a DataGridView, from the host's
 * own filter and the per-column EpH_GridFilterState entries, then writes them to the grid's
 * BindingSource or DataView. Every entry point first calls PreuzmiFilterDomacina, which compares
 * the live filter with what this class set last. A filter the host assigned in between is adopted
 * as DefaultFilterString instead of being overwritten. The user part is rebuilt from scratch each
 * time and stored in LastUserFilterString after it is applied; the next comparison relies on that
 * stored value. Literals use invariant formats, so decimals use '.' and dates one fixed pattern.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Sklapa RowFilter i Sort grida od filtera domaćina (DefaultFilterString) i filtera kolona
    /// (EpH_GridFilterState) i postavlja ih na BindingSource grida ili na njegov DataView.
    /// Uslovi kolona se spajaju sa AND; unutar kolone: označene vrednosti, tekst i opseg (AND),
    /// a AllowNull dodaje i prazne vrednosti (OR IS NULL).
    /// </summary>
    public static class EpH_FilterConditionBuilder
    {
        /// <summary>
        /// Used both for date literals inside #...# and for date text in EpH_GetTekstVrednosti, so
        /// the first 10 characters are the day and the first 19 the whole second.
        /// </summary>
        private const string FormatDatuma = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Primenjuje filtere svih kolona i sortiranje (kolona sa SortAsc/SortDesc, inače sortirana
        /// kolona grida, inače sort domaćina).
        /// </summary>
        public static void ApplyAllFilters(DataGridView dgv, EpH_DGV_State gridState)
        {
            if (dgv == null || gridState == null) return;

            // Must run before building. LastUserFilterString must be updated after applying, or
            // the next call would mistake this class's own filter for a host change.
            PreuzmiFilterDomacina(dgv, gridState);
            string korisnicki = KorisnickiFilter(EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv), gridState, null);
            Postavi(dgv, Spoji(gridState.DefaultFilterString, korisnicki), Sortiranje(dgv, gridState));
            gridState.LastUserFilterString = korisnicki;
        }

        /// <summary>
        /// Master-detail: filtriraju se grupe. Master redovi su oni sa true u XMAIN_FILTER_COLUMN, a
        /// XID_MAIN_FILTER_COLUMN je ID mastera u svakom redu grupe. Grupa ostaje kada svaki filter
        /// kolone zadovolji njen master (ili bar jedan detalj, za kolone detalja), pa detalji idu
        /// za svojim masterom. Redosled grupa je redosled domaćina (sort domaćina).
        /// Bez tih kolona radi kao ApplyAllFilters.
        /// </summary>
        public static void ApplyAllFilters_MasterDetail(DataGridView dgv, EpH_DGV_State gridState)
        {
            if (dgv == null || gridState == null) return;

            var md = gridState.MD_ARGS;
            DataTable dt = EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv);
            if (md == null || md.XMAIN_FILTER_COLUMN == null || md.XID_MAIN_FILTER_COLUMN == null || dt == null)
            {
                ApplyAllFilters(dgv, gridState);
                return;
            }

            PreuzmiFilterDomacina(dgv, gridState);
            string glavna = md.XMAIN_FILTER_COLUMN.DataPropertyName;
            string id = md.XID_MAIN_FILTER_COLUMN.DataPropertyName;

            HashSet<object> grupe = null;
            // Each active column filter is evaluated alone over the current rows and reduced to
            // the set of group IDs it passes. The sets are intersected. Example: a master-column
            // filter passing groups 1 and 2 and a detail-column filter whose matching details
            // belong to groups 2 and 3 leave only group 2.
            foreach (EpH_GridFilterState fs in gridState.ColumnFilters.Where(f => f != null && f.HasFilter))
            {
                string uslov = UslovKolone(dt, fs);
                if (uslov.Length == 0) continue;
                bool detalj = md.XMASTER_DETAIL_COLUMNS_LIST != null && md.XMASTER_DETAIL_COLUMNS_LIST.EpH_IsDetailColumn(fs.Column);
                HashSet<object> prosle = new HashSet<object>();
                foreach (DataRowView r in new DataView(dt, uslov, "", DataViewRowState.CurrentRows))
                {
                    // For a master column only master rows (flag true) count, and for a detail
                    // column only detail rows (flag false); the ID column names the row's group.
                    if (r[glavna].AspToBoolean() != detalj)
                        prosle.Add(r[id]);
                }
                if (grupe == null) grupe = prosle;
                else grupe.IntersectWith(prosle);
            }

            string korisnicki = "";
            // No active condition leaves grupe null and the user filter empty. An empty
            // intersection gives "1 = 0", which no row satisfies, so the grid shows nothing
            // instead of everything.
            if (grupe != null)
                korisnicki = grupe.Count == 0 ? "1 = 0"
                    : Kolona(id) + " IN (" + string.Join(", ", grupe.Select(Literal)) + ")";
            // Only the host sort is applied; column SortAsc/SortDesc and the grid's sorted column
            // are not used in this mode.
            Postavi(dgv, Spoji(gridState.DefaultFilterString, korisnicki), gridState.DefaultSortString);
            gridState.LastUserFilterString = korisnicki;
        }

        /// <summary>
        /// Filter grida bez filtera jedne kolone: iz redova koje on propušta filter forma bira
        /// vrednosti za listu te kolone (kao u Excel-u).
        /// </summary>
        public static string EpH_GetRowFilter(DataGridView dgv, EpH_DGV_State gridState, EpH_GridFilterState osim)
        {
            // Leaving out the osim filter lets that column's value list offer every value the
            // other filters allow, not only those it currently selects itself.
            PreuzmiFilterDomacina(dgv, gridState);
            return Spoji(gridState.DefaultFilterString, KorisnickiFilter(EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv), gridState, osim));
        }

        /// <summary>
        /// Tip po kome se gradi uslov za kolonu: datum bez vremena u formatu kolone je Date, sa
        /// vremenom (ili bez formata) DateTime; TimeSpan je Time; realni brojevi su Decimal.
        /// </summary>
        public static EpDataTypes EpH_GetDataTypeOfFilterString(Type type, DataGridView dgv, DataGridViewColumn col)
        {
            if (type == null) return EpDataTypes.None;
            // Nullable types are unwrapped first, so int? is handled like int. Sbyte and UInt16
            // map to Int32, and UInt32 and UInt64 to Int64.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(DateTime))
            {
                // The column's own format wins over the grid's default format. With no format at
                // all, the value is treated as DateTime.
                string format = col != null ? col.DefaultCellStyle.Format : "";
                if (string.IsNullOrEmpty(format) && dgv != null) format = dgv.DefaultCellStyle.Format;
                return PrikazujeVreme(format) ? EpDataTypes.DateTime : EpDataTypes.Date;
            }
            if (type == typeof(TimeSpan)) return EpDataTypes.Time;
            if (type == typeof(double) || type == typeof(float)) return EpDataTypes.Decimal;
            if (type == typeof(sbyte) || type == typeof(UInt16)) return EpDataTypes.Int32;
            if (type == typeof(UInt32) || type == typeof(UInt64)) return EpDataTypes.Int64;
            return type.EpH_GetEpDataType();
        }

        /// <summary>
        /// Tekst vrednosti kojim se vrednosti porede, prvih n znakova: datum u obliku
        /// yyyy-MM-dd HH:mm:ss (10 = dan, 19 = sekunda), vreme (TimeSpan) u ISO 8601 obliku kao u
        /// tekstualnoj koloni EpH_ISO_ (npr. PT9H30M), ostalo kao tekst.
        /// </summary>
        public static string EpH_GetTekstVrednosti(object vrednost, int n)
        {
            if (vrednost == null || vrednost == DBNull.Value) return "";
            string t = vrednost is DateTime ? ((DateTime)vrednost).ToString(FormatDatuma, CultureInfo.InvariantCulture)
                : vrednost is TimeSpan ? XmlConvert.ToString((TimeSpan)vrednost)
                : Convert.ToString(vrednost, CultureInfo.CurrentCulture);
            // An n of 0 or less, or one longer than the text, returns the full text. DateTime
            // always uses the fixed invariant pattern, while other values follow the current
            // culture.
            return n > 0 && t.Length > n ? t.Substring(0, n) : t;
        }

        private static bool PrikazujeVreme(string format)
        {
            // A one-character format is a standard format: d, D, m, M, y and Y show only the date,
            // and any other letter, such as g or G, includes time. Longer formats count as timed
            // when they contain an hour, minute, second, fraction or AM/PM letter, so "dd.MM.yyyy"
            // is a Date and "dd.MM.yyyy HH:mm" a DateTime.
            if (string.IsNullOrEmpty(format)) return true;
            if (format.Length == 1) return "dDmMyY".IndexOf(format[0]) < 0;
            return format.IndexOfAny(new[] { 'H', 'h', 'm', 's', 'f', 't' }) >= 0;
        }

        /// <summary>
        /// Kada trenutni filter izvora nije onaj koji je komponenta poslednja postavila, domaćin ga
        /// je promenio: on postaje novi filter domaćina.
        /// </summary>
        private static void PreuzmiFilterDomacina(DataGridView dgv, EpH_DGV_State gridState)
        {
            // If the host part was H and the user part U, this class last set "(H) AND (U)". Any
            // other live value, such as one the host assigned directly, replaces H and clears U,
            // so the next build combines the new host filter with freshly built column conditions.
            string trenutni = null;
            var bs = dgv.DataSource as BindingSource;
            if (bs != null)
                trenutni = bs.Filter;
            else
            {
                DataView dv = EpH_DatagridViewExtensions.EpH_GetGridView(dgv);
                if (dv != null) trenutni = dv.RowFilter;
            }
            trenutni = trenutni ?? "";
            if (trenutni != Spoji(gridState.DefaultFilterString, gridState.LastUserFilterString))
            {
                gridState.DefaultFilterString = trenutni;
                gridState.LastUserFilterString = "";
            }
        }

        private static void Postavi(DataGridView dgv, string filter, string sort)
        {
            var bs = dgv.DataSource as BindingSource;
            if (bs != null)
            {
                // Filter and sort are only assigned when they differ, to avoid refreshing the
                // bound rows needlessly. An empty sort on a BindingSource is cleared with
                // RemoveSort.
                if ((bs.Filter ?? "") != filter) bs.Filter = filter;
                if ((bs.Sort ?? "") == sort) return;
                if (sort.Length == 0) bs.RemoveSort();
                else bs.Sort = sort;
                return;
            }
            // Without a BindingSource, the values go to the DataView found by EpH_GetGridView; if
            // there is none, nothing is applied.
            DataView dv = EpH_DatagridViewExtensions.EpH_GetGridView(dgv);
            if (dv == null) return;
            if (dv.RowFilter != filter) dv.RowFilter = filter;
            if (dv.Sort != sort) dv.Sort = sort;
        }

        private static string Sortiranje(DataGridView dgv, EpH_DGV_State gridState)
        {
            // Priority is the first column filter with SortAsc or SortDesc, then the column the
            // grid itself is sorted by, then the host sort. For example, column X with SortDesc
            // gives "X DESC".
            EpH_GridFilterState s = gridState.ColumnFilters.FirstOrDefault(f => f != null && f.Column != null && (f.SortAsc || f.SortDesc));
            if (s != null)
                return s.Column.DataPropertyName + (s.SortDesc ? " DESC" : " ASC");
            if (dgv.SortedColumn != null && !string.IsNullOrEmpty(dgv.SortedColumn.DataPropertyName) && dgv.SortOrder != SortOrder.None)
                return dgv.SortedColumn.DataPropertyName + (dgv.SortOrder == SortOrder.Descending ? " DESC" : " ASC");
            return gridState.DefaultSortString ?? "";
        }

        private static string Spoji(string a, string b)
        {
            // Each side is wrapped in parentheses so an OR inside one side cannot bind across the
            // AND. "A = 1 OR B = 2" and "C = 3" become "(A = 1 OR B = 2) AND (C = 3)". A blank
            // side returns the other one unchanged.
            if (string.IsNullOrWhiteSpace(a)) return b ?? "";
            if (string.IsNullOrWhiteSpace(b)) return a;
            return "(" + a + ") AND (" + b + ")";
        }

        private static string KorisnickiFilter(DataTable dt, EpH_DGV_State gridState, EpH_GridFilterState osim)
        {
            List<string> uslovi = new List<string>();
            foreach (EpH_GridFilterState fs in gridState.ColumnFilters)
            {
                // Skips the excluded filter, null entries, inactive entries and entries without a
                // column. A column whose conditions build to nothing adds no term.
                if (fs == null || fs == osim || !fs.HasFilter || fs.Column == null) continue;
                string u = UslovKolone(dt, fs);
                if (u.Length > 0) uslovi.Add("(" + u + ")");
            }
            return string.Join(" AND ", uslovi);
        }

        private static string UslovKolone(DataTable dt, EpH_GridFilterState fs)
        {
            // When InternalColumnName is set, it is filtered instead of the bound column, and
            // Kolona bracket-quotes the name.
            string kol = Kolona(string.IsNullOrEmpty(fs.InternalColumnName) ? fs.Column.DataPropertyName : fs.InternalColumnName);
            List<string> delovi = new List<string>();

            // Null and DBNull checked values are dropped here, so empty cells are matched only
            // through AllowNull.
            List<object> vrednosti = fs.CheckedValues.Where(v => v != null && v != DBNull.Value).ToList();
            if (vrednosti.Count > 0)
                delovi.Add(UslovVrednosti(fs, kol, vrednosti));
            if (fs.HasTextFilter && !string.IsNullOrEmpty(fs.TextValue))
                delovi.Add(UslovTeksta(fs, kol));
            if (fs.IsRangeActive && (fs.RangeFrom != null || fs.RangeTo != null))
                delovi.Add(UslovOpsega(dt, fs, kol));

            string uslov = string.Join(" AND ", delovi.Select(d => "(" + d + ")"));
            // AllowNull adds empty cells to whatever the other parts match, as in "(([X] IN (1,
            // 2))) OR [X] IS NULL", or matches only empty cells when there are no other parts.
            if (fs.AllowNull)
                uslov = uslov.Length == 0 ? kol + " IS NULL" : "(" + uslov + ") OR " + kol + " IS NULL";
            return uslov;
        }

        private static bool JeDatum(EpH_GridFilterState fs)
        {
            return fs.ValueType == EpDataTypes.Date || fs.ValueType == EpDataTypes.DateTime;
        }

        /// <summary>Datum skraćen na dan (10 znakova) ili sekundu (19) i početak sledećeg.</summary>
        private static DateTime[] Interval(DateTime d, int n)
        {
            // A precision of 19 or more cuts the ticks below one second and returns a one-second
            // interval. Any other precision, including 0, gives the whole day. The start is
            // inclusive and the next start exclusive.
            if (n >= 19)
            {
                DateTime s = new DateTime(d.Ticks - d.Ticks % TimeSpan.TicksPerSecond);
                return new[] { s, s.AddSeconds(1) };
            }
            return new[] { d.Date, d.Date.AddDays(1) };
        }

        private static string UslovVrednosti(EpH_GridFilterState fs, string kol, List<object> vrednosti)
        {
            if (JeDatum(fs))
                return string.Join(" OR ", vrednosti.Select(v =>
                {
                    // Each checked date becomes its own half-open interval, and these are joined
                    // with OR, so checking a day matches every time within it.
                    DateTime[] i = Interval(v.AspToDateTime(), fs.SubstringValueForDateTime);
                    return "(" + kol + " >= " + Literal(i[0]) + " AND " + kol + " < " + Literal(i[1]) + ")";
                }));
            // Times are compared by prefix: the column text is cut to the same length as each
            // value's ISO 8601 text.
            if (fs.ValueType == EpDataTypes.Time && fs.SubstringValueForDateTime > 0)
                return "SUBSTRING(" + kol + ", 1, " + fs.SubstringValueForDateTime + ") IN ("
                    + string.Join(", ", vrednosti.Select(v => Literal(EpH_GetTekstVrednosti(v, fs.SubstringValueForDateTime)))) + ")";
            return kol + " IN (" + string.Join(", ", vrednosti.Select(Literal)) + ")";
        }

        private static string UslovTeksta(EpH_GridFilterState fs, string kol)
        {
            string tekst = fs.TextValue.Replace("'", "''");
            // Single quotes are doubled above for the expression string. Non-string columns,
            // unless an internal column is used, are converted with CONVERT so that LIKE and =
            // compare text.
            string polje = fs.Column.ValueType == typeof(string) || !string.IsNullOrEmpty(fs.InternalColumnName)
                ? kol : "CONVERT(" + kol + ", 'System.String')";
            if (fs.TextMode == EpH_Sort_FilterComponentTipFiltriranja.Jednako)
                return polje + " = '" + tekst + "'";

            string like = "";
            // In a LIKE pattern, * and % are wildcards and brackets escape them, so each such
            // character is wrapped in brackets. "50%" becomes "50[%]" and matches a literal
            // percent sign.
            foreach (char c in tekst)
                like += c == '*' || c == '%' || c == '[' || c == ']' ? "[" + c + "]" : c.ToString();
            switch (fs.TextMode)
            {
                case EpH_Sort_FilterComponentTipFiltriranja.PocinjeSa:
                    return polje + " LIKE '" + like + "%'";
                case EpH_Sort_FilterComponentTipFiltriranja.ZavrsavaSa:
                    return polje + " LIKE '%" + like + "'";
                case EpH_Sort_FilterComponentTipFiltriranja.NeSadrzi:
                    return "NOT (" + polje + " LIKE '%" + like + "%')";
                default:
                    // Any other mode searches for the text anywhere in the value.
                    return polje + " LIKE '%" + like + "%'";
            }
        }

        private static string UslovOpsega(DataTable dt, EpH_GridFilterState fs, string kol)
        {
            List<string> d = new List<string>();
            // Used only when the table is available. Without it, a time range falls through to the
            // inclusive bounds branch.
            if (fs.ValueType == EpDataTypes.Time && dt != null)
            {
                // Izraz ne poredi TimeSpan vrednosti: opseg postaje lista vremena iz tabele koja su u njemu.
                TimeSpan? od = fs.RangeFrom as TimeSpan?, doV = fs.RangeTo as TimeSpan?;
                HashSet<string> u = new HashSet<string>();
                foreach (DataRow r in dt.Rows)
                {
                    // Deleted rows are skipped because reading a deleted row's current value
                    // throws.
                    object v = r.RowState == DataRowState.Deleted ? null : r[fs.Column.DataPropertyName];
                    if (v is TimeSpan && (od == null || (TimeSpan)v >= od) && (doV == null || (TimeSpan)v <= doV))
                        u.Add(Literal(EpH_GetTekstVrednosti(v, 0)));
                }
                // When no time is in range, "1 = 0" makes the column filter match nothing rather
                // than being dropped.
                return u.Count == 0 ? "1 = 0" : kol + " IN (" + string.Join(", ", u) + ")";
            }
            if (JeDatum(fs))
            {
                // The lower bound is the start of the From day or second, and the upper bound is
                // the start of the interval after To, so the whole To day is included.
                if (fs.RangeFrom != null)
                    d.Add(kol + " >= " + Literal(Interval(fs.RangeFrom.AspToDateTime(), fs.SubstringValueForDateTime)[0]));
                if (fs.RangeTo != null)
                    d.Add(kol + " < " + Literal(Interval(fs.RangeTo.AspToDateTime(), fs.SubstringValueForDateTime)[1]));
            }
            else
            {
                // Other types use inclusive bounds on both ends.
                if (fs.RangeFrom != null) d.Add(kol + " >= " + Literal(fs.RangeFrom));
                if (fs.RangeTo != null) d.Add(kol + " <= " + Literal(fs.RangeTo));
            }
            return string.Join(" AND ", d);
        }

        private static string Kolona(string naziv)
        {
            // Backslashes and closing brackets are escaped with a backslash inside the brackets,
            // so "a]b" becomes "[a\]b]".
            return "[" + naziv.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
        }

        private static string Literal(object v)
        {
            // Numbers use the invariant culture, so the separator is always '.'. Dates go between
            // # in the fixed pattern, and bools become true/false. Strings, TimeSpans, Guids,
            // chars and non-formattable values are quoted with inner quotes doubled. For example,
            // 1.5m gives 1.5 and it's gives 'it''s'.
            if (v == null || v == DBNull.Value) return "NULL";
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is DateTime) return "#" + ((DateTime)v).ToString(FormatDatuma, CultureInfo.InvariantCulture) + "#";
            if (v is string || v is TimeSpan || v is Guid || v is char || !(v is IFormattable))
                return "'" + Convert.ToString(v, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
        }
    }
}
