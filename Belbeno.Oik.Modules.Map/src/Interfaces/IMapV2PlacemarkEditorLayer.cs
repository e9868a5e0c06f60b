/*
 * Editor item with a settable string Value, which SetKnownLayers supplies with the candidate map
 * layers.
 */
using System.Collections.Generic;
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2PlacemarkEditorLayer : AppBaseNs.Interfaces.IDocument
{
    public void SetKnownLayers(List<MapLayer> layers);

    string Value { get; set; }
}
