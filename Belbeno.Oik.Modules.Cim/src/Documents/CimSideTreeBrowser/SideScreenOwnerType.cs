/*
 * Integer-backed enum whose default value 0 is Unknown.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Cim.Documents.CimSideTreeBrowser
{
    public enum SideScreenOwnerType
    {
        Unknown = 0,
        Scheme = 1,
        Operj = 2
    }
}
