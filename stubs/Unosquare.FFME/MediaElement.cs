// Stand-in for Unosquare.FFME (ffme.win): the MediaElement the scheme video views use, playing the
// stream through WPF's own media element (the FFmpeg options are taken and kept, WPF's engine does not use them).
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState { Manual, Play, Close, Pause, Stop }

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
        internal MediaInitializingEventArgs(ContainerConfiguration configuration, string url)
        {
            Configuration = configuration;
            Url = url;
        }

        public ContainerConfiguration Configuration { get; }
        public string Url { get; }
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
            Unloaded += (_, _) => Apply(UnloadedBehavior);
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
        public Uri Source => _player.Source;

        public ContainerConfiguration Configuration { get; private set; } = new();

        public Task<bool> Open(Uri uri)
        {
            if (_disposed) return Task.FromResult(false);
            Configuration = new ContainerConfiguration();
            MediaInitializing?.Invoke(this, new MediaInitializingEventArgs(Configuration, uri?.ToString()));
            Log($"Opening {uri}");
            _player.Source = uri;
            if (LoadedBehavior == MediaPlaybackState.Play) _player.Play();
            return Task.FromResult(true);
        }

        public Task<bool> Play()
        {
            _player.Play();
            return Task.FromResult(true);
        }

        public Task<bool> Pause()
        {
            _player.Pause();
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            _player.Stop();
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

        void Apply(MediaPlaybackState state)
        {
            switch (state)
            {
                case MediaPlaybackState.Play: _player.Play(); break;
                case MediaPlaybackState.Pause: _player.Pause(); break;
                case MediaPlaybackState.Stop: _player.Stop(); break;
                case MediaPlaybackState.Close: Close(); break;
            }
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
