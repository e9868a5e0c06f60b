/*
 * A 40x40 single-tile widget whose four bars follow the alerts digest and blink while any bar
 * reports something actual. While polling is active it listens to the digest provider and the
 * application blink timer. Each digest change is moved to the UI thread, passed to every bar, and
 * used to set the tooltip from the unacknowledged count. Deactivating polling and disposal
 * unsubscribe again.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Utils;
using Caliburn.Micro;
using Telerik.Windows.Controls;
using AppBaseNs.TmServices;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsBars
{
  [Widget(FactoryId = 340u, DocumentType = typeof(IAlertsBarsWidget), FactoryName = "4 полоски", GroupId = 13u,
    OrderIx = 9, Glyph = '\uE02B')]
  [ViewType(typeof(AlertsBarsView))]
  [Export(typeof(IAlertsBarsWidget))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class AlertsBarsVm : OpenDocumentButton, IAlertsBarsWidget
  {
    private readonly IAppTimers _appTimers;

    public BindableCollection<Bar> Bars { get; }

    private readonly IEventsDigestProvider _digestProvider;

    private bool _hasActual;

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.NotBeginDetermined;
    public override TileType TileType => TileType.Single;

    [ImportingConstructor]
    public AlertsBarsVm() : base()
    {
      _appTimers = Infrastructure.AppTimers;
      OverrideCommandTargets(VarKeys.Alerts);

      Width = 40;
      Height = 40;

      BindableCollection<Bar> bars = new BindableCollection<Bar>();
      bars.Add(new Bar(3));
      bars.Add(new Bar(2));
      bars.Add(new Bar(1));
      bars.Add(new Bar(0));
      Bars = bars;

      _digestProvider = Infrastructure.TmEventBroker.AlertsDigestProvider;
    }

    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }

    protected override void OnPollingActivated(bool isFirst)
    {
      Wire();

      // Refreshes at once rather than waiting for the next change; with no provider, the empty
      // digest is shown.
      EventsDigest digest = _digestProvider?.GetDigest() ?? EventsDigest.Empty;
      UpdateBars(digest);

      _appTimers.BlinkEvent.AddHandler(OnBlink);
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
      _appTimers.BlinkEvent.RemoveHandler(OnBlink);

      UnWire();
    }

    private void Wire()
    {
      if (_digestProvider == null)
        return;

      _digestProvider.DigestChanged += DigestProviderDigestChanged;
    }

    private void UnWire()
    {
      if (_digestProvider == null)
        return;

      _digestProvider.DigestChanged -= DigestProviderDigestChanged;
    }

    private void DigestProviderDigestChanged(object sender, EventArgs<EventsDigest> e)
    {
      Execute.BeginOnUIThread(() =>
      {
        UpdateBars(e.Value);
      });
    }

    private void UpdateBars(EventsDigest digest)
    {
      bool hasActual = false;
      foreach (Bar bar in Bars)
      {
        bar.Update(digest);

        if (!hasActual && bar.HasActual)
          hasActual = true;
      }

      // OnBlink stops forwarding phases once _hasActual is false, so glow is reset on every bar
      // here, at the moment the last actual state disappears.
      if (!hasActual && _hasActual)
      {
        Bars.ForEach(b => b.IsGlow = false);
      }

      _hasActual = hasActual;

      ToolTip = digest.Unacked != 0 ? "Есть неквитированные тревоги" : "Нет неквитированных тревог";
    }

    /// <summary>
    /// Called by the blink timer. Ignored unless some bar had actual state at the last update, and
    /// marshalled to the UI thread like digest updates.
    /// </summary>
    private void OnBlink(bool isPhaseOn)
    {
      if (!_hasActual)
        return;

      Execute.BeginOnUIThread(() =>
      {
        Bars.ForEach(b => b.OnBlink(isPhaseOn));
      });
    }

    protected override void ReleaseManagedResources()
    {
      // Unsubscribes here too, in case the widget is released while polling is still active.
      UnWire();

      base.ReleaseManagedResources();
    }
  }
}
