/*
 * Declares the date-only clock widget, exported through MEF as IDateWidget with a new instance for
 * each import. Timing comes from ClockBaseWidgetViewModel.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;

using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = 1002, DocumentType = typeof(IDateWidget),
        FactoryName = "Дата", GroupId = 10, OrderIx=9, Glyph='\xE108')]
    [Export(typeof(IDateWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class DateWidgetViewModel : ClockBaseWidgetViewModel, IDateWidget
    {
        [ImportingConstructor]
        public DateWidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // It spans three columns at 120 wide, but it does not override TileType, so its tile
            // type is whatever the base class gives.
            Width = 120;
            Height = 40;
            ColSpan = 3;
        }
    }
}
