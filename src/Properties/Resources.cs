using System.Drawing;

namespace BibliotekaKlasa.Properties
{
    /// <summary>
    /// Slike biblioteke (strelice sortiranja i ikonica filtera u zaglavlju grida): prazni
    /// providni placeholder-i 16x16, napravljeni jednom.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap aspUpRed, aspDownRed, aspFilterWhite;

        private static Bitmap Prazna(ref Bitmap slika)
        {
            return slika ?? (slika = new Bitmap(16, 16));
        }

        internal static Bitmap AspUpRed { get { return Prazna(ref aspUpRed); } }
        internal static Bitmap AspDownRed { get { return Prazna(ref aspDownRed); } }
        internal static Bitmap AspFilterWhite { get { return Prazna(ref aspFilterWhite); } }
    }
}
