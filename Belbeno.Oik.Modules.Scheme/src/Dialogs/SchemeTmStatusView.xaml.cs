/*
 * Code-behind for a WPF control that plays a video stream with the FFME MediaElement for a status
 * dialog. The constructor sets up playback and low-latency FFmpeg options. OnModelLoaded stores
 * the view model and wires the open, failure and logging events to it, and the view model drives
 * opening and closing through this view.
 */
using System;
using System.Windows.Controls;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Serilog;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using static Belbeno.Oik.Utils.StringExtensions;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для SchemeTmStatusView.xaml
    /// </summary>
    public partial class SchemeTmStatusView : UserControl, ISchemeTmStatusView
    {
        private ISchemeTmStatus _viewModel;

        public SchemeTmStatusView()
        {
            InitializeComponent();
            RegisterVideoOptions();
        }

        /// <summary>
        /// Media starts playing as soon as it loads, and unloading the control leaves playback
        /// state to explicit calls. Each media initialization asks FFmpeg for reduced buffering, no
        /// input buffer and no stream analysis time, and sets a 10-second read timeout.
        /// </summary>
        private void RegisterVideoOptions()
        {
            MediaElement.LoadedBehavior = MediaPlaybackState.Play;
            MediaElement.UnloadedBehavior = MediaPlaybackState.Manual;

            MediaElement.MediaInitializing += (_, e) =>
            {
                e.Configuration.GlobalOptions.EnableReducedBuffering = true;
                e.Configuration.GlobalOptions.FlagNoBuffer = true;
                e.Configuration.GlobalOptions.MaxAnalyzeDuration = TimeSpan.Zero;
                e.Configuration.ReadTimeout = TimeSpan.FromSeconds(10);
            };
        }

        /// <summary>
        /// Must be called before a video opens, since the event handlers use _viewModel. Each call
        /// attaches the handlers again.
        /// </summary>
        public void OnModelLoaded(ISchemeTmStatus viewModel)
        {
            _viewModel = viewModel;
            RegisterVideoEvents();
            RegisterVideoLogging();
        }

        private void RegisterVideoEvents()
        {
            // Passes the video's natural pixel size to the view model once the media opens.
            MediaElement.MediaOpened += (_, _) =>
            {
                _viewModel.NotifyOfVideoLoaded(
                    MediaElement.NaturalVideoWidth,
                    MediaElement.NaturalVideoHeight
                );
            };

            MediaElement.MediaFailed += (_, e) =>
            {
                _viewModel.NotifyOfVideoError(e.ErrorException);
            };
        }

        private void RegisterVideoLogging()
        {
            // FFmpegMessageLogged is a static event, so this handler receives messages from every
            // MediaElement instance. Messages about a non-standard frame rate are dropped, and the
            // rest are logged at debug level.
            Unosquare.FFME.MediaElement.FFmpegMessageLogged += (_, e) =>
            {
                if (e.Message.ContainsIgnoreCase("Using non-standard frame rate"))
                {
                    return;
                }

                Log.Debug($"FFmpeg MSG {e.Message}");
            };

            MediaElement.MessageLogged += (_, e) =>
            {
                Log.Debug($"MediaElement MSG {e.Message}");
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

        /// <summary>
        /// Close is awaited before Dispose, and the finally block disposes the element even if
        /// closing throws.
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
