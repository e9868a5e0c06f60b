/*
 * Defines the single-cell analog clock tile as a widget part that the container creates fresh for
 * each request. All time keeping comes from ClockBaseWidgetViewModel; this class only fixes the
 * tile type and the size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.AnalogClock1X1Widget,
        DocumentType = typeof(IAnalogClock1X1Widget), 
        FactoryName = "Циферблат 1x1",
        GroupId = 10,
        OrderIx = 1,
        Glyph = '\uE107')]
    [Export(typeof(IAnalogClock1X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AnalogClock1X1WidgetViewModel : ClockBaseWidgetViewModel, IAnalogClock1X1Widget
    {
        public override TileType TileType => TileType.Single;

        [ImportingConstructor]
        public AnalogClock1X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // One cell at 40 units gives 40 by 40, the same per-cell size the sibling clock tiles
            // use.
            Width = 40;
            Height = 40;
        }
    }
}
