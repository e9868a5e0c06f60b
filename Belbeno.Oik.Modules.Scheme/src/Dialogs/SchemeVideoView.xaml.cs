/*
 * WPF view that plays a video stream through an FFME media element and reports the outcome to the
 * view model. The constructor sets playback and low-latency options. OnModelLoaded stores the view
 * model and subscribes the load, error and logging handlers, and the view model drives the open
 * and close methods.
 */
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    public partial class SchemeVideoView : UserControl, ISchemeVideoView, IComponentConnector
    {
        ISchemeVideo _viewModel;

        public SchemeVideoView()
        {
            InitializeComponent();

            RegisterVideoOptions();
        }

        void RegisterVideoOptions()
        {
            // Media starts playing as soon as the element loads, while unloading leaves playback
            // to the explicit close calls.
            MediaElement.LoadedBehavior = Unosquare.FFME.Common.MediaPlaybackState.Play;
            MediaElement.UnloadedBehavior = Unosquare.FFME.Common.MediaPlaybackState.Manual;
            MediaElement.MediaInitializing += (_, e) =>
            {
                // Buffering is reduced and stream analysis is skipped so playback starts quickly;
                // reads give up after 10 seconds.
                e.Configuration.GlobalOptions.EnableReducedBuffering = true;
                e.Configuration.GlobalOptions.FlagNoBuffer = true;
                e.Configuration.GlobalOptions.MaxAnalyzeDuration = TimeSpan.Zero;
                e.Configuration.ReadTimeout = TimeSpan.FromSeconds(10);
            };
        }

        public void OnModelLoaded(ISchemeVideo viewModel)
        {
            _viewModel = viewModel;

            RegisterVideoEvents();
            RegisterVideoLogging();
        }

        void RegisterVideoEvents()
        {
            // These handlers call _viewModel, so OnModelLoaded must run before a video is opened.
            MediaElement.MediaOpened += (_, __) =>
            {
                _viewModel.NotifyOfVideoLoaded(MediaElement.NaturalVideoWidth, MediaElement.NaturalVideoHeight);
            };

            MediaElement.MediaFailed += (_, e) =>
            {
                _viewModel.NotifyOfVideoError(e.ErrorException);
            };
        }

        void RegisterVideoLogging()
        {
            // This handler is subscribed on the type rather than on this element, and repeated
            // frame-rate notices are dropped to keep the debug log readable.
            Unosquare.FFME.MediaElement.FFmpegMessageLogged += (_, e) =>
            {
                if (e.Message.ContainsIgnoreCase("Using non-standard frame rate"))
                    return; // flood
                Serilog.Log.Debug("FFmpeg MSG " + e.Message);
            };

            MediaElement.MessageLogged += (_, e) =>
            {
                Serilog.Log.Debug("MediaElement MSG " + e.Message);
            };
        }

        public void OpenVideo(Uri uri)
        {
            MediaElement.Open(uri);
        }

        public void CloseVideo()
        {
            MediaElement.Close();
        }

        public async void CloseVideoAndDispose()
        {
            try
            {
                await MediaElement.Close();
            }
            finally
            {
                // Disposal sits in finally so the element is released even when closing throws.
                MediaElement.Dispose();
            }
        }

    }
}
