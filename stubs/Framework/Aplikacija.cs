// Stand-in of the host framework objects that the library creates when it starts
// (EpAplUtilities): version info, event log, machine data, colour theme, B2B helper.
using System;
using System.Collections.Generic;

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
            }
        }
    }
}

namespace Albeno.Prodaja
{
    /// <summary>Host's B2B helper.</summary>
    public class EpB2B_Helper { }
}
