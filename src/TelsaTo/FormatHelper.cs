/*
 * Reformats numeric text into German-style two-decimal display strings, returning an empty string
 * for null, empty or unparseable input.
 */
using System.Globalization;

namespace BibliotekaKlasa.TelsaTo
{
    public static class FormatHelper
    {
        private static readonly CultureInfo _ci = CultureInfo.CreateSpecificCulture("de-DE");

        public static string ToDecimalString(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // Input is read with the invariant culture, so "1234.5" parses to 1234.5, which N2
            // under de-DE renders as "1.234,50".
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal n))
            {
                return n.ToString("N2", _ci);
            }
            return string.Empty;
        }
    }
}
