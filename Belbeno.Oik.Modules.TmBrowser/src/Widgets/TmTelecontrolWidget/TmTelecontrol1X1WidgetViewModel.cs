/*
 * Declares the single-cell telecontrol widget. Its attributes register it under its own factory
 * id, view and exported interface, with a new instance per import. The constructor hands its
 * services to the shared base, which holds all addressing and command logic. Only the single tile
 * type and the 40 by 40 size are set here.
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
    [Widget(FactoryId = FactoryIds.TmTelecontrol1X1Widget, FactoryName = "ТУ 1x1",  DocumentType = typeof(ITmTelecontrol1X1Widget), GroupId = 11, OrderIx = 1)]
    [ViewType(typeof(TmTelecontrol1X1WidgetView))]
    [Export(typeof(ITmTelecontrol1X1Widget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmTelecontrol1X1WidgetViewModel : TmTelecontrolBaseWidgetViewModel, ITmTelecontrol1X1Widget
    {
        public override TileType TileType
        {
            get { return TileType.Single; }
        }

        [ImportingConstructor]
        public TmTelecontrol1X1WidgetViewModel(IInfrastructure infr, IOikDataApi api, ITmTelecontrolService tmTelecontrolService)
            : base(infr, api, tmTelecontrolService)
        {
            Width = 40;
            Height = 40;
        }
    }
}
