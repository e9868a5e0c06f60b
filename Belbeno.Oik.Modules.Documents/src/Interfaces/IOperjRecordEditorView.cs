/*
 * Declares the view side of the record editor, which exchanges template text as a string and takes
 * a theme. Unlike the other views, its view model arrives as the concrete
 * OperjRecordEditorViewModel rather than as an interface.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Documents.Operj;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjRecordEditorView" */
    public interface IOperjRecordEditorView {
    	/* Свойства и методы  */
       void OnModelLoaded(OperjRecordEditorViewModel viewModel);
       void SetTemplateText(string text);
       string GetTemplateText();
       void SetTheme(SettingsTheme themeId);

    }
    /* Конец модели интерфейса "IOperjRecordEditorView" */
}
