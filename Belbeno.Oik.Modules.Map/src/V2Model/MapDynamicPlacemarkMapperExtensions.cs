/*
 * Turns a stored dynamic placemark DTO into a MapDynamicPlacemark. It returns null for a null DTO,
 * or when either coordinate string does not parse as an analog TmAddr.
 */
using System.Windows.Media;
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    internal static class MapDynamicPlacemarkMapperExtensions
    {
        public static MapDynamicPlacemark? MapToEntity(this MapDynamicPlacemarkDto? dto)
        {
            if (dto == null) return null;

            if (!TmAddr.TryParse(dto.Latitude, out TmAddr latAddr, TmType.Analog) ||
                !TmAddr.TryParse(dto.Longitude, out TmAddr lonAddr, TmType.Analog))
            {
                return null;
            }

            // The zoom range runs from dto.MinZoom up to a fixed 20, and a BaseZoom of 0 or less
            // becomes 14. The entity is not subscribed to telemetry changes here.
            MapDynamicPlacemark entity = new MapDynamicPlacemark(dto.Id, dto.Name)
            {
                TmAnalogLatitude = new TmAnalog(latAddr),
                TmAnalogLongitude = new TmAnalog(lonAddr),
                ZoomRange = new ZoomRange(dto.MinZoom, 20),
                BaseZoomLevel = dto.BaseZoom > 0 ? dto.BaseZoom : MapDynamicPlacemark.DefaultBaseZoomLevel,
                ZIndex = dto.ZIndex
            };

            // A missing or unparsable color keeps the placemark's default color.
            if (dto.Color != null && ColorUtil.TryParseColor(dto.Color, out Color color))
            {
                entity.Color = color;
            }

            return entity;
        }
    }
}
