/*
 * Names one VideoItem that was added and one that was removed; the constructor accepts null for
 * either argument.
 */
using MelnoDex.Core.Model;

namespace MelnoDex.Core.Messaging
{
    public class RecordsChangedMessage
    {
        public RecordsChangedMessage(VideoItem addedVideo, VideoItem removedVideo)
        {
            AddedVideo = addedVideo;
            RemovedVideo = removedVideo;
        }

        public VideoItem AddedVideo { get; private set; }

        public VideoItem RemovedVideo { get; private set; }
    }
}
