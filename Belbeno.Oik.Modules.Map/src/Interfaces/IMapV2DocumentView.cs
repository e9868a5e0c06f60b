/*
 * View contract for the V2 map document: it sets the provider, the items virtualization source and
 * the zoom thresholds, and it fits, selects and focuses placemarks, focuses the search text,
 * highlights the center and disposes the map.
 */
using System.Collections.Generic;
using Belbeno.Oik.Modules.Map.V2Model;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2DocumentView
{
    void OnModelLoaded(IMapV2Document viewModel);
    void SetProvider(MapProviderBase provider);
    void SetVirtualizationSource(IMapItemsVirtualizationSource source);
    void SetVirtualizationZoomThresholds(IEnumerable<int> zoomLevels);
    void FitPlacemarksToWindow();
    void FocusOnSearchText();
    void HighlightCenter();
    void ClearSelection();
    void SelectVisualPlacemark(MapShapeData visualPlacemark);
    /// <summary>
    /// keepZoom decides whether focusing keeps the current zoom level; the same flag applies to
    /// dynamic placemarks.
    /// </summary>
    void FocusVisualPlacemark(MapShapeData visualPlacemark, bool keepZoom);
    void FocusDynamicPlacemark(MapDynamicPlacemark dynamicPlacemark, bool keepZoom);
    void DisposeMap();
}
