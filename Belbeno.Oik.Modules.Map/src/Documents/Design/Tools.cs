/*
 * Binds a DesignerVm owner to a ToolsView through CustomTools.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Map.Documents.Design;

internal sealed class Tools : CustomTools<DesignerVm, ToolsView>
{
	internal Tools(DesignerVm owner)
		: base(owner)
	{
	}
}
