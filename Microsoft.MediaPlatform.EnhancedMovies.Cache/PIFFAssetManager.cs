/*
 * Downloads a Smooth Streaming presentation to local storage so it can be resumed and played
 * offline. StartDownloadAsync fetches any client manifest not yet on disk, then the
 * ManifestAcquired handler parses each saved manifest into a per-track chunk list (TrackMap) and
 * starts one request chain per track, so tracks download side by side while each track's chunks
 * are fetched one after another. Each finished chunk is appended to a group file holding
 * StorageGroupChunkCount chunks, with its byte range kept in the group's metadata, and progress
 * goes into AssetLog so a later run can mark chunks done and continue. TrackMap,
 * GroupFileMetadataMap and the cancel flags are shared by the network callbacks; the map and the
 * flags are changed under CancelFlagLock, and file writes for a track are serialized by that
 * track's entry in CacheWriteLocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Web.Media.SmoothStreaming;
using System.Windows;
using System.Xml.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.Browser;

namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
{
    /// <summary>
    /// One instance handles one AssetInfo. The constructor captures SynchronizationContext.Current,
    /// and several error and completion events are sent through it, so the instance needs to be
    /// built on a thread that has a context, such as the UI thread.
    /// </summary>
    public class PIFFAssetManager : IDisposable
    {
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // clear managed resources
                    if (GroupFileMetadataMap.Values.SelectMany(c=>c).Count() > 0)
                    {
                        // Any with a predicate that always returns false visits every element, so
                        // this works as a loop that disposes each group metadata object; the Count
                        // check before it only skips the work when the map is empty.
                        GroupFileMetadataMap.Values.SelectMany(c => c).Any(cmd => { cmd.Dispose(); return false; });
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set and the metadata objects
        /// are left to their own finalization.
        /// </summary>
        ~PIFFAssetManager()
        {
            Dispose(false);
        } 

        #endregion

        #region Events & Event Handler Signatures

        public event EventHandler<PIFFDownloadProgressEventArgs> DownloadProgress;

        public event EventHandler CancelCompleted;

        public event EventHandler ManifestProcessed;

        internal event ManifestAcquiredHandler ManifestAcquired;

        internal event GroupFileCompletedHandler GroupFileCompleted;

        public event DownloadErrorHandler DownloadError;

        #endregion

        #region Private Variables & Constants

        /// <summary>
        /// Optional; when null, UIDispatcher falls back to the root visual's dispatcher, which has
        /// to exist by the time a request is made.
        /// </summary>
        private Dispatcher _UIDispatcher = null;
        /// <summary>
        /// Per track, the group metadata objects in the order they were created or loaded from
        /// disk.
        /// </summary>
        private Dictionary<string, List<ChunkGroupFileMetadata>> _GroupFileMetadataMap = new Dictionary<string, List<ChunkGroupFileMetadata>>();
        /// <summary>
        /// Per track, every chunk of the chosen quality level in time order. A chunk's position is
        /// group * StorageGroupChunkCount + chunk within group, so with 10 chunks per group, group
        /// 2 chunk 3 is entry 23.
        /// </summary>
        private Dictionary<string, List<ChunkRequestInfo>> _TrackMap = new Dictionary<string, List<ChunkRequestInfo>>();
        /// <summary>
        /// A key for a track means a cancel was requested for it; the value turns true once that
        /// track's request chain has stopped.
        /// </summary>
        private Dictionary<string, bool> _TrackDownloadCancelFlag = new Dictionary<string, bool>();
        private object CancelFlagLock = new object();
        private AssetLog _AssetLog = null;
        /// <summary>
        /// One lock object per track id, added in PrepareRequestInfo before any chunk of that track
        /// is written.
        /// </summary>
        private Dictionary<string, object> CacheWriteLocks = new Dictionary<string, object>();
        /// <summary>
        /// Progress is reported after every fifth completed chunk of a track and again when the
        /// track completes.
        /// </summary>
        private int DownloadProgressReportingIntervalInChunks = 5;
        bool _DeleteStoreOnCancel = false;
        AssetInfo assetInfo;
        /// <summary>
        /// Captured at construction; the Send calls below run handlers synchronously on this
        /// context, blocking the network callback until they return.
        /// </summary>
        SynchronizationContext UISyncContext;
        private bool _disposed;
        #endregion

        #region Public Properties

        /// <summary>
        /// True while any chunk in any track is not done; with an empty TrackMap the comparison is
        /// 0 &lt; 0, so it is false.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return TrackMap.Values.SelectMany(c => c).Count(cm => cm.Done)
                < TrackMap.Values.SelectMany(c => c).Count();
            }
        }

        Dispatcher UIDispatcher { get { return _UIDispatcher ?? Application.Current.RootVisual.Dispatcher; } }

        internal Dictionary<string, List<ChunkGroupFileMetadata>> GroupFileMetadataMap { get { return _GroupFileMetadataMap; } }

        internal Dictionary<string, List<ChunkRequestInfo>> TrackMap { get { return _TrackMap; } }

        internal Dictionary<string, bool> TrackDownloadCancelFlag { get { return _TrackDownloadCancelFlag; } }

        /// <summary>
        /// Loaded lazily on first use and then kept for the life of the instance.
        /// </summary>
        public AssetLog AssetLog
        {
            get
            {
                if (_AssetLog == null)
                {
                    _AssetLog = AssetLog.LoadLog(assetInfo, false);
                }
                return _AssetLog;
            }
        }

        /// <summary>
        /// Set only by CancelDownloadAsync and read when the last track acknowledges the cancel.
        /// </summary>
        internal bool DeleteStoreOnCancel
        {
            get
            {
                return _DeleteStoreOnCancel;
            }
        }

        public AssetInfo AssetInfo { get { return assetInfo; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribing OnManifestAcquired here is what turns a completed manifest download into
        /// track parsing and chunk downloads.
        /// </summary>
        public PIFFAssetManager(AssetInfo assetInfo, Dispatcher UIDispatcher = null)
        {
            this.assetInfo = assetInfo;
            _UIDispatcher = UIDispatcher;
            UISyncContext = SynchronizationContext.Current;

            WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);

            ManifestAcquired += OnManifestAcquired;
        }

        #endregion

        #region public methods


        /// <summary>
        /// Rebuilds the log from group files that are complete in storage. LastGroupIndex is
        /// derived from the number of complete groups, so it treats them as the leading groups of
        /// the track; for example, three complete groups whose newest has 10 chunk headers give
        /// LastGroupIndex 2 and LastChunkIndex 9.
        /// </summary>
        private void EnsureCorrectStateOnExit()
        {
            if (IsDownloading)
            {
                AssetLog.TrackDownloadStates.Clear();

                foreach (var key in GroupFileMetadataMap.Keys)
                {
                    if (GroupFileMetadataMap[key] != null && GroupFileMetadataMap[key].Count(c => c != null && c.CompleteInStorage) > 0)
                    {
                        TrackDownloadState tds = new TrackDownloadState()
                        {
                            LastGroupIndex = GroupFileMetadataMap[key].Count(c => c != null && c.CompleteInStorage) - 1,
                            LastChunkIndex = GroupFileMetadataMap[key].Where(c => c != null && c.CompleteInStorage).OrderBy(cgfm => cgfm.StartTime).Last().ChunkHeaders.Count - 1
                        };

                        AssetLog.TrackDownloadStates.Add(key, tds);
                    }
                }

                AssetLog.SaveLog();
            }
        }

        /// <summary>
        /// Delete all storage
        /// </summary>
        /// <param name="RootPath"></param>
        public void DeleteStorage(string RootPath)
        {
            // Recursive removal; a missing root is a no-op.
            if (!Directory.Exists(RootPath))
                return;

            // Any with an always-false predicate enumerates every file, acting as a loop.
            Directory.EnumerateFiles(RootPath).Any(fnm =>
            {
                var filePath = Path.Combine(RootPath, fnm);
                if (File.Exists(filePath))
                    File.Delete(filePath);
                return false;
            });

            Directory.EnumerateDirectories(RootPath).Any(dnm =>
            {
                DeleteStorage(Path.Combine(RootPath, dnm));
                return false;
            });

            // Deleted last, because Directory.Delete without the recursive flag needs the
            // directory to be empty.
            Directory.Delete(RootPath);
        }

        /// <summary>
        /// The cancel finishes later: each running track sees its flag in
        /// DetermineNextDownloadStep, stops its chain and marks itself, and CancelCompleted is
        /// raised when no flag is left false.
        /// </summary>
        public void CancelDownloadAsync(bool ForceDeleteStorage = false)
        {
            lock (CancelFlagLock)
            {
                TrackMap.Any(t =>
                {
                    if (!TrackDownloadCancelFlag.ContainsKey(t.Key))
                        TrackDownloadCancelFlag.Add(t.Key, t.Value.All(c => c.Done));

                    return false;
                });

                // Closing and disposing every open group stops further writes, because
                // ProcessChunkDownload skips a group whose metadata is disposed. Cancel flags are
                // only added for tracks that do not have one yet, starting as false, or as true
                // for a track already finished, which no longer reaches DetermineNextDownloadStep.
                foreach (var groupFileMetadata in GroupFileMetadataMap.Values.SelectMany(a => a).Where(a => a != null).ToArray())
                {
                    groupFileMetadata.CloseStreams();
                    groupFileMetadata.Dispose();
                }
                // Emptied so that groups created after a restart start from an empty map.
                GroupFileMetadataMap.Clear();
                // Remembered until the last track acknowledges, when the root folder is deleted if
                // this was true.
                _DeleteStoreOnCancel = ForceDeleteStorage;
            }
        }

        /// <summary>
        /// Set true on every chunk request and false when a track's chain ends or fails, so with
        /// several tracks it reflects whichever track changed it last.
        /// </summary>
        public bool IsStarted { get; set; }

        /// <summary>
        /// Flags from an earlier cancel are cleared first; otherwise DetermineNextDownloadStep
        /// would stop each track at its first step. With ForceRemove the whole root folder is
        /// deleted, so every manifest is fetched again.
        /// </summary>
        public void StartDownloadAsync(bool ForceRemove = false)
        {
            if (TrackDownloadCancelFlag != null && TrackDownloadCancelFlag.Any())
                TrackDownloadCancelFlag.Clear();

            if (ForceRemove)
                DeleteStorage(assetInfo.RootFolder);

            AcquireClientManifest();
        }

        /// <summary>
        /// Only manifests missing on disk are requested. When all are present, ManifestAcquired is
        /// raised right away on the calling thread; otherwise each completed response checks again,
        /// and a response that finds every manifest saved raises it through the dispatcher.
        /// </summary>
        private void AcquireClientManifest()
        {
            if (!assetInfo.PresentationUriCollection.All(uri => File.Exists(assetInfo.ManifestPath(uri))))
            {
                foreach (var manifestUri in assetInfo.PresentationUriCollection.Where(uri => { return !File.Exists(assetInfo.ManifestPath(uri)); }))
                {
                    WebRequest wreq = WebRequest.Create(manifestUri);

                    try
                    {
                        // The state array holds the request, the dispatcher and the manifest URI,
                        // read back by index 0, 1 and 2 inside the callback.
                        wreq.BeginGetResponse(ar =>
                        {
                            try
                            {
                                var wresp = (HttpWebResponse)((ar.AsyncState as object[])[0] as WebRequest).EndGetResponse(ar);
                                // Non-OK statuses are turned into exceptions so they reach
                                // DownloadError through the catch below.
                                if (wresp.StatusCode != HttpStatusCode.OK)
                                    throw new Exception(wresp.StatusDescription);
                                var RespStream = wresp.GetResponseStream();
                                SaveClientManifest(wresp, RespStream, (ar.AsyncState as object[])[2] as Uri);
                                ((ar.AsyncState as object[])[1] as Dispatcher).BeginInvoke(new Action(() =>
                                    {
                                        // A zero-percent progress event with track id "manifest"
                                        // is raised for each manifest saved.
                                        if (DownloadProgress != null)
                                            DownloadProgress(this, new PIFFDownloadProgressEventArgs()
                                            {
                                                TrackID = "manifest",
                                                TrackPercentDownloaded = 0.0,
                                                TotalPercentDownloaded = 0.0
                                            }
                                                );
                                    }));

                                if (assetInfo.PresentationUriCollection.All(uri => File.Exists(assetInfo.ManifestPath(uri))))
                                {
                                    ((ar.AsyncState as object[])[1] as Dispatcher).BeginInvoke(new Action(() =>
                                    {
                                        if (ManifestAcquired != null)
                                            ManifestAcquired();
                                    }));
                                }

                            }
                            catch (Exception ex)
                            {
                                // Errors from the response callback are marshalled synchronously
                                // to the captured context before DownloadError is raised.
                                UISyncContext.Send((o) =>
                                {
                                    if (DownloadError != null)
                                        DownloadError(o as Exception);
                                },
                                ex);
                            }

                        }, new object[] { wreq, UIDispatcher, manifestUri });
                    }
                    catch (Exception ex)
                    {
                        // Failures thrown by BeginGetResponse itself are raised directly on the
                        // calling thread.
                        if (DownloadError != null)
                            DownloadError(ex);
                    }
                }
            }
            else
            {
                if (ManifestAcquired != null)
                    ManifestAcquired();
            }
        }

        /// <summary>
        /// Wraps the response with its length, type, headers, status and a UTC timestamp into a
        /// CacheResponse and writes it to the manifest path; FileMode.Create replaces any earlier
        /// file.
        /// </summary>
        internal void SaveClientManifest(HttpWebResponse wresp, Stream RespStream, Uri manifestUri)
        {
            if (!Directory.Exists(assetInfo.ManifestFolder))
                Directory.CreateDirectory(assetInfo.ManifestFolder);
            using (var fs = new FileStream(assetInfo.ManifestPath(manifestUri), FileMode.Create, FileAccess.ReadWrite))
            {
                new CacheResponse(
                                        wresp.ContentLength,
                                        wresp.ContentType,
                                        wresp.Headers,
                                        RespStream,
                                        wresp.StatusCode,
                                        wresp.StatusDescription,
                                        DateTime.UtcNow,
                                        true).WriteTo(fs);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Creates the parent directory if needed and overwrites any existing file at the path.
        /// </summary>
        internal void SaveFile(string path, CacheResponse cacheResp)
        {
            var di = Path.GetDirectoryName(path);
            if (!Directory.Exists(di))
                Directory.CreateDirectory(di);
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            {
                cacheResp.WriteTo(fs);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Returns without raising ManifestProcessed when PrepareRequestInfo declines to run.
        /// Downloads start only if some chunk is not done yet, but ManifestProcessed is raised
        /// either way.
        /// </summary>
        private void OnManifestAcquired()
        {
            if (!PrepareRequestInfo())
                return;

            if (TrackMap.Count > 0)
            {
                if (TrackMap.Values.SelectMany(c => c).Any(cmd => !cmd.Done))
                {
                    DownloadFileGroups();
                }
            }

            UISyncContext.Send((o) =>
            {
                if (ManifestProcessed != null)
                    ManifestProcessed(this, EventArgs.Empty);
            }, null);
        }

        internal bool PrepareRequestInfo()
        {
            // Returns false when TrackMap already holds as many track keys as there are
            // presentation URIs; the count of tracks is compared with the count of manifests.
            if (TrackMap.Keys.Count == assetInfo.PresentationUriCollection.Count)
                return false;

            foreach (var manifestUri in assetInfo.PresentationUriCollection)
            {
                var s = new FileStream(assetInfo.ManifestPath(manifestUri), FileMode.Open, FileAccess.Read, FileShare.Read);
                CacheResponse SavedCacheResp;
                try
                {
                    // The saved file is parsed back into a CacheResponse; the file stream is
                    // closed in finally even when parsing throws.
                    SavedCacheResp = new CacheResponse(s, true);
                }
                finally
                {
                    s.Close();
                }
                var sm = SavedCacheResp.Response;
                // The response stream is rewound before the XML is loaded from it.
                sm.Seek(0, SeekOrigin.Begin);
                var manifest = System.Xml.Linq.XDocument.Load(sm);

                // Prepare Track Request Templates
                var StreamIndexes = manifest.Root.Descendants("StreamIndex").Where(xe => xe.HasAttributes && xe.Attribute("Type") != null).ToList();

                foreach (var xeStreamIndex in StreamIndexes)
                {
                    var ChunkURLTemplate = xeStreamIndex.Attribute("Url").Value;
                    var TrackId = AssetConstants.StreamNameFromFragmentRequestURL(ChunkURLTemplate);

                    if (TrackMap.ContainsKey(TrackId))
                        continue;

                    // A null or empty filter keeps every track; otherwise the track id has to
                    // match a filter entry ignoring case.
                    if (assetInfo.TrackFilter != null && assetInfo.TrackFilter.Count > 0 && assetInfo.TrackFilter.Count(ti => ti.ToLowerInvariant() == TrackId.ToLowerInvariant()) == 0)
                        continue;

                    // Retrieve Highest Bitrate Quality Level
                    XElement xQualityLevel = null;
                    var qualities = xeStreamIndex.Descendants("QualityLevel");
                    // For a video track with a positive VideoQuality, the level with the bitrate
                    // nearest to it is chosen. With levels 350000, 1500000 and 3000000 and
                    // VideoQuality 2000000 the differences are 1650000, 500000 and 1000000, so
                    // 1500000 wins; on a tie the earlier level in the manifest is kept.
                    if ("video".Equals(
                            (string)xeStreamIndex.Attribute("Type"),
                            StringComparison.OrdinalIgnoreCase) && assetInfo.VideoQuality > 0)
                    {
                        xQualityLevel =
                            (from level in qualities
                             select new { level, bitrate = Convert.ToInt64(level.Attribute("Bitrate").Value) } into rated
                             select new { rated, diff = Math.Abs(assetInfo.VideoQuality - rated.bitrate) } into ranked
                             orderby ranked.diff
                             select ranked.rated.level).FirstOrDefault();
                    }
                    // Otherwise the highest bitrate is taken as the last entry of an ascending
                    // sort; Last throws when a stream has no QualityLevel.
                    if (xQualityLevel == null)
                    {
                        xQualityLevel =
                            (from ql in xeStreamIndex.Descendants("QualityLevel")
                             let bitrate = Convert.ToInt64(ql.Attribute("Bitrate").Value)
                             orderby bitrate select ql).Last();
                    }

                    var selectedBitrate = Convert.ToInt64(xQualityLevel.Attribute("Bitrate").Value);

                    // Retrieve the ending time stamp of the last chunk
                    long nextTimeStamp = 0;

                    List<XElement> chunkList;
                    chunkList = xeStreamIndex.Descendants("c").ToList();

                    // Now build fragment list with start and duration
                    var chunkTimes = new List<Tuple<long, long>>();
                    // Only the d attribute is read, so start times are a running sum from zero:
                    // durations 20000000, 20000000 and 15000000 give starts 0, 20000000 and
                    // 40000000.
                    for (int i = 0; i < chunkList.Count; i++)
                    {
                        var d = Convert.ToInt64(chunkList[i].Attribute("d").Value);
                        chunkTimes.Add(Tuple.Create(nextTimeStamp, d));
                        nextTimeStamp += d;
                    }

                    if (!CacheWriteLocks.ContainsKey(TrackId))
                        CacheWriteLocks.Add(TrackId, new object());
                    TrackMap.Add(TrackId, chunkTimes.Select((stdur, idx) =>
                        {
                            var trd = new ChunkRequestInfo(assetInfo.ServerManifestUri(manifestUri), ChunkURLTemplate, selectedBitrate, stdur.Item1, stdur.Item2, TrackId, xeStreamIndex.Attribute("Type").Value.ToLowerInvariant(), TrackId);
                            // A chunk counts as done when its position is at or before the logged
                            // position. With 10 chunks per group and a logged LastGroupIndex 2,
                            // LastChunkIndex 4, positions 0 to 24 are marked done.
                            trd.Done = AssetLog.TrackDownloadStates != null && AssetLog.TrackDownloadStates.ContainsKey(TrackId) && idx <= AssetLog.TrackDownloadStates[TrackId].LastGroupIndex * assetInfo.StorageGroupChunkCount + AssetLog.TrackDownloadStates[TrackId].LastChunkIndex;
                            return trd;
                        }).ToList());

                    // Same folder that CreateChunkGroupMetadata uses as TargetFolder for this
                    // track's group files.
                    var trackTempFolder = Path.Combine(assetInfo.TitleFolder, TrackId);
                    if (!Directory.Exists(trackTempFolder))
                        Directory.CreateDirectory(trackTempFolder);
                }

                // The parsed manifest is written back as text, with ContentLength set to the new
                // length so the stored headers match the rewritten body.
                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms);
                sw.Write(manifest.ToString());
                sw.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                SavedCacheResp.ContentLength = ms.Length;
                SavedCacheResp.Response = ms;
                SaveFile(assetInfo.ManifestPath(manifestUri), SavedCacheResp);
            }

            // Group metadata on disk is loaded only when the log already marked chunks as done.
            if (TrackMap.Values.SelectMany(c => c).Count(cmd => cmd.Done) > 0)
                LoadChunkGroupFileMetadatas(assetInfo.TitleFolder);

            return true;
        }

        /// <summary>
        /// Starts one request chain per track; each chain then drives itself from
        /// OnGroupChunkCompleted until the track finishes, fails or is cancelled.
        /// </summary>
        private void DownloadFileGroups()
        {
            if (TrackMap.Count == 0)
                return;

            foreach (var TrackId in TrackMap.Keys)
            {
                // Both indexes start at zero; CheckTrackDone moves them to the resume position
                // when the log has an entry for the track.
                int GroupIdx = 0, ChunkIdx = 0;
                // A null group header tells DetermineNextDownloadStep to create the header for the
                // current group.
                var nextGroupHeader = DetermineNextDownloadStep(TrackMap[TrackId], ref GroupIdx, ref ChunkIdx, UIDispatcher, null, TrackId);
                if (nextGroupHeader != null)
                {
                    try
                    {
                        MakeChunkDownloadRequest(TrackMap[TrackId], GroupIdx, ChunkIdx, UIDispatcher, TrackId, nextGroupHeader);
                    }
                    catch (Exception ex)
                    {
                        IsStarted = false;
                        UISyncContext.Send((o) =>
                            {
                                if (DownloadError != null)
                                    DownloadError(o as Exception);
                            },
                            ex);
                    }
                }
            }
        }

        /// <summary>
        /// Called once before a track's first request and again after every stored chunk. It
        /// returns the group header for the next chunk and moves the indexes by ref, or returns
        /// null to end the chain when the track is done or a cancel was requested.
        /// </summary>
        internal ChunkGroupFileMetadata DetermineNextDownloadStep(List<ChunkRequestInfo> Track, ref int GroupIdx, ref int ChunkIdx, Dispatcher uiDispatcher, ChunkGroupFileMetadata chunkGroupFileMetadata, string TrackId)
        {
            var isDone = CheckTrackDone(ref GroupIdx, ref ChunkIdx, TrackId, uiDispatcher);

            if (isDone)
            {
                if (chunkGroupFileMetadata != null)
                {
                    // The last, possibly partial, group is written out when the track completes.
                    WriteChunkGroupFileMetadata(chunkGroupFileMetadata);

                    // The map is changed under the lock that CancelDownloadAsync holds while it
                    // empties it.
                    lock (CancelFlagLock)
                    {
                        if (!GroupFileMetadataMap.ContainsKey(TrackId))
                            GroupFileMetadataMap.Add(TrackId, new List<ChunkGroupFileMetadata>());
                        GroupFileMetadataMap[TrackId].Add(chunkGroupFileMetadata);
                    }
                }

                return null;
            }
            else
            {
                lock (CancelFlagLock)
                {
                    // Any flag for the track means a cancel was requested, so the chain stops here
                    // and the track marks itself as stopped.
                    if (TrackDownloadCancelFlag.ContainsKey(TrackId))
                    {
                        TrackDownloadCancelFlag[TrackId] = true;

                        // When no flag is still false every track has stopped. Storage deletion
                        // happens inside this block, so it runs only when a CancelCompleted
                        // handler is attached.
                        if (TrackDownloadCancelFlag.Values.Count(b => !b) == 0 && CancelCompleted != null)
                        {
                            UISyncContext.Send((o) =>
                            {
                                if (DeleteStoreOnCancel)
                                    DeleteStorage(assetInfo.RootFolder);

                                CancelCompleted(this, EventArgs.Empty);
                            }, null);
                        }
                        return null;
                    }
                }

                ChunkGroupFileMetadata nextGroupHeader = null;
                if (chunkGroupFileMetadata == null)
                {
                    // First step for the track: create or load the header of the current group.
                    nextGroupHeader = CreateChunkGroupMetadata(TrackMap[TrackId], GroupIdx, TrackId);
                }
                else
                {
                    // Progress is reported before the indexes move, so it carries the position of
                    // the chunk just stored.
                    ReportDownloadProgress(Track, GroupIdx, ChunkIdx, uiDispatcher, TrackId);

                    // The group is full after its last chunk: with 10 chunks per group, chunk 9
                    // closes the group, and the next request is group + 1, chunk 0 with a new
                    // header.
                    if (ChunkIdx == assetInfo.StorageGroupChunkCount - 1)
                    {
                        WriteChunkGroupFileMetadata(chunkGroupFileMetadata);

                        GroupIdx = GroupIdx + 1;
                        ChunkIdx = 0;

                        nextGroupHeader = CreateChunkGroupMetadata(Track, GroupIdx, TrackId);
                    }
                    else
                    {
                        // The next chunk goes into the same group file.
                        nextGroupHeader = chunkGroupFileMetadata;
                        ChunkIdx = ChunkIdx + 1;
                    }
                }

                return nextGroupHeader;
            }
        }

        private void OnGroupChunkCompleted(IAsyncResult ar)
        {
            // The array layout matches the one built in MakeChunkDownloadRequest: track list,
            // group, chunk, dispatcher, request, group header, track id.
            var param = ar.AsyncState as object[];
            var Track = param[0] as List<ChunkRequestInfo>;
            var GroupIdx = (int)param[1];
            var ChunkIdx = (int)param[2];
            // Flat position of the chunk, e.g. group 1, chunk 4 with 10 chunks per group is entry
            // 14.
            var cmd = Track[ChunkIdx + (GroupIdx * assetInfo.StorageGroupChunkCount)];
            var uiDispatcher = param[3] as System.Windows.Threading.Dispatcher;

            var wreq = param[4] as WebRequest;
            var chnkgrpHdr = param[5] as ChunkGroupFileMetadata;
            var TrackId = param[6] as string;
            try
            {
                var wresp = (HttpWebResponse)wreq.EndGetResponse(ar);

                if (wresp.StatusCode != HttpStatusCode.OK)
                    throw new Exception(wresp.StatusDescription);

                var RespStream = wresp.GetResponseStream();

                // The chunk is stored first so that it counts as done when the next step checks
                // the track.
                ProcessChunkDownload(cmd, chnkgrpHdr, wresp, RespStream);
                var nextGroupHeader = DetermineNextDownloadStep(Track, ref GroupIdx, ref ChunkIdx, uiDispatcher, chnkgrpHdr, TrackId);

                // A null header ends this track's chain.
                if (nextGroupHeader == null)
                    IsStarted = false;
                else
                    MakeChunkDownloadRequest(Track, GroupIdx, ChunkIdx, uiDispatcher, TrackId, nextGroupHeader);
            }
            catch (WebException)
            {
                // Ignore Web Exceptions like 'Server down', will reload later: while the network
                // is up the same chunk is asked again after a minute, as a plain download waits
                // after a transfer error.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    // The retry reuses the same indexes and header. When no network is available
                    // the chain stops here without an error event and without clearing IsStarted.
                    TaskEx.Delay(60000).ContinueWith(t => MakeChunkDownloadRequest(Track, GroupIdx, ChunkIdx, uiDispatcher, TrackId, chnkgrpHdr));
                }
            }
            catch (Exception ex)
            {
                // The header's stream is dropped, IsStarted cleared and the error raised on the
                // captured context; this track's chain ends.
                chnkgrpHdr.ReadWriteStream = null;
                IsStarted = false;
                UISyncContext.Send((o) =>
                        {
                            if (DownloadError != null)
                                DownloadError(o as Exception);
                        },
                        ex);
            }
        }

        /// <summary>
        /// Marks the download as started and issues one asynchronous request for the chunk at the
        /// flat position; the state array order has to match the reads in OnGroupChunkCompleted.
        /// </summary>
        private void MakeChunkDownloadRequest(List<ChunkRequestInfo> Track, int GroupIdx, int ChunkIdx, Dispatcher uiDispatcher, string TrackId, ChunkGroupFileMetadata nextGroupHeader)
        {
            IsStarted = true;
            var wreq = WebRequest.Create(new Uri(TrackMap[TrackId][GroupIdx * assetInfo.StorageGroupChunkCount + ChunkIdx].ChunkRequestUri, UriKind.Absolute));
            wreq.BeginGetResponse(new AsyncCallback(OnGroupChunkCompleted), new object[] { Track, GroupIdx, ChunkIdx, uiDispatcher, wreq, nextGroupHeader, TrackId });
        }

        private bool CheckTrackDone(ref int GroupIdx, ref int ChunkIdx, string TrackId, Dispatcher uiDispatcher)
        {
            // A fully done track reports the position in the log. A fresh track with fewer chunks
            // than the reporting interval has no log entry yet, and reports the chunk just stored.
            var DonesCountTotal = TrackMap[TrackId].Count(cmd => cmd.Done);
            if (DonesCountTotal == TrackMap[TrackId].Count)
            {
                var logged = AssetLog.TrackDownloadStates.ContainsKey(TrackId);
                ReportDownloadProgress(TrackMap[TrackId], logged ? AssetLog.TrackDownloadStates[TrackId].LastGroupIndex : GroupIdx, logged ? AssetLog.TrackDownloadStates[TrackId].LastChunkIndex : ChunkIdx, uiDispatcher, TrackId);
                return true;
            }
            else if (DonesCountTotal > 0 && GroupIdx == 0 && ChunkIdx == 0 && AssetLog.TrackDownloadStates.ContainsKey(TrackId))
            {
                GroupIdx = (AssetLog.TrackDownloadStates[TrackId].LastChunkIndex == assetInfo.StorageGroupChunkCount - 1) ?
                    AssetLog.TrackDownloadStates[TrackId].LastGroupIndex + 1 : AssetLog.TrackDownloadStates[TrackId].LastGroupIndex;

                ChunkIdx = (AssetLog.TrackDownloadStates[TrackId].LastChunkIndex == assetInfo.StorageGroupChunkCount - 1) ? 0 :
                    AssetLog.TrackDownloadStates[TrackId].LastChunkIndex + 1;
            }
            return false;
        }

        /// <summary>
        /// Reports only when the done count is a multiple of the interval or equals the track
        /// length; with an interval of 5 and 12 chunks, reports happen at 5, 10 and 12.
        /// </summary>
        private void ReportDownloadProgress(List<ChunkRequestInfo> Track, int GroupIdx, int ChunkIdx, Dispatcher uiDispatcher, string TrackId)
        {
            var cmpldTotal = Track.Count(cm => cm.Done);
            if ((cmpldTotal % DownloadProgressReportingIntervalInChunks == 0) || (cmpldTotal == Track.Count()))
            {
                uiDispatcher.BeginInvoke(() =>
                    {
                        // The total percentage is the lowest percentage among all tracks, so the
                        // slowest track sets it.
                        var perc = TrackMap.Values.Select(c => (((double)c.Count(a => a.Done)) * 100) / (c.Count())).Min();

                        // The division is done on integers before the value becomes a double, so 7
                        // of 9 chunks gives 77, not 77.78.
                        double trackPercentDownloaded = (Track.Count(cm => cm.Done) * 100) / Track.Count();
                        var lastCompleted = Track.Last(cm => cm.Done);
                        var trackDurationInTicks = lastCompleted.StartTime + lastCompleted.Duration;

                        if (DownloadProgress != null)
                        {
                            try
                            {
                                // Group duration is 0 for group 0. For the track's last chunk it
                                // is the end time of the last completed chunk; otherwise it is the
                                // start time of the done chunk found after skipping group *
                                // StorageGroupChunkCount done chunks, or 0 when there is none.
                                DownloadProgress(this, new PIFFDownloadProgressEventArgs
                                {
                                    TrackID = TrackId,
                                    TotalPercentDownloaded = perc,
                                    TrackPercentDownloaded = trackPercentDownloaded,
                                    TrackDurationDownloadedInTicks = trackDurationInTicks,
                                    GroupDurationDownloadedInTicks = GroupIdx != 0 ? (GroupIdx * assetInfo.StorageGroupChunkCount + ChunkIdx != Track.Count - 1 ? Track.Where(cm => cm.Done).Skip(GroupIdx * assetInfo.StorageGroupChunkCount).Count() > 0 ? Track.Where(cm => cm.Done).Skip(GroupIdx * assetInfo.StorageGroupChunkCount).First().StartTime : 0 : lastCompleted.StartTime + lastCompleted.Duration) : 0
                                });
                            }
                            catch { }
                        }
                        // Runs after the event even when a handler threw, since handler exceptions
                        // are swallowed just above.
                        LogProgress(uiDispatcher, TrackId, GroupIdx, ChunkIdx, trackPercentDownloaded, trackDurationInTicks, perc);
                    });
            }
        }

        /// <summary>
        /// Marks the group complete, saves its metadata and raises GroupFileCompleted under the
        /// track's write lock. On failure the group's stream is dropped and the exception rethrown
        /// to the caller.
        /// </summary>
        private void WriteChunkGroupFileMetadata(ChunkGroupFileMetadata chnkgrpHdr)
        {
            lock (CacheWriteLocks[chnkgrpHdr.TrackId])
            {
                try
                {
                    chnkgrpHdr.CompleteInStorage = true;
                    chnkgrpHdr.SaveMetadata();
                    if (GroupFileCompleted != null)
                        GroupFileCompleted(chnkgrpHdr);
                }
                catch (Exception)
                {
                    chnkgrpHdr.ReadWriteStream = null;
                    throw;
                }
            }
        }

        internal void ProcessChunkDownload(ChunkRequestInfo cmd, ChunkGroupFileMetadata chnkgrpHdr, HttpWebResponse wresp, Stream RespStream)
        {
            // A null or disposed header, as left by CancelDownloadAsync, makes the chunk be
            // skipped and left not done.
            if (chnkgrpHdr == null || chnkgrpHdr.Disposed)
            {
                return;
            }

            CacheResponse cp = new CacheResponse(wresp.ContentLength, wresp.ContentType, wresp.Headers, RespStream, wresp.StatusCode, wresp.StatusDescription, DateTime.UtcNow, true);

            lock (CacheWriteLocks[chnkgrpHdr.TrackId])
            {
                try
                {
                    var prevLength = chnkgrpHdr.ReadWriteStream.Length;
                    cp.WriteTo(chnkgrpHdr.ReadWriteStream);
                    chnkgrpHdr.ReadWriteStream.Flush();
                    // The chunk's byte range is taken from the stream lengths before and after the
                    // write: 4096 before and 10000 after give StartByte 4096 and SizeInBytes 5904.
                    chnkgrpHdr.ChunkHeaders.Add(new IndividualChunkMetadata() { StartTime = cmd.StartTime, StartByte = prevLength, SizeInBytes = chnkgrpHdr.ReadWriteStream.Length - prevLength });
                    chnkgrpHdr.SaveMetadata();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // The header's stream is released after every chunk, whether the write
                    // succeeded or not.
                    chnkgrpHdr.ReadWriteStream = null;
                }
            }
            // Set only after a successful write, since an exception leaves the method before this
            // line.
            cmd.Done = true;
        }

        /// <summary>
        /// Writes an already built CacheResponse into the group stream. Unlike the overload above,
        /// it has no disposed check, takes no lock, does not save metadata and releases the stream
        /// only on failure.
        /// </summary>
        internal void ProcessChunkDownload(ChunkRequestInfo cmd, ChunkGroupFileMetadata chnkgrpHdr, CacheResponse cp)
        {
            try
            {
                var prevLength = chnkgrpHdr.ReadWriteStream.Length;
                cp.WriteTo(chnkgrpHdr.ReadWriteStream);
                chnkgrpHdr.ReadWriteStream.Flush();
                chnkgrpHdr.ChunkHeaders.Add(new IndividualChunkMetadata() { StartTime = cmd.StartTime, StartByte = prevLength, SizeInBytes = chnkgrpHdr.ReadWriteStream.Length - prevLength });
            }
            catch (Exception)
            {
                chnkgrpHdr.ReadWriteStream = null;
                throw;
            }

            cmd.Done = true;
        }

        /// <summary>
        /// The group covers StorageGroupChunkCount chunks from GroupIdx * StorageGroupChunkCount.
        /// With 10 per group and 25 chunks, group 1 ends at chunk 20's start, while group 2 starts
        /// at chunk 20 and, since 30 &gt;= 25, ends where the last chunk ends.
        /// </summary>
        private ChunkGroupFileMetadata CreateChunkGroupMetadata(List<ChunkRequestInfo> Track, int GroupIdx, string TrackId)
        {
            ChunkGroupFileMetadata existingCache = null;

            ChunkGroupFileMetadata newHeader = new ChunkGroupFileMetadata
            {
                StartTime = Track[GroupIdx * assetInfo.StorageGroupChunkCount].StartTime,
                EndTime = ((GroupIdx + 1) * assetInfo.StorageGroupChunkCount) >= Track.Count ?
                Track[Track.Count - 1].StartTime + Track[Track.Count - 1].Duration : Track[(GroupIdx + 1) * assetInfo.StorageGroupChunkCount].StartTime,
                TargetFolder = Path.Combine(assetInfo.TitleFolder, TrackId),
                Type = Track[0].Type,
                TrackId = TrackId,
                CompleteInStorage = false
            };

            // Metadata already saved at the same path takes the place of the new header, so a
            // resumed group keeps appending to the same file.
            if (!ChunkGroupFileMetadata.TryLoad(newHeader.MetadataFilePath, out existingCache))
            {
                existingCache = newHeader;
            }
            lock (CancelFlagLock)
            {
                if (!GroupFileMetadataMap.ContainsKey(TrackId))
                    GroupFileMetadataMap.Add(TrackId, new List<ChunkGroupFileMetadata>());
                // Registered under CancelFlagLock so that CancelDownloadAsync finds and disposes
                // it.
                GroupFileMetadataMap[TrackId].Add(existingCache);
            }
            return existingCache;
        }

        /// <summary>
        /// Walks the title folder recursively, skipping the manifest folder. Files directly in the
        /// title folder are ignored; each subfolder's name, the last path segment, is taken as a
        /// track id.
        /// </summary>
        private void LoadChunkGroupFileMetadatas(string DirPath)
        {
            if (!Directory.Exists(DirPath) || DirPath == assetInfo.ManifestFolder)
                return;

            if (DirPath != assetInfo.TitleFolder)
            {
                var Files = Directory.EnumerateFiles(DirPath).Select(s => Path.Combine(DirPath, s));
                if (Files.Count() > 0)
                {
                    var TrackId = DirPath.Substring(DirPath.LastIndexOf(Path.DirectorySeparatorChar)).TrimStart(Path.DirectorySeparatorChar);
                    foreach (var header in Files)
                    {
                        // Only files with the exact extension ".metadata" are read; the comparison
                        // is case-sensitive.
                        if (Path.GetExtension(header) != ".metadata")
                            continue;

                        ChunkGroupFileMetadata groupFileMetadata = null;

                        FileStream fsHdr = null;
                        try
                        {
                            using (fsHdr = new FileStream(header, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                // Each metadata file is deserialized from JSON; a file that fails
                                // to read or parse is skipped.
                                groupFileMetadata = new DataContractJsonSerializer(typeof(ChunkGroupFileMetadata)).ReadObject(fsHdr) as ChunkGroupFileMetadata;
                                fsHdr.Close();
                            }
                        }
                        catch (Exception)
                        {
                            if (fsHdr != null)
                                fsHdr.Close();
                            continue;
                        }

                        // Changed without the lock, since this runs in PrepareRequestInfo before
                        // any chunk request for the pass is made.
                        if (!GroupFileMetadataMap.ContainsKey(TrackId))
                            GroupFileMetadataMap.Add(TrackId, new List<ChunkGroupFileMetadata>());
                        GroupFileMetadataMap[TrackId].Add(groupFileMetadata);
                    }
                }
            }

            var SubDirs = Directory.EnumerateDirectories(DirPath).Select(s => Path.Combine(DirPath, s)).ToList();
            foreach (var dir in SubDirs)
            {
                LoadChunkGroupFileMetadatas(dir);
            }
        }

        /// <summary>
        /// Writes the track's position and percentages into the log and saves it, but only for a
        /// new track entry or when the position or percentage changed. A new entry is saved without
        /// updating TotalProgress.
        /// </summary>
        private void LogProgress(Dispatcher uiDispatcher, string TrackId, int GroupIdx, int ChunkIdx, double trackPercentDownloaded, long trackDurationDownloadedInTicks, double totalProgress)
        {
            Action logAction = () =>
            {
                if (AssetLog != null)
                {
                    if (!AssetLog.TrackDownloadStates.ContainsKey(TrackId))
                    {
                        AssetLog.TrackDownloadStates.Add(TrackId, new TrackDownloadState
                        {
                            LastGroupIndex = GroupIdx,
                            LastChunkIndex = ChunkIdx,
                            TrackPercentDownloaded = trackPercentDownloaded,
                            TrackDurationDownloadedInTicks = trackDurationDownloadedInTicks
                        });
                        AssetLog.SaveLog();
                    }
                    else if (AssetLog.TrackDownloadStates[TrackId].LastGroupIndex != GroupIdx ||
                       AssetLog.TrackDownloadStates[TrackId].LastChunkIndex != ChunkIdx ||
                       AssetLog.TrackDownloadStates[TrackId].TrackPercentDownloaded != trackPercentDownloaded)
                    {
                        AssetLog.TrackDownloadStates[TrackId].LastGroupIndex = GroupIdx;
                        AssetLog.TrackDownloadStates[TrackId].LastChunkIndex = ChunkIdx;
                        AssetLog.TrackDownloadStates[TrackId].TrackPercentDownloaded = trackPercentDownloaded;
                        AssetLog.TrackDownloadStates[TrackId].TrackDurationDownloadedInTicks = trackDurationDownloadedInTicks;
                        AssetLog.TotalProgress = totalProgress;

                        AssetLog.SaveLog();
                    }
                }
            };
            // Without a dispatcher the log is updated inline on the calling thread; otherwise the
            // update is queued on the dispatcher.
            if (uiDispatcher == null)
                logAction();
            else
                uiDispatcher.BeginInvoke(logAction);
        }

        #endregion
    }
}
