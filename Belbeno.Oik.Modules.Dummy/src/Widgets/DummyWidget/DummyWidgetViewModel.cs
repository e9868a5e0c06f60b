/*
 * Each import creates a new instance of this open-document button widget, which the widget
 * attribute keeps out of lists. Its constructor passes VarKeys.Dummy to OverrideCommandTargets and
 * sizes the widget.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.Dummy.Widgets.DummyWidget;


[Widget(
    FactoryId = FactoryIds.DummyWidget,
    DocumentType = typeof(Interfaces.IDummyWidget),
    FactoryName = "Dummy",
    GroupId = 16,
    OrderIx = 10000,
    IsShowInLists = false)]
[ViewType(typeof(DummyWidgetView))]
[Export(typeof(Interfaces.IDummyWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DummyWidgetViewModel : OpenDocumentButton, Interfaces.IDummyWidget,
    IOverlayDocument
{
    private readonly IInfrastructure _infr;


    public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;

    [ImportingConstructor]
    public DummyWidgetViewModel(IInfrastructure infr)
    {
        _infr = infr;
        OverrideCommandTargets(VarKeys.Dummy);
        // A width and height of 40 on a single tile make a small square widget.
        Width = 40;
        Height = 40;
    }
}
