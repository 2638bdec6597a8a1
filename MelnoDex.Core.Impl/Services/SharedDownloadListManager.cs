/*
 * Persists two lists in the application's isolated storage. The first is a queue of VideoItem
 * objects, written with ModelParser.WriteXml and read with ModelParser.ParseUserMoviesResponse.
 * The second is a list of recorded video ids, serialized with DataContractSerializer. Nothing is
 * cached: each public method loads the whole file, changes the list and writes it back, so callers
 * see what is on disk. A load error replaces the file with an empty one and yields an empty list,
 * and each save deletes the file and creates it anew.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using System;

namespace MelnoDex.Core.Impl.Services
{

    public class SharedDownloadListManager : ISharedDownloadListManager
    {
        /// <summary>
        /// Both constants are file names inside isolated storage.
        /// </summary>
        private const string VIDEOS_LIST_FILE_NAME = "VIDEOS_LIST_KEY";
        private const string VIDEOS_RECORDS_FILE_NAME = "VIDEOS_RECORDS_KEY";

        public void AddRecordedVideoId(string id)
        {
            var records = LoadRecords();
            // There is no duplicate check, so adding an id twice stores it twice.
            records.Add(id);
            SaveRecords(records);
        }

        public bool CheckIsVideoRecorded(string id)
        {
            var videos = LoadQueue();
            var records = LoadRecords();
            // An id counts as recorded while it is still waiting in the queue or once it appears
            // in the records list.
            return videos.Any(c => c.Id == id) || records.Any(c => c == id);
        }

        public void EnqueueVideo(VideoItem video)
        {
            var videos = LoadQueue();
            videos.Add(video);
            SaveQueue(videos);
        }

        public IEnumerable<VideoItem> PopQueuedVideos()
        {
            var vids = LoadQueue();
            // The list is copied to an array first because it is cleared and saved next; returning
            // vids itself would hand back an empty list.
            var queue = vids.ToArray();
            vids.Clear();
            SaveQueue(vids);
            return queue;
        }

        public void RebaseRecordedVideos(string[] ids)
        {
            // Replaces the stored ids as a whole; a null array stores an empty list.
            var videos = ids == null ? new List<string>() : ids.ToList();
            SaveRecords(videos);
        }

        public void RemoveRecordedVideoId(string id)
        {
            var records = LoadRecords();
            // List.Remove drops only the first match, so an id added twice is still reported by
            // CheckIsVideoRecorded after one removal.
            records.Remove(id);
            SaveRecords(records);
        }

        private List<VideoItem> LoadQueue()
        {
            using(var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // OpenOrCreate means a missing file does not throw here; it is created empty
                    // before parsing.
                    using(var file = store.OpenFile(VIDEOS_LIST_FILE_NAME, FileMode.OpenOrCreate))
                    {
                        return ModelParser.ParseUserMoviesResponse(file).ToList();
                    }
                }
                catch(Exception e)
                {
                    // The unreadable file is deleted and replaced by an empty one, so its bad
                    // content is gone and the caller gets an empty queue.
                    if(store.FileExists(VIDEOS_LIST_FILE_NAME))
                    {
                        store.DeleteFile(VIDEOS_LIST_FILE_NAME);
                    }
                    using(new IsolatedStorageFileStream(VIDEOS_LIST_FILE_NAME, FileMode.CreateNew, store)){}
                    return new List<VideoItem>();
                }
            }
        }
        private void SaveQueue(List<VideoItem> videos)
        {
            using(var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The file is deleted first because the open below uses CreateNew, which throws if
                // the file still exists.
                if(store.FileExists(VIDEOS_LIST_FILE_NAME))
                {
                    store.DeleteFile(VIDEOS_LIST_FILE_NAME);
                }
                try
                {
                    using(var file = store.OpenFile(VIDEOS_LIST_FILE_NAME, FileMode.CreateNew))
                    {
                        ModelParser.WriteXml(file, videos);
                    }
                }
                catch(Exception e)
                {
                    // On a write error the partly written file is discarded and an empty one is
                    // left, so the stored queue becomes empty.
                    if(store.FileExists(VIDEOS_LIST_FILE_NAME))
                    {
                        store.DeleteFile(VIDEOS_LIST_FILE_NAME);
                    }
                    using(new IsolatedStorageFileStream(VIDEOS_LIST_FILE_NAME, FileMode.CreateNew, store)){}
                }
            }
        }
        private List<string> LoadRecords()
        {
            using(var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // On first use this creates an empty file. DataContractSerializer throws on an
                    // empty stream, so the catch below returns an empty list.
                    using(var file = store.OpenFile(VIDEOS_RECORDS_FILE_NAME, FileMode.OpenOrCreate))
                    {
                        var serializer = new DataContractSerializer(typeof(List<string>));
                        return serializer.ReadObject(file) as List<string>;
                    }
                }
                catch(Exception ex)
                {
                    if(store.FileExists(VIDEOS_RECORDS_FILE_NAME))
                    {
                        store.DeleteFile(VIDEOS_RECORDS_FILE_NAME);
                    }
                    using(new IsolatedStorageFileStream(VIDEOS_RECORDS_FILE_NAME, FileMode.CreateNew, store)){}
                    return new List<string>();
                }
            }
        }
        private void SaveRecords(List<string> videos)
        {
            using(var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Deleted first for the same reason as in SaveQueue: CreateNew below fails on an
                // existing file.
                if(store.FileExists(VIDEOS_RECORDS_FILE_NAME))
                {
                    store.DeleteFile(VIDEOS_RECORDS_FILE_NAME);
                }
                try
                {
                    using(var file = store.OpenFile(VIDEOS_RECORDS_FILE_NAME, FileMode.CreateNew))
                    {
                        var serializer = new DataContractSerializer(typeof(List<string>));
                        serializer.WriteObject(file, videos);
                    }
                }
                catch(Exception ex)
                {
                    // A failed write leaves an empty records file, so every stored id is dropped.
                    if(store.FileExists(VIDEOS_RECORDS_FILE_NAME))
                    {
                        store.DeleteFile(VIDEOS_RECORDS_FILE_NAME);
                    }
                    using(new IsolatedStorageFileStream(VIDEOS_RECORDS_FILE_NAME, FileMode.CreateNew, store)){}
                }
            }
        }
    }
}
