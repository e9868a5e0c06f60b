/*
 * Contract for indexing parent context resources: an event collection of int-and-object handlers,
 * an index property, and a setter that also takes a resource-loading flag.
 */
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public interface IOrderParentContextResources
    {
        EventHandlerCollection<int, object> EnsureParentContextResourcesEvent { get; }
       int ParentContextResourcesIndex { get; set; }
        void SetParentContextResources(int index, bool toLoadResources);
        void EnsureParentContextResources();
    }
}
