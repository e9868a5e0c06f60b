/*
 * Declares the clock widget that is six grid columns wide and two rows tall. MEF exports it under
 * IIndicatorTimeWithSeconds6X2Widget, and the Widget attribute registers its factory entry. It
 * adds only its size and passes the injected IAppTimers on to ClockBaseWidgetViewModel.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = FactoryIds.IndicatorTimeWithSeconds6X2Widget, DocumentType = typeof(IIndicatorTimeWithSeconds6X2Widget), FactoryName = "Инд. время (+сек) 6x2", GroupId = 10, OrderIx = 6, Glyph = '\xE107')]
    [Export(typeof(IIndicatorTimeWithSeconds6X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorTimeWithSeconds6X2WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorTimeWithSeconds6X2Widget
    {
        [ImportingConstructor]
        public IndicatorTimeWithSeconds6X2WidgetViewModel(IAppTimers appTimers)
            : base(appTimers)
        {
            // This gives 40 units per grid cell: 240 / 6 columns wide and 80 / 2 rows high.
            this.Width = 240;
            this.Height = 80;
            this.ColSpan = 6;
            this.RowSpan = 2;
        }
    }
}
