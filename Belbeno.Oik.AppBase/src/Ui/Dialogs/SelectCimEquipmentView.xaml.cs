/*
 * Code-behind for a tree view used to pick CIM equipment. Focus goes to the search box on each
 * render. A change of tree selection pushes the first selected equipment node into the view model.
 * ShowSearchMatch receives a path whose first element is a top-level node. It clears the current
 * selection, then queues a walk down that path that expands each level and selects and scrolls to
 * the final item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using Telerik.Windows.Controls;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
  public partial class SelectCimEquipmentView : ISelectCimEquipmentView
  {
    #region Конструктор

    public SelectCimEquipmentView()
    {
      InitializeComponent();
    }

    #endregion

    #region Обработчики событий

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      SearchTextBox?.Focus();
    }

    void OnTreeViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (DataContext is SelectCimEquipmentViewModel vm)
      {
        // An empty AddedItems, or a selected node that is not a CimEquipmentNode, sets
        // SelectedEquipment to null, which makes CanDoOk false.
        vm.SelectedEquipment = e.AddedItems.OfType<CimEquipmentNode>().FirstOrDefault();
      }
    }

    #endregion

    #region ISelectCimEquipmentView members

    public void ShowSearchMatch(List<CimTreeNode> path)
    {
      ClearSearchHighlight();
      // The walk is queued with BeginOnUIThread instead of running now, so selection happens in a
      // later dispatcher pass after the clear.
      Execute.BeginOnUIThread(() => SelectPath(path));
    }

    #endregion

    #region Поиск оборудования в дереве

    void SelectPath(List<CimTreeNode> path)
    {
      RadTreeViewItem item = FindTreeItemAndExpandPath(path);
      if (item != null)
      {
        item.IsSelected = true;
        item.BringIntoView();
      }
    }

    void ClearSearchHighlight()
    {
      TreeView.SelectedItem = null;
    }

    RadTreeViewItem FindTreeItemAndExpandPath(List<CimTreeNode> path)
    {
      if (path.Count == 0)
      {
        return null;
      }
      // Item containers exist only once they are generated. Each level is therefore expanded and
      // UpdateLayout is called before its child container is looked up. A missing container at any
      // level returns null, and SelectPath then does nothing.
      RadTreeViewItem item = TreeView.ItemContainerGenerator.ContainerFromItem(path[0]) as RadTreeViewItem;
      for (int i = 1; i < path.Count; i++)
      {
        if (item == null)
        {
          return null;
        }
        item.IsExpanded = true;
        item.UpdateLayout();
        item = item.ItemContainerGenerator.ContainerFromItem(path[i]) as RadTreeViewItem;
      }
      return item;
    }

    #endregion
  }
}
