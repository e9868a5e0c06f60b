/*
 * Declares the three-column server-name tile. It is registered as a widget factory and exported
 * through MEF as a new instance per import, and host lookup and tooltip come from the shared base
 * view model.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ServerNameWidget;

[Widget(
	FactoryId = FactoryIds.ServerName3X1Widget, 
	DocumentType = typeof(IServerName3X1Widget),
	FactoryName = "Сервер 3x1",
	GroupId = 16, 
	OrderIx = 12,
	Glyph = '\uE690'
)]
[Export(typeof(IServerName3X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
// ReSharper disable once InconsistentNaming
public sealed class ServerName3X1WidgetViewModel : ServerNameBaseWidgetViewModel, IServerName3X1Widget {
	[ImportingConstructor]
	public ServerName3X1WidgetViewModel(
		IInfrastructure infr, 
		IOikDataApi api
	) : base(infr, api) {
		// Three columns wide; there is no TileType override here, so the inherited value applies.
		Width = 120;
		Height = 40;
		ColSpan = 3;
	}
}
