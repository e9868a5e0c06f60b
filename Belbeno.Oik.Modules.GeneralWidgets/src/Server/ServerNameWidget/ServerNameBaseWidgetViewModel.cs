/*
 * Shows the name of the current server and whether it is reachable, for the server-name tiles.
 * While polling is active, it listens to the server service's connection-change event. On each
 * change, and once on activation, it asks the data API for the current server name, and that
 * result drives HostName, IsOffline and the tooltip. Polling starts only while the widget is
 * visible.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.ServerNameWidget;

public class ServerNameBaseWidgetViewModel : LightDocument {
	private readonly IInfrastructure _infr;
	private readonly IOikDataApi _api;

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenWidgetVisible;

	private string _hostName;
	public string HostName
	{
		get => _hostName;
		private set
		{
			if (string.Equals(_hostName, value, StringComparison.Ordinal))
				return;
			_hostName = value;
			OnPropertyChanged(nameof(HostName));
		}
	}

	private bool _isOffline;
	public bool IsOffline
	{
		get => _isOffline;
		private set
		{
			if (_isOffline == value)
				return;
			_isOffline = value;
			OnPropertyChanged(nameof(IsOffline));
		}
	}

	[ImportingConstructor]
	protected ServerNameBaseWidgetViewModel(
		IInfrastructure infr,
		IOikDataApi api
	)
	{
		_infr = infr;
		_api = api;
		HostName = "???";
		IsOffline = true;
		UpdateToolTip();
	}

	protected override void OnPollingActivated(bool isFirst)
	{
		_infr.ServerService.IsConnectedChanged.AddHandler(Update);
		Update(_infr.ServerService.IsConnected);
	}

	protected override void OnPollingDeactivated(bool isLast)
	{
		_infr.ServerService.IsConnectedChanged.RemoveHandler(Update);
	}

	private async void Update(bool isServerOnline)
	{
		// An empty or null host marks the tile offline but keeps the last known name ("???" before
		// any success), and the tooltip then adds an offline line under that name.
		var (host, _) = await _api.GetCurrentServerName();

		if (string.IsNullOrEmpty(host)) {
			IsOffline = true;
		} else {
			HostName = host;
			IsOffline = false;
		}
		UpdateToolTip();
	}

	private void UpdateToolTip()
	{
		ToolTip = $@"Текущий сервер{ Environment.NewLine }{HostName}{ (IsOffline ? $"{ Environment.NewLine }(оффлайн)" : "") }";
	}
}
