// Stand-in for the Silverlight Media Framework player (SMFPlayer and the plug-in types Player uses): a renderer
// stand-in that opens the playlist's items and runs the player's hooks (cache provider, manifest, media opened,
// playback position) on a clock. A smooth item's manifest and, as the clock passes their start times, the fragments
// of the selected streams are asked of the selected cache, else of the media host; nothing is decoded.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Plugins.SmoothStreaming;
using Microsoft.SilverlightMediaFramework.Utilities.Metadata;
using Microsoft.Web.Media.SmoothStreaming;

namespace Microsoft.SilverlightMediaFramework.Core
{
    /// <summary>
    /// SMFPlayer.GoToPlaylistItem resets the position and sets the end to the item's Duration. A
    /// path ending in /manifest gets a SmoothStreamingMediaElement, whose cache comes from
    /// SelectAdaptiveCacheProvider, and the element's plug-in. OpenManifest then reads the manifest
    /// asynchronously and drops it if another item was opened meanwhile. Otherwise it fills the
    /// plug-in's CurrentSegment and the element's ManifestInfo, then runs OnManifestReady,
    /// OnMediaOpened and MediaOpened in that order; any other item opens at once. Play starts a
    /// one-second DispatcherTimer that advances the position up to EndPosition, requests fragments
    /// starting in the passed second, and pauses at the end. Fragment times are counted in the
    /// manifest's TimeScale units, ten million per second when it has none.
    /// </summary>
    public enum FeatureVisibility
    {
        Hidden,
        Disabled
    }

    public class PlaylistItem
    {
        public Uri MediaSource { get; set; }

        public TimeSpan Duration { get; set; }

        public List<MetadataItem> CustomMetadata { get; } = new List<MetadataItem>();
    }

    public class SMFPlayer : Control, IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly DispatcherTimer clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private long timeScale;

        public SMFPlayer()
        {
            clock.Tick += (s, e) =>
            {
                var from = PlaybackPosition;
                PlaybackPosition = PlaybackPosition.Add(clock.Interval) < EndPosition ? PlaybackPosition.Add(clock.Interval) : EndPosition;
                RequestFragments(from, PlaybackPosition);
                OnPlaybackPositionChanged();
                if (PlaybackPosition >= EndPosition) Pause();
            };
        }

        /// <summary>Raised once the item is open: a smooth item after its manifest is read and OnManifestReady has run.</summary>
        public event EventHandler MediaOpened;

        public ObservableCollection<PlaylistItem> Playlist { get; } = new ObservableCollection<PlaylistItem>();

        public PlaylistItem CurrentPlaylistItem { get; private set; }

        public MediaPluginState PlayState { get; private set; }

        public IAdaptiveMediaPlugin ActiveAdaptiveMediaPlugin { get; private set; }

        public FeatureVisibility CaptionsVisibility { get; set; }

        /// <summary>
        /// Only stored here: nothing is played, so the level changes no sound, unlike the real
        /// player, where it sets the media volume.
        /// </summary>
        public double VolumeLevel { get; set; }

        public IEnumerable<IMediaStream> AvailableAudioStreams
        {
            get { return Streams(StreamType.Audio); }
        }

        public IEnumerable<IMediaStream> AvailableCaptionStreams
        {
            get { return Streams(StreamType.CC); }
        }

        public ObservableCollection<object> Captions { get; } = new ObservableCollection<object>();

        public TimeSpan EndPosition { get; private set; }

        public TimeSpan PlaybackPosition { get; private set; }

        private IEnumerable<IMediaStream> Streams(StreamType type)
        {
            var plugin = ActiveAdaptiveMediaPlugin as SmoothStreamingMediaPlugin;
            return plugin == null || plugin.CurrentSegment == null ? Enumerable.Empty<IMediaStream>() : plugin.CurrentSegment.AvailableStreams.Where(s => s.Type == type);
        }

        /// <summary>Opens the first item of the playlist when none is open, then plays.</summary>
        public void Play()
        {
            if (CurrentPlaylistItem == null && Playlist.Any())
            {
                GoToPlaylistItem(Playlist.First());
            }
            if (CurrentPlaylistItem == null) return;
            PlayState = MediaPluginState.Playing;
            clock.Start();
        }

        public void Pause()
        {
            clock.Stop();
            PlayState = MediaPluginState.Paused;
        }

        public void Stop()
        {
            clock.Stop();
            PlayState = MediaPluginState.Stopped;
            CurrentPlaylistItem = null;
        }

        /// <summary>Opens the item: a smooth manifest gets the adaptive plug-in and the cache the player selects.</summary>
        public void GoToPlaylistItem(PlaylistItem item)
        {
            CurrentPlaylistItem = item;
            PlaybackPosition = TimeSpan.Zero;
            EndPosition = item.Duration;
            ActiveAdaptiveMediaPlugin = null;
            if (item.MediaSource.AbsolutePath.EndsWith("/manifest", StringComparison.OrdinalIgnoreCase))
            {
                var element = new SmoothStreamingMediaElement();
                ActiveAdaptiveMediaPlugin = new SmoothStreamingMediaPlugin(element);
                element.SmoothStreamingCache = SelectAdaptiveCacheProvider() as ISmoothStreamingCache;
                OpenManifest(item, element);
                return;
            }
            OpenMedia();
        }

        private void OpenMedia()
        {
            OnMediaOpened();
            if (MediaOpened != null) MediaOpened(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the manifest: its duration, the streams of its one segment (the video's tracks also in ManifestInfo),
        /// each stream's fragment start times and URL pattern.
        /// </summary>
        private async void OpenManifest(PlaylistItem item, SmoothStreamingMediaElement element)
        {
            XElement manifest;
            using (var stream = await Retrieve(element.SmoothStreamingCache, item.MediaSource))
            {
                manifest = XDocument.Load(stream).Root;
            }
            if (CurrentPlaylistItem != item) return;
            timeScale = (long?)manifest.Attribute("TimeScale") ?? 10000000;
            EndPosition = TimeSpan.FromSeconds((double)(long)manifest.Attribute("Duration") / timeScale);
            var segment = ((SmoothStreamingMediaPlugin)ActiveAdaptiveMediaPlugin).CurrentSegment;
            var segmentInfo = new SegmentInfo();
            foreach (var index in manifest.Elements("StreamIndex"))
            {
                var type = ((string)index.Attribute("Type")).ToLowerInvariant();
                var stream = new ManifestStream
                {
                    SubType = (string)index.Attribute("Subtype"),
                    Language = (string)index.Attribute("Language"),
                    Name = (string)index.Attribute("Name"),
                    Url = (string)index.Attribute("Url"),
                    Bitrates = index.Elements("QualityLevel").Select(level => (ulong)level.Attribute("Bitrate")).ToList()
                };
                // Captions and subtitles are the caption streams; other text streams are data.
                stream.Type = type == "video" ? StreamType.Video : type == "audio" ? StreamType.Audio
                    : stream.SubType == "CAPT" || stream.SubType == "SUBT" ? StreamType.CC : StreamType.Text;
                // A fragment starts at its t, else where the one before it ends.
                long next = 0;
                foreach (var chunk in index.Elements("c"))
                {
                    var start = (long?)chunk.Attribute("t") ?? next;
                    stream.StartTimes.Add(start);
                    next = start + ((long?)chunk.Attribute("d") ?? 0);
                }
                segment.AvailableStreams.Add(stream);
                if (stream.Type == StreamType.Video)
                {
                    var info = new StreamInfo { Type = System.Windows.Media.MediaStreamType.Video };
                    info.AvailableTracks.AddRange(stream.Bitrates.Select(bitrate => new TrackInfo { Bitrate = bitrate }));
                    segmentInfo.AvailableStreams.Add(info);
                }
            }
            element.ManifestInfo.Segments.Add(segmentInfo);
            element.CurrentSegmentIndex = 0;
            OnManifestReady();
            OpenMedia();
        }

        /// <summary>
        /// Asks for the fragments starting in [from, to): of each selected stream, and of the video at its first
        /// selected track.
        /// </summary>
        private void RequestFragments(TimeSpan from, TimeSpan to)
        {
            var plugin = ActiveAdaptiveMediaPlugin as SmoothStreamingMediaPlugin;
            var element = plugin == null ? null : (SmoothStreamingMediaElement)plugin.VisualElement;
            if (element == null || element.CurrentSegmentIndex == null) return;
            var track = element.ManifestInfo.Segments[element.CurrentSegmentIndex.Value].AvailableStreams.SelectMany(info => info.SelectedTracks).FirstOrDefault();
            var requests = plugin.CurrentSegment.SelectedStreams.Cast<ManifestStream>().Select(stream => new { stream, bitrate = stream.Bitrates.First() }).ToList();
            if (track != null)
            {
                requests.Add(new { stream = plugin.CurrentSegment.AvailableStreams.Cast<ManifestStream>().First(stream => stream.Type == StreamType.Video), bitrate = track.Bitrate });
            }
            long start = (long)(from.TotalSeconds * timeScale), end = (long)(to.TotalSeconds * timeScale);
            foreach (var request in requests)
            {
                foreach (var time in request.stream.StartTimes.Where(time => time >= start && time < end))
                {
                    var path = request.stream.Url.Replace("{bitrate}", request.bitrate.ToString()).Replace("{start time}", time.ToString());
                    // Nothing is decoded, so the answer is not read.
                    _ = Retrieve(element.SmoothStreamingCache, new Uri(CurrentPlaylistItem.MediaSource, path));
                }
            }
        }

        /// <summary>The cache's answer for the uri, else the media host's (off the UI thread: the cache blocks).</summary>
        private static async Task<Stream> Retrieve(ISmoothStreamingCache cache, Uri uri)
        {
            var response = cache == null ? null : await Task.Run(() => cache.EndRetrieve(cache.BeginRetrieve(new CacheRequest(uri), null, null)));
            return response != null ? response.Response : await Http.GetStreamAsync(uri);
        }

        public void SeekToPosition(TimeSpan position)
        {
            PlaybackPosition = position;
            OnPlaybackPositionChanged();
        }

        public void SeekToPosition(double seconds)
        {
            SeekToPosition(TimeSpan.FromSeconds(seconds));
        }

        protected virtual void OnManifestReady()
        {
        }

        protected virtual void OnMediaOpened()
        {
        }

        protected virtual void OnPlaybackPositionChanged()
        {
        }

        protected virtual void OnStreamUnselected(IAdaptiveMediaPlugin mediaPlugin, IMediaStream stream)
        {
        }

        protected virtual object SelectAdaptiveCacheProvider()
        {
            return null;
        }

        public virtual void Dispose()
        {
            Stop();
        }
    }
}

namespace Microsoft.SilverlightMediaFramework.Plugins.Primitives
{
    public enum MediaPluginState
    {
        Stopped,
        Playing,
        Paused
    }

    public enum StreamType
    {
        Audio,
        Video,
        Text,
        CC
    }

    public interface IMediaStream
    {
        StreamType Type { get; }

        string SubType { get; }

        string Language { get; }

        string Name { get; }
    }
}

namespace Microsoft.SilverlightMediaFramework.Plugins
{
    public interface IMediaPlugin
    {
        FrameworkElement VisualElement { get; }
    }

    public interface IAdaptiveMediaPlugin : IMediaPlugin
    {
    }
}

namespace Microsoft.SilverlightMediaFramework.Plugins.SmoothStreaming
{
    /// <summary>A stream of a smooth manifest: its bitrates, fragment start times and fragment URL pattern.</summary>
    internal class ManifestStream : IMediaStream
    {
        public StreamType Type { get; set; }

        public string SubType { get; set; }

        public string Language { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public List<ulong> Bitrates { get; set; }

        public List<long> StartTimes { get; } = new List<long>();
    }

    public class MediaSegment
    {
        public List<IMediaStream> AvailableStreams { get; } = new List<IMediaStream>();

        public List<IMediaStream> SelectedStreams { get; } = new List<IMediaStream>();
    }

    public class SmoothStreamingMediaPlugin : IAdaptiveMediaPlugin
    {
        public SmoothStreamingMediaPlugin(SmoothStreamingMediaElement element)
        {
            VisualElement = element;
        }

        public FrameworkElement VisualElement { get; private set; }

        public MediaSegment CurrentSegment { get; } = new MediaSegment();

        public void ModifySegmentSelectedStreams(MediaSegment segment, IEnumerable<IMediaStream> streamsToSelect, IEnumerable<IMediaStream> streamsToUnselect)
        {
            foreach (var stream in streamsToUnselect.ToArray()) segment.SelectedStreams.Remove(stream);
            segment.SelectedStreams.AddRange(streamsToSelect.Where(s => s != null));
        }
    }
}

namespace Microsoft.SilverlightMediaFramework.Utilities.Metadata
{
    public class MetadataItem
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }
}
