/*
 * Declares the date-and-time clock widget and exports it through MEF as IDateAndTimeWidget, with a
 * new instance for each import. Its clock behaviour comes from ClockBaseWidgetViewModel, which
 * receives the app timers. This class sets only the tile type and size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Telerik.Windows.Controls;

using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = 1001, DocumentType = typeof(IDateAndTimeWidget),
        FactoryName = "Дата и время", GroupId = 10, OrderIx = 6, Glyph='\xE107')]
    [Export(typeof(IDateAndTimeWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class DateAndTimeWidgetViewModel : ClockBaseWidgetViewModel, IDateAndTimeWidget
    {
        public override TileType TileType
        {
            get => TileType.Double;
        }

        [ImportingConstructor]
        public DateAndTimeWidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // At 80 by 40 and spanning 2 columns, it is twice as wide as the 40 by 40 single-tile
            // CIM widget, which matches the Double tile type.
            Width = 80;
            Height = 40;
            ColSpan = 2;
        }
    }
}
