using System;

namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
{
    /// <summary>
    /// Progress reported for a track while it downloads: how much is done for the track and in
    /// total, plus durations in ticks for the track and the current group.
    /// </summary>
    public class PIFFDownloadProgressEventArgs : EventArgs
    {
        private string _TrackID;
        private double _TrackPercentDownloaded;
        private double _TotalPercentDownloaded;
        private long _TrackDurationDownloadedInTicks;
        private long _GroupDurationDownloadedInTicks;

        public string TrackID 
        {
            get
            {
                return _TrackID;
            } // End TrackID get

            set
            {
                _TrackID = value;
            } // End TrackID set
        } // End TrackID 

        public double TrackPercentDownloaded 
        {
            get
            {
                return _TrackPercentDownloaded;
            } // End TrackPercentDownloaded get

            set
            {
                _TrackPercentDownloaded = value;
            } // End TrackPercentDownloaded set
        } // End TrackPercentDownloaded 

        public double TotalPercentDownloaded 
        {
            get
            {
                return _TotalPercentDownloaded;
            } // End TotalPercentDownloaded get

            set
            {
                _TotalPercentDownloaded = value;
            } // End TotalPercentDownloaded set
        } // End TotalPercentDownloaded 

        public long TrackDurationDownloadedInTicks 
        {
            get
            {
                return _TrackDurationDownloadedInTicks;
            } // End TrackDurationDownloadedInTicks get

            set
            {
                _TrackDurationDownloadedInTicks = value;
            } // End TrackDurationDownloadedInTicks set
        } // End TrackDurationDownloadedInTicks 

        public long GroupDurationDownloadedInTicks 
        {
            get
            {
                return _GroupDurationDownloadedInTicks;
            } // End GroupDurationDownloadedInTicks get

            set
            {
                _GroupDurationDownloadedInTicks = value;
            } // End GroupDurationDownloadedInTicks set
        } // End GroupDurationDownloadedInTicks 
    } // End PIFFDownloadProgressEventArgs
} // End namespace Microsoft.MediaPlatform.EnhancedMovies.Cache
