using System;

namespace MelnoDex.Core
{
    /// <summary>
    /// Downloads are addressed by the id and URI pair in every call.
    /// </summary>
    public interface IDownloadService
    {
        /// <summary>
        /// Gets whether the service is currently downloading.
        /// </summary>
        bool IsDownloading { get; }

        /// <summary>
        /// Adds a new download to the download manager.
        /// </summary>
        void AddDownload(string id, Uri downloadUri, string filePath, DownloadType type, bool requireUserToStart = false, long videoQuality = 0L);

        /// <summary>
        /// Cancels a download
        /// </summary>
        void CancelDownload(string id, Uri downloadUri);

        /// <summary>
        /// Gets the progress value of all active downloads.
        /// </summary>
        int GetActiveDownloadsProgress();

        /// <summary>
        /// Gets the number of current active downloads.
        /// </summary>
        int GetActiveVideoDownloadsCount();

        /// <summary>
        /// Gets the progress value of the given item.
        /// </summary>
        int GetDownloadProgress(string id, Uri downloadUri);

        /// <summary>
        /// Gets the number of downloaded items.
        /// </summary>
        int GetDownloadsCount();

        /// <summary>
        /// Gets the state of a download.
        /// </summary>
        DownloadState GetDownloadState(string id, Uri downloadUri);

        /// <summary>
        /// Pauses a download.
        /// </summary>
        void PauseDownload(string id, Uri downloadUri);

        /// <summary>
        /// Releases the downloads the service holds.
        /// </summary>
        void ReleaseDownloads();

        /// <summary>
        /// Resumes a download
        /// </summary>
        void ResumeDownload(string id, Uri downloadUri);

        /// <summary>
        /// Starts a download
        /// </summary>
        void StartDownload(string id, Uri downloadUri);
    }
}
