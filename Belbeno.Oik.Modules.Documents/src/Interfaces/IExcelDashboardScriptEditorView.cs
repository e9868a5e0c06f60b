/*
 * Declares the view side of the script editor. It receives its view model through OnModelLoaded
 * and a theme, and it moves the script text in and out as a plain string.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardScriptEditorView" */
    public interface IExcelDashboardScriptEditorView {
    	/* Свойства и методы  */
       void OnModelLoaded(IExcelDashboardScriptEditorDocument viewModel);
       void SetTheme(SettingsTheme themeId);
       void SetScript(string script);
       string GetScript();

    }
    /* Конец модели интерфейса "IExcelDashboardScriptEditorView" */
}
