/*
 * Runs the program's services against a running back end with known data. It covers sign-in by
 * email and password or by token; the library, favourites and recommendations; offline fallbacks
 * to recorded copies and saved favourites; a streaming session driven by heartbeat questions;
 * device removal and licence refusal; removal of player actions, pending downloads and movies; and
 * error reports. SignIn starts the application and authenticates through the shared
 * IUserInfoManager. BackendLog reads the back end's data file to confirm what it recorded. Tests
 * that change shared state (connectivity, the store root, the working directory) restore it in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Media;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Model;
using MelnoDex.Core.Model.MelnoDexApi;
using MelnoDex.Core.Services;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using Xunit;

namespace MelnoDex.Tests
{
    // Against the back end replacement, from its shipped data (start.sh --reset). Data changed here is read
    // by no other test: alice's 1003 bookmark, pending download, player actions; bob's devices and 1003.
    public class ServiceTests
    {
        /// <summary>
        /// Resolved on every use, so it always reflects the container as left by the latest
        /// TestApp.Start.
        /// </summary>
        private static IMelnoDexService Service => IoC.Get<IMelnoDexService>();

        private static async Task<IUserInfoManager> SignIn(string name, string password)
        {
            TestApp.Start();
            var user = IoC.Get<IUserInfoManager>();
            // The account name becomes an address in the test domain, and a failed sign-in fails
            // the test here rather than in the caller.
            Assert.True(await user.Authenticate(name + "@melnodex.test", password));
            return user;
        }

        // The entries the replacement logs in its working data (Tracking, Reports).
        private static IEnumerable<string> BackendLog(string name)
        {
            // The path comes from MELNODEX_BACKEND_DATA when that is set and non-empty; the {
            // Length: > 0 } pattern treats an empty variable as unset.
            var path = Environment.GetEnvironmentVariable("MELNODEX_BACKEND_DATA") is { Length: > 0 } set ? set
                : Path.Combine(Path.GetTempPath(), "melnodex-backend", "data.json");
            using var data = JsonDocument.Parse(File.ReadAllText(path));
            // Each named property is an array of objects whose Text strings are collected. ToList
            // reads them all before the JsonDocument is disposed at the end of the method, which a
            // lazy Select would not.
            return data.RootElement.GetProperty(name).EnumerateArray().Select(e => e.GetProperty("Text").GetString()).ToList();
        }

        // Job 4: sign in.
        [Fact]
        public async Task SignsInWithEmailAndPassword()
        {
            var user = await SignIn("alice", "alice123");

            Assert.Equal(4242, user.ClientId);
            Assert.True(user.IsUserAuthenticated);
        }

        [Fact]
        public async Task RefusedSignInsKeepTheSignedInUser()
        {
            var user = await SignIn("bob", "bob456");

            // A failed sign-in as another account leaves the current ClientId in place. Only
            // Logout ends the session, after which a wrong password keeps the user signed out.
            Assert.False(await user.Authenticate("alice@melnodex.test", "bob456"));
            Assert.Equal(5151, user.ClientId);
            user.Logout();
            Assert.False(await user.Authenticate("bob@melnodex.test", "wrong"));
            Assert.False(user.IsUserAuthenticated);
        }

        [Fact]
        public async Task SignsInWithAToken()
        {
            var user = await SignIn("alice", "alice123");

            // A valid token replaces the signed-in account with the token's one, and an unknown
            // token leaves that account as it was.
            Assert.True(await user.GetUserIdFromToken("TOKEN-CAROL-6262"));
            Assert.Equal(6262, user.ClientId);
            Assert.False(await user.GetUserIdFromToken("TOKEN-UNKNOWN"));
            Assert.Equal(6262, user.ClientId);
        }

        // Job 5: library, favourites, recommendations.
        [Fact]
        public async Task LibraryListsTheUsersMoviesFavoritesAndRecommendations()
        {
            var user = await SignIn("alice", "alice123");
            var repository = IoC.Get<IVideoRepositoryService>();

            var videos = await repository.GetUserVideosAsync(user.ClientId);
            // The ids are sorted before comparing, so the order the repository returns them in
            // does not matter.
            Assert.Equal(new[] { "1001", "1002", "1003" }, videos.Select(v => v.Id).OrderBy(id => id));
            var dunes = videos.Single(v => v.Id == "1001");
            Assert.Equal("Le Chemin des Dunes", dunes.Title);
            Assert.Equal(1234, dunes.Bookmark);
            Assert.NotNull(dunes.OneMinuteBeforeUrl);
            Assert.Equal(LicenseTypes.Def, dunes.LicenseDetails.LicenseType);

            var favorites = await repository.GetFavoritesAsync(user.ClientId);
            Assert.Equal(new[] { "1002", "1004" }, favorites.Select(v => v.Id).OrderBy(id => id));
            Assert.All(favorites, v => Assert.True(v.IsFavorite));
            Assert.Contains(favorites, v => v.Title == "Minuit Rouge");

            var recommendations = await Service.GetRecommendationsAsync(user.ClientId);
            Assert.Equal("Minuit Rouge", Assert.Single(recommendations).Title);
        }

        [Fact]
        public async Task LibraryKeepsTheRecordedCopyOrGoesLocalWhenOffline()
        {
            var user = await SignIn("alice", "alice123");
            var records = IoC.Get<IRecordedVideosManager>();
            var copy = new VideoItem { Id = "1001", Title = "Le Chemin des Dunes", Duration = 104 };
            records.AddRecord(copy);
            try
            {
                var videos = await IoC.Get<IVideoRepositoryService>().GetUserVideosAsync(user.ClientId);
                // When a recorded copy of 1001 exists, the repository returns that same object,
                // filled with the back end's bookmark and licence details, instead of a new item.
                Assert.Same(copy, videos.Single(v => v.Id == "1001"));
                Assert.Equal(1234, copy.Bookmark);
                Assert.Equal(LicenseTypes.Def, copy.LicenseDetails.LicenseType);

                var connectivity = (NetworkConnectivity)IoC.Get<INetworkConnectivity>();
                // The cast reaches the settable HasInternetAccess. Access is turned back on before
                // the assertions, so a failed assertion does not leave the shared service offline.
                connectivity.HasInternetAccess = false;
                var offline = await IoC.Get<IVideoRepositoryService>().GetUserVideosAsync(user.ClientId);
                connectivity.HasInternetAccess = true;
                Assert.Contains(copy, offline);
                // Offline, the library keeps the recorded copy but drops 1003, which has no local
                // record.
                Assert.DoesNotContain(offline, v => v.Id == "1003");
            }
            finally
            {
                // The record is removed even on failure, so other tests do not see it in the
                // library.
                records.RemoveRecord(copy);
            }
        }

        // Offline, the favourites saved under the video store are read back, also from a relative store.
        [Fact]
        public async Task FavoritesAreReadOfflineFromARelativeVideoStore()
        {
            var user = await SignIn("alice", "alice123");
            var settings = IoC.Get<ISettingsManager>();
            var root = settings.VideoStoreRoot;
            var connectivity = (NetworkConnectivity)IoC.Get<INetworkConnectivity>();
            var directory = Environment.CurrentDirectory;
            // With the working directory moved to the temp folder, the relative store name below
            // resolves to a fresh folder under it on each run.
            Environment.CurrentDirectory = Path.GetTempPath();
            settings.VideoStoreRoot = "melnodex-store-" + Guid.NewGuid().ToString("N");
            try
            {
                var repository = IoC.Get<IVideoRepositoryService>();
                // The online call comes first so that the favourites are saved under the new store
                // for the offline call to read back.
                await repository.GetFavoritesAsync(user.ClientId);
                connectivity.HasInternetAccess = false;
                var offline = await repository.GetFavoritesAsync(user.ClientId);
                Assert.Equal(new[] { "1002", "1004" }, offline.Select(v => v.Id).OrderBy(id => id));
            }
            finally
            {
                // Connectivity, the store root and the working directory are restored whatever the
                // assertions did.
                connectivity.HasInternetAccess = true;
                settings.VideoStoreRoot = root;
                Environment.CurrentDirectory = directory;
            }
        }

        // Job 6: recommendations for one movie.
        [Fact]
        public async Task RecommendsMoviesForAMovie()
        {
            TestApp.Start();

            var recommendations = await Service.GetRecommendationsForMovieAsync("1001");

            // The ids are not sorted here, so the order of the recommendations is checked too. An
            // unknown movie gives an empty list rather than an error.
            Assert.Equal(new[] { "1002", "1003" }, recommendations.Select(v => v.Id));
            Assert.Equal("Nuit Blanche à Lyon", recommendations[0].Title);
            Assert.Empty(await Service.GetRecommendationsForMovieAsync("9999"));
        }

        // Job 8: streaming session, bookmark, quality tracking.
        [Fact]
        public async Task StreamingSessionRunsOnTheHeartBeat()
        {
            var user = await SignIn("alice", "alice123");
            var movie = (await Service.GetUserMoviesAsync(user.ClientId, "1003")).Single();
            // The device key comes, as in the program, with the licence server's answer.
            var acquirer = new MelnoDexLicenseAcquirer(user.ClientId, movie.ArticleId, user.DeviceDetails, true, movie.LicenseDetails);
            var acquired = new TaskCompletionSource<bool>();
            acquirer.AcquireLicenseCompleted += (s, e) => acquired.TrySetResult(true);
            acquirer.AcquireLicenseAsync(movie.KID.Value);
            // The wait only bounds the time; whatever the licence answer, the user's DeviceKey
            // must be set afterwards.
            await acquired.Task.WaitAsync(TimeSpan.FromSeconds(10));
            var key = user.DeviceKey;
            Assert.NotNull(key);
            // The returned pairs become a dictionary so status, question and sessionId can be read
            // by key. The last argument is a time code, as StopPlayAsync's 30 becoming the
            // bookmark shows.
            var session = (await Service.StartPlayAsync(user.ClientId, 1003, key, 10)).ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal("OK", session["status"]);
            // Each beat answers the question of the start, or of the beat before, and gives the next one.
            var next = await Service.PingHeartBeatAsync(user.ClientId, 1003, key, 20, session["question"]);
            // The next question is exactly 16 upper-case hexadecimal digits.
            Assert.Matches("^[0-9A-F]{16}$", next);
            await Service.TrackVideoQuality("1003", 1000000, 20, session["sessionId"]);
            // The tracking line logged by the back end must carry both the session id and the
            // bitrate that was sent.
            Assert.Contains(BackendLog("Tracking"), t => t.Contains("id_session=" + session["sessionId"]) && t.Contains("debit=1000000"));
            await Service.StopPlayAsync(user.ClientId, 1003, key, 30);

            var bookmark = (await Service.GetUserMoviesAsync(user.ClientId, "1003")).Single().Bookmark;
            Assert.Equal(30, bookmark);
            // UpdateTimeCodeAsync sets the bookmark without any play session.
            await Service.UpdateTimeCodeAsync(user.ClientId, "1003", 45);
            Assert.Equal(45, (await Service.GetUserMoviesAsync(user.ClientId, "1003")).Single().Bookmark);
        }

        // The REST helper gives the answer's text, over the scheme asked for.
        [Fact]
        public async Task RestRequestsGiveTheirAnswer()
        {
            TestApp.Start();
            var configuration = IoC.Get<IMelnoDexConfiguration>();

            // The two calls differ in the scheme flag and the port. User id 0 is unknown to the
            // heartbeat host, which answers with the text UNKNOWN_USER; the second call reads a
            // media file's bytes.
            using (var answer = await WebServiceHelper.ExecuteRESTRequest(configuration.HeartBeatServiceHost, "stopPlay", new[] { new KeyValuePair<string, string>("userId", "0") }, true, configuration.HeartBeatServicePortNumber))
            {
                Assert.Equal("UNKNOWN_USER", new StreamReader(answer).ReadToEnd());
            }
            using (var file = await WebServiceHelper.ExecuteRESTRequest("localhost", "media", new[] { new KeyValuePair<string, string>("files", "1003.mp4") }, false))
            {
                Assert.True(file.Length > 0);
            }
        }

        // Job 14: devices.
        [Fact]
        public async Task RemovingADeviceFreesItsPlace()
        {
            var user = await SignIn("bob", "bob456");
            // A new device description on each run makes this machine a new device for the
            // account.
            var details = "Tests " + Guid.NewGuid().ToString("N");

            // At the device limit the licence is refused, with one change left and the list of
            // registered devices.
            var refused = await Service.GetLicense(user.ClientId, 55014, "challenge", DrmType.PLAYREADY, details, false);
            Assert.Equal(LicenseStatus.TOO_MANY_DEVICES_STATUS, refused.Status);
            Assert.Equal(1, refused.ChangesLeftCount);
            var device = refused.Devices.Single(d => d.Details == "Linux 20130522");

            Assert.True((await Service.RemoveDeviceAsync(user.ClientId, device.Id)).IsSuccess);
            // After one listed device is removed, the same request is no longer refused and
            // carries a device key.
            var next = await Service.GetLicense(user.ClientId, 55014, "challenge", DrmType.PLAYREADY, details, false);
            Assert.NotEqual(LicenseStatus.TOO_MANY_DEVICES_STATUS, next.Status);
            Assert.NotNull(next.DeviceKey);
            // Removing the same device again gives UnknowDevices. Removing another device, once
            // the one change left has been spent, gives TooManyDevices.
            Assert.Equal(RemoveDeviceStatus.UnknowDevices, (await Service.RemoveDeviceAsync(user.ClientId, device.Id)).RemoveDeviceStatus);
            Assert.Equal(RemoveDeviceStatus.TooManyDevices, (await Service.RemoveDeviceAsync(user.ClientId, "D-5151-1")).RemoveDeviceStatus);
        }

        [Fact]
        public async Task RefusesToRemoveADeviceHoldingALicence()
        {
            var user = await SignIn("alice", "alice123");

            // A device that still holds a licence cannot be removed, and the refusal explains why
            // in its message.
            var refused = await Service.RemoveDeviceAsync(user.ClientId, "D-4242-1");

            Assert.False(refused.IsSuccess);
            Assert.Equal(RemoveDeviceStatus.LicenceExist, refused.RemoveDeviceStatus);
            Assert.False(string.IsNullOrEmpty(refused.Message));
        }

        // Job 16: player actions, pending downloads, removing a movie.
        [Fact]
        public async Task RemovalsShowInTheNextAnswer()
        {
            var user = await SignIn("alice", "alice123");

            var actions = await Service.GetPlayerActions();
            Assert.Contains(actions, a => a.Id == 7 && a.ProgramId == 1001 && a.Type == PlayerActionType.Download);
            await Service.DeletePlayerActions(actions.Last().Id);
            // Deleting the last action removes only that one, and the remaining ids keep their
            // order.
            Assert.Equal(actions.Take(actions.Count - 1).Select(a => a.Id), (await Service.GetPlayerActions()).Select(a => a.Id));

            Assert.Contains("1002", await Service.GetPendingDownloads(user.ClientId));
            await Service.RemovePendingDownload(user.ClientId, "1002");
            Assert.DoesNotContain("1002", await Service.GetPendingDownloads(user.ClientId));

            Assert.Contains(await Service.GetUserMoviesAsync(5151), v => v.Id == "1003");
            await Service.RemoveUserMovieAsync(5151, "1003");
            // The removal shows in the very next movie list of the second account.
            Assert.DoesNotContain(await Service.GetUserMoviesAsync(5151), v => v.Id == "1003");
        }

        // Job 17: error reports.
        [Fact]
        public async Task SendsErrorReports()
        {
            await SignIn("alice", "alice123");
            var marker = "Panne " + Guid.NewGuid().ToString("N");

            await Service.SendReport(new InvalidOperationException(marker), "Minuit Rouge", 12);

            // The log entry must hold both the marker and the signed-in user's client id, which
            // the caller never passed to SendReport.
            Assert.Contains(BackendLog("Reports"), r => r.Contains(marker) && r.Contains("4242"));
        }
    }
}
