/*
 * Code-behind for the tag list button's view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTagList;

/// <summary>
/// Interaction logic for OpenTmTagListWidgetView.xaml
/// </summary>
public partial class OpenTmTagListWidgetView : UserControl
{
    public OpenTmTagListWidgetView()
    {
        InitializeComponent();
    }
}
