/*
 * Registers a three-by-one date tile as a non-shared widget part. It keeps the base class's
 * TileType and time updates and only sets its size and column span.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(
        FactoryId = FactoryIds.Date3X1Widget,
        DocumentType = typeof(IDate3X1Widget), 
        FactoryName = "Дата 3x1",
        GroupId = 10,
        OrderIx = 15,
        Glyph = '\uE108')]
    [Export(typeof(IDate3X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public sealed class Date3X1WidgetViewModel : ClockBaseWidgetViewModel, IDate3X1Widget
    {
        [ImportingConstructor]
        public Date3X1WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // Three columns at 40 each give a width of 120; RowSpan keeps its inherited value.
            Width = 120;
            Height = 40;
            ColSpan = 3;
        }
    }
}
