/*
 * Lists the telemetry flags known to the scheme script editor and lets the user copy a flag name.
 * The constructor copies the shared SchemeScriptTmFlags.KnownFlags catalogue into this instance's
 * own list. CopyToClipboard copies the chosen flag's Name, shows a toast and closes the document
 * with a true result.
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


[Export(typeof(ISchemeScriptEditorKnownTmFlagsDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorKnownTmFlagsDocumentViewModel: Document, ISchemeScriptEditorKnownTmFlagsDocument
{
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;
    public List<SchemeScriptTmFlagInfo> KnownFlags { get; } = [];
    public SchemeScriptEditorKnownTmFlagsDocumentViewModel()
    {
        KnownFlags.AddRange(SchemeScriptTmFlags.KnownFlags);
    }
    
    public void CopyToClipboard(SchemeScriptTmFlagInfo flag)
    {
        // If Clipboard.SetText throws, no toast is shown and the document stays open.
        Clipboard.SetText(flag.Name);
        ShowToast("Флаг скопирован в буфер обмена");
        TryClose(true);
    }
}
