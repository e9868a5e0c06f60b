/*
 * Declares the contract of a spreadsheet dashboard document: an id and name, a script log that can
 * be cleared and switched on or off, handlers for cell clicks and content changes, a context-menu
 * attempt that reports success, and a modified flag.
 */
using System;
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardDocument" */
    public interface IExcelDashboardDocument : IDocument {
    	/* Свойства и методы  */
       Guid DocumentId { get ; }
       string DocumentName { get ; }
       IObservableCollection<CalcScriptLogItem> ScriptLog { get ; }
       bool IsScriptLogActive { get ; set ; }
       void ClearScriptLog();
       bool TryOpenContextMenu();
       /// <summary>
       /// This method is asynchronous, so callers should await the returned Task before relying on
       /// what it does.
       /// </summary>
       Task HandleCellClick();
       void HandleContentChanged();
       IModalService PrepareModalService();
       bool IsModified { get ; set ; }

    }
    /* Конец модели интерфейса "IExcelDashboardDocument" */
}
