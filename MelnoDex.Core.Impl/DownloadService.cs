/*
 * Keeps one list of download workers, and most calls find their worker by its Uri and id, so
 * callers never hold workers themselves. Connectivity messages update IsNetworkAvailable, whose
 * setter pauses every worker as NoInternet when the network drops and restores the earlier states
 * when it returns. Starting a full or smooth video download puts one other active video download
 * into Waiting and moves the started worker to the front of the list, where first-match lookups
 * see it first. Progress and count queries read worker states straight from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoDex.Core.IO;
using MelnoDex.Core.Messaging;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Runtime.CompilerServices;
using Microsoft.Threading.Tasks;
using NExtensions;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;

namespace MelnoDex.Core.Impl
{
    [Singleton]
    public class DownloadService : IDownloadService
    {
        /// <summary>
        /// Writes the starting connectivity into the field rather than the property, so
        /// construction never pauses or resumes workers; later connectivity messages go through the
        /// setter.
        /// </summary>
        public DownloadService()
        {
            DownloadWorkers = new List<IDownloadWorker>();
            this.isNetworkAvailable = IoC.Get<INetworkConnectivity>().HasInternetAccess;
            IoC.Get<IMessenger>().Register<InternetConnectivityChanged>(
                this,
                mess => this.OnInternetConnectivityChanged());
        }

        internal IList<IDownloadWorker> DownloadWorkers { get; private set; }

        public bool IsNetworkAvailable
        {
            get { return this.isNetworkAvailable; }
            // Acts only on a real change, so a repeated message with unchanged connectivity does
            // not pause or resume the workers again.
            set
            {
                if (this.isNetworkAvailable != value)
                {
                    this.isNetworkAvailable = value;
                    this.SetDownloadStates();   
                }
            }
        }

        public bool IsDownloading
        {
            get { return DownloadWorkers.Any(c => c.State == DownloadState.Downloading); }
        }

        /// <summary>
        /// Non-smooth downloads are shared by Uri alone: a second request for a Uri that already
        /// has a worker adds its path as an extra copy target instead of starting a second
        /// transfer, and the new id is not used. New workers start at once for DownloadFull (here),
        /// DownloadInBackground (through the constructor's start flag) and DownloadSmoothVideo. Any
        /// other type stays Paused until StartDownload or ResumeDownload.
        /// </summary>
        public void AddDownload(string id, Uri downloadUri, string filePath, DownloadType type, bool requireUserToStart = false, long videoQuality = 0)
        {
            IDownloadWorker downloadWorker = null;
            if (type != DownloadType.DownloadSmoothVideo)
            {
                var worker = DownloadWorkers.OfType<DownloadWorker>().FirstOrDefault(c => c.FileUri == downloadUri);
                if (worker != null)
                {
                    worker.AddTargetFilePath(filePath);
                    // An existing worker in any state but Downloading, such as Paused or Failed,
                    // is started again, so the added path receives its copy when the transfer
                    // completes.
                    if (worker.State != DownloadState.Downloading)
                    {
                        worker.Start();
                    }
                    return;
                }

                downloadWorker = new DownloadWorker(id, downloadUri, filePath, requireUserToStart, type, type == DownloadType.DownloadInBackground);
                DownloadWorkers.Add(downloadWorker);
                if (type == DownloadType.DownloadFull)
                {
                    downloadWorker.Start();
                }
            }
            else
            {
                downloadWorker = new SmoothDownloadWorker(id, downloadUri, filePath, requireUserToStart, videoQuality, type);
                DownloadWorkers.Add(downloadWorker);
                downloadWorker.Start();
            }
        }
       
        /// <summary>
        /// Cancel runs before removal so the worker deletes its lock and partial file. Afterwards
        /// the pair is unknown, and GetDownloadState reports Completed for it.
        /// </summary>
        public void CancelDownload(string id, Uri downloadUri)
        {
            var worker = DownloadWorkers.FirstOrDefault(c => c.FileUri == downloadUri && c.Id == id);
            if (worker == null)
            {
                return;
            }
            worker.Cancel();
            DownloadWorkers.Remove(worker);
        }

        /// <summary>
        /// Averages ProgressValue over the running full and smooth downloads and truncates the
        /// result. For example, 40 and 75 give 57.5, returned as 57; background downloads are left
        /// out.
        /// </summary>
        public int GetActiveDownloadsProgress()
        {
            var activeDownloads = this.DownloadWorkers.Where(
                c =>
                (c.Type == DownloadType.DownloadFull || c.Type == DownloadType.DownloadSmoothVideo) &&
                c.State == DownloadState.Downloading);
            // Average throws on an empty sequence, so when no video download is running the method
            // returns 0 instead.
            if (activeDownloads.Any())
            {
                return (int)activeDownloads.Average(c => c.ProgressValue);
            }

            return 0;
        }

        public int GetActiveVideoDownloadsCount()
        {
            return
                this.DownloadWorkers.Where(
                c =>
                (c.Type == DownloadType.DownloadFull || c.Type == DownloadType.DownloadSmoothVideo) &&
                c.State == DownloadState.Downloading).Count();
        }

        public int GetDownloadProgress(string id, Uri uri)
        {
            var worker = DownloadWorkers.FirstOrDefault(c => c.FileUri == uri && c.Id == id);
            if (worker == null)
            {
                return 0;
            }
            return worker.ProgressValue;
        }

        public int GetDownloadsCount()
        {
            return this.DownloadWorkers.Count;
        }

        public DownloadState GetDownloadState(string id, Uri uri)
        {
            var worker = DownloadWorkers.FirstOrDefault(c => c.FileUri == uri && c.Id == id);
            if (worker == null)
            {
                // A pair with no worker reads as Completed, whether it was never added, was
                // cancelled, or was dropped by ReleaseDownloads.
                return DownloadState.Completed;
            }
            return worker.State;
        }

        public void PauseDownload(string id, Uri downloadUri)
        {
            var worker = DownloadWorkers.FirstOrDefault(c => c.FileUri == downloadUri && c.Id == id);
            if (worker == null)
            {
                return;
            }
            worker.Pause();
        }

        public void ResumeDownload(string id, Uri downloadUri)
        {
            var worker = DownloadWorkers.FirstOrDefault(c => c.FileUri == downloadUri && c.Id == id);
            if (worker == null)
            {
                return;
            }
            worker.Start();
        }

        public void StartDownload(string id, Uri downloadUri)
        {
            var worker = DownloadWorkers.FirstOrDefault(c => c.FileUri == downloadUri && c.Id == id);
            if (worker == null)
            {
                return;
            }

            // Only one full or smooth video download runs at a time. The first other one found
            // Downloading or Paused is set to Waiting before this one starts.
            if (worker.Type == DownloadType.DownloadFull || worker.Type == DownloadType.DownloadSmoothVideo)
            {
                var currentlyActive = DownloadWorkers.FirstOrDefault(
                    c => c != worker && (c.Type == DownloadType.DownloadFull || c.Type == DownloadType.DownloadSmoothVideo) && (c.State == DownloadState.Downloading || c.State == DownloadState.Paused));
                if (currentlyActive != null)
                {
                    currentlyActive.MarkWaiting();
                }
            }

            // Moving the started worker to index 0 makes it the first match for later
            // FirstOrDefault lookups. With a single worker the move is skipped.
            if (this.DownloadWorkers.Count > 1)
            {
                this.DownloadWorkers.Remove(worker);
                this.DownloadWorkers.Insert(0, worker);
            }
            worker.Start();
        }

        /// <summary>
        /// Pauses every worker and then forgets them all, so later connectivity changes no longer
        /// reach those paused workers.
        /// </summary>
        public void ReleaseDownloads()
        {
            if (this.DownloadWorkers == null)
            {
                return;
            }

            for (int i = 0; i < this.DownloadWorkers.Count; i++)
            {
                this.DownloadWorkers[i].Pause();
            }

            this.DownloadWorkers = new List<IDownloadWorker>();
        }

        private void OnInternetConnectivityChanged()
        {
            this.IsNetworkAvailable = IoC.Get<INetworkConnectivity>().HasInternetAccess;
        }

        private void SetDownloadStates()
        {
            if (!IsNetworkAvailable)
            {
                PauseNoNetwork();
                return;
            }

            ResumeDownloads();
        }

        private void ResumeDownloads()
        {
            foreach (var worker in this.DownloadWorkers)
            {
                worker.ResumeOldState();
            }
        }

        private void PauseNoNetwork()
        {
            foreach (var worker in this.DownloadWorkers)
            {
                // Workers already in NoInternet are skipped because PauseNoConnection saves the
                // current state for resuming. Calling it again would save NoInternet and lose the
                // original state.
                if (worker.State != DownloadState.NoInternet)
                {
                    worker.PauseNoConnection();
                }
            }
        }

        private bool isNetworkAvailable;
    }
}
