/*
 * Drives the download service and the smooth-streaming asset manager against the local media host,
 * covering plain files paused, resumed, cancelled, queued, overwritten or cut off, a poster
 * download, and smooth presentations stored, served back, cancelled or refused. Each test starts
 * the app, takes services from IoC and steers them through MvvmLight Messenger messages. Handlers
 * registered under a fresh token act on the first progress message, for example by pausing or
 * cancelling. WaitFor then blocks until the expected state message arrives. Every test uses its
 * own ids, query-string variants of one file and new temp folders, so workers left from other
 * tests don't meet its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using MelnoDex.Core;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using Microsoft.MediaPlatform.EnhancedMovies.Cache;
using Microsoft.Web.Media.SmoothStreaming;
using MelnoDex.Core.Messaging;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using Xunit;

namespace MelnoDex.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// The tests add "?..." queries to this URI to get distinct downloads and still compare
        /// their bytes with this file's.
        /// </summary>
        private static readonly Uri PlainFile = new Uri("http://localhost/media/files/1003.mp4");

        private static string NewFolder()
        {
            // "N" formats the GUID as 32 hex digits without dashes, giving each call a folder no
            // other test or run uses. The folders are never deleted.
            var folder = Path.Combine(Path.GetTempPath(), "melnodex-dl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Waits until the download of the id reaches the state (messages of the program).</summary>
        private static void WaitFor(string id, DownloadState state, Action start, Func<bool> condition = null, int seconds = 30)
        {
            using (var reached = new ManualResetEventSlim())
            {
                // A token of its own lets Unregister remove just this wait's handler, not the
                // test's other handlers.
                var token = new object();
                // Registered before start() runs, so a state reached during start itself is not
                // missed. The optional condition filters out a matching state that comes before
                // the test's own step, such as a Paused before any progress.
                Messenger.Default.Register<DownloadStateChanged>(token, m => { if (m.Id == id && m.State == state && (condition == null || condition())) reached.Set(); });
                start();
                // After the default 30 seconds Wait returns false; the handler is still
                // unregistered before the assertion fails with a message such as "no Paused for
                // plain-1".
                var ok = reached.Wait(TimeSpan.FromSeconds(seconds));
                Messenger.Default.Unregister(token);
                Assert.True(ok, "no " + state + " for " + id);
            }
        }

        [Fact]
        public void PlainDownloadCompletesAndResumesAfterPause()
        {
            TestApp.Start();
            var service = IoC.Get<IDownloadService>();
            var path = Path.Combine(NewFolder(), "1003.mp4");
            var progress = new List<int>();
            var ready = false;
            var token = new object();
            Messenger.Default.Register<DownloadProgressChanged>(token, m =>
            {
                if (m.Id != "plain-1") return;
                progress.Add(m.ProgressValue);
                ready = m.IsReadyToPlay;
                // Pausing on the first progress message stops the transfer after some bytes but,
                // as the assertion below expects, before the end.
                if (progress.Count == 1) service.PauseDownload("plain-1", PlainFile);
            });
            // The condition counts Paused only after progress has been seen, that is, after the
            // handler's own pause.
            WaitFor("plain-1", DownloadState.Paused, () => service.AddDownload("plain-1", PlainFile, path, DownloadType.DownloadFull), () => progress.Count > 0);
            // Gives the paused worker time to finish writing before the partial length is
            // measured.
            Thread.Sleep(500);
            var partial = new FileInfo(path).Length;
            WaitFor("plain-1", DownloadState.Completed, () => service.ResumeDownload("plain-1", PlainFile));
            Messenger.Default.Unregister(token);

            var expected = new HttpClient().GetByteArrayAsync(PlainFile).Result;
            // The pause must leave a true part: for the 3,145,728-byte file, any length from 1 to
            // 3,145,727 passes.
            Assert.InRange(partial, 1, expected.Length - 1);
            Assert.Equal(expected, File.ReadAllBytes(path));
            // The ".lock" file beside the target must be gone once the download completes.
            Assert.False(File.Exists(path + ".lock"));
            Assert.Equal(100, progress.Last());
            // ready holds the last progress message's flag, so the final message must say the file
            // can play.
            Assert.True(ready);
        }

        // Only one video download runs: starting a paused one puts the running one on wait, where it stays.
        [Fact]
        public void StartingAPausedDownloadPutsTheRunningOneOnWait()
        {
            TestApp.Start();
            var service = IoC.Get<IDownloadService>();
            var folder = NewFolder();
            var first = new Uri(PlainFile + "?first");
            var second = new Uri(PlainFile + "?second");
            var token = new object();
            var paused = false;
            var switched = false;
            var states = new List<DownloadState>();
            // The paused flag limits this to the first progress message, so progress after "first"
            // is resumed never pauses it again.
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "first" && !paused) { paused = true; service.PauseDownload("first", first); } });
            WaitFor("first", DownloadState.Paused, () => service.AddDownload("first", first, Path.Combine(folder, "first.mp4"), DownloadType.DownloadFull), () => paused);
            Messenger.Default.Register<DownloadStateChanged>(token, m => { if (m.Id == "second") states.Add(m.State); });
            // On the second download's first progress, "first" is started again; switched keeps
            // later messages from starting it twice.
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "second" && !switched) { switched = true; service.StartDownload("first", first); } });
            WaitFor("first", DownloadState.Completed, () => service.AddDownload("second", second, Path.Combine(folder, "second.mp4"), DownloadType.DownloadFull));
            // Leaves "second" time to move on if it wrongly would, so the assertion sees where it
            // stays after "first" completes.
            Thread.Sleep(500);
            Messenger.Default.Unregister(token);

            Assert.Equal(DownloadState.Waiting, service.GetDownloadState("second", second));
            // Being put on wait must never be reported as a failure.
            Assert.DoesNotContain(DownloadState.Failed, states);
        }

        // A second download of one uri gets the whole file, whatever its path held before.
        [Fact]
        public void ExtraTargetGetsExactlyTheFile()
        {
            TestApp.Start();
            var service = IoC.Get<IDownloadService>();
            var folder = NewFolder();
            var uri = new Uri(PlainFile + "?copy");
            var copy = Path.Combine(folder, "copy.mp4");
            var expected = new HttpClient().GetByteArrayAsync(PlainFile).Result;
            // Fills the target with zeroes 1000 bytes longer than the real file, so a copy that
            // writes over it without cutting off the tail fails the comparison.
            File.WriteAllBytes(copy, new byte[expected.Length + 1000]);
            var token = new object();
            var added = false;
            // The extra download of the same URI is added while "copy-1" is running, on its first
            // progress message.
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "copy-1" && !added) { added = true; service.AddDownload("copy-2", uri, copy, DownloadType.DownloadFull); } });
            WaitFor("copy-1", DownloadState.Completed, () => service.AddDownload("copy-1", uri, Path.Combine(folder, "first.mp4"), DownloadType.DownloadFull));
            Messenger.Default.Unregister(token);
            // "copy-2" may finish after "copy-1" reports Completed; the wait lets it write before
            // the bytes are compared.
            Thread.Sleep(500);

            Assert.Equal(expected, File.ReadAllBytes(copy));
        }

        // The poster of a recorded movie is downloaded under the movie's id (no favourite shares its uri): it does not make the movie ready to play.
        [Fact]
        public void PosterDownloadDoesNotMakeItsMovieReadyToPlay()
        {
            TestApp.Start();
            var records = IoC.Get<IRecordedVideosManager>();
            // The video has only a small poster URL, so AddRecord downloads just the poster, under
            // the id "poster-1".
            var video = new VideoItem { Id = "poster-1", Title = "Affiche", SmallPosterUrl = new Uri("http://localhost/media/posters/1003-small.png") };
            var ready = new List<bool>();
            var token = new object();
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "poster-1") ready.Add(m.IsReadyToPlay); });
            WaitFor("poster-1", DownloadState.Completed, () => records.AddRecord(video));
            Messenger.Default.Unregister(token);

            Assert.True(File.Exists(records.GetImageFilePath(video)));
            Assert.NotEmpty(ready);
            // At least one progress message must arrive, and none may mark the movie ready to
            // play.
            Assert.DoesNotContain(true, ready);
        }
    
        [Fact]
        public void SmoothDownloadIsStoredRecordedAndServedByTheCache()
        {
            TestApp.Start();
            Application.Current.RootVisual = new FrameworkElement();
            var manifest = new Uri("http://localhost/media/dl/1002.ism/manifest");
            var records = IoC.Get<IRecordedVideosManager>();
            var video = new VideoItem { Id = "1002", Title = "Nuit Blanche", DownloadUri = manifest };
            // Recording the video first lets GetMovieFilePath give the folder the download writes
            // into.
            records.AddRecord(video);
            var folder = records.GetMovieFilePath(video);
            var progress = new List<int>();
            var token = new object();
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "1002") progress.Add(m.ProgressValue); });

            // Allows 60 seconds, since a smooth download fetches the manifest and many fragments.
            WaitFor("1002", DownloadState.Completed, () => IoC.Get<IDownloadService>().AddDownload("1002", manifest, folder, DownloadType.DownloadSmoothVideo), seconds: 60);
            Messenger.Default.Unregister(token);

            Assert.Equal(100, progress.Last());
            Assert.True(File.Exists(Path.Combine(folder, "Asset.Log")));
            // A fresh manager that loads the records from storage must see Completed, so the state
            // was saved and not only kept in memory.
            var restarted = new RecordedVideosManager();
            restarted.LoadRecords();
            Assert.Equal(DownloadState.Completed, restarted.RecordedVideos.Single(v => v.Id == "1002").State);

            var cache = new SmoothStreamingCacheImpl(new AssetInfo("1002", folder, new[] { manifest }, 0, null, 50), new SmoothStreamingMediaElement());
            // A fragment URL in the QualityLevels(bitrate)/Fragments(video=start) form; the
            // cache's bytes for it must equal what the host sends.
            var fragment = new Uri("http://localhost/media/dl/1002.ism/QualityLevels(2200000)/Fragments(video=20000000)");
            var response = cache.EndRetrieve(cache.BeginRetrieve(new CacheRequest(fragment), null, null));
            var stored = new MemoryStream();
            response.Response.CopyTo(stored);
            Assert.Equal(new HttpClient().GetByteArrayAsync(fragment).Result, stored.ToArray());

            // Asked with a callback that calls EndRetrieve, a stored fragment and the manifest come at once.
            foreach (var uri in new[] { fragment, manifest })
            {
                var watch = Stopwatch.StartNew();
                var answer = new TaskCompletionSource<CacheResponse>();
                // EndRetrieve is called inside the callback; a callback that never runs or blocks
                // leaves the task unset and fails the 20-second wait.
                cache.BeginRetrieve(new CacheRequest(uri), ar => answer.SetResult(cache.EndRetrieve(ar)), null);
                Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(20)));
                Assert.NotNull(answer.Task.Result);
                // Stored answers must come within 5 seconds.
                Assert.InRange(watch.Elapsed, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            }
        }

        [Fact]
        public void ChunkStartTimeIsReadFromAFragmentUrl()
        {
            // The start time is the number after "video=" in the Fragments part: 20000000.
            Assert.Equal(20000000, AssetConstants.DetermineChunkStartTime("QualityLevels(2200000)/Fragments(video=20000000)", "video"));
        }

        /// <summary>
        /// A new store holding, as a download keeps it, the manifest of the presentation with the given streams
        /// (fragments of 2 s), and the asset manager of that store.
        /// </summary>
        private static PIFFAssetManager StoredManifest(Uri manifest, params (string Type, string Name, long Bitrate, int Fragments)[] streams)
        {
            // A fresh id and folder, so each call gets a store of its own.
            var assetInfo = new AssetInfo(Guid.NewGuid().ToString("N"), NewFolder(), new[] { manifest }, 0, null, 50);
            // Every stream gets one quality level and Fragments chunks of d=20000000 without t, so
            // starts run 0, 20000000, 40000000 and on, 2 s apart at TimeScale 10000000. The
            // doubled braces leave {bitrate} and {start time} in the Url. For example, ("text",
            // "text_fra", 1000, 2) gives Url QualityLevels({bitrate})/Fragments(text_fra={start
            // time}) and two chunks.
            var xml = "<SmoothStreamingMedia MajorVersion=\"2\" MinorVersion=\"0\" TimeScale=\"10000000\">"
                + string.Concat(streams.Select(s => $"<StreamIndex Type=\"{s.Type}\" Name=\"{s.Name}\" Url=\"QualityLevels({{bitrate}})/Fragments({s.Name}={{start time}})\"><QualityLevel Index=\"0\" Bitrate=\"{s.Bitrate}\"/>"
                    + string.Concat(Enumerable.Repeat("<c d=\"20000000\"/>", s.Fragments)) + "</StreamIndex>"))
                + "</SmoothStreamingMedia>";
            Directory.CreateDirectory(assetInfo.ManifestFolder);
            using (var file = File.Create(assetInfo.ManifestPath(manifest)))
            {
                // The manifest is written as a serialized CacheResponse at ManifestPath, the form
                // in which a download keeps it.
                new CacheResponse(0, "text/xml", null, new MemoryStream(Encoding.UTF8.GetBytes(xml)), HttpStatusCode.OK, "OK", DateTime.UtcNow, true).WriteTo(file);
            }
            // Blocks on the asynchronous lookup so the test gets the manager itself.
            return SmoothStreamingCacheManager.GetAssetManagerAsync(assetInfo).Result;
        }

        // A track with fewer fragments than the progress interval (5) completes, its group stored whole.
        [Fact]
        public void SmoothDownloadOfAShortTrackCompletes()
        {
            TestApp.Start();
            var manager = StoredManifest(new Uri("http://localhost/media/dl/1001.ism/manifest"), ("text", "text_fra", 1000, 2));
            var errors = new List<Exception>();
            using (var done = new ManualResetEventSlim())
            {
                manager.DownloadError += errors.Add;
                manager.DownloadProgress += (sender, e) => { if (e.TotalPercentDownloaded == 100) done.Set(); };
                // The download is started on the dispatcher; its end is watched through
                // DownloadProgress.
                Deployment.Current.Dispatcher.InvokeAsync(() => manager.StartDownloadAsync()).Wait();
                // On timeout the message lists any errors the manager reported.
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no 100% " + string.Join(", ", errors));
            }
            // The track's last group is stored once its chain ends.
            Assert.True(SpinWait.SpinUntil(() => !manager.IsStarted, TimeSpan.FromSeconds(10)));
            Assert.Empty(errors);
            ChunkGroupFileMetadata group;
            // Single throws unless the text_fra folder holds exactly one metadata file, so both
            // chunks must share one group.
            Assert.True(ChunkGroupFileMetadata.TryLoad(Directory.GetFiles(Path.Combine(manager.AssetInfo.TitleFolder, "text_fra"), "*.metadata").Single(), out group));
            Assert.True(group.CompleteInStorage);
            Assert.Equal(2, group.ChunkHeaders.Count);
        }

        // Cancelled once its text track has finished while its video still runs, a download reports the cancel and
        // deletes its store.
        [Fact]
        public void SmoothDownloadCancelledAfterOneTrackFinished()
        {
            TestApp.Start();
            // Two text fragments finish long before sixty video fragments of 2 s each, so the
            // video is still running when the text reaches 100.
            var manager = StoredManifest(new Uri("http://localhost/media/dl/1001.ism/manifest"), ("text", "text_fra", 1000, 2), ("video", "video", 350000, 60));
            using (var cancelled = new ManualResetEventSlim())
            {
                manager.CancelCompleted += (sender, e) => cancelled.Set();
                manager.DownloadProgress += (sender, e) => { if (e.TrackID == "text_fra" && e.TrackPercentDownloaded == 100) manager.CancelDownloadAsync(true); };
                Deployment.Current.Dispatcher.InvokeAsync(() => manager.StartDownloadAsync()).Wait();
                Assert.True(cancelled.Wait(TimeSpan.FromSeconds(20)));
            }
            // Cancelling must remove the whole store, not just stop the transfer.
            Assert.False(Directory.Exists(manager.AssetInfo.RootFolder));
        }

        // A fragment its host keeps refusing is asked again after a wait, not at once over and over.
        [Fact]
        public void RefusedSmoothFragmentIsNotAskedAgainAtOnce()
        {
            TestApp.Start();
            // Port 0 asks the system for a free port, which is released at once so the
            // HttpListener can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var host = new HttpListener();
            host.Prefixes.Add("http://127.0.0.1:" + port + "/");
            host.Start();
            var requests = 0;
            // Answers every request with 503 and counts it. GetContext throws once the host stops,
            // which ends the loop.
            Task.Run(() =>
            {
                while (host.IsListening)
                {
                    try
                    {
                        var context = host.GetContext();
                        Interlocked.Increment(ref requests);
                        context.Response.StatusCode = 503;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });
            // The stored manifest points its fragments at this refusing host; the manifest itself
            // is read from the store.
            var manager = StoredManifest(new Uri("http://127.0.0.1:" + port + "/media/busy.ism/manifest"), ("video", "video", 350000, 3));
            Deployment.Current.Dispatcher.InvokeAsync(() => manager.StartDownloadAsync()).Wait();
            // Within 3 seconds only one request may arrive, so the wait before asking again must
            // be longer than that.
            Thread.Sleep(3000);
            host.Stop();
            Assert.Equal(1, requests);
        }
    
        [Fact]
        public void DownloadErrorPathsCancelAndLostNetwork()
        {
            TestApp.Start();
            var service = IoC.Get<IDownloadService>();
            var folder = NewFolder();
            var missing = new Uri("http://localhost/media/files/none.mp4");
            // A file the host doesn't have must end in Failed.
            WaitFor("missing", DownloadState.Failed, () => service.AddDownload("missing", missing, Path.Combine(folder, "none.mp4"), DownloadType.DownloadFull));

            var cancelled = Path.Combine(folder, "cancelled.mp4");
            var token = new object();
            var started = false;
            // Plain downloads of one uri share a worker, so each download here has its own uri.
            var toCancel = new Uri(PlainFile + "?cancelled");
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "cancelled" && !started) { started = true; service.CancelDownload("cancelled", toCancel); } });
            // After the cancel, the state goes back to NotStarted; started ensures this comes
            // after the cancel and not before the first progress.
            WaitFor("cancelled", DownloadState.NotStarted, () => service.AddDownload("cancelled", toCancel, cancelled, DownloadType.DownloadFull), () => started);
            Messenger.Default.Unregister(token);
            Thread.Sleep(500);
            // The wait lets the cancel remove its files: neither the target nor its lock may
            // remain.
            Assert.False(File.Exists(cancelled) || File.Exists(cancelled + ".lock"));

            // The probe finds the network again on its next tick and the download carries on.
            var offline = Path.Combine(folder, "offline.mp4");
            // Cast to the concrete class so the test can set HasInternetAccess itself.
            var connectivity = (NetworkConnectivity)IoC.Get<INetworkConnectivity>();
            var states = new List<DownloadState>();
            Messenger.Default.Register<DownloadStateChanged>(token, m => { if (m.Id == "offline") states.Add(m.State); });
            // Turns the network off on a progress message while online, but only until NoInternet
            // has been seen, so the probe's next tick can restore it and the transfer can finish.
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "offline" && connectivity.HasInternetAccess && !states.Contains(DownloadState.NoInternet)) connectivity.HasInternetAccess = false; });
            WaitFor("offline", DownloadState.Completed, () => service.AddDownload("offline", new Uri(PlainFile + "?offline"), offline, DownloadType.DownloadFull));
            Messenger.Default.Unregister(token);
            Assert.Contains(DownloadState.NoInternet, states);
            // The finished file has the full 3,145,728 bytes.
            Assert.Equal(3145728, new FileInfo(offline).Length);
        }

        // A cancelled worker started again keeps its part when paused, and then completes whole.
        [Fact]
        public void CancelledDownloadStartedAgainKeepsItsPart()
        {
            TestApp.Start();
            var service = IoC.Get<IDownloadService>();
            var uri = new Uri(PlainFile + "?again");
            var path = Path.Combine(NewFolder(), "again.mp4");
            IDownloadWorker worker = null;
            var progress = 0;
            var token = new object();
            // Keeps the worker from the state messages, so the test can drive it directly, without
            // the service.
            Messenger.Default.Register<DownloadStateChanged>(token, m => { if (m.Id == "again") worker = m.Worker; });
            Messenger.Default.Register<DownloadProgressChanged>(token, m =>
            {
                if (m.Id != "again") return;
                // The first progress message cancels, and the second, after the restart below,
                // pauses.
                if (++progress == 1) service.CancelDownload("again", uri);
                if (progress == 2) worker.Pause();
            });
            WaitFor("again", DownloadState.NotStarted, () => service.AddDownload("again", uri, path, DownloadType.DownloadFull), () => progress > 0);
            Thread.Sleep(500);
            WaitFor("again", DownloadState.Paused, () => worker.Start());
            Thread.Sleep(500);
            // The pause after the restart must leave the part on disk.
            Assert.True(File.Exists(path));
            WaitFor("again", DownloadState.Completed, () => worker.Start());
            Messenger.Default.Unregister(token);

            Assert.Equal(new HttpClient().GetByteArrayAsync(PlainFile).Result, File.ReadAllBytes(path));
        }

        // A transfer error (here the target deleted while written) retries a minute later, unless paused meanwhile.
        [Fact]
        public void DownloadPausedAfterATransferErrorStaysPaused()
        {
            TestApp.Start();
            var service = IoC.Get<IDownloadService>();
            var uri = new Uri(PlainFile + "?error");
            var path = Path.Combine(NewFolder(), "error.mp4");
            var deleted = false;
            var states = new List<DownloadState>();
            var token = new object();
            // Deleting the target on the first progress message causes the transfer error.
            Messenger.Default.Register<DownloadProgressChanged>(token, m => { if (m.Id == "error" && !deleted) { deleted = true; File.Delete(path); } });
            service.AddDownload("error", uri, path, DownloadType.DownloadFull);
            Assert.True(SpinWait.SpinUntil(() => deleted, TimeSpan.FromSeconds(30)));
            Thread.Sleep(500);
            // The pause comes after the error, while its retry is still pending.
            WaitFor("error", DownloadState.Paused, () => service.PauseDownload("error", uri));
            Messenger.Default.Register<DownloadStateChanged>(token, m => { if (m.Id == "error") states.Add(m.State); });
            // Waits past the minute after which the retry would run.
            Thread.Sleep(TimeSpan.FromSeconds(65));
            Messenger.Default.Unregister(token);
            // Cancels so the worker stops after the test.
            service.CancelDownload("error", uri);

            // The retry must not restart a download paused in the meantime.
            Assert.DoesNotContain(DownloadState.Downloading, states);
        }
    }
}
