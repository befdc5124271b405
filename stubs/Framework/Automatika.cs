// Stand-in of the host's referential-table domain (Albeno.Dokumenti.ReferentneTabele.domen): the
// automation events the head-office toolbox can raise.
namespace Albeno.Dokumenti.ReferentneTabele.domen
{
    public enum Automatika_Event
    {
        WakeEventName = 1
    }
}
