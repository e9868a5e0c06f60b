/*
 * Map designer view contract: it gives the Telerik RadMap and its visualization layer, receives
 * the loaded view model, changes or clears the provider, disposes the map and handles drag and
 * drop.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Interfaces;

internal interface IMapDesignerView
{
    RadMap Map { get; }
    VisualizationLayer VisualizationLayer { get; }
    void OnModelLoaded(IMapDesignerInternal viewModel);
    void SetMapProvider(MapProviderBase? provider);
    void DisposeMap();
    void OnDragEnter(object sender, DragEventArgs e);
    void OnDragLeave(object sender, DragEventArgs e);
    void OnDragOver(object sender, DragEventArgs e);
    void OnDrop(object sender, DragEventArgs e);
}
