// Stand-in for the ERP database's automation procedures: the names of automation events by type.
using Servers.Tds;

namespace Servers.Procedures;

public static class Automatika
{
    public static void Register()
    {
        // @value = the name kept in AutomatikaEvent for the event type (NULL when there is none).
        Procs.Add("sp_GetEventNameByType_Automatika", "@type nvarchar(50), @value nvarchar(100) OUTPUT",
            c => c.Out("value", c.Scalar("SELECT naziv FROM AutomatikaEvent WHERE tip = @type")));
    }
}
