/*
 * Builds a map entry from the maps list. Only Id and Name are taken from the DTO, so the source,
 * zoom limits, zoom and centre stay zero.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Maps;

namespace Belbeno.Oik.Web.ClientX.Models.Maps;

public class MapEntity
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int SourceId { get; init; }
    public int ZoomMin { get; init; }
    public int ZoomMax { get; init; }
    public int Zoom { get; init; }
    public double CenterLatitude { get; init; }
    public double CenterLongitude { get; init; }

    public static MapEntity CreateFromDto(MapsResponse.Dto dto) => new() { Id = dto.Id, Name = dto.Name };
}
