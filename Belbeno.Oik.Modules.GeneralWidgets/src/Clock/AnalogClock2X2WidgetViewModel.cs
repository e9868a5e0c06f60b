/*
 * Registers the two-by-two analog clock tile as a non-shared widget part. Clock behaviour comes
 * from ClockBaseWidgetViewModel, and this class only sets its tile type, size and grid span.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.AnalogClock2X2Widget,
        DocumentType = typeof(IAnalogClock2X2Widget), 
        FactoryName = "Циферблат 2x2",
        GroupId = 10,
        OrderIx = 2,
        Glyph = '\uE107')]
    [Export(typeof(IAnalogClock2X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AnalogClock2X2WidgetViewModel : ClockBaseWidgetViewModel, IAnalogClock2X2Widget
    {
        public override TileType TileType => TileType.Quadruple;

        [ImportingConstructor]
        public AnalogClock2X2WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // Two columns and two rows at 40 per cell give 80 by 80, which matches the ColSpan and
            // RowSpan set below.
            Width = 80;
            Height = 80;
            ColSpan = 2;
            RowSpan = 2;
        }
    }
}
