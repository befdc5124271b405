// Stand-in of the host framework's enums that the library's methods take: how an error is raised
// (Europos.Fiscal.Common.TipDizanjaGreske, one type for every file), internal-complaint entities
// (Albeno.Dokumenti.ReferentneTabele.domen.IR_Entitet) and automation events (Albeno.Systems.Automatika_Event).
namespace Europos.Fiscal.Common
{
    /// <summary>How a method reports an error: a message dialog, an exception, or only the returned text.</summary>
    public enum TipDizanjaGreske
    {
        HubieDialog = 0,
        ThrowException = 1,
        Silent = 2,
        /// <summary>Older name of ThrowException (the same value).</summary>
        Exception = ThrowException
    }
}

namespace Albeno.Dokumenti.ReferentneTabele.domen
{
    /// <summary>Internal-complaint entity: 1 receipt, 2 answer, 3 complaint.</summary>
    public enum IR_Entitet
    {
        Prijem = 1,
        Odgovor = 2,
        Reklamacija = 3
    }
}

namespace Albeno.Systems
{
    /// <summary>Automation events whose names the database keeps (sp_GetEventNameByType_Automatika).</summary>
    public enum Automatika_Event
    {
        WakeEventName = 1
    }
}
