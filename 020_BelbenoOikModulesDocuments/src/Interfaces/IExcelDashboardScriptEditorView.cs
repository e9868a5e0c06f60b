using Belbeno.CoreWpf;
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Belbeno.Utils;
using Tin.Core;
using AppBaseNs.DataPresentation;
using AppBaseNs.Models.Events;
using Belbeno.Oik.Models.Events;
using Belbeno.Oik.Modules.Base.Models.Events;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Tm.Models.Events;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardScriptEditorView" */
    public interface IExcelDashboardScriptEditorView {
    	/* Свойства и методы  */
       void OnModelLoaded(IExcelDashboardScriptEditorDocument viewModel);
       /// <summary>
       /// Takes a SettingsTheme, so the editor follows the application theme rather than keeping
       /// its own.
       /// </summary>
       void SetTheme(SettingsTheme themeId);
       /// <summary>
       /// SetScript and GetScript carry the whole script as one string each way.
       /// </summary>
       void SetScript(string script);
       string GetScript();

    }
    /* Конец модели интерфейса "IExcelDashboardScriptEditorView" */
}
