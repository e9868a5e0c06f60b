/*
 * Reverse-geocode document set up by chained calls that give it an owner map document, a geocode
 * result and a custom header string.
 */
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2ReverseGeocode : AppBaseNs.Interfaces.IDocument
{
    IMapV2ReverseGeocode SetOwner(IMapV2Document document);

    IMapV2ReverseGeocode SetInput(MapGeocodeResult geocodeResult);
    
    IMapV2ReverseGeocode SetCustomHeader(string customHeader);
}
