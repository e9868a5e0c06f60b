/*
 * Declares the large date tile for clock group 10 at OrderIx 16. MEF exports it under its
 * interface with NonShared creation, so each import gets a fresh view model that takes IAppTimers
 * and sets a 5 × 3 cell footprint.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Large date tile; spans 5 columns by 3 rows.
    /// </summary>
    [Widget(
        FactoryId = FactoryIds.Date5X3Widget,
        DocumentType = typeof(IDate5X3Widget), 
        FactoryName = "Дата 5x3",
        GroupId = 10,
        OrderIx = 16,
        Glyph = '\uE108')]
    [Export(typeof(IDate5X3Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public sealed class Date5X3WidgetViewModel : ClockBaseWidgetViewModel, IDate5X3Widget
    {
        /// <summary>
        /// MEF picks this constructor when it builds the part.
        /// </summary>
        [ImportingConstructor]
        public Date5X3WidgetViewModel(IAppTimers appTimers) : base(appTimers)
        {
            // 200 × 120 px = 5 × 40 by 3 × 40 cells.
            Width = 200;
            Height = 120;
            ColSpan = 5;
            RowSpan = 3;
        }
    }
}
