/*
 * Code-behind for the tree browser button view; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTreeBrowser;

/// <summary>
/// Interaction logic for OpenTmTreeBrowserWidgetView.xaml
/// </summary>
public partial class OpenTmTreeBrowserWidgetView : UserControl
{
    public OpenTmTreeBrowserWidgetView()
    {
        InitializeComponent();
    }
}
