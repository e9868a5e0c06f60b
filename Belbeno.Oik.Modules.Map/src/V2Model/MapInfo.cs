/*
 * Holds the map's center and zoom with built-in defaults, and maps them to and from MapV2Dto.
 */
#region

using System;
using AppBaseNs.DataServices;

#endregion

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public class MapInfo
    {
        public Double CenterLatitude { get; init; } = 56.82331;

        public Double CenterLongitude { get; init; } = 60.55231;

        public Int32 ZoomLevel { get; init; } = 12;
    }

    internal static class MapInfoMapperExtensions
    {
        public static MapInfo MapToEntity(this MapV2Dto? dto)
        {
            // A null DTO yields the defaults: center 56.82331, 60.55231 and zoom 12.
            if (dto == null)
                return new MapInfo();

            return new MapInfo
            {
                CenterLatitude = dto.CenterLatitude,
                CenterLongitude = dto.CenterLongitude,
                ZoomLevel = dto.Zoom
            };
        }

        public static MapV2Dto MapToDto(this MapInfo entity)
        {
            // MapToDto copies the same three fields back, so a MapInfo round-trips unchanged.
            return new MapV2Dto
            {
                CenterLatitude = entity.CenterLatitude,
                CenterLongitude = entity.CenterLongitude,
                Zoom = entity.ZoomLevel
            };
        }
    }
}
