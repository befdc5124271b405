// Stand-in of the host's error-raising mode (how a call reports an error: dialog, exception or
// silently through its returned text).
namespace Europos.Fiscal.Common
{
    public enum TipDizanjaGreske { HubieDialog, ThrowException, Silent, Exception = ThrowException }
}
