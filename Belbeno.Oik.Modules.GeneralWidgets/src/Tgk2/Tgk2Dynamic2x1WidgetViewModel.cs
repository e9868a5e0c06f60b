/*
 * Two-column tile showing whether the server connection is up. While polling is active (only when
 * visible), it mirrors IServerService.IsConnected through the IsConnectedChanged event and syncs
 * once on activation. The IsServerOnline setter then refreshes the alert flag and the tooltip.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Tgk2;

[Widget(
	FactoryId = FactoryIds.Tgk2Dynamic2X1Widget,
	DocumentType = typeof(ITgk2Dynamic2X1Widget),
	FactoryName = "ТГК2 2x1",
	OrderIx = 17,
	GroupId = 16
)]
[Export(typeof(ITgk2Dynamic2X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
// ReSharper disable once InconsistentNaming
public sealed class Tgk2Dynamic2X1WidgetViewModel : LightDocument, ITgk2Dynamic2X1Widget {
	private readonly IServerService _serverService;
	
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenWidgetVisible;
    public override TileType TileType => TileType.Double;

	private bool _isServerOnline;
	public bool IsServerOnline
	{
		get => _isServerOnline;
		set
		{
			if (_isServerOnline == value)
				return;
			_isServerOnline = value;
			OnPropertyChanged(nameof(IsIconAlert));
			OnIsServerOnlineChanged();
			OnPropertyChanged(nameof(IsServerOnline));
		}
	}

	/// <summary>
	/// Inverse of IsServerOnline; its change notification is raised from that setter rather than
	/// here.
	/// </summary>
	public bool IsIconAlert => !IsServerOnline;

	[ImportingConstructor]
	public Tgk2Dynamic2X1WidgetViewModel(
		IServerService serverService)
	{
		_serverService = serverService;
		
		Width = 80;
		Height = 40;
		ColSpan = 2;
		RowSpan = 1;

		// The field already defaults to false, so this setter call returns early and
		// OnIsServerOnlineChanged does not run. That is why the tooltip is set explicitly to the
		// unknown-state text.
		IsServerOnline = false;
		ToolTip = "Состояние сервера неизвестно";
	}

	protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
	{
	}

	protected override void OnPollingActivated(bool isFirst)
	{
		_serverService.IsConnectedChanged.AddHandler(Update);
		Update(_serverService.IsConnected);
	}

	/// <summary>
	/// Removes the handler added in OnPollingActivated; while deactivated, IsServerOnline is not
	/// updated and keeps its last value.
	/// </summary>
	protected override void OnPollingDeactivated(bool isLast)
	{
		_serverService.IsConnectedChanged.RemoveHandler(Update);
	}

	private void Update(bool isServerOnline)
	{
		IsServerOnline = isServerOnline;
	}

	public void OnIsServerOnlineChanged()
	{
		ToolTip = IsServerOnline ? "Сервер онлайн" : "Сервер оффлайн";
	}
}
