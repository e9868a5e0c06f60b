/*
 * Registers a four-by-two indicator date tile as a non-shared widget part. It reports
 * TileType.Double while spanning four columns and two rows, and all time updates come from the
 * base class.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.IndicatorDate4X2Widget,
        DocumentType = typeof(IIndicatorDate4X2Widget), 
        FactoryName = "Инд. дата 4x2",
        GroupId = 10,
        OrderIx = 12,
        Glyph = '\uE108')]
    [Export(typeof(IIndicatorDate4X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorDate4X2WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorDate4X2Widget
    {
        public override TileType TileType => TileType.Double;

        [ImportingConstructor]
        public IndicatorDate4X2WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // Four columns by two rows at 40 per cell give 160 by 80; these span values are set
            // independently of TileType.
            Width = 160;
            Height = 80;
            ColSpan = 4;
            RowSpan = 2;
        }
    }
}
