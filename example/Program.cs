// The short example: a WinForms window that plays the host program. It sets the session through
// the framework stand-in and shows a grid and a combo filled by the library. The grid has painted
// headers, a collapsible column group (box on the "Sifra" header), an Excel-like filter on a header
// right click and a column picker (button "Kolone..."); a please-wait overlay, the calendar notifier
// and the NBS partner lookup (Ctrl+Space) are joined to the window. example/run.sh starts the
// servers stand-in and points the host settings at it.
using System;
using System.Data;
using System.Drawing;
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
            AktivanKorisnik.Prava.Add(509); // calendar notifications

            Application.EnableVisualStyles();
            var forma = new Europos.Forme.BaznaFormaApstract { Text = "BibliotekaKlasa - primer", Width = 800, Height = 500 };

            var artikli = new DataTable("Artikli");
            artikli.Columns.Add("Sifra", typeof(int));
            artikli.Columns.Add("Naziv", typeof(string));
            artikli.Columns.Add("Cena", typeof(decimal));
            artikli.Columns.Add("Oznacen", typeof(bool));
            artikli.Rows.Add(1, "Olovka", 45.50m, false);
            artikli.Rows.Add(2, "Sveska A4", 120m, true);
            artikli.Rows.Add(3, "Gumica", 30m, false);

            var grid = new DataGridView { Name = "dgvArtikli", Dock = DockStyle.Fill, AutoGenerateColumns = false };
            foreach (DataColumn c in artikli.Columns)
                grid.Columns.Add(new EpDGV_TextBoxColumnHeader { Name = c.ColumnName, DataPropertyName = c.ColumnName });
            var grupa = (EpDGV_TextBoxColumnHeader)grid.Columns["Sifra"];
            grupa.CollapseExpandBox = true;
            grupa.GroupColumnCount = 2;
            grupa.GroupColor = Color.LightSkyBlue;
            grid.DataSource = new BindingSource { DataSource = artikli };
            grid.EpH_DGV_SetAllColumnsSortMode(DataGridViewColumnSortMode.Programmatic);
            grid.CellPainting += (s, e) =>
            {
                if (e.RowIndex < 0) grid.EpH_CustomPaintColumnMultiHeader(e, new EpH_DGV_MultiHeaderList());
                else if (e.ColumnIndex >= 0) grid.EpH_CheckBoxCellPaintingColored(e, "Oznacen", Color.DarkRed);
            };
            grid.ColumnHeaderMouseClick += (s, e) => grid.EpH_DGV_ColumnCollapseExpandBoxMouseClick(e);
            new EpH_DGV_Sort_Filter_Component().SetXEnableDGVFilter(grid, true);
            var raspored = new EpH_LayoutHelper { XOwner = forma, DGV = grid };
            var kolone = new Button { Text = "Kolone...", Dock = DockStyle.Top };
            kolone.Click += (s, e) => raspored.EpH_ShowPickerList();
            var vrsta = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            forma.Controls.Add(grid);
            forma.Controls.Add(kolone);
            forma.Controls.Add(vrsta);

            // Please-wait overlay: the button runs a procedure behind it with progress from the server.
            var cekaj = new EpH_MolimSacekajte_BGW { XTip = EpH_MessageBoxTip.ProgressSpinner };
            var obradi = new Button { Text = "Obradi stavke", Dock = DockStyle.Bottom };
            forma.Controls.Add(cekaj);
            forma.Controls.Add(obradi);
            ((System.ComponentModel.ISupportInitialize)cekaj).EndInit();
            cekaj.EpDoWorkEvent += (s, e) =>
            {
                e.XNazivProcedure = "sp_ObradiStavkeSaNapretkom";
                e.XParametriProcedure = new object[,] { { "@broj", 40 }, { "@kasnjenje_ms", 100 } };
            };
            cekaj.EpRunWorkerCompletedEvent += (s, e) =>
            {
                cekaj.Visible = false;
                obradi.Text = "Obradi stavke (obradjeno: " + (e.XDATA_SET != null && e.XDATA_SET.Tables.Count > 0 ? e.XDATA_SET.Tables[0].Rows.Count : 0) + ")";
            };
            obradi.Click += (s, e) => { cekaj.Left = (forma.ClientSize.Width - cekaj.Width) / 2; cekaj.Top = (forma.ClientSize.Height - cekaj.Height) / 2; cekaj.Visible = true; };

            // Calendar notifier on the main form (daily check, then polling with toasts).
            var notifikator = new EpH_KalendarNotifikator { MainForm = forma };
            ((System.ComponentModel.ISupportInitialize)notifikator).EndInit();
            forma.Load += (s, e) =>
            {
                EpH_EnumComboHelper.EpH_FillComboFromEnum<EpH_EventVrstaZadatka>(vrsta);
                // Working hours from the static item configuration in the database stand-in.
                forma.Text += " - radno vreme " + EpH_TimeRangeParser.EpH_ParseAndFormat();
                grid.EpH_DGV_SetAllColumnsHeaderColor();
            };

            // Partner from the NBS register: Ctrl+Space on the window opens the host's NBS form for
            // the example's partner (example/seed.sql); the partner handed back goes into the title.
            var nbs = new EpH_GetPartnerDataFromNBS { XOwner = forma };
            nbs.EpGetPartner_NBS_Data_Start += (s, e) => e.FK_PARTNER = 1;
            nbs.EpGetPartner_NBS_Data_Stop += (s, e) => forma.Text += " - NBS partner: " + string.Join(", ", e.RETURN_VALUE_FROM_NBS ?? new object[0]);

            // "--zatvori N" closes the window after N seconds (for runs without a person).
            if (args.Length == 2 && args[0] == "--zatvori")
            {
                var t = new Timer { Interval = int.Parse(args[1]) * 1000 };
                t.Tick += (s, e) =>
                {
                    // The topmost window first (an open dialog), one per tick, the main window last.
                    t.Interval = 300;
                    Application.OpenForms[Application.OpenForms.Count - 1].Close();
                };
                t.Start();
            }
            Application.Run(forma);
            Console.WriteLine("Zatvoren: " + forma.Text);
        }
    }
}
