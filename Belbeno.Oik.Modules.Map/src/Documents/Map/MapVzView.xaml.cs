/*
 * Map view control for the virtualized map document: its visualization layer gets items from the
 * document instead of from a bound list. It shares the old view's setup: a custom
 * MapItemPropertyAccessor instead of the default accessor, and hover handlers that switch a
 * shape's MapShapeData between highlight and regular fill, attached when a shape visualization is
 * created and detached when it is removed. Disposal only releases the map control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
	public partial class MapVzView : UserControl, IMapVzDocumentView
	{
		public MapVzView()
		{
			InitializeComponent();
			// The custom accessor replaces the default one, which is why
			// UseDefaultPropertyAccessor is turned off.
			VisualizationLayerElement.PropertyAccessor = new MapItemPropertyAccessor();
			VisualizationLayerElement.UseDefaultPropertyAccessor = false;
			VisualizationLayerElement.MapShapeVisualizationCreated += VisualizationLayerElement_MapShapeVisualizationCreated;
			VisualizationLayerElement.MapShapeVisualizationRemoved += VisualizationLayerElement_MapShapeVisualizationRemoved;
			((System.Collections.Specialized.INotifyCollectionChanged)VisualizationLayerElement.Items).CollectionChanged += Items_CollectionChanged;
		}

		public void OnModelLoaded(IMapVzDocument viewModel)
		{
			// The document is the layer's source of items (it answers the layer's item requests).
			VisualizationLayerElement.VirtualizationSource = viewModel as IMapItemsVirtualizationSource;
		}

		private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
		}

		private void VisualizationLayerElement_MapShapeVisualizationCreated(object sender, MapShapeOperationEventArgs e)
		{
			if (e.Visualization != null)
			{
				// Handlers added here are removed in the Removed handler, so discarded shapes drop
				// them.
				e.Visualization.MouseEnter += Visualization_MouseEnter;
				e.Visualization.MouseLeave += Visualization_MouseLeave;
			}
		}

		private void VisualizationLayerElement_MapShapeVisualizationRemoved(object sender, MapShapeOperationEventArgs e)
		{
			if (e.Visualization != null)
			{
				e.Visualization.MouseEnter -= Visualization_MouseEnter;
				e.Visualization.MouseLeave -= Visualization_MouseLeave;
			}
		}

		private void Visualization_MouseEnter(object sender, MouseEventArgs e)
		{
			if (sender is not FrameworkElement element)
				return;
			// Assumes every hovered visualization's DataContext is a MapShapeData.
			MapShapeData mapData = element.DataContext as MapShapeData;
			mapData.UseHighlightFill();
		}

		private void Visualization_MouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is not FrameworkElement element)
				return;
			MapShapeData mapData = element.DataContext as MapShapeData;
			mapData.UseRegularFill();
		}

		public void DisposeMap()
		{
			// Only the map control is disposed here; the layer and provider are not disposed
			// separately.
			MapElement.Dispose();
		}
	}
}
