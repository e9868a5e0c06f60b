/*
 * Picks the row template for the bookmark list: separators get SeparatorTemplate, other bookmarks
 * RegularTemplate, and any non-Bookmark item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.BookmarkList;

public class BookmarkTemplateSelector : DataTemplateSelector
{
	public DataTemplate? SeparatorTemplate { get; set; }
	public DataTemplate? RegularTemplate { get; set; }

	public override DataTemplate SelectTemplate(object bookmark, DependencyObject container)
	{
		if (bookmark is Bookmark bm)
		{
			if (!bm.IsSeparator)
				return RegularTemplate;
			return SeparatorTemplate;
		}

		return base.SelectTemplate(bookmark, container);
	}
}
