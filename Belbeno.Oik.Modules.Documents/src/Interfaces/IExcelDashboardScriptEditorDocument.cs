/*
 * Declares a script editor document that is linked to a dashboard document through SetOwner and
 * given a CalcScript through SetInput.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardScriptEditorDocument" */
    public interface IExcelDashboardScriptEditorDocument : IDocument {
    	/* Свойства и методы  */
       void SetOwner(IExcelDashboardDocument owner);
       void SetInput(CalcScript calcScript);
       void HandleScriptChanged();

    }
    /* Конец модели интерфейса "IExcelDashboardScriptEditorDocument" */
}
