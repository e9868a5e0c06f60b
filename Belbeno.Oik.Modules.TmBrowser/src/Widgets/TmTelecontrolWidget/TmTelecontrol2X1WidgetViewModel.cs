/*
 * Declares the double-width telecontrol widget. It sits in the same group as the single-cell
 * variant but is ordered after it. All behavior comes from the shared base; this class only
 * reports a double tile and sizes itself to 80 by 40.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmTelecontrolWidget
{
    [Widget(FactoryId = FactoryIds.TmTelecontrol2X1Widget, FactoryName = "ТУ 2x1",  DocumentType = typeof(ITmTelecontrol2X1Widget), GroupId = 11, OrderIx = 2)]
    [ViewType(typeof(TmTelecontrol2X1WidgetView))]
    [Export(typeof(ITmTelecontrol2X1Widget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmTelecontrol2X1WidgetViewModel : TmTelecontrolBaseWidgetViewModel, ITmTelecontrol2X1Widget
    {
        public override TileType TileType
        {
            get { return TileType.Double; }
        }

        [ImportingConstructor]
        public TmTelecontrol2X1WidgetViewModel(IInfrastructure infr, IOikDataApi api, ITmTelecontrolService tmTelecontrolService)
            : base(infr, api, tmTelecontrolService)
        {
            Width = 80;
            Height = 40;
            // A column span of 2 matches the doubled width, so the tile takes two grid columns.
            ColSpan = 2;
        }
    }
}
