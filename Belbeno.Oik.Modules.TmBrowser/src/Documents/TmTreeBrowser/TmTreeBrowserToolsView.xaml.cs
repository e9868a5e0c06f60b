/*
 * Ties TmTreeBrowserToolsView to its TmTreeBrowserDocumentViewModel through the CustomTools base;
 * the view model creates it for the workspace bar export.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTreeBrowser;

internal sealed class TmTreeBrowserTools : AppBaseNs.ShellServices.CustomTools<TmTreeBrowserDocumentViewModel, TmTreeBrowserToolsView>
{
    internal TmTreeBrowserTools(TmTreeBrowserDocumentViewModel owner) : base(owner)
    {
    }
}

internal partial class TmTreeBrowserToolsView : UserControl
{
    public TmTreeBrowserToolsView()
    {
        InitializeComponent();
    }
}
