/*
 * Serves as the base for tiles listing the most recent unacknowledged events of a live event
 * monitor chosen as the document key. Polling activation resolves the monitor, subscribes to its
 * unacked tail list and loads that list at once. Each change replaces the whole list on the UI
 * thread, cut to the count the subclass gives. Deactivation and release unsubscribe before
 * clearing the key data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Widgets.EventsLatest;

public abstract class EventsLatestBaseWidgetViewModel
    : OpenDocumentButton
{
    private ITmEventMonitor _eventMonitor;
    private string _monitorId;

    protected abstract int EventsToDisplayCount { get; }

    public string MonitorId
    {
        get => _monitorId;
        private set
        {
            if (string.Equals(_monitorId, value, StringComparison.Ordinal))
                return;
            _monitorId = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MonitorId)));
        }
    }

    public BindableCollection<TmEvent> Events { get; } = new();

    /// <summary>The view sends the wheel turns over the tile here.</summary>
    public ICommand MouseWheelCommand { get; } = new Tin.Core.Commands.RelayCommand(p =>
    {
        // The command parameter must be the wheel event arguments; any other value fails the cast.
        var e = (MouseWheelEventArgs)p;
        WidgetsLogicDefaults.ScrollContainer(e.Source as DependencyObject, e, e.Delta);
    });

    public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.SelectableAppDefaultsAvailable;
    public override KeyInputMethod DocIdInputMethod => KeyInputMethod.LiveEventMonitorChoice;
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.ImmediatlyFromOwnerActivation;


    protected EventsLatestBaseWidgetViewModel()
    {
        OverrideCommandTargets(null, null);
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        KeyDataPrepare();
        Wire();
        // A null monitor yields a null list, which ReplaceItems turns into an empty display.
        var list = _eventMonitor?.GetUnackedTmEventTailList();
        ReplaceItems(list);
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        // Order matters: KeyDataClear nulls the monitor, so UnWire after it would skip
        // unsubscribing.
        UnWire();
        KeyDataClear();
    }

    private void KeyDataClear()
    {
        MonitorId = null;
        _eventMonitor = null;
        OverrideCommandTargets(null);
    }

    private void KeyDataPrepare()
    {
        // Clearing first leaves nothing from a previous key when the new one is null or names no
        // monitor of this kind.
        KeyDataClear();

        var docId = DocId;
        if (VarKey.IsNull(docId))
            return;

        MonitorId = docId.AsString();
        _eventMonitor = Infrastructure.TmEventBroker.FindMonitor<ITmEventMonitor>(MonitorId);

        var targetCommandDocId = new VarKey(FactoryIds.BuildDocFactoryIdForEventMonitor(MonitorId));
        OverrideCommandTargets(targetCommandDocId, docId);
    }

    private void Wire()
    {
        if (_eventMonitor is null)
            return;

        _eventMonitor.UnackedTmEventTailListChanged += EventMonitorUnackedTailListChanged;
    }

    private void EventMonitorUnackedTailListChanged(object sender, EventArgs<IList<TmUnionEventProxy>> e)
        => Execute.BeginOnUIThread(() => { ReplaceItems(e.Value); });

    private void UnWire()
    {
        if (_eventMonitor is null)
            return;

        _eventMonitor.UnackedTmEventTailListChanged -= EventMonitorUnackedTailListChanged;
    }

    private void ReplaceItems(IList<TmUnionEventProxy> items)
    {
        // Cleared even for null input, so a lost monitor shows no old events.
        Events.Clear();

        if (items is null)
            return;

        // Keeps the list's own order and its first entries. With eight tail items and a count of
        // 5, the first five are shown.
        var list = items
            .Select(it => it.TmEvent)
            .Take(EventsToDisplayCount)
            .ToList();
        Events.AddRange(list);
    }

    public override void OpenTargetDocument(bool inCurTab, bool isSuppressSingleton)
    {
        if (_eventMonitor is null)
            return;

        Infrastructure.ShowDocumentForLiveEventMonitor(MonitorId, true, null);
    }

    /// <summary>
    /// Offers only monitors of the kind FindMonitor looks up, so the choices match what
    /// KeyDataPrepare resolves.
    /// </summary>
    public override IList<VarKeyPresentation> GetDocIdChoices() => Infrastructure.TmEventBroker.GetMonitorsAsVarKeys<ITmEventMonitor>();

    protected override void ReleaseManagedResources()
    {
        UnWire();
        KeyDataClear();
        base.ReleaseManagedResources();
    }
}
