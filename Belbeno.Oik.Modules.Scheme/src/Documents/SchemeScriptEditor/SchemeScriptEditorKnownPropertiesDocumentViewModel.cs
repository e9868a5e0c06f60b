/*
 * Lists the script properties known to the scheme script editor and lets the user copy a property
 * name. The constructor copies the shared SchemeScriptProperties.KnownProperties catalogue into
 * this instance's own list. CopyToClipboard copies the Name of the chosen entry rather than an
 * example, shows a toast and closes the document with a true result.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;


[Export(typeof(ISchemeScriptEditorKnownPropertiesDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorKnownPropertiesDocumentViewModel: Document, ISchemeScriptEditorKnownPropertiesDocument
{
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;
    public List<SchemeScriptPropInfo> KnownProperties { get; } = [];
    public SchemeScriptEditorKnownPropertiesDocumentViewModel()
    {
        KnownProperties.AddRange(SchemeScriptProperties.KnownProperties);
    }

    public void CopyToClipboard(SchemeScriptPropInfo property)
    {
        // If Clipboard.SetText throws, the toast and the close are skipped and the document stays
        // open.
        Clipboard.SetText(property.Name);
        ShowToast("Имя свойство скопировано в буфер обмена");
        TryClose(true);
    }
}
