/*
 * Document that owns an observable overlay collection. Overlays are added and removed one at a
 * time, all removed at once, or shown and hidden together through ShowOverlays.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface IWithOverlaysDocument : IDocument, IOverlayContainerOwner
    {
        IObservableCollection<IOverlayDocument> Overlays { get; }

        void AddOverlay(IOverlayDocument overlay);

        void RemoveOverlay(IOverlayDocument item);

        void RemoveOverlays();

        void ShowOverlays(bool visible);
    }
}
