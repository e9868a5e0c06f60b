/*
 * Public V2 map document contract. It handles mouse events from the view on empty map area,
 * placemarks and dynamic placemarks, focuses on a TmAddr, takes external commands to move and
 * highlight or to list layers, refreshes visual placemarks and prepares a modal service.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2Document: IDocument
{
    // События
    void ClearContextMenu();
    void HandleOutsideMouseLeftButton();
    /// <summary>
    /// A right click outside placemarks carries the clicked latitude and longitude.
    /// </summary>
    void HandleOutsideMouseRightButton(double latitude, double longitude);
    void HandlePlacemarkMouseLeftButton(MapPlacemark placemark);
    void HandlePlacemarkMouseRightButton(MapPlacemark placemark);
    void HandleDynamicPlacemarkMouseLeftButton(MapDynamicPlacemark dynamicPlacemark);

    /// <summary>
    /// The bool result reports whether focusing on the address succeeded.
    /// </summary>
    bool TryFocusOnTmAddr(TmAddr addr);
    
    // Внешние управляющие команды
    void MoveToAndHighlight(double latitude, double longitude);
    List<MapLayer> GetLayers();

    void InitLayerFromPlacemark(MapPlacemark placemark);

    void RefreshVisualPlacemarks();
    
    // Корректировки состояния представления
    IModalService PrepareModalService();
}
