using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.LockUiWidget;

/// <summary>
/// Блокировка экрана виджет
/// </summary>
public partial class LockUiWidgetView : UserControl
{
	#region Construction

	/// <summary>
	/// Тор.
	/// </summary>
	public LockUiWidgetView()
	{
		InitializeComponent();
	}

	#endregion
}
