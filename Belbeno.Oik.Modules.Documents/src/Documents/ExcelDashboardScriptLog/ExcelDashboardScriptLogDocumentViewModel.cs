/*
 * A document view model for viewing the dashboard's script log. SetOwner ties it to an Excel
 * dashboard, which it exposes as a change-notifying property. Clearing the log is delegated to
 * that owner.
 */
using System.ComponentModel.Composition;
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptLog;

[Export(typeof(IExcelDashboardScriptLogDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[RegularDocument(DocumentType = typeof(IExcelDashboardScriptLogDocument), FactoryId = FactoryIds.ExcelDashboardScriptLog, FactoryName = "Редактор скрипта дорасчета сводной панели Excel")]
public sealed class ExcelDashboardScriptLogDocumentViewModel : Document, IExcelDashboardScriptLogDocument
{
    public ExcelDashboardScriptLogDocumentViewModel()
    {
        DisplayName = "Просмотр журнала скрипта дорасчета";
    }


    private IExcelDashboardDocument _ownerExcel;
    public IExcelDashboardDocument OwnerExcel
    {
        get { return _ownerExcel; }
        private set
        {
            // Setting the same owner again raises no notification.
            if (Equals(_ownerExcel, value)) return;
            _ownerExcel = value;
            OnPropertyChanged(nameof(OwnerExcel));
        }
    }

    public void SetOwner(IExcelDashboardDocument owner)
    {
        OwnerExcel = owner;
    }

    /// <summary>
    /// SetOwner must be called first, since clearing goes straight through OwnerExcel.
    /// </summary>
    public void ClearLog()
    {
        OwnerExcel.ClearScriptLog();
    }
}
