/*
 * Hosts the archived-events grid, exposing it to code that works through
 * IEventsArchiveDocumentView, along with the event proxies the grid currently holds. When the
 * address-filter feature is enabled, the constructor swaps the address column's filter popup for
 * one built by TmAddrFilterViewModel. It also supplies the distinct values shown in column filter
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static AppBaseNs.JoFeature;
using AppBaseNs.TmServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Modules.Events.Misc;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    /// <summary>
    /// Interaction logic for EventsArchiveDocumentView.xaml
    /// </summary>
    public partial class EventsArchiveDocumentView : UserControl, IEventsArchiveDocumentView
    {
        RadGridView IEventsArchiveDocumentView.GridViewElement => GridViewElement;

        /// <summary>
        /// Items of any other type in the grid's Items collection are skipped by OfType.
        /// </summary>
        public IEnumerable<TmUnionEventProxy> CurrentCollection => GridViewElement.Items.OfType<TmUnionEventProxy>();

        public EventsArchiveDocumentView()
        {
            InitializeComponent();
            // When the feature is off, the address column keeps its default filtering control.
            if (AddrFilter.IsEnabled)
            {
                var viewModel = new TmAddrFilterViewModel();
                viewModel.Setup(GridViewElement.FilterDescriptors);
                TmAddrStringColumn.FilteringControl = viewModel.CreateFilteringControl();
            }
        }

        private void GridViewElement_OnDistinctValuesLoading(object sender, GridViewDistinctValuesLoadingEventArgs e)
        {
            // Caps the distinct-value list for the column at 200 entries.
            e.ItemsSource = ((RadGridView)sender).GetDistinctValues( e.Column, true, 200 );
        }

        private void GridViewElement_OnFiltering(object sender, GridViewFilteringEventArgs e)
        {
        }
    }
}
