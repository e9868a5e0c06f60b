/*
 * Turns a stored layer DTO into a MapLayer. It returns null for a null DTO or an empty name,
 * rather than substituting the default layer as MapLayer.Create does.
 */
using System;
using System.Windows.Media;
using AppBaseNs.DataServices;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    internal static class MapLayerMapperExtensions
    {
        public static MapLayer? MapToEntity(this MapLayerDto? dto)
        {
            if (dto == null || String.IsNullOrEmpty(dto.Name))
                return null;

            // OrderIx is not read from the DTO and stays 0, and Placemarks starts empty.
            MapLayer entity = new MapLayer(dto.Id, dto.Name)
            {
                ZIndex = dto.ZIndex,
                IsVisible = dto.IsVisible,
                MinZoomLevel = dto.MinZoom,
                IsLabelVisible = dto.IsLabelVisible,
                LabelBaseZoomLevel = dto.LabelBaseZoom > 0 ? dto.LabelBaseZoom : MapDynamicPlacemark.DefaultBaseZoomLevel,
                LabelMinZoomLevel = dto.LabelMinZoom
            };

            // Each color is applied only when present and parsable. Otherwise it stays at the
            // transparent default.
            if (dto.Color != null && ColorUtil.TryParseColor(dto.Color, out Color color))
            {
                entity.Color = color;
            }

            if (dto.HoverColor != null && ColorUtil.TryParseColor(dto.HoverColor, out Color hoverColor))
            {
                entity.HoverColor = hoverColor;
            }

            return entity;
        }
    }
}
