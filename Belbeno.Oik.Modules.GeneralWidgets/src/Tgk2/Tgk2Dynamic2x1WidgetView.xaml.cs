using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Tgk2;

/// <summary>
/// Interaction logic for Tgk2Dynamic2x1WidgetView.xaml
/// </summary>
public partial class Tgk2Dynamic2X1WidgetView : UserControl {
	/// <summary>
	/// Loads the markup-defined visual tree; the tile's data comes from its view model.
	/// </summary>
	public Tgk2Dynamic2X1WidgetView()
	{
		InitializeComponent();
	}
}
