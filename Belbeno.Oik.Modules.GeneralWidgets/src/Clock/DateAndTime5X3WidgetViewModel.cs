/*
 * Registers the five-by-three date-and-time tile as a non-shared widget part. The base class
 * supplies the time, tooltip and configuration handling, and TileType is not overridden here.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.DateAndTime5X3Widget,
        DocumentType = typeof(IDateAndTime5X3Widget), 
        FactoryName = "Дата и время 5x3",
        GroupId = 10,
        OrderIx = 10,
        Glyph = '\uE107')]
    [Export(typeof(IDateAndTime5X3Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public sealed class DateAndTime5X3WidgetViewModel : ClockBaseWidgetViewModel, IDateAndTime5X3Widget
    {
        [ImportingConstructor]
        public DateAndTime5X3WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // Five columns by three rows at 40 per cell give 200 by 120.
            Width = 200;
            Height = 120;
            ColSpan = 5;
            RowSpan = 3;
        }
    }
}
