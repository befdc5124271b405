// Stand-in of the host's forms that the library opens by name (calendar, planner, partner from
// the NBS register). Each is a plain form that takes the constructor arguments and hands back
// RETURN_VALUE and DialogResult; shown modally it closes itself at once with the answer of the
// setting FORMA_ODGOVOR (default OK), so no run waits for a person. Forms opened record
// themselves in Otvorene.
using System.Collections.Generic;
using System.Windows.Forms;
using Albeno.Forme;

namespace Framework
{
    public class HostForma : BaznaFormaApstract
    {
        public static List<HostForma> Otvorene { get; } = new List<HostForma>();
        public object[] Parametri { get; private set; }

        public HostForma(params object[] parametri)
        {
            Parametri = parametri;
            Text = GetType().Name;
            RETURN_VALUE = parametri;
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            lock (Otvorene) Otvorene.Add(this);
            System.Console.WriteLine("[HostForma] " + GetType().Name + " otvorena");
            if (Modal)
            {
                DialogResult odgovor;
                if (!System.Enum.TryParse(Albeno.Systems.Configurations.AppSettingsHelper.Podesavanje("FORMA_ODGOVOR", "OK"), out odgovor)) odgovor = DialogResult.OK;
                DialogResult = odgovor;
            }
        }
    }

    /// <summary>The calendar of the user's tasks.</summary>
    public class EpH_KalendarKonkretnihZadataka : HostForma { public EpH_KalendarKonkretnihZadataka(bool slobodnaForma) : base(slobodnaForma) { } }

    /// <summary>Abandoning a planned task (event id).</summary>
    public class EpH_PlanerZadataka_Odustajanje : HostForma { public EpH_PlanerZadataka_Odustajanje(long fk_Event) : base(fk_Event) { } }

    /// <summary>Finishing a planned task's event (event id).</summary>
    public class EpH_PlanerZadataka_ZavrsetakDogadjaja : HostForma { public EpH_PlanerZadataka_ZavrsetakDogadjaja(long fk_Event) : base(fk_Event) { } }

    /// <summary>Forming a requisition by proposal from a calendar item.</summary>
    public class FrmFormiranjeTrebovanjaPredlogom_NEW : HostForma { public FrmFormiranjeTrebovanjaPredlogom_NEW(object calendarItem) : base(calendarItem) { } }

    /// <summary>
    /// A business partner from the NBS register: opened empty, or to check an existing company
    /// (its PIB or registration number, code and id); hands the partner back as RETURN_VALUE.
    /// </summary>
    public class EpPoslovniPartner_B2B_NBS : HostForma
    {
        public EpPoslovniPartner_B2B_NBS() { }
        public EpPoslovniPartner_B2B_NBS(Albeno.Prodaja.EpB2B_Helper.EpB2B_TipForme_Cube tip, object pibIliMaticniBroj, int sifra, int fk_Partner) : base(tip, pibIliMaticniBroj, sifra, fk_Partner) { }
    }
}
