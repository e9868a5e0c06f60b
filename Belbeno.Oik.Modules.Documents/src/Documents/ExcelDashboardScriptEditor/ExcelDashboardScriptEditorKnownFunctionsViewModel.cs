/*
 * A dialog view model that lists the known script functions, copied into its own list from
 * ExcelScriptFunctions.KnownFunctions at construction. Choosing an entry puts its example call on
 * the clipboard, shows a toast and closes the dialog.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

[Export(typeof(IExcelDashboardScriptEditorKnownFunctions))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ExcelDashboardScriptEditorKnownFunctionsViewModel : Document, IExcelDashboardScriptEditorKnownFunctions
{
   /// <summary>
   /// A click outside also closes the dialog, besides the close done after copying.
   /// </summary>
   public override DialogOptions GetDialogOptions() => new DialogOptions(DialogHeaderType.Normal, false)
    {
        CloseWhenClickOutside = true
    };


    public List<ExcelScriptFnInfo> KnownFunctions { get; } = [];

    public ExcelDashboardScriptEditorKnownFunctionsViewModel()
    {
        KnownFunctions.AddRange(ExcelScriptFunctions.KnownFunctions);
    }

    public void CopyToClipboard(ExcelScriptFnInfo function)
    {
        Clipboard.SetText(function.Example);
        ShowToast("Пример вызова функции скопирован в буфер обмена");
        TryClose(true);
    }
}
