/*
 * Declares the 6x2 indicator date-with-year tile, the widest in clock group 10, at OrderIx 14. MEF
 * exports it under its interface and builds a separate instance for every import, handing
 * IAppTimers to the clock base class.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Wide variant of the year-including date; listed at OrderIx 14.
    /// </summary>
    [Widget(
        FactoryId = FactoryIds.IndicatorDateWithYear6X2Widget,
        DocumentType = typeof(IIndicatorDateWithYear6X2Widget), 
        FactoryName = "Инд. дата (+год) 6x2",
        GroupId = 10,
        OrderIx = 14,
        Glyph = '\uE108')]
    [Export(typeof(IIndicatorDateWithYear6X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public sealed class IndicatorDateWithYear6X2WidgetViewModel : ClockBaseWidgetViewModel, IIndicatorDateWithYear6X2Widget
    {
        /// <summary>
        /// MEF resolves IAppTimers and calls this constructor when the part is requested.
        /// </summary>
        [ImportingConstructor]
        public IndicatorDateWithYear6X2WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // 240 × 80 px = 6 × 40 by 2 × 40.
            Width = 240;
            Height = 80;
            ColSpan = 6;
            RowSpan = 2;
        }
    }
}
