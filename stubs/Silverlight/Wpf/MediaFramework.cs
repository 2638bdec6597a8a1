// Stand-in for the Silverlight Media Framework player (SMFPlayer and the plug-in types Player uses): a renderer
// stand-in that opens the playlist's items and runs the player's hooks (cache provider, manifest, media opened,
// playback position) on a clock; no media is fetched or decoded.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Plugins.SmoothStreaming;
using Microsoft.SilverlightMediaFramework.Utilities.Metadata;
using Microsoft.Web.Media.SmoothStreaming;

namespace Microsoft.SilverlightMediaFramework.Core
{
    public enum FeatureVisibility
    {
        Visible,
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
        private readonly DispatcherTimer clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public SMFPlayer()
        {
            clock.Tick += (s, e) =>
            {
                PlaybackPosition = PlaybackPosition.Add(clock.Interval) < EndPosition ? PlaybackPosition.Add(clock.Interval) : EndPosition;
                OnPlaybackPositionChanged();
                if (PlaybackPosition >= EndPosition) Pause();
            };
        }

        public ObservableCollection<PlaylistItem> Playlist { get; } = new ObservableCollection<PlaylistItem>();

        public PlaylistItem CurrentPlaylistItem { get; private set; }

        public MediaPluginState PlayState { get; private set; }

        public IAdaptiveMediaPlugin ActiveAdaptiveMediaPlugin { get; private set; }

        public FeatureVisibility CaptionsVisibility { get; set; }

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
                OnManifestReady();
            }
            OnMediaOpened();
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
