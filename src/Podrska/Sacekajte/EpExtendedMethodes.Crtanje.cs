using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Proširenja za boje i crtanje (svetlina, gradijenti, okviri).
    /// </summary>
    public static partial class EpExtendedMethodes
    {
        /// <summary>
        /// Menja svetlinu boje: pozitivan iznos je približava beloj (1 = bela), negativan crnoj (-1 = crna).
        /// </summary>
        public static Color EpH_ChangeLightness(this Color boja, float iznos)
        {
            iznos = Math.Max(-1f, Math.Min(1f, iznos));
            Func<int, int> k = c => iznos >= 0 ? (int)(c + (255 - c) * iznos) : (int)(c * (1 + iznos));
            return Color.FromArgb(boja.A, k(boja.R), k(boja.G), k(boja.B));
        }

        /// <summary>
        /// Puni pravougaonik vertikalnim gradijentom kroz date boje na datim pozicijama (0..1).
        /// </summary>
        public static void FillRectangleVerticalGradient(this Graphics g, Rectangle r, Color[] boje, float[] pozicije)
        {
            if (r.Width <= 0 || r.Height <= 0 || boje == null || boje.Length == 0)
                return;
            using (LinearGradientBrush b = EpH_GraphicsUtil.EpH_GetLGB(r, boje, pozicije))
                g.FillRectangle(b, r);
        }

        /// <summary>
        /// Tanak okvir u boji ivice teme.
        /// </summary>
        public static void DrawBorder(this Graphics g, Rectangle r)
        {
            using (Pen p = new Pen(EpAplUtilities.ASP_COLORTABLE.Border))
                g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
        }

        /// <summary>
        /// Spoljni okvir kontrole; zaključan okvir je dvostruk (ivica i unutrašnja ivica teme).
        /// </summary>
        public static void DrawLockedFrame(this Graphics g, Rectangle r, bool zakljucan)
        {
            g.DrawBorder(r);
            if (zakljucan)
                using (Pen p = new Pen(EpAplUtilities.ASP_COLORTABLE.BorderInner))
                    g.DrawRectangle(p, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
        }
    }
}
