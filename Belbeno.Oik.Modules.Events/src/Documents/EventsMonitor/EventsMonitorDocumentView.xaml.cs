/*
 * Hosts the events monitor grid in a WPF user control and exposes it through
 * IEventsMonitorDocumentView. When the address filter feature is on, the constructor links a
 * TmAddrFilterViewModel to the grid's filter descriptors and installs that model's view as the
 * address column's filtering control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using AppBaseNs;
using AppBaseNs.TmServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Modules.Events.Misc;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.Events.Documents.EventsMonitor
{
	/// <summary>
	/// Interaction logic for EventsMonitorDocumentView.xaml.
	/// </summary>
	public partial class EventsMonitorDocumentView : UserControl, IEventsMonitorDocumentView
	{
		RadGridView IEventsMonitorDocumentView.GridViewElement => GridViewElement;

		/// <summary>
		/// Reads the items the grid currently holds; OfType skips any entry that is not a
		/// TmUnionEventProxy.
		/// </summary>
		public IEnumerable<TmUnionEventProxy> CurrentCollection => GridViewElement.Items.OfType<TmUnionEventProxy>();

		public EventsMonitorDocumentView()
		{
			InitializeComponent();
			if (JoFeature.AddrFilter.IsEnabled)
			{
				var viewModel = new TmAddrFilterViewModel();
				// Setup has to come first, because the view's apply and disable actions add to and
				// remove from this collection.
				viewModel.Setup(GridViewElement.FilterDescriptors);
				TmAddrStringColumn.FilteringControl = viewModel.CreateFilteringControl();
			}
		}

		private void GridViewElement_OnDistinctValuesLoading(object sender, GridViewDistinctValuesLoadingEventArgs e)
		{
			// At most 200 distinct values are offered in the column's filter list.
			e.ItemsSource =
				((RadGridView)sender).GetDistinctValues(e.Column, true, 200);
		}

		private void GridViewElement_OnFiltering(object sender, GridViewFilteringEventArgs e)
		{
		}

		public void ScrollTo(TmUnionEventProxy element)
		{
			GridViewElement.ScrollIntoView(element);
		}
	}
}
