/*
 * Pairs the Excel dashboard view model with its tools view through the CustomTools base, which
 * receives the owning view model.
 */
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

internal sealed class ExcelDashboardTools : CustomTools<ExcelDashboardDocumentViewModel, ExcelDashboardToolsView>
{
    internal ExcelDashboardTools(ExcelDashboardDocumentViewModel owner) : base(owner)
    {
    }
}
