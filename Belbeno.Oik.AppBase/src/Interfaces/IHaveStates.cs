/*
 * Exposes whether the object is currently being disposed.
 */
namespace AppBaseNs.Interfaces
{
    public interface IHaveStates
    {
        bool InDisposing { get; }
    }
}
