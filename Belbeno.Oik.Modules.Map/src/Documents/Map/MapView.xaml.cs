/*
 * Hosts the map control and its visualization layer, and turns mouse input on map shapes into
 * calls on the document view model. The constructor installs a custom item property accessor and
 * hooks shape creation and removal, so each shape visualization gets hover handlers that switch
 * its fill between regular and highlight. OnModelLoaded must run before any click, because the
 * click handlers use the stored view model directly. Left-button press and double-click resolve
 * the clicked element to a map entity through MapUtil, while map clicks pass the geographic
 * location. DisposeMap tears down the layer, the provider and the map.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Utils;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public partial class MapView : UserControl, IMapDocumentView
    {
        private IMapDocument _viewModel;


        public MapView()
        {
            this.InitializeComponent();
            // Items are read through MapItemPropertyAccessor, and the next line turns off the
            // layer's default accessor so this one is used instead.
            VisualizationLayerElement.PropertyAccessor = new MapItemPropertyAccessor();
            VisualizationLayerElement.UseDefaultPropertyAccessor = false;
            // Hover handlers are attached to each visualization when it is created and detached
            // when it is removed, so removed shapes keep no subscriptions to this view.
            VisualizationLayerElement.MapShapeVisualizationCreated += VisualizationLayerElement_MapShapeVisualizationCreated;
            VisualizationLayerElement.MapShapeVisualizationRemoved += VisualizationLayerElement_MapShapeVisualizationRemoved;
            ((System.Collections.Specialized.INotifyCollectionChanged)VisualizationLayerElement.Items).CollectionChanged += Items_CollectionChanged;
            // The location readout written on map clicks is shown only when the DebugUtils debug
            // flag is set.
            Info1Element.Visibility = DebugUtils.IsJohnDebug ? Visibility.Visible : Visibility.Collapsed;
        }

        public VisualizationLayer VisualizationLayer => VisualizationLayerElement;
        public void OnModelLoaded(IMapDocument viewModel)
        {
            _viewModel = viewModel;
            // The menu is looked up as a resource, and if it is not found no opening handler is
            // attached.
            if (TryFindResource("MapItemContextMenu") is RadContextMenu menu)
                menu.Opening += EntityContextMenu_OnOpening;
        }

        /// <summary>
        /// Cancels the map item context menu whenever it opens from a RadContextMenu sender:
        /// closing it and marking the event handled keeps it from showing.
        /// </summary>
        private void EntityContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
        {
            if (sender is not RadContextMenu menu)
                return;
            menu.IsOpen = false; // Отключим контекстные меню
            e.Handled = true;
        }

        public void SetMapProvider(MapProviderBase provider)
        {
            this.MapElement.Provider = provider;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The event can carry no visualization, and then nothing is subscribed.
        /// </summary>
        private void VisualizationLayerElement_MapShapeVisualizationCreated(object sender, MapShapeOperationEventArgs e)
        {
            if (e.Visualization == null)
                return;
            e.Visualization.MouseEnter += Visualization_MouseEnter;
            e.Visualization.MouseLeave += Visualization_MouseLeave;
        }
        private void VisualizationLayerElement_MapShapeVisualizationRemoved(object sender, MapShapeOperationEventArgs e)
        {
            if (e.Visualization == null)
                return;
            e.Visualization.MouseEnter -= Visualization_MouseEnter;
            e.Visualization.MouseLeave -= Visualization_MouseLeave;
        }

        /// <summary>
        /// Only visualizations bound to MapShapeData react; the shape data switches its own fill,
        /// and MouseLeave switches it back.
        /// </summary>
        private void Visualization_MouseEnter(object sender, MouseEventArgs e)
        {
            
            if (sender is not FrameworkElement element)
                return;
            if (element.DataContext is not MapShapeData shapeData)
                return;
            shapeData.UseHighlightFill();
        }
        private void Visualization_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is not FrameworkElement element)
                return;
            if (element.DataContext is not MapShapeData shapeData)
                return;
            shapeData.UseRegularFill();
        }
        /// <summary>
        /// Climbs from the original source to the element that carries map item data, then records
        /// its entity as a click candidate; a press that resolves to no entity does nothing.
        /// </summary>
        private void VisualizationLayerElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement _mapItem = MapUtil.UpToRelevantElement(e.OriginalSource);
            if (_mapItem == null)
                return;
            if (!MapUtil.TryMapItemToEntity(_mapItem.DataContext, out MapEntity mapEntity))
                return;
            _viewModel.SetClickCandidate(mapEntity);
        }
        /// <summary>
        /// Shows the clicked location in the readout and passes it to the view model.
        /// </summary>
        private void MapElement_OnMapMouseClick(object sender, MapMouseRoutedEventArgs eventArgs)
        {
            this.Info1Element.Text = eventArgs.Location.ToString();
            _viewModel.OnMapClick(eventArgs.Location);
        }
        /// <summary>
        /// Uses the same element-to-entity resolution as the press handler, but hands the entity to
        /// the view model's double-click handling.
        /// </summary>
        private void VisualizationLayerElement_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement _mapItem = MapUtil.UpToRelevantElement(e.OriginalSource);
            if (_mapItem == null)
                return;
            if (!MapUtil.TryMapItemToEntity(_mapItem.DataContext, out MapEntity mapEntity))
                return;
            _viewModel.OnEntityDoubleClick(mapEntity);
        }

        /// <summary>
        /// The layer is disposed first, then the provider, then the map; the provider is
        /// null-checked because SetMapProvider may never have been called.
        /// </summary>
        public void DisposeMap()
        {
            VisualizationLayerElement.Dispose();
            this.MapElement.Provider?.Dispose();
            this.MapElement.Dispose();
        }
    }
}
