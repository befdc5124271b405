// The short example: a WinForms window that plays the host program. It sets the session through
// the framework stand-in and shows a grid and a combo filled by the library; example/run.sh starts
// the servers stand-in and points the host settings at it.
using System;
using System.Data;
using System.Windows.Forms;
using Albeno.Init;
using BibliotekaKlasa;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The host's part after login: user, company, language and year.
            AktivanKorisnik.ID = 1;
            AktivanKorisnik.Ime = "demo";
            AktivnoPreduzece.ID = 1;
            AktivnoPreduzece.Sifra = 1;
            AktivnoPreduzece.Naziv = "Primer d.o.o.";
            AktivanJezik.ID = 1;
            AktivnaGodina.ID = 1;
            AktivnaGodina.BrojGodine = DateTime.Today.Year;

            Application.EnableVisualStyles();
            var forma = new Form { Text = "BibliotekaKlasa - primer", Width = 800, Height = 500 };

            var artikli = new DataTable("Artikli");
            artikli.Columns.Add("Sifra", typeof(int));
            artikli.Columns.Add("Naziv", typeof(string));
            artikli.Columns.Add("Cena", typeof(decimal));
            artikli.Columns.Add("Oznacen", typeof(bool));
            artikli.Rows.Add(1, "Olovka", 45.50m, false);
            artikli.Rows.Add(2, "Sveska A4", 120m, true);
            artikli.Rows.Add(3, "Gumica", 30m, false);

            var grid = new DataGridView { Dock = DockStyle.Fill, DataSource = new BindingSource { DataSource = artikli } };
            var vrsta = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            forma.Controls.Add(grid);
            forma.Controls.Add(vrsta);
            forma.Load += (s, e) =>
            {
                EpH_EnumComboHelper.EpH_FillComboFromEnum<EpH_EventVrstaZadatka>(vrsta);
                // Working hours from the static item configuration in the database stand-in.
                forma.Text += " - radno vreme " + EpH_TimeRangeParser.EpH_ParseAndFormat();
            };

            // "--zatvori N" closes the window after N seconds (for runs without a person).
            if (args.Length == 2 && args[0] == "--zatvori")
            {
                var t = new Timer { Interval = int.Parse(args[1]) * 1000 };
                t.Tick += (s, e) => forma.Close();
                t.Start();
            }
            Application.Run(forma);
            Console.WriteLine("Zatvoren: " + forma.Text);
        }
    }
}
