/*
 * Presents one video stream as a non-shared document and exposes its loading state, error text and
 * container size for binding. The owner is set with SetOwner, then SetInput sets the title and
 * URI; OnViewLoaded attaches the view. Polling activation calls Resume, which clears the state and
 * opens the URI. The view reports the result back through NotifyOfVideoLoaded or
 * NotifyOfVideoError. Suspend and non-final deactivation close the stream so it can be reopened;
 * final deactivation closes and disposes the media element.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeVideo
{
    [Export(typeof(ISchemeVideoDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RegularDocument(FactoryId = 124, DocumentType = typeof(ISchemeVideoDocument), FactoryName = "Просмотр видео")]
    public sealed class SchemeVideoDocumentViewModel : Document, ISchemeVideoDocument
    {
        private ISchemeSvgDocument _owner;
        private SchemeVideoDocumentView _view;
        private Uri _uri;
        private bool _isVideoLoading;
        private string _videoErrorMessage;
        private double _videoContainerWidth;
        private double _videoContainerHeight;

        public override DialogOptions GetDialogOptions()
        {
            return SchemeDialogOptions.Default;
        }

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.BeforePrologue;

        /// <summary>
        /// Each of these setters raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsVideoLoading
        {
            get => _isVideoLoading;
            private set
            {
                if (_isVideoLoading == value)
                    return;
                _isVideoLoading = value;
                this.OnPropertyChanged(nameof(IsVideoLoading));
            }
        }

        public string VideoErrorMessage
        {
            get => _videoErrorMessage;
            private set
            {
                // Ordinal comparison treats null and empty as different, so the first Resume
                // raises one change as the field moves from null to empty.
                if (string.Equals(_videoErrorMessage, value, StringComparison.Ordinal))
                    return;
                _videoErrorMessage = value;
                this.OnPropertyChanged(nameof(VideoErrorMessage));
            }
        }

        public double VideoContainerWidth
        {
            get => _videoContainerWidth;
            private set
            {
                if (_videoContainerWidth == value)
                    return;
                _videoContainerWidth = value;
                this.OnPropertyChanged(nameof(VideoContainerWidth));
            }
        }

        public double VideoContainerHeight
        {
            get => _videoContainerHeight;
            private set
            {
                if (_videoContainerHeight == value)
                    return;
                _videoContainerHeight = value;
                this.OnPropertyChanged(nameof(VideoContainerHeight));
            }
        }

        [ImportingConstructor]
        public SchemeVideoDocumentViewModel()
        {
            DisplayName = "Просмотр видео";
        }

        public ISchemeVideoDocument SetOwner(ISchemeSvgDocument owner)
        {
            _owner = owner;
            return this;
        }

        /// <summary>
        /// The Uri constructor throws for a malformed or relative string, so uri must be absolute.
        /// </summary>
        public ISchemeVideoDocument SetInput(string name, string uri)
        {
            DisplayName = name;
            _uri = new Uri(uri);
            return this;
        }

        protected override void OnViewLoaded(object view)
        {
            // This throws NullReferenceException when the view does not implement
            // SchemeVideoDocumentView, because _view is used unchecked.
            _view = view as SchemeVideoDocumentView;
            // Resume, Suspend and deactivation all use _view, so this must run before polling
            // activates.
            _view.OnModelLoaded(this);
            base.OnViewLoaded(view);
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            Resume();
        }

        /// <summary>
        /// Size is reset to zero so the container stays collapsed until NotifyOfVideoLoaded reports
        /// the real frame size; every resume reopens the stream from scratch.
        /// </summary>
        public override void Resume()
        {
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

        /// <summary>
        /// Only the last deactivation disposes the element; earlier ones just close it so a later
        /// Resume can reopen the same view.
        /// </summary>
        protected override void OnPollingDeactivated(bool isLast)
        {
            if (isLast)
                _view.CloseVideoAndDispose();
            else
                _view.CloseVideo();
        }

        /// <summary>
        /// Called from the view's MediaFailed handler; the loading flag is cleared so the error
        /// shows instead of the loading state.
        /// </summary>
        public void NotifyOfVideoError(Exception ex)
        {
            IsVideoLoading = false;
            VideoErrorMessage = ex.Message;
            ShowToastError(ex.Message);
            Logger.Error(ex, "Media Error");
        }

        public void NotifyOfVideoLoaded(int videoWidth, int videoHeight)
        {
            // Width is capped at the overview width and height follows the source ratio: a
            // 1920x1080 stream gives ratio 1.777…, and with a cap of 800 the container becomes 800
            // by 450.
            var ratio = (double)videoWidth / videoHeight;
            VideoContainerWidth = Math.Min(videoWidth, CoreVars.OverviewDefaultWidth);
            VideoContainerHeight = VideoContainerWidth / ratio;
            IsVideoLoading = false;
            Logger.Debug($"Video loaded, display as {VideoContainerWidth}:{VideoContainerHeight}");
        }
    }
}
