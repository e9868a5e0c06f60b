/*
 * WPF style selector for menu items. It picks one of five settable styles by the item's ItemType.
 * It returns null for items that are not ItemBase and for item types it does not list.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.UiBlocks.ContextMenuNs;

namespace AppBaseNs.UiBlocks.Shell
{
    public class MenuItemStyleSelector : StyleSelector
    {
        public Style  SeparatorStyle { get; set; }
        public Style GroupStyle { get; set; }
        public Style  CommandStyle { get; set; }
        public Style ScreenStyle { get; set; }
        public Style  CheckableStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ItemBase itemBase)
            {
                switch (itemBase.ItemType)
                {
                    case ItemType.Separator:
                        return SeparatorStyle;

                    case ItemType.Group:
                        return GroupStyle;

                    case ItemType.Command:
                        return CommandStyle;

                    case ItemType.Screen:
                        return ScreenStyle;
                    case ItemType.Checkable:
                        return CheckableStyle;

                    // A style property left unset also yields null for its item type.
                    default:
                        return null;
                }
            }
            return null;
        }
    }
}
