/*
 * Chooses a container style from the menu item's ItemType, picking one of four settable styles; an
 * unset style property also yields null.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.UiBlocks.ContextMenuNs;

namespace AppBaseNs.ShellServices;

public class MenuItemStyleSelectorOld : StyleSelector
{
	public System.Windows.Style? SeparatorStyle { set; get; }
	public System.Windows.Style? CheckableStyle { set; get; }
	public System.Windows.Style? CommandStyle { set; get; }
	public System.Windows.Style? GroupStyle { set; get; }

	public override System.Windows.Style? SelectStyle(object item, DependencyObject container)
	{
		var mi = item as ItemBase;
		// Items that are not ItemBase get no style, so the container falls back to its default
		// styling.
		if (mi is null)
			return null;

		switch (mi.ItemType)
		{
			case ItemType.Command: return CommandStyle;
			case ItemType.Group: return GroupStyle;
			case ItemType.Separator: return SeparatorStyle;
			case ItemType.Checkable: return CheckableStyle;
			// Any ItemType value outside these four cases also gets no style.
			default: return null;
		}
	}
}
