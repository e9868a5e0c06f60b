/*
 * Internal canvas workspace view, which receives the loaded view model, overlay focus changes,
 * scroll-into-view requests and replacement resources.
 */
using System.Windows;

namespace AppBaseNs.Interfaces
{
    internal interface ICanvasWorkspaceView
    {
        int RuntimeId { get; }
        bool IsLoaded { get; }

        void OnModelLoaded(ICanvasWorkspace viewModel);
        void OnFocusedOverlayChanged(IOverlayDocument? newValue);
        void EnsureOverlayVisible(IOverlayDocument item);
        void ReplaceContextResources(ResourceDictionary dict);
    }
}
