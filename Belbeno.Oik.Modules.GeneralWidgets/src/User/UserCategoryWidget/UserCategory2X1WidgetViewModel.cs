/*
 * Two-column variant of the user category widget; all data logic is inherited, and this type only
 * fixes its size and tile type.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserCategoryWidget;

[Widget(
    FactoryId = FactoryIds.UserCategory2X1Widget,
    DocumentType = typeof(IUserCategory2X1Widget),
    FactoryName = "Категория 2x1",
    GroupId = 16,
    OrderIx = 7,
    Glyph = '\xE801')]
[Export(typeof(IUserCategory2X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UserCategory2X1WidgetViewModel : UserCategoryBaseWidgetViewModel
{
	public override TileType TileType => TileType.Double;

	#region Construction

	[ImportingConstructor]
	public UserCategory2X1WidgetViewModel(IInfrastructure infr, IUserService userService) : base(infr, userService)
	{
		// Width follows the column span at 40 per column: 2 columns give 80, with one 40-unit row.
		Width = 80;
		Height = 40;
		ColSpan = 2;
	}

	#endregion
}
