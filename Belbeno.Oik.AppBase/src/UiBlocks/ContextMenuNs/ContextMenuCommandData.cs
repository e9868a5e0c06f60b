/*
 * Kinds of context menu item, design mode types, and one integer item id.
 */
namespace AppBaseNs.UiBlocks.ContextMenuNs
{
	public enum ItemType
	{
		Unknown,
		Separator,
		Group,
		Command,
		Screen,
		Checkable
	}

	public enum DesignModeType
	{
		None,
		WorkspaceWidgets,
		Bar,
		DocumentWidgets
	}

	public static class ItemIds
	{
		public const int Id1 = 1;
	}
}
