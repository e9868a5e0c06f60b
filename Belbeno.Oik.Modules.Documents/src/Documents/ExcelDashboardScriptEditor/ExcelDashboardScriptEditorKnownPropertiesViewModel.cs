/*
 * A dialog view model that lists the known script properties, copied into its own list from
 * ExcelScriptProperties.KnownProperties at construction. Choosing an entry puts the property name
 * on the clipboard, shows a toast and closes the dialog.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

[Export(typeof(IExcelDashboardScriptEditorKnownProperties))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ExcelDashboardScriptEditorKnownPropertiesViewModel : Document, IExcelDashboardScriptEditorKnownProperties
{
    /// <summary>
    /// A click outside also closes the dialog, besides the close done after copying.
    /// </summary>
    public override DialogOptions GetDialogOptions() => new DialogOptions(DialogHeaderType.Normal, false)
    {
        CloseWhenClickOutside = true
    };


    public List<ExcelScriptPropInfo> KnownProperties { get; } = [];

    public ExcelDashboardScriptEditorKnownPropertiesViewModel()
    {
        KnownProperties.AddRange(ExcelScriptProperties.KnownProperties);
    }

    public void CopyToClipboard(ExcelScriptPropInfo property)
    {
        Clipboard.SetText(property.Name);
        ShowToast("Имя свойство скопировано в буфер обмена");
        TryClose(true);
    }
}
