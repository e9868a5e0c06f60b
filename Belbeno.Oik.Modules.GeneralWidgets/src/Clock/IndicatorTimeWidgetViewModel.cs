/*
 * Defines the time indicator widget as a NonShared MEF part over the shared clock base. The
 * attribute registers it in group 10, and the constructor hands the timer service to the base. It
 * sets a two-column 80×40 size that matches its Double tile type.
 */
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Shares glyph and group 10 with the seconds variant but differs by FactoryId (1017 vs 1016)
    /// and OrderIx (3 vs 4).
    /// </summary>
    [Widget(FactoryId = 1017,
        DocumentType = typeof(IIndicatorTimeWidget),
        FactoryName = "Индикатор время",
        GroupId = 10,
        OrderIx = 3,
        Glyph = '\uE107')]
    [Export(typeof(IIndicatorTimeWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorTimeWidgetViewModel : 
        ClockBaseWidgetViewModel, IIndicatorTimeWidget
    {
        /// <summary>
        /// Overrides the base tile type so the tile matches the two-column span.
        /// </summary>
        public override Telerik.Windows.Controls.TileType TileType
        { get { return Telerik.Windows.Controls.TileType.Double; } }

        /// <summary>
        /// MEF injects IAppTimers here, which the clock base receives.
        /// </summary>
        [ImportingConstructor]
        public IndicatorTimeWidgetViewModel
        (
            IAppTimers appTimers
        ) : base(appTimers)
        {
            // Two columns at 40 each give this width.
            Width = 80;
            Height = 40;
            ColSpan = 2;
        }

    }

}
