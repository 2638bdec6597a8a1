/*
 * Declares a set of recorded video ids that can be added, removed, checked and replaced in bulk,
 * plus a queue of videos that are enqueued and later popped.
 */
namespace MelnoDex.Core.Services
{
    using System.Collections.Generic;

    using MelnoDex.Core.Model;

    public interface ISharedDownloadListManager
    {
        #region Public Methods and Operators

        void AddRecordedVideoId(string id);

        bool CheckIsVideoRecorded(string id);

        void EnqueueVideo(VideoItem video);

        IEnumerable<VideoItem> PopQueuedVideos();

        void RebaseRecordedVideos(string[] ids);

        void RemoveRecordedVideoId(string id);

        #endregion
    }
}
