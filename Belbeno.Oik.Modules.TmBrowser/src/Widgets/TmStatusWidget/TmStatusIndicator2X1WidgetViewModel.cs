/*
 * Declares the 2x1 status indicator tile. It is registered in catalog group 11 right after the 1x1
 * indicator, is paired with TmStatusIndicator2X1WidgetView and is exported through MEF under its
 * interface. It differs from the 1x1 variant only in its tile type, width and column span, and it
 * inherits all behaviour from TmStatusIndicatorBaseWidgetViewModel.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    /// <summary>
    /// FactoryId and OrderIx set this tile's identity and its position within group 11 in the
    /// widget catalog.
    /// </summary>
    [Widget(
        FactoryId = FactoryIds.TmStatusIndicator2X1Widget,
        DocumentType = typeof(ITmStatusIndicator2X1Widget),
        FactoryName = "Индикатор ТС 2x1",
        GroupId = 11,
        OrderIx = 13)]
    [ViewType(typeof(TmStatusIndicator2X1WidgetView))]

    [Export(typeof(ITmStatusIndicator2X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmStatusIndicator2X1WidgetViewModel : TmStatusIndicatorBaseWidgetViewModel, ITmStatusIndicator2X1Widget
    {
        #region Overrides

        /// <summary>
        /// Double has to stay consistent with the width and ColSpan set in the constructor.
        /// </summary>
        public override TileType TileType => TileType.Double;

        #endregion

        #region Размещение и инициализация

        /// <summary>
        /// MEF supplies the three services, and the base receives them unchanged. NonShared gives
        /// every import a separate tile.
        /// </summary>
        [ImportingConstructor]
        public TmStatusIndicator2X1WidgetViewModel(
            IInfrastructure infr,
            IOikDataApi api,
            ITmTelecontrolService tmTelecontrolService)
            : base(infr, api, tmTelecontrolService)
        {
            // Two columns wide: 80 by 40 with ColSpan 2, matching TileType.Double.
            Width = 80;
            Height = 40;
            // Only the column span is widened here, and RowSpan is left as the base sets it.
            ColSpan = 2;
        }

        #endregion
    }
}
