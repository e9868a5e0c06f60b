/*
 * Declares the time-only clock widget, exported through MEF as ITimeWidget with a new instance for
 * each import. Timing comes from ClockBaseWidgetViewModel, and this class sets a double-width
 * tile.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Telerik.Windows.Controls;

using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = 1003, DocumentType = typeof(ITimeWidget),
        FactoryName = "Время", GroupId = 10, OrderIx=5, Glyph='\xE107')]
    [Export(typeof(ITimeWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TimeWidgetViewModel : ClockBaseWidgetViewModel, ITimeWidget
    {
        public override TileType TileType
        {
            get => TileType.Double;
        }
        
        [ImportingConstructor]
        public TimeWidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // The size matches the date-and-time widget: 80 by 40 across 2 columns, which fits the
            // Double tile.
            Width = 80;
            Height = 40;
            ColSpan = 2;
        }
    }
}
