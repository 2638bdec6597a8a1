/*
 * Serves Smooth Streaming cache reads from local disk. Manifest requests and other named files map
 * to a file in the asset's manifest folder and are read whole. Fragment requests are found by
 * track id and start time in chunk group files, first among group metadata already in memory, then
 * among .metadata files found by scanning the title folder. Each hit is read on a BackgroundWorker
 * that fills a CacheRequestAsyncResult, sets its wait handle and invokes the callback; EndRetrieve
 * waits on that handle and wraps the bytes in a CacheResponse. A fragment whose group is still
 * being written stays parked until a finished group for its track is reported.
 */
namespace Microsoft.MediaPlatform.EnhancedMovies.Cache {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Web.Media.SmoothStreaming;
    using System.Security.Cryptography;
    public class SmoothStreamingCacheImpl : ISmoothStreamingCache, IDisposable {
        #region Private Members

        private AssetInfo _AssetInfo;
        private PIFFAssetManager _AssetManager;
        private Dictionary<string, List<ChunkGroupFileMetadata>> _GroupFileMetadataMap;
        private SmoothStreamingMediaElement _ssmeMaster;
        /// <summary>
        /// Maps each folder below the title folder that holds files to the full paths of those
        /// files; ParseCacheRequest looks it up by TitleFolder combined with a track id.
        /// </summary>
        private Dictionary<string, List<string>> _GroupFilePaths = new Dictionary<string, List<string>>();
        private Dispatcher UIDispatcher;
        /// <summary>
        /// Captured from the constructing thread, and BeginRetrieve sends the look-ahead notice
        /// through it, so the cache must be created on the UI thread for handlers to run there.
        /// </summary>
        private SynchronizationContext UISyncContext;
        /// <summary>
        /// Serializes seeks and reads on group streams, which every request for the same group
        /// shares, and whole-file reads.
        /// </summary>
        private object rrMapLock = new object();
        /// <summary>
        /// Guards additions to the per-track metadata lists made by
        /// LoadChunkGroupFileMetadataOnDemand.
        /// </summary>
        private object mapWriteLock = new object();
        private object writeLock = new object();
        /// <summary>
        /// Holds at most one request waiting for a group that is still being written. A second
        /// blocked request replaces the first. Its own EndRetrieve clears it.
        /// </summary>
        private CacheRequestAsyncResult blockedOnRequest;
        /// <summary>
        /// When true, BeginRetrieve returns a bare result at once, without a wait handle, so
        /// EndRetrieve does not wait.
        /// </summary>
        private bool StreamAndPersist;

        bool _disposed;

        #endregion

        #region Properties

        public AssetInfo AssetInfo {
            get {
                return _AssetInfo;
            }
        }
        /// <summary>
        /// Created from AssetInfo on first access when no manager was supplied. Such a manager gets
        /// no OnGroupFileCompleted subscription, so parked requests resume only with a manager
        /// passed to a constructor or InitSmoothStreamingCacheImpl.
        /// </summary>
        internal PIFFAssetManager AssetManager {
            get {
                if (_AssetManager != null)
                    return _AssetManager;
                return _AssetManager = new PIFFAssetManager(this.AssetInfo, null);
            }
        }

        /// <summary>
        /// Because AssetManager creates a manager when none exists, reads resolve to that manager's
        /// map.
        /// </summary>
        internal Dictionary<string, List<ChunkGroupFileMetadata>> GroupFileMetadataMap {
            get {
                if (AssetManager != null)
                    return AssetManager.GroupFileMetadataMap;
                else {
                    if (_GroupFileMetadataMap == null)
                        _GroupFileMetadataMap = new Dictionary<string, List<ChunkGroupFileMetadata>>();
                    return _GroupFileMetadataMap;
                }
            }
            set {
                _GroupFileMetadataMap = value;
            }
        }


        #endregion

        #region Events

        /// <summary>
        /// Raised on the UI context with the track id when a fragment request must wait for a group
        /// that is still being written.
        /// </summary>
        public event NotifyLookAheadBufferExhaustedHandler NotifyLookAheadBufferExhausted;
        public event ChunkCorruptedHandler ChunkCorrupted;
        public event EventHandler ChunkCorruptedBegin;
        public event EventHandler ChunkCorruptedEnd;
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field unset; an Init method must supply AssetInfo and the UI context before
        /// retrieval.
        /// </summary>
        public SmoothStreamingCacheImpl() {
        }
        /// <summary>
        /// Needs Application.Current.RootVisual to be a FrameworkElement, otherwise the cast yields
        /// null and reading Dispatcher throws. Enumerates the local store at once but subscribes to
        /// no asset manager.
        /// </summary>
        public SmoothStreamingCacheImpl(AssetInfo assetInfo, SmoothStreamingMediaElement ssmeMaster) {
            _AssetInfo = assetInfo;
            UIDispatcher = (Application.Current.RootVisual as FrameworkElement).Dispatcher;
            UISyncContext = SynchronizationContext.Current;

            _ssmeMaster = ssmeMaster;
            _ssmeMaster.MediaOpened += new RoutedEventHandler(SSME_MediaOpened);

            LoadChunkGroupFilePaths(this.AssetInfo.TitleFolder, _GroupFilePaths);
        }

        void SSME_MediaOpened(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Subscribes to the running manager so finished groups resume a parked request. The local
        /// store is not enumerated, so the disk fallback finds nothing until ReenumerateLocalStore
        /// runs.
        /// </summary>
        public SmoothStreamingCacheImpl(AssetInfo assetInfo, PIFFAssetManager runningAssetManager, SmoothStreamingMediaElement ssmeMaster) {
            _AssetInfo = assetInfo;
            UIDispatcher = (Application.Current.RootVisual as FrameworkElement).Dispatcher;
            UISyncContext = SynchronizationContext.Current;

            _ssmeMaster = ssmeMaster;
            _ssmeMaster.MediaOpened += new RoutedEventHandler(SSME_MediaOpened);

            _AssetManager = runningAssetManager;
            _AssetManager.GroupFileCompleted += OnGroupFileCompleted;
        }

        /// <summary>
        /// For use with existing constructor
        /// </summary>
        /// <param name="assetInfo"></param>
        public void InitSmoothStreamingCacheImpl(AssetInfo assetInfo, PIFFAssetManager runningAssetManager) {
            // Pairs with the parameterless constructor; like the three-argument constructor, it
            // subscribes to the manager without enumerating the local store.
            _AssetInfo = assetInfo;
            UIDispatcher = (Application.Current.RootVisual as FrameworkElement).Dispatcher;
            UISyncContext = SynchronizationContext.Current;
            _AssetManager = runningAssetManager;
            _AssetManager.GroupFileCompleted += OnGroupFileCompleted;
        }

        /// <summary>
        /// For use with existing constructor
        /// </summary>
        /// <param name="assetInfo"></param>
        public void InitAssetInfo(AssetInfo assetInfo) {
            _AssetInfo = assetInfo;
        }

        /// <summary>
        /// Sets up retrieval from disk alone: the title folder is enumerated and the asset manager
        /// is created lazily from this AssetInfo.
        /// </summary>
        public void InitSmoothStreamingCacheImpl(AssetInfo assetInfo) {
            _AssetInfo = assetInfo;
            UIDispatcher = (Application.Current.RootVisual as FrameworkElement).Dispatcher;
            UISyncContext = SynchronizationContext.Current;

            LoadChunkGroupFilePaths(this.AssetInfo.TitleFolder, _GroupFilePaths);
        }

        /// <summary>
        /// No paths are enumerated and no media element or manager listener is attached in this
        /// mode.
        /// </summary>
        public SmoothStreamingCacheImpl(AssetInfo assetInfo, bool StreamAndPersist) {
            _AssetInfo = assetInfo;
            UIDispatcher = (Application.Current.RootVisual as FrameworkElement).Dispatcher;
            UISyncContext = SynchronizationContext.Current;

            this.StreamAndPersist = StreamAndPersist;
        }

        /// <summary>
        /// Adds files that appeared since the last scan; entries for deleted files stay listed.
        /// </summary>
        public void ReenumerateLocalStore() {
            LoadChunkGroupFilePaths(this.AssetInfo.TitleFolder, _GroupFilePaths);
        }

        #endregion

        #region Loading model files

        /// <summary>
        /// Recursively records each file beneath Folder, keyed by its containing folder. The title
        /// folder's own files are not recorded, and the manifest folder with everything below it is
        /// skipped before recursion. Folders without files get no key, and a path already listed is
        /// not added again, so rescans add only new files.
        /// </summary>
        private void LoadChunkGroupFilePaths(string Folder, Dictionary<string, List<string>> groupFilePaths) {
            if (!Directory.Exists(Folder)
                || Folder == this.AssetInfo.ManifestFolder)
                return;

            if (Folder != this.AssetInfo.TitleFolder) {
                var Files = Directory.EnumerateFiles(Folder);
                if (Files.Count() > 0) {
                    foreach (var Filepath in Files) {
                        if (!groupFilePaths.ContainsKey(Folder))
                            groupFilePaths.Add(Folder, new List<string>());
                        if (!groupFilePaths[Folder].Contains(Filepath))
                            groupFilePaths[Folder].Add(Filepath);
                    }
                }
            }

            var Subfolders = Directory.EnumerateDirectories(Folder);
            foreach (var Subfolder in Subfolders)
                LoadChunkGroupFilePaths(Subfolder, groupFilePaths);
        }

        /// <summary>
        /// Deserializes one JSON group metadata file and appends it to the track's list under
        /// mapWriteLock, creating the list on first use.
        /// </summary>
        private ChunkGroupFileMetadata LoadChunkGroupFileMetadataOnDemand(Dictionary<string, List<ChunkGroupFileMetadata>> groupFileMetadataMap, string FilePath, string TrackID) {
            using (var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                var chunkGroupFileMetadata = new DataContractJsonSerializer(typeof(ChunkGroupFileMetadata)).ReadObject(fileStream) as ChunkGroupFileMetadata;
                lock (mapWriteLock) {
                    if (!groupFileMetadataMap.ContainsKey(TrackID))
                        groupFileMetadataMap.Add(TrackID, new List<ChunkGroupFileMetadata>());
                    groupFileMetadataMap[TrackID].Add(chunkGroupFileMetadata);
                }
                return chunkGroupFileMetadata;
            }
        }

        #endregion
        #region Retrieve (READ)

        /// <summary>
        /// A file path from ParseCacheRequest is read whole on a worker. A fragment missing its
        /// group or chunk header gets its handle set at once with no response. A matched chunk is
        /// read on a worker unless its group is still being written; then the result is parked and
        /// its handle stays unset until OnGroupFileCompleted resumes it or EndRetrieve's wait runs
        /// out.
        /// </summary>
        public IAsyncResult BeginRetrieve(CacheRequest request, AsyncCallback callback, object state) {
            if (StreamAndPersist)
                return new CacheRequestAsyncResult();

            ChunkGroupFileMetadata chunkGroupFileMetadata;
            IndividualChunkMetadata individualChunkMetadata;


            // Called outside the try below, so an exception from parsing, such as a non-numeric
            // fragment time, leaves BeginRetrieve.
            string TargetFile = ParseCacheRequest(request, this.GroupFileMetadataMap, out chunkGroupFileMetadata, out individualChunkMetadata);

            // The event starts unset; each path below either sets it or leaves that to a later
            // worker.
            var crar = new CacheRequestAsyncResult() { AsyncState = state, AsyncWaitHandle = new AutoResetEvent(false) };

            var bw = new BackgroundWorker();
            if (TargetFile != null) {
                bw.DoWork += OnGroupedCacheFileRequestAsync;
                bw.RunWorkerAsync(new object[] { request, crar, callback, TargetFile });
            }
            else if (individualChunkMetadata == null || chunkGroupFileMetadata == null) {
                (crar.AsyncWaitHandle as AutoResetEvent).Set();
            }
            else {
                try {
                    var TrackID = AssetConstants.StreamNameFromFragmentRequestURL(request.CanonicalUri.AbsolutePath);
                    crar.TrackId = TrackID;
                    crar.ChunkHeader = individualChunkMetadata;
                    crar.ChunkGroup = chunkGroupFileMetadata;
                    // Position of the group within its track's list.
                    crar.GroupIndex = GroupFileMetadataMap[TrackID].IndexOf(chunkGroupFileMetadata);
                    // Request and callback are kept on the result so OnGroupFileCompleted can
                    // repeat the lookup and finish the request later.
                    if (chunkGroupFileMetadata == null || chunkGroupFileMetadata.BeingWrittenTo) {
                        crar.Request = request;
                        crar.Callback = callback;
                        blockedOnRequest = crar;
                        // Send runs the handlers on the UI context and blocks until they return.
                        UISyncContext.Send(obj => {
                            // LookAhead for all tracks is exhausted! Speed up Downloads!
                            if (NotifyLookAheadBufferExhausted != null)
                                NotifyLookAheadBufferExhausted(obj as string);
                        }, TrackID);
                    }
                    else {
                        bw.DoWork += OnGroupedCacheChunkRequestAsync;
                        bw.RunWorkerAsync(new object[] { request, crar, callback, chunkGroupFileMetadata, individualChunkMetadata });
                    }
                }
                catch (Exception) {
                    return crar;
                }
            }
            return crar;
        }
        /// <summary>
        /// Waits at most 10 seconds. A completed result's bytes are wrapped in a new MemoryStream;
        /// otherwise null is returned.
        /// </summary>
        public CacheResponse EndRetrieve(IAsyncResult ar) {
            var crar = ar as CacheRequestAsyncResult;
            // A handle that was set is released here; one that timed out may still be set later.
            if (crar.AsyncWaitHandle != null && crar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)))
                crar.AsyncWaitHandle.Dispose();
            CacheResponse cresp = null;
            if (crar.IsCompleted)
                cresp = new CacheResponse(new MemoryStream(crar.Response), true);
            // Clears the blocked slot only when this result is the blocked one, so another
            // pending wait stays for OnGroupFileCompleted.
            if (blockedOnRequest == crar)
                blockedOnRequest = null;
            return cresp;
        }
        /// <summary>
        /// Matches the parked request by track id only, then repeats its lookup against the updated
        /// map. If group and chunk header are both found, a worker reads the chunk, sets the handle
        /// and calls back; if not, the request stays parked. Exceptions are discarded, leaving it
        /// waiting.
        /// </summary>
        void OnGroupFileCompleted(ChunkGroupFileMetadata cgfm) {
            try {
                if (blockedOnRequest != null && blockedOnRequest.TrackId == cgfm.TrackId) {

                    ChunkGroupFileMetadata chunkGroupFileMetadata;
                    IndividualChunkMetadata individualChunkMetadata;
                    var TargetFile = ParseCacheRequest(blockedOnRequest.Request, this.GroupFileMetadataMap
                        , out chunkGroupFileMetadata, out individualChunkMetadata);
                    if (chunkGroupFileMetadata == null || individualChunkMetadata == null)
                        return;
                    var bw = new BackgroundWorker();
                    bw.DoWork += OnGroupedCacheChunkRequestAsync;
                    bw.RunWorkerAsync(new object[] { blockedOnRequest.Request, blockedOnRequest, blockedOnRequest.Callback, chunkGroupFileMetadata, individualChunkMetadata });
                }
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Arguments arrive in the order request, result, callback, group, chunk header. If the
        /// read throws, the finally still releases the handle but the return skips the callback, so
        /// the outcome is seen only through EndRetrieve.
        /// </summary>
        void OnGroupedCacheChunkRequestAsync(object sender, DoWorkEventArgs e) {
            var request = (e.Argument as object[])[0] as CacheRequest;
            var crar = (e.Argument as object[])[1] as CacheRequestAsyncResult;
            var callback = (e.Argument as object[])[2] as AsyncCallback;
            try {
                var chunkGroupFileMetadata = (e.Argument as object[])[3] as ChunkGroupFileMetadata;var individualChunkMetadata = (e.Argument as object[])[4] as IndividualChunkMetadata;
                GroupedCacheChunkRequest(crar, chunkGroupFileMetadata, individualChunkMetadata);
            }
            catch (Exception) {
                return;
            }
            finally {
                // Set in finally so EndRetrieve is released even when reading the chunk throws,
                // and before the callback, which may call EndRetrieve.
                if (crar.AsyncWaitHandle != null)
                    (crar.AsyncWaitHandle as AutoResetEvent).Set();
            }
            if (callback != null)
                callback(crar);
        }

        /// <summary>
        /// Without both metadata objects, IsCompleted is set false and nothing is read.
        /// </summary>
        void GroupedCacheChunkRequest(CacheRequestAsyncResult crar, ChunkGroupFileMetadata chunkGroupFileMetadata, IndividualChunkMetadata individualChunkMetadata) {
            // Async IO
            if (chunkGroupFileMetadata != null && individualChunkMetadata != null) {
                // Seek and read share one lock because the group's stream is shared; another
                // thread could move the position between them.
                lock (rrMapLock) {
                    // The reader is not disposed, since disposing a BinaryReader closes its base
                    // stream, the group's shared stream.
                    BinaryReader readStream = new BinaryReader(chunkGroupFileMetadata.ReadStream);
                    // For StartByte 4096 and SizeInBytes 1500, reading starts at 4096 and takes up
                    // to 1500 bytes; fewer come back only at end of stream.
                    readStream.BaseStream.Seek(individualChunkMetadata.StartByte, SeekOrigin.Begin);
                    crar.Response = readStream.ReadBytes((int)individualChunkMetadata.SizeInBytes);
                }
                crar.IsCompleted = true;
                return;
            }
            crar.IsCompleted = false;
        }
        /// <summary>
        /// Arguments arrive in the order request, result, callback, file path.
        /// </summary>
        void OnGroupedCacheFileRequestAsync(object sender, DoWorkEventArgs e) {
            var request = (e.Argument as object[])[0] as CacheRequest;
            var crar = (e.Argument as object[])[1] as CacheRequestAsyncResult;
            var callback = (e.Argument as object[])[2] as AsyncCallback;
            var TargetFile = (e.Argument as object[])[3] as string;
            GroupedCacheFileRequest(crar, TargetFile);
            // The handle is set before the callback, so a callback that calls EndRetrieve does
            // not wait.
            if (crar.AsyncWaitHandle != null)
                (crar.AsyncWaitHandle as AutoResetEvent).Set();
            if (callback != null)
                callback(crar);
        }
        /// <summary>
        /// A missing file leaves IsCompleted false; otherwise the whole file, its length cast to
        /// int, becomes the response.
        /// </summary>
        void GroupedCacheFileRequest(CacheRequestAsyncResult crar, string TargetFile) {
            // Async IO
            if (!File.Exists(TargetFile)) {
                crar.IsCompleted = false;
                return;
            }
            using (var fileStream = new FileStream(TargetFile, FileMode.Open, FileAccess.Read)) {
                var readStream = new BinaryReader(fileStream);
                lock (rrMapLock) {
                    crar.Response = readStream.ReadBytes((int)fileStream.Length);
                }
            }
            crar.IsCompleted = true;
        }

        /// <summary>
        /// A path ending in /manifest, compared case-insensitively, returns the local client
        /// manifest path. A path containing /fragments( returns null and reports group and chunk
        /// header through the out parameters, either possibly null. Any other path returns its last
        /// segment inside the manifest folder.
        /// </summary>
        string ParseCacheRequest(CacheRequest cr, Dictionary<string, List<ChunkGroupFileMetadata>> groupFileMetadataMap, out ChunkGroupFileMetadata chunkGroupFileMetadata, out IndividualChunkMetadata individualChunkMetadata) {
            chunkGroupFileMetadata = null;
            individualChunkMetadata = null;

            if (cr.CanonicalUri.AbsolutePath.ToLowerInvariant().EndsWith("/manifest"))
                return GetManifestFileNameFromPresentationURI(cr.CanonicalUri);
            if (cr.CanonicalUri.AbsolutePath.ToLowerInvariant().Contains("/fragments(")) {
                var TrackId = AssetConstants.StreamNameFromFragmentRequestURL(cr.CanonicalUri.AbsolutePath);
                // If the track id is video and the path ends with /Fragments(video=20000000),
                // tmValue is the text after /Fragments(video= up to the next parenthesis,
                // 20000000.
                var tmStart = string.Format("/Fragments({0}=", TrackId);
                var tmValue = cr.CanonicalUri.AbsolutePath.Substring(cr.CanonicalUri.AbsolutePath.LastIndexOf(tmStart) + tmStart.Length, cr.CanonicalUri.AbsolutePath.IndexOf(")", cr.CanonicalUri.AbsolutePath.LastIndexOf(tmStart)) - (cr.CanonicalUri.AbsolutePath.LastIndexOf(tmStart) + tmStart.Length));
                var lStartTime = Convert.ToInt64(tmValue);
                // A group matches when StartTime <= t < EndTime for fragment time t; the first
                // match in list order wins.
                chunkGroupFileMetadata = (groupFileMetadataMap.ContainsKey(TrackId)) ?
                    (from cgh in groupFileMetadataMap[TrackId]
                     where ((cgh.StartTime <= lStartTime) && (cgh.EndTime > lStartTime))
                     select cgh).FirstOrDefault() : null;

                // if not found, get from disk..
                var TrackFolder = Path.Combine(this.AssetInfo.TitleFolder, TrackId);
                if (chunkGroupFileMetadata == null && _GroupFilePaths.ContainsKey(TrackFolder)) {

                    // The range comes from the file name with two extensions removed:
                    // 0_20000000.x.metadata becomes 0_20000000, split into 0 and 20000000,
                    // matching t with 0 <= t < 20000000. The extension test is case-sensitive, and
                    // a name that does not split into two numbers throws.
                    var FilePath = (from fn in _GroupFilePaths[TrackFolder]
                                    where Path.GetExtension(fn) == ".metadata"
                                    let Times = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fn)).Split(new[] { '_' }).Select(tm => Convert.ToInt64(tm)).ToArray()
                                    where ((Times[0] <= lStartTime) && (Times[1] > lStartTime))
                                    select fn).FirstOrDefault();

                    if (FilePath != null) {
                        // Loaded metadata joins the map, so later requests for this group are
                        // answered from memory.
                        chunkGroupFileMetadata = LoadChunkGroupFileMetadataOnDemand(GroupFileMetadataMap, FilePath, TrackId);
                    }
                }

                // The chunk header must start exactly at the fragment time, unlike the range match
                // used for groups.
                individualChunkMetadata = (chunkGroupFileMetadata == null) ? null : (from chd in chunkGroupFileMetadata.ChunkHeaders
                                                                                     where chd.StartTime == lStartTime
                                                                                     select chd).FirstOrDefault();
                return null;
            }
            else {
                // For example, /content/extra/info.xml maps to info.xml inside ManifestFolder.
                if (Path.GetFileName(cr.CanonicalUri.AbsolutePath.Substring(cr.CanonicalUri.AbsolutePath.LastIndexOf(@"/") + 1, cr.CanonicalUri.AbsolutePath.Length - cr.CanonicalUri.AbsolutePath.LastIndexOf(@"/") - 1)) != null)
                    return Path.Combine(this.AssetInfo.ManifestFolder, Path.GetFileName(cr.CanonicalUri.AbsolutePath.Substring(cr.CanonicalUri.AbsolutePath.LastIndexOf(@"/") + 1, cr.CanonicalUri.AbsolutePath.Length - cr.CanonicalUri.AbsolutePath.LastIndexOf(@"/") - 1)));
            }
            return null;
        }
        /// <summary>
        /// /Movies/Title.ism/Manifest is lowercased to /movies/title.ism/manifest, every /manifest
        /// is removed to leave /movies/title.ism, and the last segment loses its extension, giving
        /// title plus a dot and ClientManifestFileExtension inside ManifestFolder; the name is
        /// always lowercase.
        /// </summary>
        string GetManifestFileNameFromPresentationURI(Uri presentationURI) {
            var _presentationUri = presentationURI.AbsolutePath.ToLowerInvariant().Replace(@"/manifest", string.Empty);
            return Path.Combine(this.AssetInfo.ManifestFolder, Path.GetFileNameWithoutExtension(_presentationUri.Substring(_presentationUri.LastIndexOf(@"/") + 1, _presentationUri.Length - _presentationUri.LastIndexOf(@"/") - 1)) + @"." + AssetConstants.ClientManifestFileExtension);
        }

        #endregion

        #region Persist (WRITE)

        /// <summary>
        /// Nothing is persisted here: request and response are ignored, no async result is
        /// returned, and EndPersist reports success unconditionally.
        /// </summary>
        public IAsyncResult BeginPersist(CacheRequest request, CacheResponse response, AsyncCallback callback, object state) {
            return null;
        }
        public bool EndPersist(IAsyncResult ar) {
            return true;
        }
        #endregion

        #region IDisposable Members

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work, detaching listeners and disposing the group metadata;
        /// the finalizer path just marks the instance disposed.
        /// </summary>
        void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    // The media element and a running asset manager outlive the cache, so its
                    // listeners on them are removed.
                    if (_ssmeMaster != null)
                        _ssmeMaster.MediaOpened -= SSME_MediaOpened;
                    if (_AssetManager != null)
                        _AssetManager.GroupFileCompleted -= OnGroupFileCompleted;
                    if (GroupFileMetadataMap != null) {
                        if (GroupFileMetadataMap.Values.SelectMany(c => c).Count() > 0) {
                            // Any with a predicate that always returns false visits every element,
                            // so each non-null group entry is disposed.
                            GroupFileMetadataMap.Values.SelectMany(c => c).Any(cmd => {
                                if (cmd != null)
                                    cmd.Dispose();
                                return false;
                            });
                        }
                    }
                }
                _disposed = true;
            }
        }

        ~SmoothStreamingCacheImpl() {
            Dispose(false);
        }

        #endregion

        #region Not Implemented

        /// <summary>
        /// Notify the cache that the specified media is no longer in use.
        /// </summary>
        /// <param name="manifestUri">Uri of the media that is no longer in use</param>
        public void CloseMedia(Uri manifestUri) { }

        /// <summary>
        /// Notify the cache that the specified media is now in use.
        /// </summary>
        /// <param name="manifestUri">Uri of the media that is now in use</param>
        public void OpenMedia(Uri manifestUri) { }

        #endregion

    }
}
