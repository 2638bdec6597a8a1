/*
 * Runs one smooth-streaming asset download, keeping its state and progress and sending each state
 * change through the messenger. The constructor builds the asset info and, when online, starts
 * initialisation. Initialisation reads the manifest's protection header, gets an asset manager
 * from the cache manager and moves the state to Waiting. Start waits for that initialisation, then
 * starts the download on the UI thread, while Pause, MarkWaiting and Cancel release the manager.
 * Progress and manifest messages come in through the nested listener and can end in completion.
 * PauseNoConnection and ResumeOldState save and restore the state around a loss of connectivity.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Microsoft.MediaPlatform.EnhancedMovies.Cache;
using MelnoDex.Core.Messaging;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex.Core
{
    public class SmoothDownloadWorker : IDownloadWorker
    {
        #region MessageListener

        /// <summary>
        /// Registers for two messages and passes each to the worker through HandleMessage; the
        /// messages are not filtered here, so the worker's handlers compare the sending manager
        /// with their own.
        /// </summary>
        private class MessageListener : MessageListenerBase<SmoothDownloadWorker>
        {
            public MessageListener(SmoothDownloadWorker target)
                : base(target)
            {
                Messenger.Register<PIFFAssetManagerProgress>(this, mess => this.HandleMessage(o => o.OnDownloadProgress(mess.Manager, mess.Progress)));
                Messenger.Register<PIFFManifestProcessed>(this, mess => this.HandleMessage(o => o.OnManifestProcessed(mess.Manager)));
            }

        }

        #endregion

        #region fields

        private DownloadState state;

        private readonly AssetInfo assetInfo;

        /// <summary>
        /// Filled by PauseNoConnection, or by Start while offline; read back by ResumeOldState.
        /// </summary>
        private DownloadState oldState;

        private readonly MessageListener listener;

        /// <summary>
        /// Set on the UI thread at the end of a finished initialisation; ResumeOldState reads it to
        /// choose between initialising and restoring the old state.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Start awaits this task so it does not race initialisation; it stays null when the worker
        /// was built offline and has not been resumed.
        /// </summary>
        private Task initializeDownloaderTask;
        #endregion

        #region Constructor and destructor

        public SmoothDownloadWorker(string id, Uri downloadUri, string filePath, bool requireUserToStart, long videoQuality, DownloadType type)
        {
            this.RequireUserToStart = requireUserToStart;
            this.Type = type;
            this.listener = new MessageListener(this);

            this.Id = id;
            this.FileUri = downloadUri;
            this.FilePath = filePath;
            this.VideoQuality = videoQuality;

            // The same instance goes to GetAssetManagerAsync and to Unregister, so it identifies
            // this asset to the cache manager.
            this.assetInfo = new AssetInfo(this.Id, this.FilePath, new[] { FileUri }, this.VideoQuality, null, 50);

            // When offline, no initialisation runs here: isInitialized stays false, so a later
            // ResumeOldState will initialise instead.
            if (!IoC.Get<INetworkConnectivity>().HasInternetAccess)
            {
                State = DownloadState.NoInternet;
                return;
            }

            this.InitializeDownloader();
        }

        ~SmoothDownloadWorker()
        {
            listener.Dispose();
        }

        #endregion

        #region properties

        protected PIFFAssetManager DownloadManager { get; private set; }

        protected string FilePath { get; private set; }

        public string Id { get; private set; }

        protected long VideoQuality { get; private set; }

        public Uri FileUri { get; private set; }

        public int ProgressValue { get; private set; }

        public bool RequireUserToStart { get; private set; }

        public DownloadState State
        {
            get { return this.state; }
            // Setting the current value again sends nothing; each real change sends one
            // DownloadStateChanged with the new state.
            set
            {
                if (state == value)
                    return;
                state = value;
                IoC.Get<IMessenger>().Send(new DownloadStateChanged(Id, FileUri, value, this));
            }
        }

        public DownloadType Type { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Unlike Pause and MarkWaiting, Cancel also unregisters the asset, and it sets Failed
        /// before it releases the manager.
        /// </summary>
        public void Cancel()
        {
            State = DownloadState.Failed;
            if (DownloadManager != null)
            {
                DownloadManager.CancelDownloadAsync(false);
                DownloadManager.Dispose();
                DownloadManager = null;
            }

            SmoothStreamingCacheManager.Unregister(this.assetInfo);
        }

        public void MarkWaiting()
        {
            State = DownloadState.Waiting;
            if (DownloadManager == null)
                return;
            DownloadManager.CancelDownloadAsync(false);
            DownloadManager.Dispose();
            DownloadManager = null;
        }

        public void Pause()
        {
            State = DownloadState.Paused;
            if (DownloadManager == null)
                return;
            DownloadManager.CancelDownloadAsync(false);
            DownloadManager.Dispose();
            DownloadManager = null;
        }

        public void PauseNoConnection()
        {
            // A second call before ResumeOldState overwrites the saved state with NoInternet.
            this.oldState = this.State;
            State = DownloadState.NoInternet;
        }

        /// <summary>
        /// For example, a worker built offline that got Start while offline has oldState
        /// Downloading; on resume, initialisation sets Waiting and then Start begins the download.
        /// </summary>
        public async void ResumeOldState()
        {
            if (!isInitialized)
                await InitializeDownloader();
            else
                State = oldState;

            if (oldState == DownloadState.Downloading)
                Start();
        }

        /// <summary>
        /// Any failure is caught and nothing is sent. This covers a failed download, bad XML or
        /// base64, and a missing marker, where IndexOf returns -1 and Substring throws.
        /// </summary>
        public async void RetrieveManifestInfo()
        {
            using (var client = new WebClient())
            {
                try
                {
                    var manifest = await client.DownloadStringTaskAsync(this.FileUri);

                    var reader = XmlReader.Create(new StringReader(manifest));
                    // ReadToDescendant searches only inside the current element, so Protection
                    // must sit under the root and ProtectionHeader under Protection.
                    if (reader.ReadToFollowing("SmoothStreamingMedia"))
                    {
                        if (reader.ReadToDescendant("Protection"))
                        {
                            if (reader.ReadToDescendant("ProtectionHeader"))
                            {
                                var pro = reader.ReadElementContentAsString();
                                var buffer = Convert.FromBase64String(pro);
                                // The header bytes are read as UTF-16 text, and everything before
                                // the first marker is dropped; the raw bytes are sent as well.
                                pro = System.Text.Encoding.Unicode.GetString(buffer, 0, buffer.Length);
                                var i = pro.IndexOf("<WRMHE");
                                pro = pro.Substring(i);

                                IoC.Get<IMessenger>().Send(new PlayReadyHeaderMessage(this.Id, this.FileUri, pro, buffer));
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public async void Start()
        {
            if (initializeDownloaderTask != null)
                await initializeDownloaderTask;

            // While offline, the state is left alone and Downloading is only remembered, so
            // ResumeOldState restarts the download later.
            if(!IoC.Get<INetworkConnectivity>().HasInternetAccess)
                this.oldState = DownloadState.Downloading;
            else
            {
                State = DownloadState.Downloading;
                // The manager is null after Pause, MarkWaiting or Cancel, so it is requested again
                // with the same asset info.
                if (DownloadManager == null)
                {
                    DownloadManager = await SmoothStreamingCacheManager.GetAssetManagerAsync(this.assetInfo);
                }

                // StartDownloadAsync is called on the UI thread. Start does not wait for it to
                // finish. It starts nothing once a Pause, Cancel or MarkWaiting has released the manager.
                NExtensions.TaskExtensions.DoNotWait(Deployment.Current.Dispatcher.InvokeAsync(() => { if (this.DownloadManager != null) this.DownloadManager.StartDownloadAsync(false); }));
            }

        }

        #endregion

        #region private methods

        private async Task InitializeDownloader()
        {
            // Runs on the thread pool, while RetrieveManifestInfo is started without being awaited
            // and runs alongside the manager request.
            this.initializeDownloaderTask = TaskEx.Run(async () =>
                {
                    RetrieveManifestInfo();
                    if (DownloadManager == null)
                    {
                        DownloadManager = await SmoothStreamingCacheManager.GetAssetManagerAsync(this.assetInfo);
                    }
                    await Deployment.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // The cast truncates, so a logged 42.7 shows as 42; an asset that is
                            // partly downloaded starts from its existing progress.
                            ProgressValue = (int)DownloadManager.AssetLog.TotalProgress;
                            // A Start issued while initialisation was running keeps its Downloading
                            // state; every other state becomes Waiting.
                            if (this.State != DownloadState.Downloading)
                                State = DownloadState.Waiting;
                            isInitialized = true;
                        });
                });
            await this.initializeDownloaderTask;
        }

        private void OnCompleted()
        {
            this.ProgressValue = 100;
            this.State = DownloadState.Completed;
            SmoothStreamingCacheManager.Unregister(assetInfo);
        }

        /// <summary>
        /// Progress from a manager that is no longer current is ignored, for example one released
        /// by Pause after DownloadManager was set to null.
        /// </summary>
        private void OnDownloadProgress(object sender, PIFFDownloadProgressEventArgs e)
        {
            if (sender != this.DownloadManager)
                return;
            this.ProgressValue = (int)e.TotalPercentDownloaded;
            // The comparison ignores case, so a "Video" track counts as video.
            var isVideo = e.TrackID.ToLowerInvariant() == "video";
            IoC.Get<IMessenger>().Send(new DownloadProgressChanged(ProgressValue, this.Id, isVideo));
            // Only an exact 100 completes, since the progress value is truncated only for display.
            if (e.TotalPercentDownloaded == 100)
                OnCompleted();
        }

        /// <summary>
        /// A processed manifest from the current manager while no download is running is also
        /// treated as completion.
        /// </summary>
        private void OnManifestProcessed(PIFFAssetManager manager)
        {
            if (manager == DownloadManager && !manager.IsDownloading)
                OnCompleted();
        }

        #endregion
    }
}
