/*
 * Shows the first ItemsToDisplayCount alerts from the event broker's alert tail list in a bindable
 * collection. When polling starts, it subscribes to the broker's change event and then loads the
 * current list. Polling deactivation and disposal both unsubscribe. Each change replaces the whole
 * collection on the UI thread instead of merging items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using BindableCollection = Caliburn.Micro.BindableCollection<Belbeno.Oik.Tm.Interfaces.TmAlert>;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest;

public abstract class AlertsLatestBaseWidgetViewModel : OpenDocumentButton
{
	#region fields & properties

	private readonly ITmEventBroker _eventBroker;

	/// <summary>
	/// Derived classes set this cap. Take returns fewer items when the list is shorter, and returns
	/// none when the cap is zero or negative.
	/// </summary>
	protected abstract int ItemsToDisplayCount { get; }

	public BindableCollection Items { get; } = [];

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

	#endregion

	#region ctor

	protected AlertsLatestBaseWidgetViewModel()
	{
		OverrideCommandTargets(VarKeys.Alerts);
		_eventBroker = Infrastructure.TmEventBroker;
	}

	#endregion

	#region overriden

	protected override void OnPollingActivated(bool isFirst)
	{
		Wire();
		// Subscribing before the initial read keeps a change raised during that read from being
		// missed.
		ReplaceItems(_eventBroker.GetAlertsTailList());
	}

	protected override void OnPollingDeactivated(bool isLast)
	{
		UnWire();
	}

	private void Wire()
	{
		_eventBroker.AlertsTailListChanged += EventBrokerAlertsTailListChanged;
	}

	private void UnWire()
	{
		_eventBroker.AlertsTailListChanged -= EventBrokerAlertsTailListChanged;
	}

	private void EventBrokerAlertsTailListChanged(object sender, EventArgs<IList<Tm.Interfaces.TmAlert>> e)
	{
		// The change event only queues the replacement, so the view-bound Items collection is
		// modified on the UI thread.
		Execute.BeginOnUIThread(() => this.ReplaceItems(e.Value));
	}

	private void ReplaceItems(IList<Tm.Interfaces.TmAlert> items)
	{
		// Clearing first means a null list leaves the collection empty rather than holding stale
		// alerts. For example, 10 alerts with a cap of 5 show the first five.
		Items.Clear();
		if (items == null) return;
		Items.AddRange(items.Take(ItemsToDisplayCount));
	}

	#endregion

	#region dispose

	protected override void ReleaseManagedResources()
	{
		// Detaching here also covers disposal without deactivation. Removing a handler that is not
		// attached has no effect.
		UnWire();
		base.ReleaseManagedResources();
	}

	#endregion
}
