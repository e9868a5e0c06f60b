/*
 * A single-cell button tile that asks the infrastructure to log out when it runs. The constructor
 * sets its caption and a 40 by 40 size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Server.LogoutWidget;

/// <summary>
/// Logs out to the login window, as the main menu's "Выход из системы" does.
/// </summary>
[Widget(
	FactoryId = FactoryIds.LogoutWidget,
	DocumentType = typeof(ILogoutWidget),
	FactoryName = "Выход из системы",
	GroupId = 16,
	OrderIx = 15,
	Glyph = '\uE7E8')]
[ViewType(typeof(LogoutWidgetView))]
[Export(typeof(ILogoutWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class LogoutWidgetViewModel : DelegateButton, ILogoutWidget
{
	readonly IInfrastructure _infr;

	[ImportingConstructor]
	public LogoutWidgetViewModel(IInfrastructure infr) : base(null)
	{
		_infr = infr;
		DisplayName = "Выход из системы";
		Width = 40;
		Height = 40;
	}

	/// <summary>
	/// This override is empty, so the base step is not run for this tile.
	/// </summary>
	protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
	{
	}

	public override TileType TileType => TileType.Single;

	protected override void ExecuteCoreMain(object? b)
	{
		// The returned task is not awaited, so ExecuteCoreMain returns before the logout finishes.
		_infr.TryLogoutAsync();
	}
}
