/*
 * Placemark editor document set up through chainable calls that give it an owner map document, the
 * placemark to edit and a tech-params-only switch.
 */
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2PlacemarkEditorDocument : AppBaseNs.Interfaces.IDocument
{
    IMapV2PlacemarkEditorDocument SetOwner(IMapV2Document document);
    
    IMapV2PlacemarkEditorDocument SetInput(MapPlacemark placemark);
    
    IMapV2PlacemarkEditorDocument SetTechParamsOnly();
}
