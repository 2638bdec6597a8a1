// Stand-in for the IIS Smooth Streaming client (Microsoft.Web.Media.SmoothStreaming): the cache contract that
// the offline store implements and the media element that asks it (a renderer stand-in: nothing is decoded).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public interface ISmoothStreamingCache
    {
        IAsyncResult BeginRetrieve(CacheRequest request, AsyncCallback callback, object state);

        CacheResponse EndRetrieve(IAsyncResult ar);

        IAsyncResult BeginPersist(CacheRequest request, CacheResponse response, AsyncCallback callback, object state);

        bool EndPersist(IAsyncResult ar);

        void OpenMedia(Uri manifestUri);

        void CloseMedia(Uri manifestUri);
    }

    /// <summary>A request of the media element for a manifest or a fragment.</summary>
    public class CacheRequest
    {
        public CacheRequest(Uri canonicalUri)
        {
            CanonicalUri = canonicalUri;
        }

        public Uri CanonicalUri { get; private set; }
    }

    /// <summary>
    /// A response of the media host, as the cache keeps it: WriteTo stores it in a stream, and the
    /// (Stream, bool) constructor reads such a stored response back.
    /// </summary>
    public class CacheResponse
    {
        public CacheResponse(long contentLength, string contentType, WebHeaderCollection headers, Stream response, HttpStatusCode statusCode, string statusDescription, DateTime timestamp, bool isSuccess)
        {
            ContentLength = contentLength;
            ContentType = contentType;
            Headers = headers ?? new WebHeaderCollection();
            Response = response;
            StatusCode = statusCode;
            StatusDescription = statusDescription;
            Timestamp = timestamp;
        }

        public CacheResponse(Stream storedResponse, bool isSuccess)
        {
            var reader = new BinaryReader(storedResponse);
            ContentLength = reader.ReadInt64();
            ContentType = reader.ReadString();
            Headers = new WebHeaderCollection();
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                Headers[reader.ReadString()] = reader.ReadString();
            }
            StatusCode = (HttpStatusCode)reader.ReadInt32();
            StatusDescription = reader.ReadString();
            Timestamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            Response = new MemoryStream(reader.ReadBytes((int)ContentLength));
        }

        public long ContentLength { get; set; }

        public string ContentType { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public Stream Response { get; set; }

        public HttpStatusCode StatusCode { get; private set; }

        public string StatusDescription { get; private set; }

        public DateTime Timestamp { get; private set; }

        public void WriteTo(Stream stream)
        {
            var body = new MemoryStream();
            Response.CopyTo(body);
            var writer = new BinaryWriter(stream);
            writer.Write(body.Length);
            writer.Write(ContentType ?? string.Empty);
            writer.Write(Headers.Count);
            foreach (string key in Headers.AllKeys)
            {
                writer.Write(key);
                writer.Write(Headers[key]);
            }
            writer.Write((int)StatusCode);
            writer.Write(StatusDescription ?? string.Empty);
            writer.Write(Timestamp.Ticks);
            writer.Write(body.ToArray());
            writer.Flush();
        }
    }

    public class SmoothStreamingMediaElement : System.Windows.FrameworkElement
    {
        /// <summary>
        /// Nothing here reads this cache or raises MediaOpened. The real element asks its cache for
        /// manifests and fragments and raises MediaOpened once the media opens.
        /// </summary>
        public ISmoothStreamingCache SmoothStreamingCache { get; set; }

        /// <summary>Index of the playing segment of the manifest; null until a manifest is read.</summary>
        public int? CurrentSegmentIndex { get; set; }

        public ManifestInfo ManifestInfo { get; } = new ManifestInfo();

        public event System.Windows.RoutedEventHandler MediaOpened;
    }

    public class ManifestInfo
    {
        public List<SegmentInfo> Segments { get; } = new List<SegmentInfo>();
    }

    public class SegmentInfo
    {
        public List<StreamInfo> AvailableStreams { get; } = new List<StreamInfo>();
    }

    public class StreamInfo
    {
        public System.Windows.Media.MediaStreamType Type { get; set; }

        public List<TrackInfo> AvailableTracks { get; } = new List<TrackInfo>();

        public List<TrackInfo> SelectedTracks { get; } = new List<TrackInfo>();

        public void SelectTracks(IList<TrackInfo> tracks, bool flushBuffer)
        {
            SelectedTracks.Clear();
            SelectedTracks.AddRange(tracks);
        }
    }

    public class TrackInfo
    {
        public ulong Bitrate { get; set; }
    }
}

namespace System.Windows.Media
{
    public enum MediaStreamType
    {
        /// <summary>
        /// Only Video is defined here. Silverlight's MediaStreamType also has Audio and Script.
        /// </summary>
        Video
    }
}
