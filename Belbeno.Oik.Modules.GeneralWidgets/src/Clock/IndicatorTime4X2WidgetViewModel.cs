/*
 * Declares the 4x2 indicator time tile at OrderIx 4, after the 2x1 time tile. MEF exports it as
 * its interface with NonShared creation, and the constructor passes IAppTimers to the clock base,
 * then sets a 4 × 2 cell footprint.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Larger digital time tile. It reports Double, though it spans 4 × 2 cells.
    /// </summary>
    [Widget(
        FactoryId = FactoryIds.IndicatorTime4X2Widget,
        DocumentType = typeof(IIndicatorTime4X2Widget), 
        FactoryName = "Инд. время 4x2",
        GroupId = 10,
        OrderIx = 4,
        Glyph = '\uE107')]
    [Export(typeof(IIndicatorTime4X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorTime4X2WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorTime4X2Widget
    {
        /// <summary>
        /// Anything that sizes tiles by TileType alone would place this as 2 × 1. ColSpan and
        /// RowSpan carry the real size.
        /// </summary>
        public override TileType TileType => TileType.Double;

        [ImportingConstructor]
        public IndicatorTime4X2WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // 160 × 80 px = 4 × 40 by 2 × 40.
            Width = 160;
            Height = 80;
            ColSpan = 4;
            RowSpan = 2;
        }
    }
}
