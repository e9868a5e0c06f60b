/*
 * Base for widgets that list the newest alerts, showing at most ItemsToDisplayCount entries from
 * the event broker's alerts tail list. While polling is active it subscribes to the list's change
 * event. Each change replaces Items on the UI thread.
 */
using System.Collections.Generic;
using System.Linq;
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest
{
  public abstract class AlertsLatestBaseVm : OpenDocumentButton
  {
    private readonly ITmEventBroker _eventBroker;

    protected abstract int ItemsToDisplayCount { get; }

    public BindableCollection<TmAlert> Items { get; } = new BindableCollection<TmAlert>();

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.NotBeginDetermined;

    protected AlertsLatestBaseVm()
    {
      OverrideCommandTargets(VarKeys.Alerts);
      _eventBroker = Infrastructure.TmEventBroker;
    }

    protected override void OnPollingActivated(bool isFirst)
    {
      Wire();
      // Subscribing before reading the current list means a change raised after the read still
      // reaches the widget.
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

    private void EventBrokerAlertsTailListChanged(object sender, EventArgs<IList<TmAlert>> e)
    {
      Caliburn.Micro.Execute.BeginOnUIThread(() =>
      {
        ReplaceItems(e.Value);
      });
    }

    /// <summary>
    /// Clears first, then adds the first ItemsToDisplayCount entries. A null list leaves Items
    /// empty, and a shorter list is shown whole.
    /// </summary>
    private void ReplaceItems(IList<TmAlert> items)
    {
      Items.Clear();

      if (items == null)
        return;

      Items.AddRange(items.Take(ItemsToDisplayCount));
    }

    protected override void ReleaseManagedResources()
    {
      UnWire();
      base.ReleaseManagedResources();
    }
  }
}
