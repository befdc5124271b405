using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Tekstovi leksema i poruka po ID-u. Čitaju se jednom iz datoteke Tekstovi.txt koja se isporučuje
    /// uz biblioteku (ugrađena u sklop): vrsta (L ili P), ID i tekst, razdvojeni tabom.
    /// </summary>
    public static partial class Class1
    {
        private static readonly object _lock = new object();
        private static Dictionary<int, string> _lekseme;
        private static Dictionary<int, string> _poruke;

        /// <summary>Tekst leksema; prazan tekst kada ID nije poznat.</summary>
        public static string EpH_GetTekstLekseme(int id)
        {
            Ucitaj();
            string t;
            return _lekseme.TryGetValue(id, out t) ? t : "";
        }

        /// <summary>Tekst poruke; prazan tekst kada ID nije poznat.</summary>
        public static string EpH_GetTekstPoruke(int id)
        {
            Ucitaj();
            string t;
            return _poruke.TryGetValue(id, out t) ? t : "";
        }

        private static void Ucitaj()
        {
            lock (_lock)
            {
                if (_lekseme != null)
                    return;
                Dictionary<int, string> l = new Dictionary<int, string>();
                Dictionary<int, string> p = new Dictionary<int, string>();
                using (Stream s = typeof(Class1).Assembly.GetManifestResourceStream("BibliotekaKlasa.Tekstovi.txt"))
                using (StreamReader r = new StreamReader(s))
                {
                    string red;
                    while ((red = r.ReadLine()) != null)
                    {
                        string[] d = red.Split(new[] { '\t' }, 3);
                        int id;
                        if (d.Length == 3 && int.TryParse(d[1], out id))
                            (d[0] == "P" ? p : l)[id] = d[2];
                    }
                }
                _poruke = p;
                _lekseme = l;
            }
        }
    }
}
