/*
 * Pairs the tag lists editor view model with its tools view, passing the owner to the shared
 * CustomTools base class.
 */
using Belbeno.Oik.Modules.TmBrowser;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsEditor;

internal sealed class TmTagListsEditorTools : AppBaseNs.ShellServices.CustomTools<TmTagListsEditorDocumentViewModel, TmTagListsEditorToolsView>
{
    internal TmTagListsEditorTools(TmTagListsEditorDocumentViewModel owner) : base(owner) { }
}
