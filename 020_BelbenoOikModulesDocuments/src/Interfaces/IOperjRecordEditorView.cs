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
using Belbeno.Oik.Modules.Documents.Documents.Operj;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjRecordEditorView" */
    public interface IOperjRecordEditorView {
    	/* Свойства и методы  */
       void OnModelLoaded(OperjRecordEditorViewModel viewModel);
       /// <summary>
       /// SetTemplateText and GetTemplateText carry the template text as one string.
       /// </summary>
       void SetTemplateText(string text);
       string GetTemplateText();
       /// <summary>
       /// Applies the application theme to the editor.
       /// </summary>
       void SetTheme(SettingsTheme themeId);

    }
    /* Конец модели интерфейса "IOperjRecordEditorView" */
}
