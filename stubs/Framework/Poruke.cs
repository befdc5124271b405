// Stand-in of the host's message dialogs (PorukaDlg) and message constants: each message is
// recorded and printed, never shown in a blocking window.
using System;
using System.Collections.Generic;

namespace Albeno.Windows.Controls.HubieDialogs
{
    public class PorukaDlg
    {
        protected PorukaDlg() { }

        /// <summary>Every message shown, in order ("GRESKA: ..." or "INFO: ...").</summary>
        public static List<string> Poruke { get; } = new List<string>();

        private static void Zapisi(string vrsta, string tekst)
        {
            lock (Poruke) Poruke.Add(vrsta + ": " + tekst);
            Console.WriteLine("[PorukaDlg] " + vrsta + ": " + tekst);
        }

        public static void PrikaziGresku(string tekst) { Zapisi("GRESKA", tekst); }

        public static void PrikaziInfoPoruku(string tekst) { Zapisi("INFO", tekst); }

        /// <summary>
        /// Yes/no question: the answer comes from the setting PITANJE_ODGOVOR ("Yes" or "No", default "No").
        /// </summary>
        public static System.Windows.Forms.DialogResult PrikaziDialogPitanjeDaNe(string tekst)
        {
            Zapisi("PITANJE", tekst);
            return string.Equals(Albeno.Systems.Configurations.AppSettingsHelper.Podesavanje("PITANJE_ODGOVOR", "No"), "Yes", StringComparison.OrdinalIgnoreCase)
                ? System.Windows.Forms.DialogResult.Yes : System.Windows.Forms.DialogResult.No;
        }
    }
}

namespace Europos.Windows.Controls.HubieDialogs
{
    /// <summary>The same dialogs under the Europos name (one record of messages).</summary>
    public class PorukaDlg : Albeno.Windows.Controls.HubieDialogs.PorukaDlg { }
}

namespace Albeno.SystemConsts
{
    /// <summary>Ids of the host's standard messages.</summary>
    public static class Tp
    {
        public const int akcija_prekinuta = 3866;
    }
}
