/*
 * Marks coupling devices and lines as the equipment classes the CIM tree builder skips.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    public static class CimExtensions
    {
        public static bool IsIgnoredForTree(this CimClassId classId)
        {
            return classId == CimClassId.CouplingDevice
                || classId == CimClassId.Line;
        }
    }
}
