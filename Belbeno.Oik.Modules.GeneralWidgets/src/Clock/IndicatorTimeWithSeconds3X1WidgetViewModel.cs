/*
 * Registers a three-by-one indicator time tile as a non-shared widget part, ordered fifth within
 * group 10. Its clock state and tooltip come from ClockBaseWidgetViewModel.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.IndicatorTimeWithSeconds3X1Widget,
        DocumentType = typeof(IIndicatorTimeWithSeconds3X1Widget), 
        FactoryName = "Инд. время (+сек) 3x1",
        GroupId = 10,
        OrderIx = 5,
        Glyph = '\uE107')]
    [Export(typeof(IIndicatorTimeWithSeconds3X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorTimeWithSeconds3X1WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorTimeWithSeconds3X1Widget
    {
        [ImportingConstructor]
        public IndicatorTimeWithSeconds3X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // 120 by 40 matches ColSpan 3 with the inherited single row, at 40 units per cell.
            Width = 120;
            Height = 40;
            ColSpan = 3;
        }
    }
}
