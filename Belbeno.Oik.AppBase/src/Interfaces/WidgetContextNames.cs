/*
 * Constant context names for widgets placed as a menu item or a menu button.
 */
namespace AppBaseNs.Interfaces
{
    public static class WidgetContextNames
    {
        public const string MenuItem = "menuitem";

        public const string MenuButton = "menubutton";
    }
}
