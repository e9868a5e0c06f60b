/*
 * Placemark document whose owner and input setters both return the interface, so the calls can be
 * chained.
 */
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2Placemark : AppBaseNs.Interfaces.IDocument
{
    IMapV2Placemark SetOwner(IMapV2Document document);
    
    IMapV2Placemark SetInput(MapPlacemark placemark);
}
