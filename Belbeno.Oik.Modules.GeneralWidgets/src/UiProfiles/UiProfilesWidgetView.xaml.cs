using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.UiProfiles;

/// <summary>
/// Профиль окружения
/// </summary>
public partial class UiProfilesWidgetView : UserControl
{
	#region Construction

	/// <summary>
	/// Тор.
	/// </summary>
	public UiProfilesWidgetView()
	{
		InitializeComponent();
	}

	#endregion
}
