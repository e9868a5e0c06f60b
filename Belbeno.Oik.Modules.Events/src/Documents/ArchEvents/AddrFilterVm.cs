/*
 * Empty view model for an address filter, inheriting everything from its base.
 */
using Belbeno.Oik.Modules.Events.Misc;

namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents
{
    public class AddrFilterVm : TmAddrFilterVmBase
    {
    }
}
