/*
 * Declares the time widget that is two columns wide and one row high. MEF exports it under
 * ITime2X1Widget and passes the injected IAppTimers to ClockBaseWidgetViewModel.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    [Widget(FactoryId = FactoryIds.Time2X1Widget, DocumentType = typeof(ITime2X1Widget), FactoryName = "Время 2x1", GroupId = 10, OrderIx = 7, Glyph = '\xE107')]
    [Export(typeof(ITime2X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class Time2X1WidgetViewModel : ClockBaseWidgetViewModel, ITime2X1Widget
    {
        /// <summary>
        /// Overriding the base tile type with Double matches the two-column span.
        /// </summary>
        public override TileType TileType
        {
            get { return TileType.Double; }
        }

        [ImportingConstructor]
        public Time2X1WidgetViewModel(IAppTimers appTimers)
            : base(appTimers)
        {
            // This keeps the 40-unit cell of the other sizes: 80 / 2 columns wide and 40 high.
            // RowSpan is not set here, so it keeps the value the base gives it.
            this.Width = 80;
            this.Height = 40;
            this.ColSpan = 2;
        }
    }
}
