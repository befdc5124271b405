// Stand-in of the host framework's settings (Albeno.Systems.Configurations): connection strings
// are built from settings (environment variable BIBLIOTEKA_<KEY>, else appSettings <KEY> of the
// host's .config; SQL_SERVER holds "host,port"), never from a fixed address.
// Europos.Systems.Configurations.AppSettingsHelper is the same class under the other name.
using System;
using System.Configuration;

namespace Albeno.Systems.Enums
{
    public enum EpColorStyle { Light = 0, Dark = 1 }
}

namespace Albeno.Systems.Configurations
{
    public class AppSettingsHelper
    {
        protected AppSettingsHelper() { }

        public static Albeno.Systems.Enums.EpColorStyle ApplicationVisualStyle { get; set; }

        public static string Podesavanje(string kljuc, string podrazumevano)
        {
            string v = Environment.GetEnvironmentVariable("BIBLIOTEKA_" + kljuc.ToUpperInvariant());
            if (string.IsNullOrEmpty(v)) v = ConfigurationManager.AppSettings[kljuc];
            return string.IsNullOrEmpty(v) ? podrazumevano : v;
        }

        public static string FormirajKonekcioniStringZaBazu(string baza)
        {
            return "Data Source=" + Podesavanje("SQL_SERVER", "") + ";Initial Catalog=" + baza
                + ";User ID=" + Podesavanje("SQL_USER", "hubie") + ";Password=" + Podesavanje("SQL_PASSWORD", "")
                + ";Encrypt=false;Connect Timeout=15;";
        }

        public static string KonekcioniStringSaUserIDIPassword
        {
            get { return FormirajKonekcioniStringZaBazu(Podesavanje("SQL_DATABASE", "Hubie")); }
        }
    }
}

namespace Europos.Systems.Configurations
{
    public class AppSettingsHelper : Albeno.Systems.Configurations.AppSettingsHelper
    {
        protected AppSettingsHelper() { }
    }
}
