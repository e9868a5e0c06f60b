using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserCategoryWidget;

/// <summary>
/// Категория пользователя виджет 2х1
/// </summary>
public partial class UserCategory2X1WidgetView : UserControl
{
	#region Construction

	/// <summary>
	/// Тор.
	/// </summary>
	public UserCategory2X1WidgetView()
	{
		InitializeComponent();
	}

	#endregion
}
