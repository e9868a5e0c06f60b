using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ServerNameWidget;

/// <summary>
/// Interaction logic for ServerName3x1WidgetView.xaml
/// </summary>
public partial class ServerName3X1WidgetView : UserControl {
	/// <summary>
	/// Loads the markup-defined visual tree; the tile's data comes from its view model.
	/// </summary>
	public ServerName3X1WidgetView()
	{
		InitializeComponent();
	}
}
