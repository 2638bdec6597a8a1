using MelnoDex.Core.Model;

namespace MelnoDex.Messaging
{
    /// <summary>
    /// Sent when a video is deleted: only its downloaded file (LocalDelete) or from the user's list.
    /// </summary>
    public class VideoDeleted
    {
        public VideoItem Video { get; set; }

        public bool LocalDelete { get; set; }
    }
}
