/*
 * Holds everything the player needs to start a video: the item, whether it streams, its kind and
 * an optional bonus address.
 */
using System;

namespace MelnoDex.Core.Model
{
    public class PlayerParameters
    {
        /// <summary>
        /// With only a video, the defaults give a non-streamed movie with no bonus URI.
        /// </summary>
        public PlayerParameters(VideoItem video, bool isStreamed = false, VideoType videoType = VideoType.MovieType, Uri bonusUri = null)
        {
            this.Video = video;
            this.VideoType = videoType;
            this.BonusUri = bonusUri;
            this.IsStreamed = isStreamed;
        }

        /// <summary>
        /// Private setters keep every value fixed after construction.
        /// </summary>
        public bool IsStreamed { get; private set; }

        public VideoItem Video { get; private set; }

        public VideoType VideoType { get; private set; }

        public Uri BonusUri { get; private set; }
    }
}
