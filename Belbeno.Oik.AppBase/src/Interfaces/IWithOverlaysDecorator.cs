/*
 * Decorator over a document with overlays. It exposes the document, its observable overlay
 * collection and a settable focused overlay.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface IWithOverlaysDecorator : IDocumentDecorator
    {
        IWithOverlaysDocument Document { get; }

        IObservableCollection<IOverlayDocument> Overlays { get; }

        IOverlayDocument FocusedOverlay { get; set; }
    }
}
