/*
 * Describes one chunk download: the full request URI built from a fragment template, the chunk's
 * bitrate, start time and duration, its destination type and its track, plus an event for waiting
 * on it. The URI and other values are fixed at construction; only Done and the WaitOn event change
 * afterwards.
 */
using System;
using System.Threading;

namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
{
    public class ChunkRequestInfo
    {
        private String _TrackId = String.Empty;

        private long _Bitrate;
        private long _StartTime;
        private long _Duration;
        private string _ChunkRequestUri;

        /// <summary>
        /// Starts unsignaled; each Set releases one waiting thread and resets itself, so one Set
        /// wakes one waiter.
        /// </summary>
        private AutoResetEvent _WaitOn = new AutoResetEvent(false);

        private string _TargetFolder;
        private string _Type;
        private bool _Done;

        public ChunkRequestInfo(String ServerManifestUri, String ChunkURLFragment, long bitRate, long startTime, long Duration, String TargetFolder, String Type, String TrackId)
        {
            this._Bitrate = bitRate;
            this._StartTime = startTime;
            this._Duration = Duration;
            // Replace is case-sensitive and exact, so only "{bitrate}" and "{start time}" are
            // filled in. "QualityLevels({bitrate})/Fragments(video={start time})" with bitrate
            // 300000 and start 1000 becomes the manifest URI plus
            // "/QualityLevels(300000)/Fragments(video=1000)".
            this._ChunkRequestUri = ServerManifestUri + "/" + ChunkURLFragment.Replace("{bitrate}", this._Bitrate.ToString()).Replace("{start time}", this._StartTime.ToString());
            this._TargetFolder = TargetFolder;
            this._TrackId = TrackId;
            this._Type = Type;
        } // End Constructor

        #region Env
        public long Bitrate
        {
            get
            {
                return this._Bitrate;
            }
        } // End Bitrate

        public long StartTime
        {
            get
            {
                return this._StartTime;
            }
        } // End StartTime

        public long Duration
        {
            get
            {
                return this._Duration;
            }
        } // End Duration

        #endregion

        public string ChunkRequestUri
        {
            get
            {
                return this._ChunkRequestUri;
            }
        } // End ChunkRequestUri

        public String TrackId
        {
            get
            {
                return this._TrackId;
            }
        } // End TrackId

        public String Type
        {
            get
            {
                return _Type;
            }
        }

        public bool Done
        {
            get
            {
                return this._Done;
            }

            set
            {
                if (value != this._Done)
                {
                    this._Done = value;
                } // End if
            } // End Done
        }

        public AutoResetEvent WaitOn
        {
            get
            {
                return _WaitOn;
            } // End property get 
        } // End Event property 

    } // End ChunkRequestInfo
} // End namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
