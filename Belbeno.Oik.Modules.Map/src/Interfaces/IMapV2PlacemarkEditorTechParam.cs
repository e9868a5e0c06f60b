/*
 * Tech-parameter entry in the placemark editor: a name and value pair with an Add or Update Mode.
 */
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2PlacemarkEditorTechParam : AppBaseNs.Interfaces.IDocument
{
    string Name { get; set; }
    
    string Value { get; set; }
    
    MapBindingEditorMode Mode { get; set; }
}
