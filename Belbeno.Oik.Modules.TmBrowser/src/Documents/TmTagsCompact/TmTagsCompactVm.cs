/*
 * Hosts a TmTagsScreen as a left-side split document and shows it through TmTagsCompactView
 * instead of the default view. The screen is created in the constructor, but it is initialized
 * only on the first polling activation. Polling uses the ConnectionChanged start approach.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagsCompact;

[SplitDocument(FactoryIds.TmTagsCompactSplit, typeof(ITmTagsCompact), FactoryName = "База данных телеметрии", IconKey = "|TabTmTree",
  Side = Sides.Left, BandWidth = 400)]
[Export(typeof(ITmTagsCompact))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmTagsCompactVm : Document, ITmTagsCompact
  {
  public override PollingStartApproach PollingStartApproach => PollingStartApproach.ConnectionChanged;
  public TmTagsScreen TmTagsScreen { get; }

  [ImportingConstructor]
  public TmTagsCompactVm()
    {
    DisplayName = "База телеметрии";
    TmTagsScreen = new TmTagsScreen();
    }

  protected override void OnBaseCreated()
    {
    base.OnBaseCreated();
    OverrideViewType(typeof(TmTagsCompactView));
    }

  protected override void OnPollingActivated(bool isFirst)
    {
    // Later activations skip Initialize, so the screen keeps its state across deactivation and
    // reactivation.
    if (isFirst) TmTagsScreen.Initialize();
    }
  }
