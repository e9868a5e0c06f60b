/*
 * A 40 by 40 single-tile button widget that locks the workstation UI through the infrastructure
 * service when clicked; it holds no state besides that service.
 */
using AppBaseNs.Ui.Widgets;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.LockUiWidget;

[Widget(
    FactoryId = FactoryIds.LockUiWidget,
    DocumentType = typeof(ILockUiWidget),
    FactoryName = "Заблокир. раб. место",
    GroupId = 16,
    OrderIx = 16,
    Glyph = '\xE113')]
[ViewType(typeof(LockUiWidgetView))]
[Export(typeof(ILockUiWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class LockUiWidgetViewModel : DelegateButton, ILockUiWidget
{
	#region Fields

	readonly IInfrastructure _infr;

	#endregion

	#region Construction

	[ImportingConstructor]
	public LockUiWidgetViewModel(IInfrastructure infr) : base(null)
	{
		_infr = infr;
		Width = 40;
		Height = 40;
	}

	#endregion

	#region Theme and sizes

	/// <summary>
	/// Empty override: the widget adds no theme groups to the editor.
	/// </summary>
	protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
	{
	}

	#endregion

	#region Commands implementation

	public override TileType TileType => TileType.Single;

	/// <summary>
	/// Each click calls LockUi directly, with no confirmation and no check whether the UI is
	/// already locked.
	/// </summary>
	protected override void ExecuteCoreMain(object? b)
	{
		_infr.LockUi();
	}

	#endregion
}
