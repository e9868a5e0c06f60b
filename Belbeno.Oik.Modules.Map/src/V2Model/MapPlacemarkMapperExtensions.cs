/*
 * Converts placemarks to and from their stored DTO, where the Feature travels in the serialized
 * form that MapGeoJsonUtil produces and reads.
 */
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Map.Util;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    internal static class MapPlacemarkMapperExtensions
    {
        public static MapPlacemark MapToEntity(this MapPlacemarkDto dto)
        {
            MapPlacemark entity = new MapPlacemark
            {
                Id = dto.Id
            };

            // Id comes from the DTO rather than the feature, and it is set before the feature is
            // deserialized into the entity.
            MapGeoJsonUtil.DeserializePlacemarkFeature(entity, dto.Feature);

            return entity;
        }

        public static MapPlacemarkDto MapToDto(this MapPlacemark entity)
        {
            return new MapPlacemarkDto
            {
                Id = entity.Id,
                Feature = MapGeoJsonUtil.SerializeFeature(entity.Feature)
            };
        }
    }
}
