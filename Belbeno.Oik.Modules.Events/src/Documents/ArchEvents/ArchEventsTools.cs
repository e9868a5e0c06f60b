/*
 * Tool panel tied to an ArchEventsVm owner; all its behaviour comes from CustomTools.
 */
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents
{
	sealed class ArchEventsTools : CustomTools<ArchEventsVm, ArchEventsToolsView>
	{
		internal ArchEventsTools(ArchEventsVm owner)
			: base(owner)
		{
		}
	}
}
