using System;

namespace BibliotekaKlasa
{
    public static partial class EpExtendedMethodes
    {
        /// <summary>
        /// Vrednost za decimalni parametar SQL-a: null i DBNull daju DBNull, inače decimal.
        /// </summary>
        public static object EpH_ToDecimal_ForSQL(this object value)
        {
            return value == null || value == DBNull.Value ? DBNull.Value : (object)Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
