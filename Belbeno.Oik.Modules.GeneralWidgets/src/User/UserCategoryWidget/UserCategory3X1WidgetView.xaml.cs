using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserCategoryWidget;

/// <summary>
/// Категория пользователя виджет 3х1
/// </summary>
public partial class UserCategory3X1WidgetView : UserControl
{
	#region Construction

	/// <summary>
	/// Тор.
	/// </summary>
	public UserCategory3X1WidgetView()
	{
		InitializeComponent();
	}

	#endregion
}
