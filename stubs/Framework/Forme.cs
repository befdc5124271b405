// Stand-in of the host's form framework: the base form of host forms (BaznaFormaApstract), the
// form registry (Administracija/FormaHubie) and the form factory (FormFactory), which creates a
// form by full type name from a named assembly of the application's folder (the way the library
// opens the host's forms, e.g. epKontroleNew.EpH_DGV_Sort_Filter_Form). Europos.Forme and
// Europos.Factory name the same classes. Host forms opened by name are in HostForme.cs.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Albeno.Forme
{
    /// <summary>Base of the host's forms: a start precondition and a value handed back to the caller.
    /// It previews keys, so a key pressed in any of its fields reaches its KeyDown.</summary>
    public class BaznaFormaApstract : Form
    {
        public BaznaFormaApstract() { KeyPreview = true; }

        public bool IspunjenPreduslovZaStartovanje { get; set; } = true;
        public object RETURN_VALUE { get; set; }

        /// <summary>The form keeps grid column layouts (EpH_LayoutHelper loads them on Load).</summary>
        public bool KoristimLayoutDGV_Helper { get; set; }
    }
}

namespace Europos.Forme
{
    public class BaznaFormaApstract : Albeno.Forme.BaznaFormaApstract { }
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
    public class FormFactory
    {
        protected FormFactory() { }

        /// <summary>
        /// Creates typeName (full name) from the assembly assemblyName with the constructor that
        /// takes args. The assembly is taken from those already loaded, else loaded from the
        /// application's folder.
        /// </summary>
        public static object KreirajFormu(string assemblyName, string typeName, object[] args)
        {
            Assembly a = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(p => string.Equals(p.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (a == null)
                a = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".dll"));
            Type t = a.GetType(typeName, true);
            return Activator.CreateInstance(t, args ?? new object[0]);
        }
    }
}

namespace Europos.Factory
{
    public class FormFactory : Albeno.Factory.FormFactory
    {
        protected FormFactory() { }
    }
}
