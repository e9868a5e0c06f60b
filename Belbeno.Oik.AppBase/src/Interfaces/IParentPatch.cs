/*
 * Internal contract for a parent that makes sure a given child is removed.
 */
namespace AppBaseNs.Interfaces
{
    internal interface IParentPatch
    {
        void EnsureChildIsRemoved(object child);
    }
}
