// Stand-in of the host's form framework: the base form of host forms (BaznaFormaApstract), the
// form registry (Administracija/FormaHubie) and the factory that creates a form by its type name
// (FormFactory). Host forms that the library opens by name are in HostForme.cs.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Albeno.Forme
{
    /// <summary>Base of the host's forms: a start precondition and a value handed back to the caller.</summary>
    public class BaznaFormaApstract : Form
    {
        public bool IspunjenPreduslovZaStartovanje { get; set; } = true;
        public object RETURN_VALUE { get; set; }
    }
}

namespace Albeno.PoslovneKlase
{
    /// <summary>A form known to the host: its name and the namespace (= assembly) it lives in.</summary>
    public class FormaHubie
    {
        public string NazivForme { get; set; }
        public string NamespaceForme { get; set; }
    }
}

namespace Albeno.Kontroleri
{
    public static class Administracija
    {
        /// <summary>Finds a host form by name among the forms of the host's assemblies; null when unknown.</summary>
        public static Albeno.PoslovneKlase.FormaHubie NadjiFormuPoNazivu(string naziv)
        {
            Type t = typeof(Administracija).Assembly.GetType("Framework." + naziv);
            return t == null || !typeof(Form).IsAssignableFrom(t) ? null
                : new Albeno.PoslovneKlase.FormaHubie { NazivForme = naziv, NamespaceForme = "Framework" };
        }
    }
}

namespace Albeno.Factory
{
    public static class FormFactory
    {
        /// <summary>
        /// Creates the form of the given full type name from the named assembly (loaded from the
        /// application's folder), passing the parameters to its constructor.
        /// </summary>
        public static object KreirajFormu(string nazivSklopa, string punNazivTipa, object[] parametri)
        {
            Assembly a;
            try { a = Assembly.Load(nazivSklopa); }
            catch (IOException) { a = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nazivSklopa + ".dll")); }
            Type t = a.GetType(punNazivTipa, true);
            return Activator.CreateInstance(t, parametri ?? new object[0]);
        }
    }
}
