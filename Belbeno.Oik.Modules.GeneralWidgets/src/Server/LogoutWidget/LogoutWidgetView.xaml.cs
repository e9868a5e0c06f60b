using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.LogoutWidget;

/// <summary>
/// Interaction logic for LogoutWidgetView.xaml
/// </summary>
public partial class LogoutWidgetView : UserControl {
	public LogoutWidgetView()
	{
		InitializeComponent();
	}
}
