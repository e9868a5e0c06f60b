/*
 * Pairs the map document view model with its tools view through the CustomTools base.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
	internal sealed class MapV2Tools : CustomTools<MapV2DocumentViewModel, MapV2ToolsView>
	{
		internal MapV2Tools(MapV2DocumentViewModel owner)
			: base(owner)
		{
		}
	}
}
