using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.StartProcess;

/// <summary>
/// Interaction logic for StartProcessWidgetView.xaml
/// </summary>
public partial class StartProcessWidgetView : UserControl {
	/// <summary>
	/// Loads the markup-defined visual tree; the tile's data comes from its view model.
	/// </summary>
	public StartProcessWidgetView()
	{
		InitializeComponent();
	}
}
