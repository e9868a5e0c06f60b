/*
 * Shows the current user's name in a tile and tooltip, refreshed from the user service while
 * polling is active. Activation subscribes to UserInfoChanged and reads the name at once;
 * deactivation removes the same handler, so the two must stay paired.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System;
using Caliburn.Micro;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserNameWidget;

/// <summary>
/// Пользователь.
/// </summary>
public class UserNameBaseWidgetViewModel : LightDocument
{
	#region Fields

	readonly IInfrastructure _infr;
	readonly IUserService _userService;

	#endregion

	#region Properties

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.Immediately;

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

	[ImportingConstructor]
	protected UserNameBaseWidgetViewModel(IInfrastructure infr, IUserService userService)
	{
		_infr = infr;
		_userService = userService;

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
		// While the UI is locked a fixed placeholder replaces the name, so the real user is not
		// shown and the service is not queried.
		if (_infr.IsUiLocked)
		{
			Value = "Пользователь не определён";
			UpdateToolTip();
			return;
		}

		Value = _userService.GetName();

		// A null or empty name from the service is shown as "???".
		if (string.IsNullOrEmpty(Value))
			Value = "???";

		UpdateToolTip();
	}

	void UpdateToolTip()
	{
		ToolTip = $"{Resources.GeneralWidgets_WidgetTooltips_CurrentUser}{Environment.NewLine}{Value ?? Resources.GeneralWidgets_WidgetMessages_ValueNotSet}";
	}

	#endregion
}
