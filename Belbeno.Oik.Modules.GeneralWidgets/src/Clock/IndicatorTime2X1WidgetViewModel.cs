/*
 * Declares the 2x1 indicator time tile at OrderIx 3 in clock group 10. Each MEF import yields a
 * fresh NonShared view model whose constructor forwards IAppTimers to the clock base and fixes a
 * two-cell footprint.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Digital time tile, listed directly after the two dials.
    /// </summary>
    [Widget(
        FactoryId = FactoryIds.IndicatorTime2X1Widget,
        DocumentType = typeof(IIndicatorTime2X1Widget), 
        FactoryName = "Инд. время 2x1",
        GroupId = 10,
        OrderIx = 3,
        Glyph = '\uE107')]
    [Export(typeof(IIndicatorTime2X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorTime2X1WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorTime2X1Widget
    {
        public override TileType TileType => TileType.Double;

        [ImportingConstructor]
        public IndicatorTime2X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // 2 × 40 by one row, matching Double.
            Width = 80;
            Height = 40;
            // RowSpan keeps its default single row, which is what Height 40 assumes.
            ColSpan = 2;
        }
    }
}
