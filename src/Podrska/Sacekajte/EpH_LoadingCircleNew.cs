/*
 * Draws an animated busy indicator. A WinForms timer advances the index of the highlighted segment
 * on each tick and repaints. OnPaint then draws every segment, as dots or radial lines, with an
 * alpha that falls off behind that index, and shows the optional progress percentage in the
 * middle. Starting and stopping only enables or disables the timer through XActivateSpinner;
 * EpH_SetSpinnerProgressBar resets the percentage and EpH_SetProgress updates it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Spinner: segmenti u krugu od kojih se jedan ističe i kruži dok je spinner aktivan;
    /// opciono u sredini prikazuje procenat napretka.
    /// </summary>
    public class EpH_LoadingCircleNew : Control
    {
        public enum EpH_SpinnerStyle { Tacke, Linije }

        /// <summary>
        /// A WinForms timer, so ticks run on the UI thread and can call Invalidate directly. Its
        /// Enabled flag is the spinner's running state.
        /// </summary>
        private readonly Timer timer = new Timer();
        private int aktivniSegment;
        private bool prikaziProcenat = true;
        private long procenat;

        public int XBrojSegmenata { get; set; } = 12;
        public int XSpoljasnjiRadius { get; set; } = 29;
        public int XUnutrasnjiRadius { get; set; } = 28;
        public int XVelicinaSegmenta { get; set; } = 8;
        public Color XSegmentColor { get; set; } = Color.DarkGray;
        public Color XProgressPrcColor { get; set; } = Color.White;
        public EpH_SpinnerStyle XSpinnerStyle { get; set; }

        public int XInterval
        {
            get { return timer.Interval; }
            // Clamped to at least 1 because the timer rejects an interval of 0 or less.
            set { timer.Interval = Math.Max(1, value); }
        }

        [DefaultValue(false)]
        public bool XActivateSpinner
        {
            get { return timer.Enabled; }
            // Repainting here matters when stopping, since no further tick will redraw the
            // control.
            set { timer.Enabled = value; Invalidate(); }
        }

        public EpH_LoadingCircleNew()
        {
            // Double-buffered user painting avoids flicker on each tick, and
            // SupportsTransparentBackColor lets BackColor be transparent.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
            timer.Interval = 150;
            // The modulo wraps the highlight back to segment 0, and Math.Max keeps a segment count
            // of 0 from dividing by zero.
            timer.Tick += (s, e) => { aktivniSegment = (aktivniSegment + 1) % Math.Max(1, XBrojSegmenata); Invalidate(); };
        }

        /// <summary>Priprema spinner za rad: procenat kreće od nule i prikazuje se ako se traži.</summary>
        public void EpH_SetSpinnerProgressBar(bool prikaziProcenat = true)
        {
            this.prikaziProcenat = prikaziProcenat;
            procenat = 0;
            Invalidate();
        }

        /// <summary>Postavlja procenat napretka (0-100) prikazan u sredini.</summary>
        public void EpH_SetProgress(long procenat)
        {
            // Out-of-range values are clamped: 150 shows 100% and -5 shows 0%.
            this.procenat = Math.Max(0, Math.Min(100, procenat));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            PointF c = new PointF(Width / 2f, Height / 2f);
            int n = Math.Max(1, XBrojSegmenata);
            for (int i = 0; i < n; i++)
            {
                // Segment 0 sits to the right of the centre. Because the screen's y axis points
                // down, higher indices run clockwise, and so does the highlight.
                double ugao = 2 * Math.PI * i / n;
                // This is how many steps segment i trails the active one: with n = 12 and active
                // segment 3, segment 2 is 11 behind and segment 4 is 1 behind.
                int udaljenost = (i - aktivniSegment + n) % n;
                // Alpha falls by 215/n per step, with a floor of 40: for n = 12, distance 0 gives
                // 255, 6 gives 148 and 11 gives 58. Only the active segment takes ForeColor; the
                // rest take XSegmentColor.
                Color boja = Color.FromArgb(Math.Max(40, 255 - udaljenost * 215 / n), udaljenost == 0 ? ForeColor : XSegmentColor);
                float x = c.X + (float)Math.Cos(ugao) * XSpoljasnjiRadius, y = c.Y + (float)Math.Sin(ugao) * XSpoljasnjiRadius;
                if (XSpinnerStyle == EpH_SpinnerStyle.Tacke)
                    using (SolidBrush b = new SolidBrush(boja))
                        g.FillEllipse(b, x - XVelicinaSegmenta / 2f, y - XVelicinaSegmenta / 2f, XVelicinaSegmenta, XVelicinaSegmenta);
                else
                    using (Pen p = new Pen(boja, XVelicinaSegmenta / 3f))
                        g.DrawLine(p, c.X + (float)Math.Cos(ugao) * (XUnutrasnjiRadius - XVelicinaSegmenta), c.Y + (float)Math.Sin(ugao) * (XUnutrasnjiRadius - XVelicinaSegmenta), x, y);
            }
            // The percentage is drawn whenever prikaziProcenat is set, whether or not the timer is
            // running.
            if (prikaziProcenat)
                TextRenderer.DrawText(g, procenat + "%", Font, ClientRectangle, XProgressPrcColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
