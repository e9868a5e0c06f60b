/*
 * Code-behind for the signal monitoring button's view; it only loads the XAML, and all behaviour
 * comes from the view model.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmStatusLookup;

/// <summary>
/// Interaction logic for OpenTmStatusLookupWidgetView.xaml
/// </summary>
public partial class OpenTmStatusLookupWidgetView : UserControl
{
    public OpenTmStatusLookupWidgetView()
    {
        InitializeComponent();
    }
}
