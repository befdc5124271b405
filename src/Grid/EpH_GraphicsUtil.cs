using System.Drawing;
using System.Drawing.Drawing2D;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Pomoćne metode za crtanje zaglavlja i ćelija grida.
    /// </summary>
    public static class EpH_GraphicsUtil
    {
        /// <summary>
        /// Vertikalni gradijent preko pravougaonika: boje redom na pozicijama iz faktora (0..1).
        /// Kada broj faktora ne odgovara broju boja, boje se raspoređuju ravnomerno.
        /// Pravougaonik bez širine ili visine dobija najmanje 1 piksel (četka ne prima prazan).
        /// </summary>
        public static LinearGradientBrush EpH_GetLGB(Rectangle R, Color[] colors, float[] factors)
        {
            Rectangle r = new Rectangle(R.X, R.Y, R.Width > 0 ? R.Width : 1, R.Height > 0 ? R.Height : 1);
            Color[] boje = colors != null && colors.Length > 0 ? colors : new Color[] { SystemColors.Control };
            LinearGradientBrush b = new LinearGradientBrush(r, boje[0], boje[boje.Length - 1], LinearGradientMode.Vertical);
            if (boje.Length > 1)
            {
                float[] pozicije = factors;
                if (pozicije == null || pozicije.Length != boje.Length)
                {
                    pozicije = new float[boje.Length];
                    for (int i = 0; i < boje.Length; i++)
                        pozicije[i] = (float)i / (boje.Length - 1);
                }
                b.InterpolationColors = new ColorBlend { Colors = boje, Positions = pozicije };
            }
            return b;
        }
    }
}
