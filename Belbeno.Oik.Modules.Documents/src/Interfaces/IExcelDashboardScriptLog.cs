/*
 * Document contract for a dashboard's script log, attached to its owning dashboard.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Interfaces;

public interface IExcelDashboardScriptLog : IDocument
{
    void SetOwner(IExcelDashboard owner);
}
