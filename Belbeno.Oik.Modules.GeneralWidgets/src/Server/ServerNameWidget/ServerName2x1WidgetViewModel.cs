/*
 * Declares the two-column server-name tile. It is registered as a widget factory and exported
 * through MEF as a new instance per import, while host lookup, offline state and tooltip all come
 * from the shared base view model.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ServerNameWidget;

[Widget(
	FactoryId = FactoryIds.ServerName2X1Widget,
	DocumentType = typeof(IServerName2X1Widget),
	FactoryName = "Сервер 2x1",
	GroupId = 16,
	OrderIx = 11,
	Glyph = '\uE690'
)]
[Export(typeof(IServerName2X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
// ReSharper disable once InconsistentNaming
public sealed class ServerName2X1WidgetViewModel : ServerNameBaseWidgetViewModel, IServerName2X1Widget {
	/// <summary>
	/// Double tile type, in line with the two-column span set in the constructor.
	/// </summary>
	public override TileType TileType => TileType.Double;

	[ImportingConstructor]
	public ServerName2X1WidgetViewModel(
		IInfrastructure infr,
		IOikDataApi api
	) : base(infr, api) {
		Width = 80;
		Height = 40;
		ColSpan = 2;
	}
}
