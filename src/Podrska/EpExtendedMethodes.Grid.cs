/*
 * Small drawing helpers for grid painting, plus strict converters that prepare values for SQL
 * parameters. Prazno decides when a value becomes DBNull, and Pretvori runs the chosen Convert
 * method, retrying text in the invariant culture. Each EpH_To…_ForSQL method combines the two, so
 * a blank value is stored as DBNull while a value that cannot be converted throws.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Proširenja za crtanje (olovka, četka, tekst) i konverzije vrednosti za parametre i tabele SQL-a.
    /// </summary>
    public static partial class EpExtendedMethodes
    {
        /// <summary>
        /// Each call creates a new GDI object; the caller owns it and must dispose it, for instance
        /// with using.
        /// </summary>
        public static Pen EpH_PenFromColor(this Color color)
        {
            return new Pen(color);
        }

        public static SolidBrush EpH_BrushFromColor(this Color color)
        {
            return new SolidBrush(color);
        }

        /// <summary>Crta tekst u pravougaonik (GDI, kao kontrole grida).</summary>
        public static void EpH_DrawText(this Graphics g, string value, Font fontForText, Rectangle rectangle, Color foreColor, TextFormatFlags ewTF)
        {
            // TextRenderer draws with GDI, so the text matches what the WinForms grid controls
            // draw, unlike Graphics.DrawString.
            TextRenderer.DrawText(g, value, fontForText, rectangle, foreColor, ewTF);
        }

        // Konverzije za SQL: null, DBNull i prazan tekst daju DBNull; vrednost koja se ne može
        // pretvoriti baca izuzetak (pozivalac ga beleži kao neuspelu konverziju).

        private static bool Prazno(object value)
        {
            // Whitespace-only text counts as empty, so "  " becomes DBNull rather than a
            // conversion error.
            return value == null || value == DBNull.Value || (value is string && ((string)value).Trim().Length == 0);
        }

        private static T Pretvori<T>(object value, Func<object, IFormatProvider, T> konverzija)
        {
            // Non-text values are converted with the invariant culture. Text is trimmed and tried
            // in the current culture first, and only a FormatException triggers the invariant
            // retry, so an OverflowException from the first try reaches the caller.
            if (!(value is string))
                return konverzija(value, CultureInfo.InvariantCulture);
            string s = ((string)value).Trim();
            try { return konverzija(s, CultureInfo.CurrentCulture); }
            catch (FormatException) { return konverzija(s, CultureInfo.InvariantCulture); }
        }

        public static object EpH_ToInt16_ForSQL(this object value)
        {
            // The cast to object gives both branches of the conditional one type, so the method
            // returns either DBNull or the boxed Int16.
            return Prazno(value) ? DBNull.Value : (object)Pretvori(value, Convert.ToInt16);
        }

        public static object EpH_ToInt32_ForSQL(this object value)
        {
            return Prazno(value) ? DBNull.Value : (object)Pretvori(value, Convert.ToInt32);
        }

        public static object EpH_ToInt64_ForSQL(this object value)
        {
            return Prazno(value) ? DBNull.Value : (object)Pretvori(value, Convert.ToInt64);
        }

        public static object EpH_ToDecimal_ForSQL(this object value)
        {
            return Prazno(value) ? DBNull.Value : (object)Pretvori(value, Convert.ToDecimal);
        }

        public static object EpH_ToDateTime_ForSQL(this object value)
        {
            return Prazno(value) ? DBNull.Value : (object)Pretvori(value, Convert.ToDateTime);
        }

        /// <summary>Tekst "true"/"false" ili broj (0 = false).</summary>
        public static object EpH_AspToBoolean_ForSQL(this object value)
        {
            if (Prazno(value)) return DBNull.Value;
            bool b;
            if (value is string && bool.TryParse(((string)value).Trim(), out b)) return b;
            // Text that is not true or false must be a number: "0" gives false, "5" gives true,
            // and non-numeric text throws from Convert.ToDecimal.
            if (value is string) return Pretvori(value, Convert.ToDecimal) != 0m;
            // Non-text values follow Convert.ToBoolean: 0 gives false and any other number gives
            // true.
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>TimeSpan, vreme iz DateTime-a ili tekst oblika hh:mm[:ss].</summary>
        public static object EpH_ToTimeSpan_ForSQL(this object value)
        {
            if (Prazno(value)) return DBNull.Value;
            if (value is TimeSpan) return value;
            if (value is DateTime) return ((DateTime)value).TimeOfDay;
            // Anything else is parsed as text in invariant form: "08:30" gives 8 h 30 min, while a
            // bare "8" means eight days. Unparseable text throws FormatException.
            return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), CultureInfo.InvariantCulture);
        }
    }
}
