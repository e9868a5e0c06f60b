/*
 * Three-column variant of the user category widget; only its size differs from the inherited
 * behaviour.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserCategoryWidget;

[Widget(
    FactoryId = FactoryIds.UserCategory3X1Widget,
    DocumentType = typeof(IUserCategory3X1Widget),
    FactoryName = "Категория 3x1",
    GroupId = 16,
    OrderIx = 8,
    Glyph = '\xE801')]
[Export(typeof(IUserCategory3X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UserCategory3X1WidgetViewModel : UserCategoryBaseWidgetViewModel, IUserCategory3X1Widget
{
	public override TileType TileType => TileType.Double;

	#region Construction

	[ImportingConstructor]
	public UserCategory3X1WidgetViewModel(IInfrastructure infr, IUserService userService) : base(infr, userService)
	{
		// Width follows the column span at 40 per column: 3 × 40 = 120, with the height of one
		// 40-unit row.
		Width = 120;
		Height = 40;
		ColSpan = 3;
	}
	#endregion
}
