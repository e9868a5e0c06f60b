using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ServerNameWidget;

/// <summary>
/// Interaction logic for ServerName2x1WidgetView.xaml
/// </summary>
public partial class ServerName2X1WidgetView : UserControl {
	/// <summary>
	/// Loads the markup-defined visual tree; the tile's data comes from its view model.
	/// </summary>
	public ServerName2X1WidgetView()
	{
		InitializeComponent();
	}
}
