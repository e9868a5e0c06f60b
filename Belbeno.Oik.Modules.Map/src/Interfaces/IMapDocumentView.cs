/*
 * View contract for IMapDocument: it gives a visualization layer, takes the loaded view model,
 * sets a provider and disposes the map.
 */
using Belbeno.Oik.Modules.Map.Documents.Common;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapDocumentView
{
    VisualizationLayer VisualizationLayer { get; }
    void OnModelLoaded(IMapDocument viewModel);
    void SetMapProvider(MapProviderBase provider);
    void DisposeMap();
}
