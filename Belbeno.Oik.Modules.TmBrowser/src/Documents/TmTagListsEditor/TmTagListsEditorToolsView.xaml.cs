/*
 * WPF user control whose layout is defined only in its paired XAML, so the code-behind just loads
 * it.
 */
using System.Windows.Controls;
using Belbeno.Oik.Modules.TmBrowser;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsEditor;

/// <summary>
/// Interaction logic for TmTagListsEditorToolsView.xaml
/// </summary>
internal partial class TmTagListsEditorToolsView : UserControl
{
    public TmTagListsEditorToolsView()
    {
        // Creates the child elements described in the XAML; the control has no content until this
        // runs.
        InitializeComponent();
    }
}
