/*
 * Declares the 1x1 status indicator tile. Its attributes register it in the widget catalog under
 * group 11, pair it with TmStatusIndicator1X1WidgetView and export it through MEF under its
 * interface. The class itself only fixes a single-cell tile type and its size, and all behaviour
 * comes from TmStatusIndicatorBaseWidgetViewModel.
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
        FactoryId = FactoryIds.TmStatusIndicator1X1Widget,
        DocumentType = typeof(ITmStatusIndicator1X1Widget),
        FactoryName = "Индикатор ТС 1x1",
        GroupId = 11,
        OrderIx = 12)]
    [ViewType(typeof(TmStatusIndicator1X1WidgetView))]

    [Export(typeof(ITmStatusIndicator1X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmStatusIndicator1X1WidgetViewModel : TmStatusIndicatorBaseWidgetViewModel, ITmStatusIndicator1X1Widget
    {
        #region Overrides

        /// <summary>
        /// Single agrees with the one-cell footprint, while the 2x1 variants report Double.
        /// </summary>
        public override TileType TileType => TileType.Single;

        #endregion

        #region Размещение и инициализация

        /// <summary>
        /// MEF calls this constructor and supplies the three services, which pass to the base
        /// unchanged. Because of the NonShared policy, each import gets its own instance.
        /// </summary>
        [ImportingConstructor]
        public TmStatusIndicator1X1WidgetViewModel(
            IInfrastructure infr, 
            IOikDataApi api, 
            ITmTelecontrolService tmTelecontrolService)
            : base(infr, api, tmTelecontrolService)
        {
            // A 1x1 tile: 40 by 40, spanning a single grid cell.
            Width = 40;
            Height = 40;
        }

        #endregion
    }
}
