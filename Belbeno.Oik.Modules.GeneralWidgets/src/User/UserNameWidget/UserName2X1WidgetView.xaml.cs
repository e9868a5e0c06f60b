using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserNameWidget;

/// <summary>
/// Пользователь виджет 2х1
/// </summary>
public partial class UserName2X1WidgetView : UserControl
{
	#region Construction

	/// <summary>
	/// Тор.
	/// </summary>
	public UserName2X1WidgetView()
	{
		InitializeComponent();
	}

	#endregion
}
