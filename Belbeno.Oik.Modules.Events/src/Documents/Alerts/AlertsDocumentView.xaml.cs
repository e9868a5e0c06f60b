/*
 * Code-behind for an alerts grid: it gives its model the grid's current alerts, scrolling to one
 * alert, and the grid itself through the view interface. It also fills column filter value lists
 * and tracks whether a cell context menu is open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AppBaseNs.TmServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.Alerts
{
    public partial class AlertsDocumentView : IAlertsDocumentView
    {
        #region ctors

        public AlertsDocumentView ()
        {
            InitializeComponent ();
        }

        #endregion

        #region meths

        private void GridViewElement_OnDistinctValuesLoading (object sender, Telerik.Windows.Controls.GridView.GridViewDistinctValuesLoadingEventArgs e)
        {
            // Builds the filter's value list from the grid's own data, capped at 200 entries.
            e.ItemsSource = ((Telerik.Windows.Controls.RadGridView)sender).GetDistinctValues(e.Column, true, 200);
        }

        private void GridViewElement_OnFiltering (object sender, Telerik.Windows.Controls.GridView.GridViewFilteringEventArgs e)
        {
        }

        /// <summary>
        /// Lazy, so each enumeration reads the grid's Items as they are at that moment and skips
        /// any item that isn't a TmAlertProxy.
        /// </summary>
        public IEnumerable<TmAlertProxy> CurrentCollection => GridViewElement.Items.OfType<TmAlertProxy>();

        public void ScrollTo (TmAlertProxy element)
        {
            GridViewElement.ScrollIntoView(element);
        }

        #endregion

        #region IAlertsDocumentView

        RadGridView IAlertsDocumentView.GridViewElement => GridViewElement;

        #endregion

        #region props

        /// <summary>
        /// True only between the cell context menu's Opened and Closed events.
        /// </summary>
        public bool IsInCellContextMenu { get; private set; }

        #endregion

        #region event handlers

        private void CellContextMenu_OnOpened (object sender, RoutedEventArgs e)
        {
            IsInCellContextMenu = true;
            // The menu's items act on the row's (selected) alert; their actions go to this document's model.
            var menu = (FrameworkElement)sender;
            Caliburn.Micro.Action.SetTargetWithoutContext(menu, DataContext);
            menu.DataContext = GridViewElement.SelectedItem;
        }

        private void CellContextMenu_OnClosed (object sender, RoutedEventArgs e)
        {
            IsInCellContextMenu = false;
        }

        #endregion
    }
}
