/*
 * Workspace built around one bed document with overlays on top of it, plus back and forward
 * navigation. BedChangedEvent passes the bed and an extra object, and both may be null.
 * GoDirection and CanGoDirection take the direction as a bool next to the fixed GoBack and
 * GoForward pair, and the back and forward lists return header and id pairs.
 */
using Belbeno.Oik.Utils.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppBaseNs.Interfaces
{
    public interface ICanvasWorkspace : IWorkspace, IOverlayContainerOwner, IHaveContextResources
    {
        bool IsGlobalDocument { get; }
        System.Guid GlobalDocId { get; set; }
        bool IsBedLocked { get; set; }
        IDocument? Bed { get; set; }
        Caliburn.Micro.IObservableCollection<IOverlayDocument> Overlays { get; }
        void DecorateDocumentAndSetBed(IDocumentBase doc, ChangeOverlays changeOverlays);
        void ActivateBed(IDocument? bed);
        void ActivateOverlay(IOverlayDocument? overlay);
        void ShowOverlays(bool visible);
        EventHandlerCollection<IDocument?, object?> BedChangedEvent { get; }
        bool IsServerOfflineOverlayVisible { get; }

        Task GoBack();
        Task GoForward();
        Task GoDirection(bool forward);
        bool CanGoBack();
        bool CanGoForward();
        bool CanGoDirection(bool forward);
        Task GoToHistoryItem(int itemIndex);
        IReadOnlyCollection<(string Header, int Id)> GetBackList();
        IReadOnlyCollection<(string Header, int Id)> GetForwardList();
    }
}
