/*
 * Geocode document whose setters return the same instance, so owner and service can be set in one
 * chained call.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2GeocodeDocument: IDocument
{
    IMapV2GeocodeDocument SetOwner(IMapV2Document document);
    IMapV2GeocodeDocument SetService(IMapGeocodeService geocodeService);
}
