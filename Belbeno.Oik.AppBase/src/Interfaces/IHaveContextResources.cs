/*
 * Manages an indexed set of context resources, which can be set, shifted, removed or ensured, with
 * optional loading.
 */
namespace AppBaseNs.Interfaces
{
    public interface IHaveContextResources
    {
        int ContextResourcesIndex { get; set; }

        void SetContextResources(int index, bool toLoadResources);

        void ShiftContextResources(bool toLoadResources = true);

        void RemoveContextResources();
        void EnsureContextResources();
    }
}
