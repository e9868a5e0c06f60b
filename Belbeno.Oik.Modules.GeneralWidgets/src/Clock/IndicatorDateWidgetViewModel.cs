/*
 * Defines the date indicator widget as a MEF part built on the shared clock base class. The Widget
 * attribute carries its catalog metadata. The constructor passes the injected timer service to the
 * base and fixes an 80×40 size spanning two columns. NonShared creation gives every import its own
 * instance.
 */
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = 1019,
        DocumentType = typeof(IIndicatorDateWidget),
        FactoryName = "Индикатор дата",
        GroupId = 10,
        OrderIx = 9,
        Glyph = '\uE108')]
    [Export(typeof(IIndicatorDateWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class IndicatorDateWidgetViewModel : 
        ClockBaseWidgetViewModel, IIndicatorDateWidget
    {
        /// <summary>
        /// Returns Telerik's Double tile type in place of the base class value.
        /// </summary>
        public override Telerik.Windows.Controls.TileType TileType
        { get { return Telerik.Windows.Controls.TileType.Double; } }

        /// <summary>
        /// MEF calls this constructor and supplies IAppTimers, which goes straight to the clock
        /// base.
        /// </summary>
        [ImportingConstructor]
        public IndicatorDateWidgetViewModel
        (
            IAppTimers appTimers
        ) : base(appTimers)
        {
            // 80 wide over ColSpan 2 gives 40 per column, the same ratio as the three-column
            // variants at 120.
            Width = 80;
            Height = 40;
            ColSpan = 2;
        }

    }

}
