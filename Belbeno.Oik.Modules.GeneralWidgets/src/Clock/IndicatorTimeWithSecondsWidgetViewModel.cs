/*
 * Registers the time-with-seconds indicator as a NonShared MEF part over the shared clock base.
 * Like the date-with-year widget, it keeps the base TileType and takes three columns.
 */
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// OrderIx 4 places it directly after the plain time indicator, whose order is 3.
    /// </summary>
    [Widget(FactoryId = 1016,
        DocumentType = typeof(IIndicatorTimeWithSecondsWidget),
        FactoryName = "Индикатор время+сек",
        GroupId = 10,
        OrderIx = 4,
        Glyph = '\uE107')]
    [Export(typeof(IIndicatorTimeWithSecondsWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorTimeWithSecondsWidgetViewModel : 
        ClockBaseWidgetViewModel, IIndicatorTimeWithSecondsWidget
    {

        /// <summary>
        /// The timer service passes unchanged to the base class.
        /// </summary>
        [ImportingConstructor]
        public IndicatorTimeWithSecondsWidgetViewModel
        (
            IAppTimers appTimers
        ) : base(appTimers)
        {
            // Three columns at 40 each, one wider than the plain time indicator.
            Width = 120;
            Height = 40;
            ColSpan = 3;
        }

    }

}
