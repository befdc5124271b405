/*
 * Formats one value as the bytes of a fixed-width DBF numeric column and describes that column
 * under a name built from a template.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FoxProHelper.DbfExporter.Dbf.Writers
{
    /// <summary>
    /// One numeric (N) column: the value right-aligned in fieldSize ASCII characters with
    /// decimalPlaces decimals and '.' as the point; null is blank, a value too wide is all '*'.
    /// </summary>
    public class NumericFieldWriter : IWriter
    {
        private readonly string _columnNameFormat;
        private readonly byte _fieldSize;
        private readonly byte _decimalPlaces;

        public NumericFieldWriter(string columnNameFormat, byte fieldSize, byte decimalPlaces)
        {
            _columnNameFormat = columnNameFormat;
            _fieldSize = fieldSize;
            _decimalPlaces = decimalPlaces;
        }

        public IEnumerable<FieldDescriptor> GetFields(IDictionary<string, int> naming)
        {
            // Each {key} in the template becomes its number; for example, "AMT{i}" with i = 3
            // gives "AMT3". Unmatched placeholders stay as written.
            string name = _columnNameFormat;
            foreach (KeyValuePair<string, int> v in naming)
                name = name.Replace("{" + v.Key + "}", v.Value.ToString(CultureInfo.InvariantCulture));
            return new[] { new FieldDescriptor(name, 'N', _fieldSize, _decimalPlaces) };
        }

        public void Write(object value, Stream record)
        {
            string text = string.Empty;
            if (value != null && value != DBNull.Value)
            {
                // Halves round away from zero, so 2.345 with 2 decimals becomes 2.35. Strings are
                // parsed with the invariant culture, and non-numeric input throws.
                decimal d = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), _decimalPlaces, MidpointRounding.AwayFromZero);
                text = d.ToString("F" + _decimalPlaces, CultureInfo.InvariantCulture);
                // The minus sign and point count toward the width. With fieldSize 6 and 2
                // decimals, 12345.6 gives "12345.60" (8 characters) and is written as six '*'.
                if (text.Length > _fieldSize) text = new string('*', _fieldSize);
            }
            // Left padding always yields exactly fieldSize bytes, so the offsets of later columns
            // in the record stay fixed.
            byte[] bytes = Encoding.ASCII.GetBytes(text.PadLeft(_fieldSize));
            record.Write(bytes, 0, bytes.Length);
        }
    }
}
