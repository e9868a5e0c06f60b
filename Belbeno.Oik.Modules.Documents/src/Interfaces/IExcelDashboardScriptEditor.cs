/*
 * Document contract for editing a dashboard calculation script, given an owning dashboard and a
 * script input.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Interfaces;

public interface IExcelDashboardScriptEditor : IDocument
{
    void SetOwner(IExcelDashboard owner);
    void SetInput(CalcScript calcScript);
    void HandleScriptChanged();
}
