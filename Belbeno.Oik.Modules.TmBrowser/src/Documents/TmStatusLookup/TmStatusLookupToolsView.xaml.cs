/*
 * WPF user control whose content comes entirely from its paired XAML markup; the code-behind adds
 * no behaviour of its own.
 */
using System.Windows.Controls;
using Belbeno.Oik.Modules.TmBrowser;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmStatusLookup;

/// <summary>
/// Interaction logic for TmStatusLookupToolsView.xaml
/// </summary>
internal partial class TmStatusLookupToolsView : UserControl
{
    public TmStatusLookupToolsView()
    {
        // Builds the elements declared in the markup; without this call the control would show
        // nothing.
        InitializeComponent();
    }
}
