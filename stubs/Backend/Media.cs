// Back end replacement (stand-in for the servers of the video-rental service that cannot be had): the media host, serving the smooth presentations, plain files and posters the catalogue names.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace MelnoDex.Backend;

public record MediaFile(byte[] Bytes, string ContentType);

public class Media(Store store)
{
    private const long TimeScale = 10000000;
    private const string VideoCodecData = "000000016742C01E95A0500BFDCD400000030040000009A3C58BA80000000168CE3C80";
    private static readonly Regex FragmentPath = new(@"^(.+\.ism)/QualityLevels\((\d+)\)/Fragments\(([^=]+)=(\d+)\)$", RegexOptions.IgnoreCase);
    private readonly ConcurrentDictionary<string, byte[]> files = new();

    private MediaSettings Settings => store.Data.Media;

    private static string PathOf(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath.ToLowerInvariant() : null;

    /// <summary>
    /// The presentation a catalogue URL names: a movie's own (its length, its PlayReady header)
    /// or a trailer, clip or bonus (ClipSeconds, clear).
    /// </summary>
    private (Movie Movie, List<long> Durations, bool Protected)? FindPresentation(string ismPath)
    {
        var manifest = ismPath.ToLowerInvariant() + "/manifest";
        foreach (var m in store.Data.Catalogue)
        {
            if (new[] { m.Streaming, m.Download, m.DownloadMac }.Any(u => PathOf(u) == manifest))
                return (m, Durations(m.MediaSeconds ?? Settings.MovieSeconds), true);
            if (new[] { m.Trailer, m.OneMinuteBefore, m.TwoMinutesAfter }.Concat(m.Bonuses.Select(b => b.Url)).Any(u => PathOf(u) == manifest))
                return (m, Durations(Settings.ClipSeconds), false);
        }
        return null;
    }

    private List<long> Durations(int seconds)
    {
        var result = new List<long>();
        for (long start = 0, end = seconds * TimeScale, d = Settings.FragmentSeconds * TimeScale; start < end; start += d)
            result.Add(Math.Min(d, end - start));
        return result;
    }

    // Tracks: name (distinct per track, as PIFFAssetManager needs), type, language, bitrates.
    private IEnumerable<(string Name, string Type, string Language, long[] Bitrates)> Tracks() =>
        new[] { ("video", "video", (string)null, Settings.Video.Select(v => v.Bitrate).ToArray()) }
            .Concat(Settings.Audio.Select(l => ("audio_" + l, "audio", l, new long[] { Settings.AudioBitrate })))
            .Concat(Settings.Text.Select(l => ("text_" + l, "text", l, new long[] { Settings.TextBitrate })));

    /// <summary>
    /// Answers a path of the media host; null when the catalogue names nothing there.
    /// </summary>
    public MediaFile Find(string path, string host)
    {
        var lower = path.ToLowerInvariant();
        // The application package the client was installed from (its auto-update reads Last-Modified).
        if (lower == "/clientbin/melnodex.xap")
            return new MediaFile(files.GetOrAdd(lower, _ => new byte[4096]), "application/x-silverlight-app");
        if (lower.EndsWith("/manifest"))
        {
            var p = FindPresentation(path[..^9]);
            return p == null ? null : new MediaFile(Encoding.UTF8.GetBytes(Manifest(p.Value.Movie, p.Value.Durations, p.Value.Protected, host)), "text/xml; charset=utf-8");
        }
        var fragment = FragmentPath.Match(path);
        if (fragment.Success)
        {
            var p = FindPresentation(fragment.Groups[1].Value);
            var track = Tracks().FirstOrDefault(t => t.Name == fragment.Groups[3].Value);
            var bitrate = long.Parse(fragment.Groups[2].Value);
            var start = long.Parse(fragment.Groups[4].Value);
            // Fragment start times are the running sum of the durations, as the manifest lists them.
            var index = p?.Durations.Select((d, i) => p.Value.Durations.Take(i).Sum()).ToList().IndexOf(start) ?? -1;
            if (index < 0 || track.Name == null || !track.Bitrates.Contains(bitrate))
                return null;
            var size = bitrate * p.Value.Durations[index] / TimeScale / 8 * Settings.SizePercent / 100;
            return new MediaFile(new byte[Math.Max(64, size)], track.Type == "text" ? "application/mp4" : track.Type + "/mp4");
        }
        foreach (var m in store.Data.Catalogue)
        {
            var kind = Array.IndexOf(new[] { PathOf(m.SmallPoster), PathOf(m.LargePoster), PathOf(m.Picture) }, lower);
            if (kind >= 0)
                return new MediaFile(files.GetOrAdd(lower, _ => Png(new[] { 120, 300, 640 }[kind], new[] { 170, 425, 360 }[kind], m.Color)), "image/png");
            if (PathOf(m.Download) == lower && m.DownloadBytes > 0)
                return new MediaFile(files.GetOrAdd(lower, _ => Enumerable.Range(0, (int)m.DownloadBytes).Select(i => (byte)(i % 251)).ToArray()), "video/mp4");
        }
        return null;
    }

    /// <summary>
    /// As the Smooth Streaming client and PIFFAssetManager read it: every StreamIndex typed,
    /// a Bitrate on every QualityLevel, one c@d per fragment from time 0 (no t, no r).
    /// </summary>
    private string Manifest(Movie movie, List<long> durations, bool isProtected, string host)
    {
        var chunks = string.Concat(durations.Select((d, i) => $"<c n=\"{i}\" d=\"{d}\"/>"));
        var xml = new StringBuilder($"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<SmoothStreamingMedia MajorVersion=\"2\" MinorVersion=\"0\" Duration=\"{durations.Sum()}\" TimeScale=\"{TimeScale}\">");
        foreach (var (name, type, language, bitrates) in Tracks())
        {
            var video = Settings.Video;
            var (attributes, levels) = type switch
            {
                "video" => ($"MaxWidth=\"{video.Max(v => v.Width)}\" MaxHeight=\"{video.Max(v => v.Height)}\" DisplayWidth=\"{video.Max(v => v.Width)}\" DisplayHeight=\"{video.Max(v => v.Height)}\"",
                    string.Concat(video.Select((v, i) => $"<QualityLevel Index=\"{i}\" Bitrate=\"{v.Bitrate}\" FourCC=\"H264\" MaxWidth=\"{v.Width}\" MaxHeight=\"{v.Height}\" CodecPrivateData=\"{VideoCodecData}\"/>"))),
                "audio" => ($"Language=\"{language}\"",
                    $"<QualityLevel Index=\"0\" Bitrate=\"{bitrates[0]}\" FourCC=\"AACL\" SamplingRate=\"48000\" Channels=\"2\" BitsPerSample=\"16\" PacketSize=\"4\" AudioTag=\"255\" CodecPrivateData=\"1190\"/>"),
                _ => ($"Language=\"{language}\" Subtype=\"SUBT\"", $"<QualityLevel Index=\"0\" Bitrate=\"{bitrates[0]}\" FourCC=\"TTML\"/>")
            };
            xml.Append($"\n<StreamIndex Type=\"{type}\" Name=\"{name}\" {attributes} Chunks=\"{durations.Count}\" QualityLevels=\"{bitrates.Length}\" Url=\"QualityLevels({{bitrate}})/Fragments({name}={{start time}})\">\n{levels}\n{chunks}\n</StreamIndex>");
        }
        if (isProtected)
            xml.Append($"\n<Protection><ProtectionHeader SystemID=\"9A04F079-9840-4286-AB92-E65BE0885F95\">{ProtectionHeader(movie.Kid, host)}</ProtectionHeader></Protection>");
        return xml.Append("\n</SmoothStreamingMedia>\n").ToString();
    }

    /// <summary>
    /// Base64 of a PlayReady Object (length, one record of type 1) holding a 4.0 WRMHEADER in
    /// UTF-16; KID = the GUID's bytes in little-endian layout. No CHECKSUM: no content key exists.
    /// </summary>
    private static string ProtectionHeader(Guid kid, string host)
    {
        var record = Encoding.Unicode.GetBytes("<WRMHEADER xmlns=\"http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader\" version=\"4.0.0.0\"><DATA><PROTECTINFO><KEYLEN>16</KEYLEN><ALGID>AESCTR</ALGID></PROTECTINFO><KID>"
            + Convert.ToBase64String(kid.ToByteArray()) + "</KID><LA_URL>https://" + host + "/getLicence</LA_URL></DATA></WRMHEADER>");
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(10 + record.Length);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write((short)record.Length);
        writer.Write(record);
        return Convert.ToBase64String(stream.ToArray());
    }

    // A plain poster: the movie's colour, darkening towards the bottom.
    private static byte[] Png(int width, int height, string color)
    {
        var rgb = Convert.FromHexString(color.TrimStart('#'));
        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            for (int y = 0; y < height; y++)
                zlib.Write(new byte[] { 0 }.Concat(Enumerable.Range(0, width * 3).Select(i => (byte)(rgb[i % 3] * (2 * height - y) / (2 * height)))).ToArray());
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (var b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        png.Write(BigEndian(data.Length));
        png.Write(body);
        png.Write(BigEndian((int)~crc));
    }
}
