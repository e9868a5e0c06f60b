/*
 * Declares the 2x2 text status widget, registering its factory, view type and MEF export. Its
 * constructor fixes the tile footprint, and all behaviour comes from the text base class.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    [Widget(
        FactoryId = FactoryIds.TmStatusText2X2Widget,
        DocumentType = typeof(ITmStatusText2X2Widget),
        FactoryName = "ТС 2x2",
        GroupId = 11,
        OrderIx = 11)]
    [ViewType(typeof(TmStatusText2X2WidgetView))]

    [Export(typeof(ITmStatusText2X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmStatusText2X2WidgetViewModel : TmStatusTextBaseWidgetViewModel, ITmStatusText2X2Widget
    {
        #region Overrides

        public override TileType TileType => TileType.Quadruple;

        #endregion

        #region Размещение и инициализация

        [ImportingConstructor]
        public TmStatusText2X2WidgetViewModel(
            IInfrastructure infr, 
            IOikDataApi api, 
            ITmTelecontrolService tmTelecontrolService)
            : base(infr, api, tmTelecontrolService)
        {
            // Sets an 80 by 80 size spanning two columns and two rows, which matches the quadruple
            // tile type. The NonShared policy gives each placed widget its own instance, so each
            // keeps a separate signal and refresh loop.
            Width = 80;
            Height = 80;
            ColSpan = 2;
            RowSpan = 2;
        }

        #endregion
    }
}
