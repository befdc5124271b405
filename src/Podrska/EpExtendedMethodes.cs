using System;
using System.Reflection;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Proširenja za tekst i kontrole koja koriste ostale klase biblioteke.
    /// </summary>
    public static partial class EpExtendedMethodes
    {
        /// <summary>
        /// Zamenjuje svako pojavljivanje oznake u tekstu datom vrednošću (null se tretira kao prazan tekst).
        /// </summary>
        public static string EpH_ToStringReplaceChar(this string tekst, string oznaka, string vrednost)
        {
            if (string.IsNullOrEmpty(tekst) || string.IsNullOrEmpty(oznaka))
                return tekst ?? "";
            return tekst.Replace(oznaka, vrednost ?? "");
        }

        /// <summary>
        /// True kada je tekst null, prazan ili sadrži samo beline.
        /// </summary>
        public static bool EpH_IsNullOrWhiteSpace(this string tekst)
        {
            return string.IsNullOrWhiteSpace(tekst);
        }

        /// <summary>
        /// Uključuje ili isključuje dvostruko baferovanje kontrole (zaštićeno svojstvo DoubleBuffered).
        /// </summary>
        public static void EpH_SetDoubleBuffered(this Control kontrola, bool ukljuci = true)
        {
            PropertyInfo pi = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pi.SetValue(kontrola, ukljuci, null);
        }
    }
}
