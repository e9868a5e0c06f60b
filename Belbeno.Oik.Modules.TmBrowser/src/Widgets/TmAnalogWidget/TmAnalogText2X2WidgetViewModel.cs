/*
 * Registers a 2x2-tile analog text widget with the widget catalogue and MEF composition. It takes
 * all data and configuration handling from the text base class and only fixes its tile type and
 * size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

/// <summary>
/// With the NonShared policy each placed widget gets its own view model instance, so settings never
/// leak between widgets.
/// </summary>
[Widget(
    FactoryId = FactoryIds.TmAnalogText2X2Widget,
    DocumentType = typeof(ITmAnalogText2X2Widget),
    FactoryName = "ТИ 2x2",
    GroupId = 11,
    OrderIx = 31)]
[ViewType(typeof(TmAnalogText2X2WidgetView))]
[Export(typeof(ITmAnalogText2X2Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmAnalogText2X2WidgetViewModel : TmAnalogTextBaseWidgetViewModel, ITmAnalogText2X2Widget
{
    /// <summary>
    /// Quadruple matches the two-column by two-row span set in the constructor.
    /// </summary>
    public override TileType TileType => TileType.Quadruple;

    [ImportingConstructor]
    public TmAnalogText2X2WidgetViewModel(IOikDataApi api) : base(api)
    {
        Width = 80;
        Height = 80;
        ColSpan = 2;
        RowSpan = 2;
    }
}
