/*
 * Code-behind for a Telerik RadMap view that shows placemark shapes on a virtualized visualization
 * layer and dynamic placemarks on a second layer. The view model arrives through OnModelLoaded,
 * and the mouse handlers pass clicks on to it: each handler turns the clicked element's
 * DataContext into a placemark, and a click on empty map space carries map coordinates or nothing.
 * The shape selection and its label's IsSelected flag are kept in step through _selectedLabel.
 * _wasDragged is reset on left button down and set when panning finishes, so the release that ends
 * a pan is not reported as a click on empty map. DisposeMap releases the layers, the provider and
 * the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Util;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Tm.Utils;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using DataFormats = System.Windows.DataFormats;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
    /// <summary>
    /// Interaction logic for MapV2DocumentView.xaml
    /// </summary>
    public partial class MapV2DocumentView : IMapV2DocumentView
    {
        /// <summary>
        /// Set only by OnModelLoaded; the handlers use it without a null check, so OnModelLoaded
        /// has to run before any mouse or context-menu event reaches the view.
        /// </summary>
        private IMapV2Document _viewModel;
        /// <summary>
        /// The label currently marked selected, kept so that the next selection or clear can reset
        /// its IsSelected flag.
        /// </summary>
        private MapPlacemarkLabel _selectedLabel;
        /// <summary>
        /// True from the end of a pan until the next left button press on the map.
        /// </summary>
        private bool _wasDragged; 

        public MapV2DocumentView()
        {
            InitializeComponent();
        }

        public void OnModelLoaded(IMapV2Document viewModel)
        {
            _viewModel = viewModel;
        }

        public void SetProvider(MapProviderBase provider)
        {
            Map.Provider = provider;
        }

        public void SetVirtualizationZoomThresholds(IEnumerable<int> zoomLevels)
        {
            // Each zoom level becomes one ZoomLevelGrid on the visualization layer.
            VisualizationLayer.ZoomLevelGridList.AddRange(zoomLevels.Select(z => new ZoomLevelGrid(z)));
        }

        public void SetVirtualizationSource(IMapItemsVirtualizationSource source)
        {
            VisualizationLayer.VirtualizationSource = source;
        }

        public void ClearSelection()
        {
            VisualizationLayer.ClearSelection(true);
            ClearSelectedLabel();
        }

        public void SelectVisualPlacemark(MapShapeData visualPlacemark)
        {
            VisualizationLayer.Select(visualPlacemark, true);
            // The previous label is reset before the new one is looked up, so at most one label
            // tracked here carries IsSelected.
            ClearSelectedLabel();
            SetSelectedLabel(visualPlacemark);
        }

        private void SetSelectedLabel(MapShapeData selectedVisualPlacemark)
        {
            // Null when the shape has no matching label, which leaves nothing to mark and nothing
            // to reset later.
            _selectedLabel = MapUtil.FindLabelFromVisual(selectedVisualPlacemark);

            if (_selectedLabel != null)
            {
                _selectedLabel.IsSelected = true;
            }
        }

        private void ClearSelectedLabel()
        {
            if (_selectedLabel == null)
            {
                return;
            }

            _selectedLabel.IsSelected = false;
            _selectedLabel = null;
        }

        public void FocusVisualPlacemark(MapShapeData visualPlacemark, bool keepZoom)
        {
            LocationRect location = VisualizationLayer.GetBestView(new[] { visualPlacemark });
            // The map control is attached so the rectangle can work out its center and zoom for
            // this map.
            location.MapControl = Map;

            if (keepZoom)
            {
                Map.Center = location.Center;
            }
            else
            {
                Map.Center = location.Center;
                // Zooms one level out from the fitting zoom to leave a margin around the shape; a
                // fitting zoom of 12, for example, shows the shape at 11.
                Map.ZoomLevel = location.ZoomLevel - 1;
            }

            // MapCenterChanged hides the center marker whenever the center moves, so the marker is
            // shown only after the new center has been set.
            HighlightCenter();
        }

        public void FitPlacemarksToWindow()
        {
            // Fits the view to every item in the layer's ItemsSource.
            Map.SetView(VisualizationLayer.GetBestView(VisualizationLayer.ItemsSource.Cast<object>()), false);
        }

        public void FocusDynamicPlacemark(MapDynamicPlacemark dynamicPlacemark, bool keepZoom)
        {
            LocationRect location = VisualizationLayerDynamicPlacemarks.GetBestView(new[] { dynamicPlacemark });
            location.MapControl = Map;

            if (keepZoom)
            {
                Map.Center = location.Center;
                return;
            }

            Map.Center = location.Center;
            // This zoom does not come from the best view, as it does for shapes: it is one level
            // under the map's maximum. No center highlight is shown here.
            Map.ZoomLevel = Map.MaxZoomLevel - 1;
        }

        public void FocusOnSearchText()
        {
            SearchText.Focus();
            // The caret goes to the end of the text, so typing extends the current search.
            SearchText.CaretIndex = SearchText.Text.Length;
        }

        public void HighlightCenter()
        {
            CenterFocus.Visibility = Visibility.Visible;
        }

        public void StopHighlightingCenter()
        {
            if (CenterFocus.Visibility == Visibility.Visible)
            {
                CenterFocus.Visibility = Visibility.Hidden;
            }
        }

        private void MapShapeVisualizationCreated(object sender, MapShapeOperationEventArgs e)
        {
            if (e.Visualization == null)
            {
                return;
            }

            // The name becomes the tooltip only when it is not empty; the placemark itself is used
            // without a null check.
            MapPlacemark placemark = MapUtil.FindPlacemarkFromVisual(e.Data);
            if (!string.IsNullOrEmpty(placemark.Name))
            {
                RadToolTipService.SetToolTipContent(e.Visualization, placemark.Name);
            }

            // Handlers are attached to each created visualization and detached again in
            // MapShapeVisualizationRemoved, so removed visuals keep no subscriptions.
            e.Visualization.MouseLeftButtonUp += VisualizationMouseLeftButtonUp;
            e.Visualization.MouseRightButtonDown += VisualizationMouseRightButtonDown;
        }

        private void MapShapeVisualizationRemoved(object sender, MapShapeOperationEventArgs e)
        {
            if (e.Visualization == null)
            {
                return;
            }

            e.Visualization.MouseLeftButtonUp -= VisualizationMouseLeftButtonUp;
            e.Visualization.MouseRightButtonDown -= VisualizationMouseRightButtonDown;
        }

        private void MapMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _wasDragged = false;
        }

        private void MapPanningFinished(object sender, RoutedEventArgs e)
        {
            _wasDragged = true;
        }

        private void MapCenterChanged(object sender, EventArgs e)
        {
            StopHighlightingCenter();
        }

        private void MapMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release counts as an outside click only when the map itself is the source, not a
            // shape or label, and no pan finished since the press.
            if (e.Source is RadMap && !_wasDragged)
            {
                _viewModel.HandleOutsideMouseLeftButton();
            }
        }

        private void MapMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is RadMap)
            {
                // The screen point of the click is converted to the latitude and longitude that
                // are passed to the view model.
                Location location = Location.GetCoordinates(Map, e.GetPosition(Map));
                _viewModel.HandleOutsideMouseRightButton(location.Latitude, location.Longitude);
            }
        }

        private void VisualizationMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dataElement = sender as FrameworkElement;

            if (dataElement != null)
            {
                MapShapeData visualPlacemark = dataElement.DataContext as MapShapeData;

                if (visualPlacemark != null)
                {
                    // The visual shape is mapped back to its model placemark before the view model
                    // sees it.
                    _viewModel.HandlePlacemarkMouseLeftButton(MapUtil.FindPlacemarkFromVisual(visualPlacemark));
                }
            }
        }

        private void LabelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dataElement = sender as FrameworkElement;

            if (dataElement != null)
            {
                MapPlacemarkLabel label = dataElement.DataContext as MapPlacemarkLabel;

                if (label != null)
                {
                    _viewModel.HandlePlacemarkMouseLeftButton(MapUtil.FindPlacemarkFromLabel(label));
                }
            }
        }

        private void DynamicPlacemarkMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dataElement = sender as FrameworkElement;

            if (dataElement != null)
            {
                var dynamicPlacemark = dataElement.DataContext as MapDynamicPlacemark;

                if (dynamicPlacemark != null)
                {
                    _viewModel.HandleDynamicPlacemarkMouseLeftButton(dynamicPlacemark);
                }
            }
        }

        private void VisualizationMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dataElement = sender as FrameworkElement;

            if (dataElement != null)
            {
                MapShapeData visualPlacemark = dataElement.DataContext as MapShapeData;

                if (visualPlacemark != null)
                {
                    _viewModel.HandlePlacemarkMouseRightButton(MapUtil.FindPlacemarkFromVisual(visualPlacemark));
                }
            }

            // Marked handled even when no placemark was found, so the right-button event stops at
            // the shape and does not reach the map-level handler.
            e.Handled = true;
        }

        private void LabelMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dataElement = sender as FrameworkElement;

            if (dataElement != null)
            {
                MapPlacemarkLabel label = dataElement.DataContext as MapPlacemarkLabel;

                if (label != null)
                {
                    _viewModel.HandlePlacemarkMouseRightButton(MapUtil.FindPlacemarkFromLabel(label));
                }
            }

            // Marked handled for the same reason as the shape handler: a right click on a label
            // must not go on to the map.
            e.Handled = true;
        }

        private void MapContextMenuOpening(object sender, RadRoutedEventArgs e)
        {
            // When the view model left the menu empty, handling the event stops an empty context
            // menu from opening.
            if (RadContextMenu.GetContextMenu(Map).Items.IsEmpty)
            {
                e.Handled = true;
            }
        }

        private void MapContextMenuClosed(object sender, RoutedEventArgs e)
        {
            // The view model rebuilds the menu for each right click, so it is cleared whenever the
            // menu closes.
            _viewModel.ClearContextMenu();
        }

        private void ContainerPreviewDragOver(object sender, DragEventArgs e)
        {
            // File-drop drags are marked handled in the tunnelling preview phase, so they stop at
            // this container and do not reach the map elements inside it.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
            }
        }

        public void DisposeMap()
        {
            // Both layers are disposed first, then the provider if one is set, and finally the map
            // control.
            VisualizationLayer.Dispose();
            VisualizationLayerDynamicPlacemarks.Dispose();
            Map.Provider?.Dispose();
            Map.Dispose();
        }
    }
}
