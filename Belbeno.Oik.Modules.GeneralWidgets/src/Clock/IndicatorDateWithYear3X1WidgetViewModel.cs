/*
 * Registers a three-by-one indicator date tile as a non-shared widget part. It inherits TileType
 * and all clock updates from the base class and sets only its size and span.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.IndicatorDateWithYear3X1Widget,
        DocumentType = typeof(IIndicatorDateWithYear3X1Widget), 
        FactoryName = "Инд. дата (+год) 3x1",
        GroupId = 10,
        OrderIx = 13,
        Glyph = '\uE108')]
    [Export(typeof(IIndicatorDateWithYear3X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public sealed class IndicatorDateWithYear3X1WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorDateWithYear3X1Widget
    {
        [ImportingConstructor]
        public IndicatorDateWithYear3X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // Three columns at 40 give a width of 120, and the single row gives a height of 40.
            Width = 120;
            Height = 40;
            ColSpan = 3;
        }
    }
}
