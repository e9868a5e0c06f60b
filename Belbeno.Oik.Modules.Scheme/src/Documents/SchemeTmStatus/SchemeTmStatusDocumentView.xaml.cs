/*
 * Plays a video stream in an FFME media element for the status document and reports results to the
 * view model. The constructor sets playback and low-latency options before any media is opened.
 * OnModelLoaded must be called before media opens, because the opened and failed handlers use the
 * stored view model. Opening and closing start asynchronous work and return at once.
 * CloseVideoAndDispose waits for the close and then releases the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Utils;
using Unosquare.FFME;
using Unosquare.FFME.Common;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmStatus
{
    /// <summary>
    /// Interaction logic for SchemeTmStatusDocumentView.xaml
    /// </summary>
    public partial class SchemeTmStatusDocumentView : UserControl
    {
        private ISchemeTmStatusDocument _viewModel;

        public SchemeTmStatusDocumentView()
        {
            InitializeComponent();
            RegisterVideoOptions();
        }

        private void RegisterVideoOptions()
        {
            // Play starts playback as soon as media is ready. Manual means unloading the control
            // leaves the stream as it is, so closing is done only through the methods below.
            MediaElement.LoadedBehavior = MediaPlaybackState.Play;
            MediaElement.UnloadedBehavior = MediaPlaybackState.Manual;

            MediaElement.MediaInitializing += (_, e) =>
            {
                // Очередной хитрый хак https://github.com/unosquare/ffmediaelement/issues/451
                // https://stackoverflow.com/questions/36385654/buffering-ffmpeg-rtsp-stream-takes-more-than-10-seconds
                e.Configuration.GlobalOptions.EnableReducedBuffering = true;
                e.Configuration.GlobalOptions.FlagNoBuffer = true;
                // A zero analyze duration cuts stream probing to shorten startup, and the
                // ten-second read timeout limits how long a stalled read blocks.
                e.Configuration.GlobalOptions.MaxAnalyzeDuration = TimeSpan.Zero;
                e.Configuration.ReadTimeout = TimeSpan.FromSeconds(10);
            };
        }

        public void OnModelLoaded(ISchemeTmStatusDocument viewModel)
        {
            _viewModel = viewModel;

            RegisterVideoEvents();
            RegisterVideoLogging();
        }

        private void RegisterVideoEvents()
        {
            MediaElement.MediaOpened += (_, _) =>
            {
                // The natural dimensions are only known once the media has opened, so they are
                // read inside this handler.
                _viewModel.NotifyOfVideoLoaded(MediaElement.NaturalVideoWidth, MediaElement.NaturalVideoHeight);
            };

            MediaElement.MediaFailed += (_, e) =>
            {
                _viewModel.NotifyOfVideoError(e.ErrorException);
            };
        }

        private void RegisterVideoLogging()
        {
            // This event is static, so the handler receives FFmpeg messages from every media
            // element, not only this one.
            Unosquare.FFME.MediaElement.FFmpegMessageLogged += (_, e) =>
            {
                // This frequent message is dropped so it does not flood the debug log.
                if (e.Message.ContainsIgnoreCase("Using non-standard frame rate"))
                    return;

                Serilog.Log.Debug($"FFmpeg MSG {e.Message}");
            };

            MediaElement.MessageLogged += (_, e) =>
            {
                Serilog.Log.Debug($"MediaElement MSG {e.Message}");
            };
        }


        public void OpenVideo(Uri uri)
        {
            // The returned task is discarded, so completion is reported only through the
            // MediaOpened or MediaFailed handlers.
            _ = MediaElement.Open(uri);
        }

        public void CloseVideo()
        {
            _ = MediaElement.Close();
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The finally block disposes the element
        /// even when Close throws.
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
