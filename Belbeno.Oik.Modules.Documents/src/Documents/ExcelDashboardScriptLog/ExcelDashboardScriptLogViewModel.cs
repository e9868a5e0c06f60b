/*
 * View model for viewing an Excel dashboard's script log; MEF creates a new instance per import.
 * SetOwner stores the owning dashboard, exposed with change notification as OwnerExcel. ClearLog
 * delegates to that owner, so SetOwner must run before ClearLog.
 */
using System.ComponentModel.Composition;

using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptLog;

[RegularDocument(FactoryName = "Редактор скрипта дорасчета сводной панели Excel", DocumentType = typeof(IExcelDashboardScriptLog),
	FactoryId = 711)]
[Export(typeof(IExcelDashboardScriptLog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ExcelDashboardScriptLogViewModel : Document, IExcelDashboardScriptLog
{
	private IExcelDashboard _ownerExcel;

	public IExcelDashboard OwnerExcel
	{
		get => _ownerExcel;
		private set
		{
			// Equals skips the notification when the same owner is set again.
			if (Equals(_ownerExcel, value))
			{
				return;
			}

			_ownerExcel = value;
			OnPropertyChanged();
		}
	}

	public ExcelDashboardScriptLogViewModel()
	{
		DisplayName = "Просмотр журнала скрипта дорасчета";
	}

	public void SetOwner(IExcelDashboard owner)
	{
		OwnerExcel = owner;
	}

	public void ClearLog()
	{
		OwnerExcel.ClearScriptLog();
	}
}
