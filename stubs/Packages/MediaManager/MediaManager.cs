// Stand-in for the MediaManager plugin: one shared player that "streams" an audio URL (it loads it
// from the server), shows on the phone what it plays, and finishes after the track's length (read
// from a WAV header, else taken at 128 kbit/s) unless it is stopped first.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Media;

namespace MediaManager
{
    public enum MediaPlayerState { Stopped, Buffering, Playing, Failed }

    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation
    {
        static readonly HttpClient _http = new HttpClient();
        CancellationTokenSource _playing;

        public MediaPlayerState State { get; private set; }

        public string MediaUri { get; private set; }

        public event EventHandler<MediaItemEventArgs> MediaItemFinished;

        public async Task Play(string uri)
        {
            await Stop();
            var playing = _playing = new CancellationTokenSource();
            MediaUri = uri;
            State = MediaPlayerState.Buffering;
            byte[] data;
            try
            {
                // The whole file is downloaded before the state turns to Playing, where the real
                // plugin streams it.
                data = await _http.GetByteArrayAsync(uri);
            }
            catch
            {
                State = MediaPlayerState.Failed;
                throw;
            }
            if (playing.IsCancellationRequested)
                return;
            State = MediaPlayerState.Playing;
            Stubs.Phone.Show("audio: in riproduzione " + uri);
            _ = Finish(playing, uri, Length(data));
        }

        public Task Stop()
        {
            if (_playing != null && State != MediaPlayerState.Stopped)
                Stubs.Phone.Show("audio: fermato " + MediaUri);
            _playing?.Cancel();
            _playing = null;
            State = MediaPlayerState.Stopped;
            return Task.CompletedTask;
        }

        async Task Finish(CancellationTokenSource playing, string uri, TimeSpan length)
        {
            try
            {
                await Task.Delay(length, playing.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            _playing = null;
            State = MediaPlayerState.Stopped;
            Stubs.Phone.Show("audio: finito " + uri);
            MediaItemFinished?.Invoke(this, new MediaItemEventArgs(uri));
        }

        /// <summary>
        /// The real player takes the length from the decoded media. Here a WAV file runs for its
        /// data after a 44-byte header divided by its byte rate, and any other file is taken at 128
        /// kbit/s, so 480,000 bytes give 30 seconds.
        /// </summary>
        static TimeSpan Length(byte[] data)
        {
            if (data.Length > 44 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
            {
                int byteRate = BitConverter.ToInt32(data, 28);
                if (byteRate > 0)
                    return TimeSpan.FromSeconds((data.Length - 44) / (double)byteRate);
            }
            return TimeSpan.FromSeconds(data.Length / (128000 / 8.0));
        }
    }

    public static class MediaManagerExtensions
    {
        public static bool IsPlaying(this MediaManagerImplementation manager) => manager.State == MediaPlayerState.Playing;

        /// <summary>Loaded and ready: the track is being played.</summary>
        public static bool IsPrepared(this MediaManagerImplementation manager) => manager.State == MediaPlayerState.Playing;

        public static bool IsBuffering(this MediaManagerImplementation manager) => manager.State == MediaPlayerState.Buffering;
    }
}

namespace MediaManager.Media
{
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(string mediaUri) => MediaUri = mediaUri;

        public string MediaUri { get; }
    }
}
