/*
 * Two-column variant of the user name widget, adding only its size and a double tile type to the
 * inherited logic.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserNameWidget;

[Widget(
    FactoryId = FactoryIds.UserName2X1Widget,
    DocumentType = typeof(IUserName2X1Widget),
    FactoryName = "Польз-ель 2x1",
    GroupId = 16,
    OrderIx = 5,
    Glyph = '\xE801')]
[Export(typeof(IUserName2X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UserName2X1WidgetViewModel : UserNameBaseWidgetViewModel, IUserName2X1Widget
{
	public override TileType TileType => TileType.Double;

	#region Construction

	[ImportingConstructor]
	public UserName2X1WidgetViewModel(IInfrastructure infr, IUserService userService) : base(infr, userService)
	{
		// Two columns at 40 each give width 80 and one 40-unit row.
		Width = 80;
		Height = 40;
		ColSpan = 2;
	}

	#endregion
}
