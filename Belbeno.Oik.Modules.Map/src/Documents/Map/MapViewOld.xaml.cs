/*
 * Map view control that plots the model's items on a Telerik visualization layer and takes its
 * tile provider from the document model. Coordinates are read through MapItemPropertyAccessor
 * instead of the layer's default accessor. Shape visualizations get hover handlers that switch
 * their MapShapeData between highlight and regular fill, and the handlers are removed again when
 * the visualization is removed. A map click writes the clicked location into an info text element.
 */
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
	public partial class MapViewOld : UserControl, IMapDocumentView
	{
		public MapViewOld()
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

		/// <summary>
		/// The model reads this layer to redraw items and to tell whether a view is attached.
		/// </summary>
		public VisualizationLayer VisualizationLayer => VisualizationLayerElement;

		public void OnModelLoaded(IMapDocument viewModel)
		{
		}

		/// <summary>
		/// Replacing the provider switches the tiles drawn by the map control.
		/// </summary>
		public void SetMapProvider(MapProviderBase provider)
		{
			MapElement.Provider = provider;
		}

		private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
		}

		private void VisualizationLayerElement_MapShapeVisualizationCreated(object sender, MapShapeOperationEventArgs e)
		{
			if (e.Visualization != null)
			{
				// Handlers are added per visualization and removed in the Removed handler, so
				// discarded shapes are not left with them.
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
			// Disposes the layer, then the provider, then the map control.
			VisualizationLayerElement.Dispose();
			MapElement.Provider?.Dispose();
			MapElement.Dispose();
		}

		private void MapElement_MapMouseClick(object sender, Telerik.Windows.Controls.Map.MapMouseRoutedEventArgs eventArgs)
		{
			// Shows the clicked geographic location as text.
			this.Info1Element.Text = eventArgs.Location.ToString();
		}
	}
}
