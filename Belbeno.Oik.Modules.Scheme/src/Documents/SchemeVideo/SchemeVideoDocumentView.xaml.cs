/*
 * Plays a video through an FFME media element and reports its outcome to the attached video
 * document. The constructor sets low-latency FFmpeg options for every open. OnModelLoaded stores
 * the view model and hooks the open, failure and logging events, so it must run before media
 * opens; the handlers dereference the stored model. The view model then drives playback through
 * OpenVideo, CloseVideo and CloseVideoAndDispose.
 */
using System;
using System.Windows.Controls;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Utils;
using Serilog;
using Unosquare.FFME;
using Unosquare.FFME.Common;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeVideo
{
    public partial class SchemeVideoDocumentView : UserControl
    {
        /// <summary>
        /// Assigned only in OnModelLoaded; the MediaOpened and MediaFailed handlers read it without
        /// a null check.
        /// </summary>
        private ISchemeVideoDocument _viewModel;

        public SchemeVideoDocumentView()
        {
            InitializeComponent();
            RegisterVideoOptions();
        }

        private void RegisterVideoOptions()
        {
            // Play starts playback once media is loaded; Manual leaves the stream running when the
            // control unloads, so closing is left to CloseVideo or CloseVideoAndDispose.
            MediaElement.LoadedBehavior = MediaPlaybackState.Play;
            MediaElement.UnloadedBehavior = MediaPlaybackState.Manual;
            // Raised on each open before the input is read, so these settings apply to every
            // OpenVideo call, including reopenings after Resume.
            MediaElement.MediaInitializing += (_, e) =>
            {
                // Disabling buffering and stream analysis shortens the delay before the first
                // frame; the 10 second read timeout bounds how long a stalled read may block.
                e.Configuration.GlobalOptions.EnableReducedBuffering = true;
                e.Configuration.GlobalOptions.FlagNoBuffer = true;
                e.Configuration.GlobalOptions.MaxAnalyzeDuration = TimeSpan.Zero;
                e.Configuration.ReadTimeout = TimeSpan.FromSeconds(10);
            };
        }

        public void OnModelLoaded(ISchemeVideoDocument viewModel)
        {
            _viewModel = viewModel;

            RegisterVideoEvents();
            RegisterVideoLogging();
        }

        private void RegisterVideoEvents()
        {
            MediaElement.MediaOpened += (_, _) =>
            {
                _viewModel.NotifyOfVideoLoaded(MediaElement.NaturalVideoWidth, MediaElement.NaturalVideoHeight);
            };
            MediaElement.MediaFailed += (_, e) =>
            {
                _viewModel.NotifyOfVideoError(e.ErrorException);
            };
        }

        private void RegisterVideoLogging()
        {
            // This event is static, so the handler receives messages from every FFME element in
            // the process, and each OnModelLoaded call adds one more handler.
            Unosquare.FFME.MediaElement.FFmpegMessageLogged += (_, e) =>
            {
                // This one recurring message is dropped before it reaches the debug log.
                if (e.Message.ContainsIgnoreCase("Using non-standard frame rate"))
                    return;
                Log.Debug("FFmpeg MSG " + e.Message);
            };
            MediaElement.MessageLogged += (_, e) => Log.Debug("MediaElement MSG " + e.Message);
        }

        public void OpenVideo(Uri uri)
        {
            MediaElement.Open(uri);
        }

        public void CloseVideo()
        {
            MediaElement.Close();
        }

        /// <summary>
        /// Being async void, callers cannot await it; the finally block disposes the element even
        /// when Close throws.
        /// </summary>
        public async void CloseVideoAndDispose()
        {
            try
            {
                await MediaElement.Close();
            }
            finally
            {
                MediaElement.Dispose();
            }
        }
    }
}
