/*
 * Keeps per-asset download progress and stores it as JSON at the asset's log path. LoadLog returns
 * the stored log when its AssetInformation equals the given asset, or a fresh one otherwise;
 * callers then update TrackDownloadStates and the progress totals and call SaveLog, which replaces
 * the file. Current reads the same file for other readers without checking the asset. All three
 * file operations take one static lock, so within a process they never overlap each other.
 * CacheRequestAsyncResult carries one cache request through an asynchronous call, together with
 * the track, chunk group and chunk header it concerns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;

namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
{
    [DataContract]
    public class AssetLog
    {
        /// <summary>
        /// Keyed by track id; TrackOfflinePercent and TrackOfflineDurationInTicks return 0 for any
        /// key that is not present.
        /// </summary>
        private Dictionary<string, TrackDownloadState> _TrackDownloadStates = new Dictionary<string, TrackDownloadState>();

        private double _TotalProgress;
        private double _MinimumTrackProgress;

        #region Constructors

        public AssetLog()
        {

        } // End constructor AssetLog
        #endregion

        /// <summary>
        /// One lock shared by every asset, so saving one title's log waits on reads of another's.
        /// </summary>
        private static Object LockObject = new Object();

        /// <summary>
        /// Returns null when no log exists. Unlike LoadLog it neither compares the asset nor
        /// catches deserialization errors, and FileShare.ReadWrite lets it read while the file is
        /// open elsewhere.
        /// </summary>
        public static AssetLog Current(string assetLogPath)
        {
            AssetLog temp = null;

            lock (LockObject)
            {
                if (File.Exists(assetLogPath))
                {
                    using (Stream stream = new FileStream(assetLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        temp = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AssetLog)).ReadObject(stream) as AssetLog;
                        stream.Close();
                    } // End using FileStream
                } // End if
            } // End lock
       
            return temp;
        } // End Current

        #region Internal Methods
        /// <summary>
        /// With Overwrite true, an existing file is ignored and a fresh log is returned; the file
        /// itself is replaced only when SaveLog runs.
        /// </summary>
        internal static AssetLog LoadLog(AssetInfo assetInfo, bool Overwrite = false)
        {
            AssetLog temp = null;

            lock (LockObject)
            {
                if (File.Exists(assetInfo.AssetLogPath) && !Overwrite)
                {
                    using (Stream stream = new FileStream(assetInfo.AssetLogPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                    {
                        temp = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AssetLog)).ReadObject(stream) as AssetLog;
                        // Equals compares only TitleID, RootFolder and StorageGroupChunkCount, so
                        // a matching stored log keeps its own saved presentation URIs and
                        // VideoQuality rather than those of assetInfo, while a mismatch discards
                        // all saved progress.
                        if (temp == null || !temp.AssetInformation.Equals(assetInfo))
                        {
                            temp = new AssetLog();
                            temp.AssetInformation = assetInfo;
                        } // End if
                    } // End using FileStream
                } // End if
                else
                {
                    temp = new AssetLog();
                    temp.AssetInformation = assetInfo;
                } // End else
            } // End lock

            return temp;
        } // end LoadLog()

        /// <summary>
        /// FileMode.Create truncates any existing log before writing; any failure is ignored, so
        /// callers can't tell whether the progress reached disk.
        /// </summary>
        internal void SaveLog()
        {
            lock (LockObject)
            {
                try
                {
                    using (Stream stream = new FileStream(AssetInformation.AssetLogPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AssetLog)).WriteObject(stream, this);
                        stream.Close();
                    } // End using stream
                } // End try
                catch (Exception)
                {
                } // End catch
            } // End lock
        } // End SaveLog
        #endregion

        public double TrackOfflinePercent(String TrackID)
        {
            return !TrackDownloadStates.ContainsKey(TrackID) ? 0 :
                                                       TrackDownloadStates[TrackID].TrackPercentDownloaded;
        } // End TrackOfflinePercent(string)

        public long TrackOfflineDurationInTicks(String TrackID)
        {
            return !TrackDownloadStates.ContainsKey(TrackID) ? 0L :
                                                       TrackDownloadStates[TrackID].TrackDurationDownloadedInTicks;
        } // End TrackOfflineDurationInTicks(string)

        #region Properties
        /// <summary>
        /// Serialized with the log and compared in LoadLog; TrackFilter isn't a DataMember of
        /// AssetInfo, so it is not stored here.
        /// </summary>
        [DataMember]
        public AssetInfo AssetInformation { get; set; }

        [DataMember]
        public Dictionary<string, TrackDownloadState> TrackDownloadStates
        {
            get
            {
                return _TrackDownloadStates;
            }
            set
            {
                _TrackDownloadStates = value;
            }
        } // End get TrackDownloadStates

        [DataMember]
        public double TotalProgress
        {
            get
            {
                return _TotalProgress;
            }
            set
            {
                _TotalProgress = value;
            }
        } // End get TotalProgress

        [DataMember]
        public double MinimumTrackProgress
        {
            get
            {
                return _MinimumTrackProgress;
            }
            set
            {
                _MinimumTrackProgress = value;
            }
        } // End MinimumTrackProgress
        #endregion
    } // End AssetLog

    /// <summary>
    /// Per-track entry in TrackDownloadStates, saved with the log.
    /// </summary>
    [DataContract]
    public class TrackDownloadState
    {
        #region Track Properties

        [DataMember]
        public int LastGroupIndex { get; set; }

        [DataMember]
        public int LastChunkIndex { get; set; }

        [DataMember]
        public Double TrackPercentDownloaded { get; set; }

        [DataMember]
        public long TrackDurationDownloadedInTicks { get; set; }
        #endregion
    } // End TrackDownloadState

    /// <summary>
    /// The four IAsyncResult members have internal setters, so only this assembly fills in state
    /// and completion; AsyncWaitHandle stays null until it is set.
    /// </summary>
    public class CacheRequestAsyncResult : IAsyncResult
    {
        private object _AsyncState;
        private System.Threading.WaitHandle _AsyncWaitHandle;
        private bool _CompletedSynchronously;
        private bool _IsCompleted;

        private Byte[] _Response;
        private String _TrackId;
        private AsyncCallback _Callback;
        private Microsoft.Web.Media.SmoothStreaming.CacheRequest _Request;
        private IndividualChunkMetadata _ChunkHeader;
        private ChunkGroupFileMetadata _ChunkGroup;
        private int _GroupIndex;

        public object AsyncState
        {
            get
            {
                return _AsyncState;
            } 

            internal set
            {
                _AsyncState = value;
            }
        } // End AsyncState

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                return _AsyncWaitHandle;
            }

            internal set
            {
                _AsyncWaitHandle = value;
            }
        } // End AsyncWaitHandle

        public bool CompletedSynchronously
        {
            get
            {
                return _CompletedSynchronously;
            }

            internal set
            {
                _CompletedSynchronously = value;
            }
        } // End CompletedSynchronously

        public bool IsCompleted
        {
            get
            {
                return _IsCompleted;
            }

            internal set
            {
                _IsCompleted = value;
            }
        } // End IsCompleted

        public Byte[] Response
        {
            get
            {
                return _Response;
            }

            set
            {
                if (value != _Response)
                {
                    _Response = value;
                } // End if
            } // End set Response
        } // End Response

        public String TrackId
        {
            get
            {
                return _TrackId;
            }

            set
            {
                _TrackId = value;
            }
        } // End TrackId

        public AsyncCallback Callback
        {
            get
            {
                return _Callback;
            }

            set
            {
                _Callback = value;
            }
        } // End Callback

        public Microsoft.Web.Media.SmoothStreaming.CacheRequest Request
        {
            get
            {
                return _Request;
            }

            set
            {
                _Request = value;
            }
        }

        public IndividualChunkMetadata ChunkHeader
        {
            get
            {
                return _ChunkHeader;
            }

            set
            {
                _ChunkHeader = value;
            }
        } // End ChunkHeader


        public ChunkGroupFileMetadata ChunkGroup
        {
            get
            {
                return _ChunkGroup;
            }

            set
            {
                _ChunkGroup = value;
            }
        } // End ChunkGroup

        public int GroupIndex
        {
            get
            {
                return _GroupIndex;
            }

            set
            {
                _GroupIndex = value;
            }
        } // End GroupIndex

    } // End CacheRequestAsyncResult
} // End namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
