using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.ContextMenuNs
{
    /// <summary>
    /// What a context menu is collected for: the clicked widget (on a canvas or a bar), its
    /// holder and the bed document under it. Each part adds its items to its own list; the menu
    /// shows the widget's, then the bed's, then the container's items, separated.
    /// </summary>
    public class CollectorContext
    {
        private List<ItemBase> _widgetItems;
        private List<ItemBase> _bedItems;

        public CollectorContext(IWorkspaceHolder workspaceHolder, IWidgetProxy widgetProxy, IWidget widget, object originalSource, Point mousePosition)
        {
            WorkspaceHolder = workspaceHolder;
            WidgetProxy = widgetProxy;
            Widget = widget;
            OriginalSource = originalSource;
            MousePosition = mousePosition;
        }

        public CollectorContext(IGridBar bar, IGridBarItem barItem, IDocumentBase document)
        {
            Bar = bar;
            BarItem = barItem;
            Widget = document as IWidget;
        }

        public IWorkspaceHolder WorkspaceHolder { get; }
        public IGridBar Bar { get; }
        public IGridBarItem BarItem { get; }
        public IWidgetProxy WidgetProxy { get; }
        public IWidget Widget { get; }
        public object OriginalSource { get; }
        public Point MousePosition { get; }

        public bool IsDesignMode => Bar?.IsDesignMode ?? WorkspaceHolder?.Workspace?.IsDesignMode ?? false;

        /// <summary>Items of the holder or bar itself.</summary>
        public List<ItemBase> ContainerItems { get; } = new List<ItemBase>();

        public List<ItemBase> EnsureWidgetItems() => _widgetItems ??= new List<ItemBase>();

        public List<ItemBase> EnsureBedItems() => _bedItems ??= new List<ItemBase>();

        /// <summary>The widget's, the bed's and the container's items, a separator between non-empty lists.</summary>
        public List<ItemBase> GetAllItems()
        {
            var result = new List<ItemBase>();
            foreach (var list in new[] { _widgetItems, _bedItems, ContainerItems })
            {
                if (list == null || list.Count == 0) continue;
                if (result.Count > 0) result.Add(new SeparatorItem());
                result.AddRange(list);
            }
            return result;
        }
    }
}
