/*
 * Declares the 2x1 indicator date tile at OrderIx 11 in clock group 10. MEF exports it under its
 * interface and creates a new instance for each import, passing IAppTimers to the clock base
 * before the constructor sets the tile's size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Indicator-style date tile, listed after the date-and-time tiles.
    /// </summary>
    [Widget(
        FactoryId = FactoryIds.IndicatorDate2X1Widget,
        DocumentType = typeof(IIndicatorDate2X1Widget), 
        FactoryName = "Инд. дата 2x1",
        GroupId = 10,
        OrderIx = 11,
        Glyph = '\uE108')]
    [Export(typeof(IIndicatorDate2X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorDate2X1WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorDate2X1Widget
    {
        public override TileType TileType => TileType.Double;

        [ImportingConstructor]
        public IndicatorDate2X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // 2 × 40 by 1 × 40, consistent with TileType.Double.
            Width = 80;
            Height = 40;
            // RowSpan is not set, so the tile keeps the default single row that Height 40 assumes.
            ColSpan = 2;
        }
    }
}
