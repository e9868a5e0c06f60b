/*
 * A dialog view model that lists the known flags, copied into its own list from
 * ExcelScriptTmFlags.KnownFlags at construction. Choosing a flag puts its name on the clipboard,
 * shows a toast and closes the dialog.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

[Export(typeof(IExcelDashboardScriptEditorKnownTmFlags))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ExcelDashboardScriptEditorKnownTmFlagsViewModel : Document, IExcelDashboardScriptEditorKnownTmFlags
{
    /// <summary>
    /// A click outside also closes the dialog, besides the close done after copying.
    /// </summary>
    public override DialogOptions GetDialogOptions() => new DialogOptions(DialogHeaderType.Normal, false)
    {
        CloseWhenClickOutside = true
    };


    public List<ExcelScriptTmFlagInfo> KnownFlags { get; } = [];

    public ExcelDashboardScriptEditorKnownTmFlagsViewModel()
    {
        KnownFlags.AddRange(ExcelScriptTmFlags.KnownFlags);
    }

    public void CopyToClipboard(ExcelScriptTmFlagInfo flag)
    {
        Clipboard.SetText(flag.Name);
        ShowToast("Флаг скопирован в буфер обмена");
        TryClose(true);
    }
}
