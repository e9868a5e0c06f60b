/*
 * View contract that receives its model, opens a video URI, and closes the video with or without
 * disposing.
 */
using System;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
	public interface ISchemeVideoView
	{
		void OnModelLoaded(ISchemeVideo viewModel);
		void OpenVideo(Uri uri);
		void CloseVideoAndDispose();
		void CloseVideo();
	}
}
