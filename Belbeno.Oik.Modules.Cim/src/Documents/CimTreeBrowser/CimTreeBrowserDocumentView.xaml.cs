/*
 * Shows a search match in the main model tree. It expands every container along a node path that
 * starts at a top-level item, then selects the final item and brings it into view. Clearing resets
 * the tree selection to null.
 */
using System.Collections.Generic;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Cim.Interfaces;

namespace Belbeno.Oik.Modules.Cim.Documents.CimTreeBrowser
{
    /// <summary>
    /// Логика взаимодействия для CimTreeBrowserDocumentView.xaml
    /// </summary>
    public partial class CimTreeBrowserDocumentView : ICimTreeBrowserDocumentView
    {
        public CimTreeBrowserDocumentView()
        {
            InitializeComponent();
        }

        public void ShowSearchMatch(List<CimTreeNode> path)
        {
            ClearSearchHighlight();
            RadTreeViewItem item = FindTreeItemAndExpandPath(path);
            if (item != null)
            {
                item.IsSelected = true;
                item.BringIntoView();
            }
        }

        public void ClearSearchHighlight()
        {
            TreeView.SelectedItem = null;
        }

        private RadTreeViewItem FindTreeItemAndExpandPath(List<CimTreeNode> path)
        {
            // An empty path, or any level whose container is not found, yields null, and
            // ShowSearchMatch then leaves the tree with nothing selected.
            if (path.Count == 0) return null;
            RadTreeViewItem item = TreeView.ItemContainerGenerator.ContainerFromItem(path[0]) as RadTreeViewItem;
            for (int i = 1; i < path.Count; i++)
            {
                if (item == null) return null;
                item.IsExpanded = true;
                // Layout is forced so the expanded item generates its child containers before
                // ContainerFromItem is asked for the next path element.
                item.UpdateLayout();
                item = item.ItemContainerGenerator.ContainerFromItem(path[i]) as RadTreeViewItem;
            }
            return item;
        }
    }
}
