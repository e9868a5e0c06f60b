/*
 * Registers the two-by-one date-and-time tile as a non-shared widget part whose clock updates come
 * from ClockBaseWidgetViewModel. It overrides only the tile type and its size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.DateAndTime2X1Widget,
        DocumentType = typeof(IDateAndTime2X1Widget), 
        FactoryName = "Дата и время 2x1",
        GroupId = 10,
        OrderIx = 9,
        Glyph = '\uE107')]
    [Export(typeof(IDateAndTime2X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public sealed class DateAndTime2X1WidgetViewModel : ClockBaseWidgetViewModel, IDateAndTime2X1Widget
    {
        public override TileType TileType => TileType.Double;

        [ImportingConstructor]
        public DateAndTime2X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // A width of 80 with ColSpan 2 follows the 40-per-cell rule, and the height stays at
            // one cell of 40.
            Width = 80;
            Height = 40;
            ColSpan = 2;
        }
    }
}
