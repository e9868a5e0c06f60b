/*
 * Runs a single-cell tile of four bars, one per event importance, for a live event monitor chosen
 * as the document key. On polling activation the key resolves to the monitor's unacked digest
 * provider. Its DigestChanged updates the bars and tooltip, while the app blink timer pulses the
 * bars that still have unacked events. Deactivation and release undo the subscriptions before
 * dropping the key data, and clicking the tile opens the monitor's live document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Widgets.EventsBars;

[Widget(FactoryId = FactoryIds.EventsBarsWidget,
    DocumentType = typeof (IEventsBarsWidget),
    FactoryName = "4 полоски",
    GroupId = 14,
    OrderIx = 5,
    Glyph = '\uE02B')]
[ViewType(typeof (EventsBarsWidgetView))]
[Export(typeof (IEventsBarsWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class EventsBarsWidgetViewModel
    : OpenDocumentButton
        , IEventsBarsWidget
{
    private readonly IAppTimers _appTimers;
    /// <summary>
    /// Null when no key is set or no monitor matches it; every use checks for that.
    /// </summary>
    private IEventsDigestProvider _digestProvider;
    private string _monitorId;
    /// <summary>
    /// Set by a left press on the tile and consumed by the next left release.
    /// </summary>
    private bool _isPressed;

    public BindableCollection<Bar> Bars { get; }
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

    public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.SelectableAppDefaultsAvailable;
    public override KeyInputMethod DocIdInputMethod => KeyInputMethod.LiveEventMonitorChoice;
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.ImmediatlyFromOwnerActivation;
    public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;

    [ImportingConstructor]
    public EventsBarsWidgetViewModel()
    {
        _appTimers = Infrastructure.AppTimers;
        OverrideCommandTargets(null);
        Width = 40;
        Height = 40;
        // Importance 3 comes first in the collection, down to 0 last.
        Bars = new BindableCollection<Bar>()
        {
            new(3), new(2), new(1), new(0)
        };
    }
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        // Key data must be prepared before Wire so the subscription goes to the new provider. The
        // digest is then read once so the bars show current state before any change event, falling
        // back to the empty digest when no monitor is found.
        KeyDataPrepare();
        Wire();
        var digest = _digestProvider?.GetDigest() ?? EventsDigest.Empty;
        UpdateBars(digest);
        _appTimers.BlinkEvent.AddHandler(OnBlink);
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        // UnWire runs before KeyDataClear, which nulls the provider; in the other order the
        // handler would stay attached to the old provider.
        _appTimers.BlinkEvent.RemoveHandler(OnBlink);
        UnWire();
        KeyDataClear();
    }

    private void KeyDataClear()
    {
        MonitorId = null;
        _digestProvider = null;
        OverrideCommandTargets(null);
    }

    private void KeyDataPrepare()
    {
        // Clearing first means a null key or an unknown monitor leaves no stale id, provider or
        // command target from the previous key.
        KeyDataClear();

        var docId = DocId;
        if (VarKey.IsNull(docId))
            return;

        MonitorId = docId.AsString();
        _digestProvider = Infrastructure.TmEventBroker.FindMonitor(MonitorId)?.UnackedDigestProvider;

        // The command target becomes the monitor's document factory key, with the monitor key
        // passed alongside it.
        var targetCommandDocId = new VarKey(FactoryIds.BuildDocFactoryIdForEventMonitor(MonitorId));
        OverrideCommandTargets(targetCommandDocId, docId);
    }

    private void Wire()
    {
        if (_digestProvider is null)
            return;

        _digestProvider.DigestChanged += DigestProviderDigestChanged;
    }

    private void UnWire()
    {
        if (_digestProvider is null)
            return;

        _digestProvider.DigestChanged -= DigestProviderDigestChanged;
    }

    private void DigestProviderDigestChanged(object sender, EventArgs<EventsDigest> e)
    {
        // Queued onto the UI thread because the bars and tooltip feed the bound view.
        Execute.BeginOnUIThread(() =>
        {
            UpdateBars(e.Value);
        });
    }

    private void UpdateBars(EventsDigest digest)
    {
        Bars.ForEach(b => b.Update(digest));
        // Any importance still unacked gives the second message; only a digest with no unacked
        // importance gives the first.
        ToolTip = digest.Unacked == TmEventImportances.None
            ? "Нет неквитированных событий"
            : "Есть неквитированные события";
    }

    private void OnBlink(bool isPhaseOn)
    {
        Execute.BeginOnUIThread(() =>
        {
            Bars.ForEach(b => b.OnBlink(isPhaseOn));
        });
    }

    public override void OpenTargetDocument(bool inCurTab, bool isSuppressSingleton)
    {
        // Does nothing until a monitor's provider has been resolved.
        if (_digestProvider is null)
            return;

        Infrastructure.ShowDocumentForLiveEventMonitor(MonitorId, true, null);
    }

    /// <summary>
    /// The view sends both the press and the release here: a left press followed by its release on
    /// the tile runs the tile's command, as a button's click would.
    /// </summary>
    public void Click(object source, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left)
            return;
        if (e.ButtonState == MouseButtonState.Pressed)
        {
            _isPressed = true;
            return;
        }
        // A release with no press recorded on this tile is ignored.
        if (!_isPressed)
            return;
        _isPressed = false;
        ICommand command = this;
        if (command.CanExecute(null))
            command.Execute(null);
    }

    public void MouseWheel(object view, MouseWheelEventArgs e, int delta)
        => WidgetsLogicDefaults.ScrollContainer(view as DependencyObject, e, delta);

    public override IList<VarKeyPresentation> GetDocIdChoices()
    {
        return Infrastructure.TmEventBroker.GetMonitorsAsVarKeys();
    }

    protected override void ReleaseManagedResources()
    {
        UnWire();
        KeyDataClear();
        base.ReleaseManagedResources();
    }
}
