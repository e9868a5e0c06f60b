/*
 * Geocoding service for a V2 map document: it takes its owner, is prepared with map settings and
 * info, then searches by text or reverse-geocodes coordinates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapGeocodeService
{
    void SetOwner(IMapV2Document owner);
    void Prepare(MapSettings mapSettings, MapInfo mapInfo);
    Task<List<MapGeocodeResult>> GetGeocodeResults(string queryText);
    Task<MapGeocodeResult?> GetReverseGeocodeResult(double latitude, double longitude);
}
