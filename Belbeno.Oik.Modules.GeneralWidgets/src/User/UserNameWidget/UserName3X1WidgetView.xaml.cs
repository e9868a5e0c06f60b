using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserNameWidget;

/// <summary>
/// Пользователь виджет 3х1
/// </summary>
public partial class UserName3X1WidgetView : UserControl
{
	#region Construction

	/// <summary>
	/// Тор.
	/// </summary>
	public UserName3X1WidgetView()
	{
		InitializeComponent();
	}

	#endregion
}
