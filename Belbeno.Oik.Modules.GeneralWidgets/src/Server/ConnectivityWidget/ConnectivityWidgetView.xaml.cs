/*
 * Code-behind for the connectivity widget view, which loads its XAML markup in the constructor.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ConnectivityWidget;

public partial class ConnectivityWidgetView : UserControl
{
    public ConnectivityWidgetView()
    {
        InitializeComponent();
    }
}
