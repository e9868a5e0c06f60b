/*
 * Declares the view side of the Operj template editor. It receives the IOperjEditor view model, a
 * theme and the list of known OperjParameter items, and it exchanges the template text as a
 * string.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using System.Collections.Generic;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjEditorView" */
    public interface IOperjEditorView {
    	/* Свойства и методы  */
       void OnModelLoaded(IOperjEditor viewModel);
       void SetTheme(SettingsTheme themeId);
       void SetKnownParameters(List<OperjParameter> knownParameters);
       void SetTemplateText(string text);
       string GetTemplateText();

    }
    /* Конец модели интерфейса "IOperjEditorView" */
}
