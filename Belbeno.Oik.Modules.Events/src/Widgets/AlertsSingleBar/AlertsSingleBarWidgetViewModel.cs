/*
 * Drives a single 40-by-40 tile whose alert level follows the broker's first alerts digest,
 * filtered by an importance chosen in the widget settings. Settings are read at initialization and
 * whenever they are replaced. They are turned into a numeric importance, caption flags and the
 * ImportanceFlag used in the digest checks. Polling activation subscribes to digest changes,
 * evaluates the current digest and joins the shared blink timer. Each blink tick turns the current
 * level into IsVisualAlert.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Events.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsSingleBar;

[Widget(
	FactoryId = FactoryIds.AlertsSingleBarWidget,
	DocumentType = typeof(IAlertsSingleBarWidget),
	FactoryName = "Полоска",
	GroupId = 13,
	OrderIx = 10,
	Glyph = '\xE139')]
[ViewType(typeof(AlertsSingleBarWidgetView))]
[Export(typeof(IAlertsSingleBarWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AlertsSingleBarWidgetViewModel : OpenDocumentButton, IAlertsSingleBarWidget
{
	#region constants

	/// <summary>
	/// Tooltips for the alarm, warning and inactive levels, chosen in UpdateAlertLevel.
	/// </summary>
	private const string TooltipAlarm = "Есть активные неквитированные тревоги";
	private const string TooltipWarning = "Есть активные тревоги";
	private const string TooltipInactive = "Нет активных тревог";

	#endregion

	#region fields & properties

	private readonly IAppTimers _appTimers;
	private readonly ITmEventBroker _eventBroker;

	/// <summary>
	/// Set by UpdateAlertLevel and read by Blink, which maps each level to a visual state.
	/// </summary>
	private enum AlertLevel
	{
		Inactive,
		Warning,
		Alarm,
	}

	private AlertLevel _currentAlertLevel;

	private AlertLevel CurrentAlertLevel
	{
		get { return _currentAlertLevel; }
		set
		{
			if (_currentAlertLevel == value) return;
			_currentAlertLevel = value;
			OnPropertyChanged(() => CurrentAlertLevel);
		}
	}

	private AlertSingleBarWidgetSettings _config;

	public AlertSingleBarWidgetSettings Config
	{
		get { return _config; }
		private set
		{
			// Equals skips the notification when the same or an equal settings object is assigned
			// again.
			if (Equals(_config, value)) return;
			_config = value;
			OnPropertyChanged(() => Config);
		}
	}

	private int _configImportance;

	/// <summary>
	/// ImportanceFlag and ImportanceAlias are computed from this value and have no setters, so
	/// their notifications are raised here.
	/// </summary>
	public int ConfigImportance
	{
		get { return _configImportance; }
		private set
		{
			if (_configImportance == value) return;

			_configImportance = value;
			OnPropertyChanged(() => ImportanceFlag);
			OnPropertyChanged(() => ImportanceAlias);
			OnPropertyChanged(() => ConfigImportance);
		}
	}

	private bool _configIsCaptionImportanceAlias;

	/// <summary>
	/// This setter and the custom-caption setter both notify ConfigHasCaption, because that
	/// property is derived from the two flags.
	/// </summary>
	public bool ConfigIsCaptionImportanceAlias
	{
		get { return _configIsCaptionImportanceAlias; }
		private set
		{
			if (_configIsCaptionImportanceAlias == value) return;
			_configIsCaptionImportanceAlias = value;
			OnPropertyChanged(() => ConfigHasCaption);
			OnPropertyChanged(() => ConfigIsCaptionImportanceAlias);
		}
	}

	private bool _configIsCaptionCustom;

	public bool ConfigIsCaptionCustom
	{
		get { return _configIsCaptionCustom; }
		private set
		{
			if (_configIsCaptionCustom == value) return;
			_configIsCaptionCustom = value;
			OnPropertyChanged(() => ConfigHasCaption);
			OnPropertyChanged(() => ConfigIsCaptionCustom);
		}
	}

	/// <summary>
	/// True when the caption mode is either importance alias or custom. With a null Config both
	/// flags are false, so this is false.
	/// </summary>
	public bool ConfigHasCaption => ConfigIsCaptionImportanceAlias || ConfigIsCaptionCustom;

	/// <summary>
	/// Recomputed on every read; it is the flag that IsUnacked and IsActual test against the
	/// digest.
	/// </summary>
	public TmEventImportances ImportanceFlag => TmEvent.ImportanceToFlag(ConfigImportance);

	public string ImportanceAlias => TmEvent.ImportanceToAlias(ConfigImportance);

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

	public override TileType TileType => TileType.Single;

	private bool _isVisualAlert;

	public bool IsVisualAlert
	{
		get { return _isVisualAlert; }
		private set
		{
			if (_isVisualAlert == value) return;
			_isVisualAlert = value;
			OnPropertyChanged(() => IsVisualAlert);
		}
	}

	#endregion

	#region ctor

	[System.ComponentModel.Composition.ImportingConstructor]
	public AlertsSingleBarWidgetViewModel(IAppTimers appTimers, ITmEventBroker eventBroker)
	{
		_appTimers = appTimers;
		_eventBroker = eventBroker;

		OverrideCommandTargets(VarKeys.Alerts);

		// Settings are edited externally. On replacement, the config properties are re-derived and
		// the level is re-evaluated at once, so a new importance shows without waiting for a
		// digest change.
		AddConfigurationProvider<AlertSingleBarWidgetSettings>(DataObjectEditMethod.External)
			.SetOnReplaceInstance((p, config, payload) =>
			{
				Config = config;
				UpdateConfigProperties();
				this.UpdateAlertLevel(_eventBroker.GetAlertsDigest1());
			});

		Width = Height = 40;
	}

	protected override void OnInitialize()
	{
		// A null Config is tolerated: UpdateConfigProperties sets both caption flags to false and
		// falls back to normal importance.
		Config = TryGetConfiguration<AlertSingleBarWidgetSettings>();
		UpdateConfigProperties();
	}

	private void UpdateConfigProperties()
	{
		ConfigIsCaptionImportanceAlias = Config?.CaptionMode == AlertSingleBarCaptionMode.ImportanceAlias;
		ConfigIsCaptionCustom = Config?.CaptionMode == AlertSingleBarCaptionMode.Custom;

		// Imp0 to Imp3 map to the normal, significant, high and critical constants. A null Config
		// or any other value also gives normal. For example, Imp2 gives ImportanceHigh, and
		// ImportanceFlag is then built from it.
		switch (Config?.Importance)
		{
			case AlertSingleBarImportance.Imp0:
				ConfigImportance = TmEvent.ImportanceNormal;
				break;
			case AlertSingleBarImportance.Imp1:
				ConfigImportance = TmEvent.ImportanceSignificant;
				break;
			case AlertSingleBarImportance.Imp2:
				ConfigImportance = TmEvent.ImportanceHigh;
				break;
			case AlertSingleBarImportance.Imp3:
				ConfigImportance = TmEvent.ImportanceCritical;
				break;
			default:
				ConfigImportance = TmEvent.ImportanceNormal;
				break;
		}
	}

	#endregion

	#region overriden

	protected override void OnPollingActivated(bool isFirst)
	{
		Wire();
		// The current digest is evaluated immediately so the tile does not stay Inactive until the
		// next change.
		this.UpdateAlertLevel(_eventBroker.GetAlertsDigest1());
		// The blink handler is joined after the level is set, so the first tick already sees the
		// current level.
		_appTimers.BlinkEvent.AddHandler(Blink);
	}

	protected override void OnPollingDeactivated(bool isLast)
	{
		// Teardown runs in the reverse order of activation.
		_appTimers.BlinkEvent.RemoveHandler(Blink);
		UnWire();
	}

	private void Wire()
	{
		_eventBroker.AlertsDigest1Changed += DigestProviderDigestChanged;
	}

	private void UnWire()
	{
		_eventBroker.AlertsDigest1Changed -= DigestProviderDigestChanged;
	}

	private void DigestProviderDigestChanged(object sender, EventArgs<EventsDigest> e)
	{
		// The level and tooltip feed the view, so the update is dispatched to the UI thread.
		Execute.BeginOnUIThread(() => this.UpdateAlertLevel(e.Value));
	}

	private void UpdateAlertLevel(EventsDigest digest)
	{
		// Unacknowledged is tested first, so it outranks plain activity. A digest that is both
		// unacked and active at the chosen importance gives Alarm.
		if (digest.IsUnacked(ImportanceFlag))
		{
			CurrentAlertLevel = AlertLevel.Alarm;
			ToolTip = TooltipAlarm;
		}
		else if (digest.IsActual(ImportanceFlag))
		{
			CurrentAlertLevel = AlertLevel.Warning;
			ToolTip = TooltipWarning;
		}
		else
		{
			CurrentAlertLevel = AlertLevel.Inactive;
			ToolTip = TooltipInactive;
		}
	}

	/// <summary>
	/// Warning stays lit, Alarm toggles with the blink phase, and Inactive is off. A level change
	/// therefore becomes visible only on the next tick.
	/// </summary>
	private void Blink(bool isPhaseOn)
	{
		switch (CurrentAlertLevel)
		{
			case AlertLevel.Warning:
				IsVisualAlert = true;
				break;
			case AlertLevel.Alarm:
				IsVisualAlert = isPhaseOn;
				break;
			default:
				IsVisualAlert = false;
				break;
		}
	}

	#endregion

	#region dispose

	protected override void ReleaseManagedResources()
	{
		// Detaches from the broker on disposal; removing an unattached handler does nothing.
		UnWire();
		base.ReleaseManagedResources();
	}

	#endregion
}
