/*
 * Document context for a report, with optional data id, report name and telemetry address list,
 * each null when unset.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models;

public class ReportContext : DocumentContext
{
    public string? ReportDataId { get; set; }

    public string? ReportName { get; set; }

    public List<TmAddr>? TmAddrList { get; set; }
}
