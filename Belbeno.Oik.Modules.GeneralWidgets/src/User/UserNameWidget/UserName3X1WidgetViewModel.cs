/*
 * Three-column variant of the user name widget; it keeps the inherited tile type and changes only
 * its size.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.User.UserNameWidget;

[Widget(
    FactoryId = FactoryIds.UserName3X1Widget,
    DocumentType = typeof(IUserName3X1Widget),
    FactoryName = "Польз-ель 3x1",
    GroupId = 16,
    OrderIx = 6,
    Glyph = '\xE801')]
[Export(typeof(IUserName3X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UserName3X1WidgetViewModel : UserNameBaseWidgetViewModel, IUserName3X1Widget
{
	#region Construction

	[ImportingConstructor]
	public UserName3X1WidgetViewModel(IInfrastructure infr, IUserService userService) : base(infr, userService)
	{
		// Three columns at 40 each give width 120, with one 40-unit row.
		Width = 120;
		Height = 40;
		ColSpan = 3;
	}

	#endregion
}
