// Stand-in of the host's fiscal service types (the client of the Montenegrin fiscal service,
// FiscalServiceCG): the reason for a later (subsequent) delivery of a receipt.
namespace Europos.Fiscal.Common.FiscalServiceCG
{
    public enum SubseqDelivTypeSType { NOINTERNET, BOUNDBOOK, SERVICE, TECHNICALERROR, BUSINESSNEEDS }
}
