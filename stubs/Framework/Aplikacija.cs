// Stand-in of the host framework objects that the library creates when it starts
// (EpAplUtilities): version info, event log, machine data, colour theme (light and dark colours
// that the grid painters read), B2B helper (which also runs the host's B2B procedures, KreirajDataset).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Albeno.CrossSectionLink
{
    /// <summary>Versions of the database and the application (the host fills them).</summary>
    public class AlbeNoVerzijeBazaAplikacija
    {
        public string VerzijaBaze { get; set; } = "";
        public string VerzijaAplikacije { get; set; } = "";
    }

    /// <summary>Event log of the host: keeps the entries in memory and writes them to the console.</summary>
    public class EpEventLog
    {
        public List<string> Zapisi { get; } = new List<string>();

        public void Upisi(string tekst)
        {
            lock (Zapisi) Zapisi.Add(tekst);
            Console.WriteLine("[EpEventLog] " + tekst);
        }
    }

    /// <summary>Data of the user's machine.</summary>
    public class EpMachineProperties
    {
        public string NazivRacunara { get; } = Environment.MachineName;
        public string Korisnik { get; } = Environment.UserName;
    }

    /// <summary>Host's system-events helper (not started by the library).</summary>
    public class EpSystemEventsHelper { }
}

namespace Albeno.Systems.Configurations
{
    /// <summary>Colour theme of the host application.</summary>
    public class EpColorStyleEntity
    {
        public class EpColorTablePicker
        {
            public Albeno.Systems.Enums.EpColorStyle Stil { get; private set; }

            public EpColorTablePicker(Albeno.Systems.Enums.EpColorStyle stil)
            {
                Stil = stil;
                bool tamna = stil == Albeno.Systems.Enums.EpColorStyle.Dark;
                Text = tamna ? Color.FromArgb(230, 230, 230) : Color.FromArgb(30, 30, 30);
                Background = tamna ? Color.FromArgb(45, 45, 48) : Color.FromArgb(250, 250, 250);
                Border = tamna ? Color.FromArgb(90, 90, 96) : Color.FromArgb(160, 170, 180);
                BorderInner = tamna ? Color.FromArgb(120, 120, 128) : Color.FromArgb(110, 120, 130);
                GroupExpandedColor2 = tamna ? Color.FromArgb(150, 160, 175) : Color.FromArgb(70, 110, 160);
                BandCollapsedBgColor1 = tamna ? Color.FromArgb(70, 70, 76) : Color.FromArgb(200, 215, 235);
                BandCollapsedBgColor2 = tamna ? Color.FromArgb(58, 58, 64) : Color.FromArgb(180, 200, 225);
                EpH_DGV_HeaderBackColor = tamna
                    ? new[] { Color.FromArgb(75, 75, 82), Color.FromArgb(62, 62, 68), Color.FromArgb(50, 50, 55) }
                    : new[] { Color.FromArgb(240, 244, 250), Color.FromArgb(222, 230, 242), Color.FromArgb(205, 216, 232) };
                EpH_DGV_HeaderForeColor = tamna ? Color.FromArgb(235, 235, 235) : Color.FromArgb(25, 25, 25);
            }

            // Theme colours that the library's painters read.
            public Color Text { get; set; }
            public Color Background { get; set; }
            public Color Border { get; set; }
            public Color BorderInner { get; set; }
            public Color GroupExpandedColor2 { get; set; }
            public Color BandCollapsedBgColor1 { get; set; }
            public Color BandCollapsedBgColor2 { get; set; }
            /// <summary>Three gradient colours of a grid's column headers.</summary>
            public Color[] EpH_DGV_HeaderBackColor { get; set; }
            public Color EpH_DGV_HeaderForeColor { get; set; }
        }
    }
}

namespace Albeno.Prodaja
{
    /// <summary>Host's B2B helper.</summary>
    public class EpB2B_Helper
    {
        /// <summary>Kinds of the host's B2B (Cube) forms.</summary>
        public enum EpB2B_TipForme_Cube { ProveraPostojeceKompanije = 1 }

        /// <summary>
        /// Runs the stored procedure with the parameters ({name, value} rows) on the given
        /// connection and returns its result sets.
        /// </summary>
        public static System.Data.DataSet KreirajDataset(string procedura, object[,] parametri, string konekcioniString)
        {
            var ds = new System.Data.DataSet();
            using (var cn = new System.Data.SqlClient.SqlConnection(konekcioniString))
            using (var cmd = new System.Data.SqlClient.SqlCommand(procedura, cn) { CommandType = System.Data.CommandType.StoredProcedure })
            {
                for (int i = 0; parametri != null && i < parametri.GetLength(0); i++)
                    cmd.Parameters.AddWithValue((string)parametri[i, 0], parametri[i, 1] ?? DBNull.Value);
                new System.Data.SqlClient.SqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }
    }
}

namespace Albeno
{
    /// <summary>The same B2B helper as reached through the namespace Albeno.</summary>
    public class EpB2B_Helper : Albeno.Prodaja.EpB2B_Helper { }
}
