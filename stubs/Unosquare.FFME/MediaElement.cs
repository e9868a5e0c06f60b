// Stand-in for Unosquare.FFME (ffme.win): the MediaElement the scheme video views use, playing the
// stream through WPF's own media element (the FFmpeg options are taken; WPF's engine does not use them).
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState { Manual, Play }

    public sealed class GlobalOptions
    {
        public bool EnableReducedBuffering { get; set; }
        public bool FlagNoBuffer { get; set; }
        public TimeSpan MaxAnalyzeDuration { get; set; }
    }

    public sealed class ContainerConfiguration
    {
        public GlobalOptions GlobalOptions { get; } = new();
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromSeconds(30);
    }

    public class MediaInitializingEventArgs : EventArgs
    {
        internal MediaInitializingEventArgs(ContainerConfiguration configuration) => Configuration = configuration;

        public ContainerConfiguration Configuration { get; }
    }

    public class MediaOpenedEventArgs : EventArgs { }

    public class MediaFailedEventArgs : EventArgs
    {
        internal MediaFailedEventArgs(Exception errorException) => ErrorException = errorException;
        public Exception ErrorException { get; }
    }

    public class MediaLogMessageEventArgs : EventArgs
    {
        internal MediaLogMessageEventArgs(string message) => Message = message;
        public string Message { get; }
    }
}

namespace Unosquare.FFME
{
    public class MediaElement : UserControl, IDisposable
    {
        readonly System.Windows.Controls.MediaElement _player = new() { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Manual };
        bool _disposed;

        public MediaElement()
        {
            Content = _player;
            _player.MediaOpened += (_, _) =>
            {
                Log($"Media opened: {_player.Source}");
                MediaOpened?.Invoke(this, new MediaOpenedEventArgs());
            };
            _player.MediaFailed += (_, e) =>
            {
                Log($"Media failed: {e.ErrorException?.Message}");
                MediaFailed?.Invoke(this, new MediaFailedEventArgs(e.ErrorException));
            };
            Unloaded += (_, _) =>
            {
                if (UnloadedBehavior == MediaPlaybackState.Play) _player.Play();
            };
        }

        /// <summary>Raised with the messages of the media engine (none come from this engine).</summary>
        public static event EventHandler<MediaLogMessageEventArgs> FFmpegMessageLogged;

        public event EventHandler<MediaLogMessageEventArgs> MessageLogged;
        public event EventHandler<MediaInitializingEventArgs> MediaInitializing;
        public event EventHandler<MediaOpenedEventArgs> MediaOpened;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public MediaPlaybackState LoadedBehavior { get; set; } = MediaPlaybackState.Manual;
        public MediaPlaybackState UnloadedBehavior { get; set; } = MediaPlaybackState.Manual;

        public int NaturalVideoWidth => _player.NaturalVideoWidth;
        public int NaturalVideoHeight => _player.NaturalVideoHeight;

        public Task<bool> Open(Uri uri)
        {
            if (_disposed) return Task.FromResult(false);
            // Unlike FFME, which opens the container with the options that MediaInitializing
            // handlers set on this configuration, this stub passes a new configuration on each
            // call and then discards it.
            MediaInitializing?.Invoke(this, new MediaInitializingEventArgs(new ContainerConfiguration()));
            Log($"Opening {uri}");
            _player.Source = uri;
            if (LoadedBehavior == MediaPlaybackState.Play) _player.Play();
            // The stub returns true at once, before the media has opened. An open that fails shows
            // up only later, through MediaFailed.
            return Task.FromResult(true);
        }

        public Task<bool> Close()
        {
            if (_player.Source != null) Log($"Closing {_player.Source}");
            _player.Stop();
            _player.Close();
            _player.Source = null;
            return Task.FromResult(true);
        }

        void Log(string message) => MessageLogged?.Invoke(this, new MediaLogMessageEventArgs(message));

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _player.Close();
        }
    }
}
