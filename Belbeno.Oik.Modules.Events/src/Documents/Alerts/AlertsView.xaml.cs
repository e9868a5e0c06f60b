/*
 * Code-behind for the alerts grid. It exposes the RadGridView through IAlertsDocumentView and the
 * grid rows as TmAlertProxy items, and it scrolls to a given alert. It fills each column's
 * distinct-value filter list sorted and capped, and tracks whether the cell context menu is open.
 */
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Utils;
using AppBaseNs.TmServices;

namespace Belbeno.Oik.Modules.Events.Documents.Alerts {
    public partial class AlertsView: UserControl, IAlertsDocumentView {

        /// <summary>
        /// Upper bound on distinct values listed in a column filter, to keep very varied columns
        /// from producing huge lists.
        /// </summary>
        private const int maxDistinctValueCount = 200;

        RadGridView IAlertsDocumentView.GridViewElement => GridViewElement;
        public IEnumerable<TmAlertProxy> CurrentCollection =>
            GridViewElement.Items.OfType<TmAlertProxy>();

        public AlertsView() {
            InitializeComponent();
        }

        private void GridViewElement_OnDistinctValuesLoading(object sender, GridViewDistinctValuesLoadingEventArgs e) {
            e.ItemsSource = ((RadGridView) sender).GetDistinctValues(
                e.Column, isSort: true, maxValueCount: maxDistinctValueCount
            );
        }

        private void GridViewElement_OnFiltering(object sender, GridViewFilteringEventArgs e) {
        }

        public void ScrollTo(TmAlertProxy element) {
            GridViewElement.ScrollIntoView(element);
        }

        /// <summary>
        /// Set true by the Opened handler and false by the Closed handler, so it holds only while
        /// the cell menu is shown.
        /// </summary>
        public bool IsInCellContextMenu { get; private set; }
        private void CellContextMenu_OnOpened(object sender, RoutedEventArgs e) {
            IsInCellContextMenu = true;
        }
        private void CellContextMenu_OnClosed(object sender, RoutedEventArgs e) {
            IsInCellContextMenu = false;
        }
    }
}
