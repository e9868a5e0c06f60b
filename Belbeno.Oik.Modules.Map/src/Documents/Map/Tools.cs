/*
 * Tool panel pairing MapViewModel with ToolsView via the generic CustomTools base.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Map.Documents.Map;

internal sealed class Tools(MapViewModel owner)
    : CustomTools<MapViewModel, ToolsView>(owner)
{
}
