using System;
using System.Linq;

namespace MelnoDex.Core
{
    /// <summary>
    /// One transfer; its State changes are reported through DownloadStateChanged.
    /// </summary>
    public interface IDownloadWorker
    {
        /// <summary>
        /// Gets the file Uri.
        /// </summary>
        Uri FileUri { get; }

        /// <summary>
        /// Gets the associated ID
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the progress value.
        /// </summary>
        int ProgressValue { get; }

        /// <summary>
        /// Gets if the download requires a manual start.
        /// </summary>
        bool RequireUserToStart { get; }

        /// <summary>
        /// Gets the state of the downloader.
        /// </summary>
        DownloadState State { get; }

        /// <summary>
        /// Gets the type of the downloader.
        /// </summary>
        DownloadType Type { get; }


        /// <summary>
        /// Cancels the download.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Indicates that the given download is waiting for a new connection.
        /// </summary>
        void MarkWaiting();

        /// <summary>
        /// Pauses the download.
        /// </summary>
        void Pause();

        /// <summary>
        /// Pauses the download when it lost the network.
        /// </summary>
        void PauseNoConnection();

        /// <summary>
        /// Resumes an old download from a determined state.
        /// </summary>
        void ResumeOldState();

        /// <summary>
        /// Starts the download.
        /// </summary>
        void Start();
    }

    /// <summary>
    /// Undefined is the default value, so an uninitialized state reads as Undefined, not NotStarted.
    /// </summary>
    public enum DownloadState
    {
        Undefined,
        NotStarted,
        Paused,
        Downloading,
        Completed,
        Failed,
        NoInternet,
        Waiting
    }

    /// <summary>
    /// DownloadSmoothVideo is listed apart from DownloadInBackground and DownloadFull, which
    /// suggests it is handled differently.
    /// </summary>
    public enum DownloadType
    {
        DownloadInBackground,
        DownloadSmoothVideo,
        DownloadFull
    }
}
