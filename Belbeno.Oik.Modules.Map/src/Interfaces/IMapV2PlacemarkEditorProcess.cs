/*
 * Process entry in the placemark editor, holding a name, a process file name and its arguments,
 * and a Mode of Add or Update.
 */
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2PlacemarkEditorProcess : AppBaseNs.Interfaces.IDocument
{
    string Name { get; set; }
    
    string ProcessFilename { get; set; }

    string ProcessArguments { get; set; }
    
    MapBindingEditorMode Mode { get; set; }
}
