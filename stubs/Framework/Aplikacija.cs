// Stand-in of the host framework objects that the library creates when it starts
// (EpAplUtilities): version info, event log, machine data, colour theme, B2B helper.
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

            public Color Text { get; private set; }
            public Color Border { get; private set; }
            public Color BorderInner { get; private set; }

            public EpColorTablePicker(Albeno.Systems.Enums.EpColorStyle stil)
            {
                Stil = stil;
                bool tamna = stil == Albeno.Systems.Enums.EpColorStyle.Dark;
                Text = tamna ? Color.FromArgb(230, 230, 230) : Color.FromArgb(59, 59, 59);
                Border = tamna ? Color.FromArgb(90, 90, 90) : Color.FromArgb(128, 137, 145);
                BorderInner = tamna ? Color.FromArgb(60, 60, 60) : Color.FromArgb(220, 223, 226);
            }
        }
    }
}

namespace Albeno.Prodaja
{
    /// <summary>Host's B2B helper.</summary>
    public class EpB2B_Helper { }
}
