/*
 * Declares the 5x3 time widget, a view model exported for composition with a new instance per
 * import, which passes the timer service to its base class and sizes itself to five columns by
 * three rows.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// OrderIx 8 sorts it after the 2x1 time widget, which has 7 in the same group 10.
    /// </summary>
    [Widget(FactoryId = FactoryIds.Time5X3Widget, DocumentType = typeof(ITime5X3Widget), FactoryName = "Время 5x3", GroupId = 10, OrderIx = 8, Glyph = '\xE107')]
    [Export(typeof(ITime5X3Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class Time5X3WidgetViewModel : ClockBaseWidgetViewModel, ITime5X3Widget
    {
        [ImportingConstructor]
        public Time5X3WidgetViewModel(IAppTimers appTimers)
            : base(appTimers)
        {
            // 5 × 40 = 200 wide and 3 × 40 = 120 high; keep pixel size and spans in step when
            // resizing.
            this.Width = 200;
            this.Height = 120;
            this.ColSpan = 5;
            this.RowSpan = 3;
        }
    }
}
