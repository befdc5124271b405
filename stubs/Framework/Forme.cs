// Stand-in of the host's base form (BaznaFormaApstract) and of its form factory (FormFactory), which
// creates a form by full type name from a named assembly of the application's folder (the way the
// library opens the host's forms, e.g. epKontroleNew.EpH_DGV_Sort_Filter_Form). Europos.Forme and
// Europos.Factory name the same classes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Albeno.Forme
{
    /// <summary>Base of the host's forms.</summary>
    public class BaznaFormaApstract : Form
    {
        /// <summary>The form keeps grid column layouts (EpH_LayoutHelper loads them on Load).</summary>
        public bool KoristimLayoutDGV_Helper { get; set; }
    }
}

namespace Europos.Forme
{
    public class BaznaFormaApstract : Albeno.Forme.BaznaFormaApstract { }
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
