/*
 * Dialog view model that shows one video stream and tracks its loading state, error text and
 * display size for binding. Callers configure it with SetOwner and SetInput, and the loaded view
 * is stored and given this model. Polling activation opens the video and deactivation closes it,
 * after which the view reports back through NotifyOfVideoLoaded or NotifyOfVideoError.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using static System.Math;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Serilog;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    /// <summary>
    /// NonShared creation gives every import its own instance, so each video dialog keeps separate
    /// state.
    /// </summary>
    [Export(typeof(ISchemeVideo)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeVideoViewModel : Document, ISchemeVideo
    {
        ISchemeSvgCimDocument _owner;
        ISchemeVideoView _view;
        Uri _uri;

        [ImportingConstructor]
        public SchemeVideoViewModel()
        {
            DisplayName = "Просмотр видео";
        }

        public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.StartAfterDrawing;

        /// <summary>
        /// Returns this so the setup calls can be chained.
        /// </summary>
        public ISchemeVideo SetOwner(ISchemeSvgCimDocument owner)
        {
            _owner = owner;
            return this;
        }

        public ISchemeVideo SetInput(string name, string uri)
        {
            DisplayName = name;
            // A string that is not an absolute URI makes the Uri constructor throw here rather
            // than when playback starts.
            _uri = new Uri(uri);
            return this;
        }

        protected override void OnViewLoaded(object view)
        {
            // Every open and close call goes through _view, so those calls rely on the view having
            // loaded first.
            _view = view as ISchemeVideoView;
            _view.OnModelLoaded(this);
            base.OnViewLoaded(view);
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            Resume();
        }

        public override void Resume()
        {
            // Each resume clears the previous error and size so the dialog shows loading until the
            // view reports a result.
            IsVideoLoading = true;
            VideoErrorMessage = string.Empty;
            VideoContainerWidth = 0;
            VideoContainerHeight = 0;

            _view.OpenVideo(_uri);
        }

        public override void Suspend()
        {
            _view.CloseVideo();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            // Only the final deactivation disposes the media element; earlier ones just close it
            // so Resume can reopen the same view.
            if (isLast)
                _view.CloseVideoAndDispose();
            else
                _view.CloseVideo();
        }

        bool _isVideoLoading;
        public bool IsVideoLoading
        {
            get => _isVideoLoading;
            private set
            {
                // Change notifications are raised only when the value actually changes.
                if (_isVideoLoading == value)
                    return;
                _isVideoLoading = value;
                OnPropertyChanged(nameof(IsVideoLoading));
            }
        }

        string _videoErrorMessage;
        public string VideoErrorMessage
        {
            get => _videoErrorMessage;
            private set
            {
                if (string.Equals(_videoErrorMessage, value, StringComparison.Ordinal))
                    return;
                _videoErrorMessage = value;
                OnPropertyChanged(nameof(VideoErrorMessage));
            }
        }

        double _videoContainerWidth;
        public double VideoContainerWidth
        {
            get => _videoContainerWidth;
            private set
            {
                if (_videoContainerWidth == value)
                    return;
                _videoContainerWidth = value;
                OnPropertyChanged(nameof(VideoContainerWidth));
            }
        }

        double _videoContainerHeight;
        public double VideoContainerHeight
        {
            get => _videoContainerHeight;
            private set
            {
                if (_videoContainerHeight == value)
                    return;
                _videoContainerHeight = value;
                OnPropertyChanged(nameof(VideoContainerHeight));
            }
        }

        public void NotifyOfVideoError(Exception ex)
        {
            IsVideoLoading = false;
            VideoErrorMessage = ex.Message;
            ShowToastError(ex.Message);
            Logger.Error(ex, "Media Error");
        }

        public void NotifyOfVideoLoaded(int videoWidth, int videoHeight)
        {
            double aspectRatio = (double) videoWidth / videoHeight;
            // Width is capped at CoreVars.OverviewDefaultWidth and height follows the source
            // aspect ratio: a 1920×1080 video with a cap of 960 displays at 960×540, while a
            // 640-wide video keeps its own width.
            VideoContainerWidth = Min(videoWidth, CoreVars.OverviewDefaultWidth);
            VideoContainerHeight = VideoContainerWidth / aspectRatio;
            IsVideoLoading = false;
            Logger.Debug($"Video loaded, display as {VideoContainerWidth}:{VideoContainerHeight}");
        }
    }
}
