/*
 * Tracks the focused overlay and receives a callback when an overlay is removed.
 */
namespace AppBaseNs.Interfaces
{
    public interface IOverlayContainerOwner
    {
        IOverlayDocument FocusedOverlay { get; set; }
        void OnRemoveOverlay(IOverlayDocument item);
    }
}
