namespace MelnoDex.Core.Services
{
    using System.Collections.Generic;

    using MelnoDex.Core.Model;

    /// <summary>
    /// The RecordedVideosManager interface.
    /// </summary>
    public interface IRecordedVideosManager
    {
        /// <summary>
        /// This exposes a List, so callers can change the collection directly and bypass AddRecord
        /// and RemoveRecord.
        /// </summary>
        List<VideoItem> RecordedVideos { get; }

        #region Public Methods and Operators

        /// <summary>
        /// The add record.
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        void AddRecord(string identifier);

        /// <summary>
        /// This overload takes a full VideoItem, while the one above takes only a string
        /// identifier.
        /// </summary>
        void AddRecord(VideoItem video);


        /// <summary>
        /// The get movie file path.
        /// </summary>
        /// <param name="video">
        /// The video.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        string GetMovieFilePath(VideoItem video);
        
        /// <summary>
        /// The get movie image path.
        /// </summary>
        /// <param name="video">
        /// The video.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        string GetImageFilePath(VideoItem video);

        /// <summary>
        /// The is recorded.
        /// </summary>
        /// <param name="video">
        /// The video.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        bool IsRecorded(VideoItem video);

        /// <summary>
        /// The load records.
        /// </summary>
        void LoadRecords();

        /// <summary>
        /// The remove record.
        /// </summary>
        /// <param name="video"> The video.</param>
        void RemoveRecord(VideoItem video);

        /// <summary>
        /// The save video.
        /// </summary>
        /// <param name="video">
        /// The video.
        /// </param>
        void SaveVideo(VideoItem video); 
        #endregion
    }
}
