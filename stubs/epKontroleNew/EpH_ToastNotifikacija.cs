// Stand-in of the host's toast window (epKontroleNew.EpH_ToastNotifikacija): shows a calendar
// notification in the lower right corner of the screen, stacked by its index, and closes itself
// after the seconds of the setting TOAST_SEKUNDI (default 8) or on a click.
using System.Drawing;
using System.Windows.Forms;
using BibliotekaKlasa;

namespace epKontroleNew
{
    public class EpH_ToastNotifikacija : Form
    {
        public EpH_Notifikacija Notifikacija { get; private set; }

        public EpH_ToastNotifikacija(EpH_Notifikacija notifikacija, int indeks)
        {
            Notifikacija = notifikacija;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 90);
            BackColor = Color.FromArgb(241, 242, 243);
            Rectangle radna = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(radna.Right - Width - 10, radna.Bottom - (Height + 10) * (indeks + 1));
            Text = notifikacija.Title;

            var naslov = new Label { Text = notifikacija.Title, Dock = DockStyle.Top, Height = 24, Font = new Font(Font, FontStyle.Bold) };
            var poruka = new Label { Text = notifikacija.Message, Dock = DockStyle.Fill };
            Controls.Add(poruka);
            Controls.Add(naslov);
            foreach (Control c in new Control[] { this, naslov, poruka }) c.Click += (s, e) => Close();

            var tajmer = new Timer { Interval = 1000 * int.Parse(Albeno.Systems.Configurations.AppSettingsHelper.Podesavanje("TOAST_SEKUNDI", "8")) };
            tajmer.Tick += (s, e) => { tajmer.Stop(); Close(); };
            Shown += (s, e) => tajmer.Start();
            FormClosed += (s, e) => tajmer.Dispose();
        }
    }
}
