/*
 * Inner screen with the same overlay members as the overlay document: an observable collection,
 * single add and remove, remove all, and show or hide.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface IWithOverlaysScreen : IInnerScreen, IOverlayContainerOwner
    {
        IObservableCollection<IOverlayDocument> Overlays { get; }

        void AddOverlay(IOverlayDocument overlay);

        void RemoveOverlay(IOverlayDocument item);

        void RemoveOverlays();

        void ShowOverlays(bool visible);
    }
}
