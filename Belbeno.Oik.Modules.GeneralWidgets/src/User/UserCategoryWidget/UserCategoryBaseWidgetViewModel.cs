/*
 * Shows the current user's category in a tile and mirrors it into the tooltip. Polling activation
 * subscribes to the user service's change event and refreshes at once, and deactivation
 * unsubscribes, so the value is kept current only while polling is active. Every change to Value
 * is followed by a tooltip rebuild.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserCategoryWidget;

/// <summary>
/// Категория пользователя виджет.
/// </summary>
public class UserCategoryBaseWidgetViewModel : LightDocument, IUserCategory2X1Widget
{
	#region Fields

	readonly IInfrastructure _infr;
	readonly IUserService _userService;
	
	#endregion

	#region Properties

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.Immediately;

	public override TileType TileType => TileType.Double;

	public string Value
	{
		get { return _value; }
		set
		{
			if (string.Equals(_value, value, StringComparison.Ordinal))
				return;

			_value = value;
			OnPropertyChanged(() => Value);
		}
	}
	string _value;

	#endregion

	#region Construction

	protected UserCategoryBaseWidgetViewModel(IInfrastructure infr, IUserService userService)
	{
		_infr = infr;
		_userService = userService;

		// Value is still null here, so the first tooltip shows the not-set message.
		UpdateToolTip();
	}

	#endregion

	#region Main logic

	protected override void OnPollingActivated(bool isFirst)
	{
		_userService.UserInfoChanged.AddHandler(Update);
		Update();
	}

	protected override void OnPollingDeactivated(bool isLast)
	{
		_userService.UserInfoChanged.RemoveHandler(Update);
	}

	void Update()
	{
		// While the UI is locked the category is hidden as an empty string; because it is not
		// null, the tooltip shows an empty line rather than the not-set message.
		if (_infr.IsUiLocked)
		{
			Value = String.Empty;
			UpdateToolTip();
			return;
		}

		Value = _userService.GetCategory();

		if (string.IsNullOrEmpty(Value))
			Value = "???";

		UpdateToolTip();
	}

	void UpdateToolTip()
	{
		ToolTip = $"{Resources.GeneralWidgets_WidgetTooltips_CurrentUserCategory}{Environment.NewLine}{Value ?? Resources.GeneralWidgets_WidgetMessages_ValueNotSet}";
	}
	#endregion
}
