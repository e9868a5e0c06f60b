/*
 * Selects and scrolls to a search match in the side tree by walking a path of model nodes from the
 * top-level item downward. Each ancestor's container is expanded so its children get generated
 * before the next lookup. Clearing the highlight simply sets the tree's selection to null.
 */
using System.Collections.Generic;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Cim.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Documents.CimSideTreeBrowser
{
    /// <summary>
    /// Логика взаимодействия для CimSideTreeBrowserDocumentView.xaml
    /// </summary>
    public partial class CimSideTreeBrowserDocumentView : ICimSideTreeBrowserDocumentView
    {
        public CimSideTreeBrowserDocumentView()
        {
            InitializeComponent();
        }

        public void ShowSearchMatch(List<CimTreeNode> path)
        {
            // Clearing first means a path that cannot be resolved leaves nothing selected, rather
            // than the previous match.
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
            if (path.Count == 0) return null;
            RadTreeViewItem item = TreeView.ItemContainerGenerator.ContainerFromItem(path[0]) as RadTreeViewItem;
            for (int i = 1; i < path.Count; i++)
            {
                if (item == null) return null;
                item.IsExpanded = true;
                // A WPF item container generator creates child containers during layout, and
                // ContainerFromItem returns null for a child whose container does not exist yet;
                // forcing layout right after expanding makes the next lookup find it.
                item.UpdateLayout();
                item = item.ItemContainerGenerator.ContainerFromItem(path[i]) as RadTreeViewItem;
            }
            return item;
        }
    }
}
