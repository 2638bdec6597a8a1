using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MelnoDex.Core.IO;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using NExtensions.InversionOfControl;

namespace MelnoDex.Core.Impl.Services
{
    /// <summary>
    /// The videos recorded on this machine, kept in the settings' video store: for each video its
    /// description ({Id}.xml, written by ModelParser), its poster ({Id} and the poster's extension)
    /// and the folder of its movie ({Id}/). Singleton, so every caller sees the same list.
    /// </summary>
    [Singleton]
    public class RecordedVideosManager : IRecordedVideosManager
    {
        private readonly StorageManager storageManager = new StorageManager();

        public RecordedVideosManager()
        {
            RecordedVideos = new List<VideoItem>();
            // A new video store holds other records.
            IoC.Get<IMessenger>().Register<VideoStoreChanged>(this, mess => LoadRecords());
            IoC.Get<IMessenger>().Register<DownloadStateChanged>(this, OnDownloadStateChanged);
        }

        public List<VideoItem> RecordedVideos { get; private set; }

        private static string StoreRoot
        {
            get { return IoC.Get<ISettingsManager>().VideoStoreRoot; }
        }

        private static string GetDescriptionFilePath(string identifier)
        {
            return Path.Combine(StoreRoot, identifier + ".xml");
        }

        /// <summary>
        /// Adds the video whose description is already in the store.
        /// </summary>
        public void AddRecord(string identifier)
        {
            var path = GetDescriptionFilePath(identifier);
            if (!File.Exists(path))
            {
                return;
            }
            using (var stream = File.OpenRead(path))
            {
                AddRecord(ModelParser.ParseUserMovie(stream));
            }
        }

        public void AddRecord(VideoItem video)
        {
            if (video == null || IsRecorded(video))
            {
                return;
            }
            SaveVideo(video);
            RecordedVideos.Add(video);
            IoC.Get<ISharedDownloadListManager>().AddRecordedVideoId(video.Id);
            if (video.SmallPosterUrl != null && !File.Exists(GetImageFilePath(video)))
            {
                IoC.Get<IDownloadService>().AddDownload(video.Id, video.SmallPosterUrl, GetImageFilePath(video), DownloadType.DownloadInBackground);
            }
            IoC.Get<IMessenger>().Send(new RecordsChangedMessage(video, null));
        }

        public string GetMovieFilePath(VideoItem video)
        {
            return Path.Combine(StoreRoot, video.Id);
        }

        public string GetImageFilePath(VideoItem video)
        {
            var extension = video.SmallPosterUrl == null ? ".jpg" : Path.GetExtension(video.SmallPosterUrl.AbsolutePath);
            return Path.Combine(StoreRoot, video.Id + extension);
        }

        public bool IsRecorded(VideoItem video)
        {
            return RecordedVideos.Any(v => v.Id == video.Id);
        }

        /// <summary>
        /// Reads every description of the store, then adds the videos queued by the shared list.
        /// </summary>
        public void LoadRecords()
        {
            var videos = new List<VideoItem>();
            if (Directory.Exists(StoreRoot))
            {
                foreach (var file in Directory.GetFiles(StoreRoot, "*.xml"))
                {
                    try
                    {
                        using (var stream = File.OpenRead(file))
                        {
                            var video = ModelParser.ParseUserMovie(stream);
                            if (video != null && !string.IsNullOrEmpty(video.Id))
                            {
                                videos.Add(video);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A damaged description is left out.
                    }
                }
            }
            RecordedVideos = videos;
            var sharedList = IoC.Get<ISharedDownloadListManager>();
            sharedList.RebaseRecordedVideos(videos.Select(v => v.Id).ToArray());
            foreach (var queued in sharedList.PopQueuedVideos())
            {
                AddRecord(queued);
            }
            IoC.Get<IMessenger>().Send(new RecordsRefreshed());
        }

        public void RemoveRecord(VideoItem video)
        {
            var recorded = RecordedVideos.FirstOrDefault(v => v.Id == video.Id);
            if (recorded == null)
            {
                return;
            }
            RecordedVideos.Remove(recorded);
            IoC.Get<IDownloadService>().CancelDownload(recorded.Id, recorded.DownloadUri);
            storageManager.DeleteFile(GetDescriptionFilePath(recorded.Id));
            storageManager.DeleteFile(GetImageFilePath(recorded));
            storageManager.DeleteDirectory(GetMovieFilePath(recorded));
            storageManager.DeleteFile(GetMovieFilePath(recorded));
            IoC.Get<ISharedDownloadListManager>().RemoveRecordedVideoId(recorded.Id);
            IoC.Get<IMessenger>().Send(new RecordsChangedMessage(null, recorded));
        }

        /// <summary>
        /// The state of a recorded video's download is kept with its description (the poster, downloaded
        /// under the same id, has another uri).
        /// </summary>
        private void OnDownloadStateChanged(DownloadStateChanged mess)
        {
            var video = RecordedVideos.FirstOrDefault(v => v.Id == mess.Id && v.DownloadUri == mess.DownloadUri);
            if (video != null && video.State != mess.State)
            {
                video.State = mess.State;
                SaveVideo(video);
            }
        }

        /// <summary>
        /// Writes the video's description, replacing the one in the store.
        /// </summary>
        public void SaveVideo(VideoItem video)
        {
            storageManager.CreateDirectory(StoreRoot);
            using (var stream = new FileStream(GetDescriptionFilePath(video.Id), FileMode.Create))
            {
                ModelParser.WriteXml(stream, video);
            }
        }
    }
}
