/*
 * Tolerant conversions for loosely typed values such as DataRow cells. Tekst reduces null, DBNull
 * and blank text to null, and Broj turns any value into a nullable decimal. The public AspTo
 * methods build on these two, so they never throw on unreadable input: anything that cannot be
 * read gives 0, false or DateTime.MinValue.
 */
using System;
using System.Globalization;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Tolerantne konverzije: null, DBNull, prazan ili neispravan tekst daju podrazumevanu vrednost.
    /// </summary>
    public static class AspExt
    {
        /// <summary>
        /// Returns the trimmed text in the current culture, or null for null, DBNull and
        /// whitespace-only values, so callers need to test only one case.
        /// </summary>
        private static string Tekst(object o)
        {
            if (o == null || o == DBNull.Value) return null;
            string s = Convert.ToString(o, CultureInfo.CurrentCulture).Trim();
            return s.Length == 0 ? null : s;
        }

        private static decimal? Broj(object o)
        {
            // Numbers and bool go through Convert directly, where true gives 1. Strings and
            // DateTime fall through to text parsing, and a failing Convert yields null instead of
            // throwing.
            if (o is IConvertible && !(o is string) && !(o is DateTime))
            {
                try { return Convert.ToDecimal(o, CultureInfo.InvariantCulture); } catch { return null; }
            }
            string s = Tekst(o);
            if (s == null) return null;
            decimal d;
            // The current culture is tried first and the invariant one only when it fails, so text
            // in either the local or the invariant format can be read.
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return d;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return null;
        }

        public static Int16 AspToInt16(this object o)
        {
            decimal? d = Broj(o);
            // A value outside the Int16 range gives 0 rather than being clamped, and the cast
            // drops the fraction toward zero: 3.9 gives 3, -3.9 gives -3 and 40000 gives 0.
            return d.HasValue && d >= Int16.MinValue && d <= Int16.MaxValue ? (Int16)d.Value : (Int16)0;
        }

        public static Int32 AspToInt32(this object o)
        {
            decimal? d = Broj(o);
            return d.HasValue && d >= Int32.MinValue && d <= Int32.MaxValue ? (Int32)d.Value : 0;
        }

        public static Int64 AspToInt64(this object o)
        {
            decimal? d = Broj(o);
            return d.HasValue && d >= Int64.MinValue && d <= Int64.MaxValue ? (Int64)d.Value : 0;
        }

        public static decimal AspToDecimal(this object o)
        {
            return Broj(o) ?? 0m;
        }

        public static bool AspToBoolean(this object o)
        {
            if (o is bool) return (bool)o;
            string s = Tekst(o);
            if (s == null) return false;
            bool b;
            // Text is tried as "true" or "false" first, in any letter case, and then as a number.
            // So "1" gives true, while "0" or "abc" give false; a non-text 5 also ends here and
            // gives true.
            if (bool.TryParse(s, out b)) return b;
            decimal? d = Broj(o);
            return d.HasValue && d.Value != 0;
        }

        public static DateTime AspToDateTime(this object o)
        {
            if (o is DateTime) return (DateTime)o;
            string s = Tekst(o);
            DateTime dt;
            // Unparseable or blank text ends at DateTime.MinValue, which is the only sign callers
            // get of a missing date.
            if (s != null && (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)))
                return dt;
            return DateTime.MinValue;
        }
    }
}
