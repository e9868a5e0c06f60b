/*
 * Base for tiles driven by the broker's second alerts digest. Polling activation subscribes to
 * digest changes, hands the current digest to the derived UpdateAlertLevel and joins the shared
 * blink timer. Deactivation undoes these steps in reverse order. Derived classes pick the level
 * from the digest, and this class turns that level into IsVisualAlert on every blink tick.
 */
using System;
using Caliburn.Micro;
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Widgets.ApsAlarms;

public abstract class ApsAlarmsBaseWidgetViewModel : OpenDocumentButton
{
	#region fields & properties

	private readonly IAppTimers _appTimers;
	private readonly ITmEventBroker _eventBroker;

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

	/// <summary>
	/// Written by derived UpdateAlertLevel implementations and read by Blink.
	/// </summary>
	private AlertLevel _currentAlertLevel;

	protected AlertLevel CurrentAlertLevel
	{
		get { return _currentAlertLevel; }
		set
		{
			if (_currentAlertLevel == value) return;
			_currentAlertLevel = value;
			OnPropertyChanged(() => CurrentAlertLevel);
		}
	}

	protected enum AlertLevel
	{
		Inactive,
		Warning,
		Alarm,
	}

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

	#endregion

	/// <summary>
	/// Called directly on activation and, for each digest change, through the UI-thread dispatch.
	/// Implementations are expected to set CurrentAlertLevel.
	/// </summary>
	protected abstract void UpdateAlertLevel(AlertsDigest digest);

	#region ctor

	[System.ComponentModel.Composition.ImportingConstructor]
	protected ApsAlarmsBaseWidgetViewModel(IAppTimers appTimers, ITmEventBroker eventBroker)
	{
		_appTimers = appTimers;
		_eventBroker = eventBroker;
	}

	#endregion

	#region overriden

	protected override void OnPollingActivated(bool isFirst)
	{
		Wire();
		// Subscribing before evaluating keeps a change raised in between from being missed.
		this.UpdateAlertLevel(_eventBroker.GetAlertsDigest2());
		_appTimers.BlinkEvent.AddHandler(Blink);
	}

	protected override void OnPollingDeactivated(bool isLast)
	{
		_appTimers.BlinkEvent.RemoveHandler(Blink);
		UnWire();
	}

	private void Wire()
	{
		_eventBroker.AlertsDigest2Changed += DigestProviderDigestChanged;
	}

	private void UnWire()
	{
		_eventBroker.AlertsDigest2Changed -= DigestProviderDigestChanged;
	}

	private void DigestProviderDigestChanged(object b, EventArgs<AlertsDigest> e)
	{
		Execute.BeginOnUIThread(() => this.UpdateAlertLevel(e.Value));
	}

	/// <summary>
	/// Warning shows steadily, Alarm follows the blink phase, and Inactive is off.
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
		// Disposal also detaches the digest handler; detaching twice is harmless.
		UnWire();
		base.ReleaseManagedResources();
	}

	#endregion
}
