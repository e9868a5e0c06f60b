/*
 * Shows the server link as the tile's caption. At construction the caption is offline. While the
 * tile is visible, the widget handles the server's connection event and rewrites the caption on
 * each change. Once hidden, it unsubscribes, and the caption keeps its last text.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ConnectivityWidget;

/// <summary>
/// The link to the TM server as text, refreshed on every connection change while visible.
/// </summary>
[Widget(
	FactoryId = FactoryIds.ConnectivityWidget,
	DocumentType = typeof(IConnectivityWidget),
	FactoryName = "Связь с сервером",
	GroupId = 16,
	OrderIx = 13,
	Glyph = '\uE839'
)]
[ViewType(typeof(ConnectivityWidgetView))]
[Export(typeof(IConnectivityWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ConnectivityWidgetViewModel : LightDocument, IConnectivityWidget {
	private readonly IInfrastructure _infr;

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenWidgetVisible;

	public override TileType TileType => TileType.Double;

	[ImportingConstructor]
	public ConnectivityWidgetViewModel(IInfrastructure infr)
	{
		_infr = infr;
		Width = 80;
		Height = 40;
		ColSpan = 2;
		// The caption starts as offline until polling reads the real state.
		Update(false);
	}

	protected override void OnPollingActivated(bool isFirst)
	{
		_infr.ServerService.IsConnectedChanged.AddHandler(Update);
		// The current state is read at once instead of waiting for the next change event.
		Update(_infr.ServerService.IsConnected);
	}

	protected override void OnPollingDeactivated(bool isLast)
	{
		// This pairs with the AddHandler call. Without it, the widget would stay subscribed after
		// being hidden.
		_infr.ServerService.IsConnectedChanged.RemoveHandler(Update);
	}

	private void Update(bool isServerOnline)
	{
		DisplayName = isServerOnline ? "Сервер онлайн" : "Сервер оффлайн";
	}
}
