/*
 * Follows a recorded video through RecordedVideosManager. AddRecord writes an XML file named after
 * the video id under the video store root, posts a RecordsChangedMessage and marks the id in the
 * shared download list. A fresh manager's LoadRecords reads the file back and posts one
 * RecordsRefreshed. RemoveRecord deletes the file, posts a second change message and clears the
 * shared mark. The second test shows that SharedDownloadListManager keeps its queue between
 * instances and that PopQueuedVideos empties it.
 */
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using NExtensions.InversionOfControl;
using Xunit;

namespace MelnoDex.Tests
{
    public class RecordedVideosTests
    {
        [Fact]
        public void RecordsAreSavedLoadedBackAndRemoved()
        {
            TestApp.Start();
            var store = IoC.Get<ISettingsManager>().VideoStoreRoot;
            var changes = new List<RecordsChangedMessage>();
            var refreshed = 0;
            Messenger.Default.Register<RecordsChangedMessage>(this, changes.Add);
            Messenger.Default.Register<RecordsRefreshed>(this, m => refreshed++);
            var manager = IoC.Get<IRecordedVideosManager>();
            var video = new VideoItem { Id = "rec-1", Title = "Le Film", Duration = 95, IsDownloadOk = true, CaptionsFontSize = "18px" };

            manager.AddRecord(video);

            Assert.True(manager.IsRecorded(video));
            Assert.Same(video, changes[0].AddedVideo);
            Assert.True(File.Exists(Path.Combine(store, "rec-1.xml")));
            // The movie file path is the store root joined with the bare id, beside the id's .xml
            // record.
            Assert.Equal(Path.Combine(store, "rec-1"), manager.GetMovieFilePath(video));
            Assert.True(IoC.Get<ISharedDownloadListManager>().CheckIsVideoRecorded("rec-1"));

            // A new manager, not the IoC instance, stands for a restart, so the values checked
            // below can only come from the saved file.
            var restarted = new RecordedVideosManager();
            restarted.LoadRecords();
            var loaded = Assert.Single(restarted.RecordedVideos, v => v.Id == "rec-1");
            Assert.Equal("Le Film", loaded.Title);
            Assert.True(loaded.IsDownloadOk);
            Assert.Equal("18px", loaded.CaptionsFontSize);
            // So far only the restarted manager's LoadRecords has posted RecordsRefreshed, exactly
            // once.
            Assert.Equal(1, refreshed);

            restarted.RemoveRecord(loaded);
            // The original object is no longer recorded even though the loaded copy was the one
            // removed, so records are not matched by reference.
            Assert.False(restarted.IsRecorded(video));
            Assert.False(File.Exists(Path.Combine(store, "rec-1.xml")));
            Assert.Equal("rec-1", changes[1].RemovedVideo.Id);
            Assert.False(IoC.Get<ISharedDownloadListManager>().CheckIsVideoRecorded("rec-1"));
            Messenger.Default.Unregister(this);
        }
    
        [Fact]
        public void SharedListKeepsItsQueueAcrossInstances()
        {
            TestApp.Start();
            new SharedDownloadListManager().EnqueueVideo(new VideoItem { Id = "q-1", Title = "En attente" });

            var application = new SharedDownloadListManager();
            Assert.True(application.CheckIsVideoRecorded("q-1"));
            Assert.Equal("En attente", Assert.Single(application.PopQueuedVideos()).Title);
            // A third instance finds nothing, so a pop removes the queued video for every
            // instance.
            Assert.Empty(new SharedDownloadListManager().PopQueuedVideos());
        }
    }
}
