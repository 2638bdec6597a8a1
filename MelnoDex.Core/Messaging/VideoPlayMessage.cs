/*
 * Wraps a single VideoItem in PlayedVideo, which, unlike most properties in these messages, keeps
 * a public setter.
 */
using MelnoDex.Core.Model;

namespace MelnoDex.Core.Messaging
{
    public class VideoPlayMessage
    {
        public VideoPlayMessage(VideoItem video)
        {
            PlayedVideo = video;
        }

        public VideoItem PlayedVideo { get; set; }
    }
}
