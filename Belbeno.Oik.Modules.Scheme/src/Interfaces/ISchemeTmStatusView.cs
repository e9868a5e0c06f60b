/*
 * Status view that gets its model, opens a video by Uri and closes it.
 */
using System;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTmStatusView
    {
        void OnModelLoaded(ISchemeTmStatus viewModel);
        void OpenVideo(Uri uri);
        void CloseVideoAndDispose();
        void CloseVideo();
    }
}
