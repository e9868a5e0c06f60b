/*
 * Registers the date-with-year indicator as a NonShared MEF part over the shared clock base, with
 * its catalog metadata in the Widget attribute. Unlike the date and time indicators, it does not
 * override TileType, so it keeps what the base class reports.
 */
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = 1018,
        DocumentType = typeof(IIndicatorDateWithYearWidget),
        FactoryName = "Индикатор дата+год",
        GroupId = 10,
        OrderIx = 10,
        Glyph = '\uE108')]
    [Export(typeof(IIndicatorDateWithYearWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorDateWithYearWidgetViewModel : 
        ClockBaseWidgetViewModel, IIndicatorDateWithYearWidget
    {

        /// <summary>
        /// The injected timer service is passed unchanged to the clock base constructor.
        /// </summary>
        [ImportingConstructor]
        public IndicatorDateWithYearWidgetViewModel
        (
            IAppTimers appTimers
        ) : base(appTimers)
        {
            // One column more than the date-only widget (80, ColSpan 2), keeping 40 width per
            // column.
            Width = 120;
            Height = 40;
            ColSpan = 3;
        }

    }

}
