/*
 * Lists the script functions known to the scheme script editor and lets the user copy one
 * function's call example. The constructor copies the shared SchemeScriptFunctions.KnownFunctions
 * catalogue into this instance's own list. CopyToClipboard puts the chosen entry's Example on the
 * clipboard, shows a toast and closes the document with a true result.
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


[Export(typeof(ISchemeScriptEditorKnownFunctionsDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorKnownFunctionsDocumentViewModel: Document, ISchemeScriptEditorKnownFunctionsDocument
{
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;
    public List<SchemeScriptFnInfo> KnownFunctions { get; } = [];
    public SchemeScriptEditorKnownFunctionsDocumentViewModel()
    {
        KnownFunctions.AddRange(SchemeScriptFunctions.KnownFunctions);
    }

    public void CopyToClipboard(SchemeScriptFnInfo function)
    {
        // WPF's Clipboard.SetText throws on a null string, so the toast and the close happen only
        // after the text has been set.
        Clipboard.SetText(function.Example);
        ShowToast("Пример вызова функции скопирован в буфер обмена");
        TryClose(true);
    }
}
