using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Model;
using MelnoDex.Core.Model.MelnoDexApi;
using MelnoDex.Core.Player.Controls;
using MelnoDex.Core.Services;
using MelnoDex.Helpers;
using MelnoDex.Xaml.Common.Devices;
using Microsoft.MediaPlatform.EnhancedMovies.Cache;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Utilities.Metadata;
using Microsoft.Web.Media.SmoothStreaming;
using NExtensions;
using NExtensions.InversionOfControl;
using LicenseStrings = MelnoDex.Common.Resources.Resources;

namespace MelnoDex.Views.Player
{
    /// <summary>
    /// Plays in the page's Player what the PlayerParameters name: a movie, streamed or downloaded (then served from
    /// the video store by SmoothStreamingCacheImpl), its trailer, one minute before, two minutes after or a bonus.
    /// A protected manifest plays only with the licence of its key, held on this machine or given by getLicence;
    /// a streamed movie keeps its streaming session on the heartbeat and leaves its time code.
    /// </summary>
    public class PlayerViewModel : CoreViewModel
    {
        private readonly Core.Player.Controls.Player player;
        private readonly DispatcherTimer heartBeat = new DispatcherTimer();
        private PlayerParameters parameters;
        private string question;

        public PlayerViewModel(Core.Player.Controls.Player player)
        {
            this.player = player;
            heartBeat.Tick += (s, e) => PingHeartBeat();
        }

        private int ProgramId
        {
            get { return int.Parse(parameters.Video.Id); }
        }

        private int TimeCode
        {
            get { return (int)player.PlaybackPosition.TotalSeconds; }
        }

        public override async void Load(object context)
        {
            parameters = context as PlayerParameters;
            var video = parameters == null ? null : parameters.Video;
            if (video == null)
                return;
            Uri uri;
            switch (parameters.VideoType)
            {
                case VideoType.TrailerType:
                    uri = video.TrailerUrl;
                    break;
                case VideoType.OneMinuteBeforeType:
                    uri = video.OneMinuteBeforeUrl;
                    break;
                case VideoType.TwoMinutesAfterType:
                    uri = video.TwoMinutesAfterUrl;
                    break;
                case VideoType.BonusType:
                    uri = parameters.BonusUri;
                    break;
                default:
                    uri = parameters.IsStreamed ? video.StreamingUri : video.DownloadUri;
                    break;
            }
            if (uri == null)
                return;
            var userInfo = IoC.Get<IUserInfoManager>();
            var filePath = IoC.Get<IRecordedVideosManager>().GetMovieFilePath(video);
            var isSmooth = uri.AbsolutePath.EndsWith("/manifest", StringComparison.OrdinalIgnoreCase);
            // What Player reads to choose its cache; a downloaded plain file plays from the video store.
            var item = new PlaylistItem { MediaSource = parameters.IsStreamed || isSmooth ? uri : new Uri(filePath) };
            item.CustomMetadata.AddRange(new[]
            {
                new MetadataItem { Key = "id", Value = video.Id },
                new MetadataItem { Key = "filepath", Value = filePath },
                new MetadataItem { Key = "isStreaming", Value = parameters.IsStreamed.ToString() },
                new MetadataItem { Key = "isSmooth", Value = isSmooth.ToString() }
            });
            if (parameters.VideoType == VideoType.MovieType)
                item.Duration = TimeSpan.FromMinutes(video.Duration);
            try
            {
                // A smooth manifest tells whether the media is protected; a movie's plain file has the movie's key.
                var keyId = isSmooth ? await GetKeyId(uri, filePath) : parameters.VideoType == VideoType.MovieType ? video.KID : null;
                if (keyId != null)
                    await EnsureLicense(video, parameters.IsStreamed, keyId.Value);
            }
            catch (LicenseException ex)
            {
                ShowLicenseError(ex.LicenseResponse);
                return;
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowError(ex).DoNotWait();
                return;
            }
            player.IsStreamed = parameters.IsStreamed;
            player.VolumeLevel = userInfo.VolumeLevel;
            player.Playlist.Add(item);
            // The languages and captions are known once the player has read the manifest.
            var opened = new TaskCompletionSource<bool>();
            player.MediaOpened += (s, e) => opened.TrySetResult(true);
            player.GoToPlaylistItem(item);
            await opened.Task;
            var languages = player.AvailableLanguages ?? new Dictionary<string, string>();
            var captions = player.AvailableCaptions ?? new Dictionary<string, string>();
            if (userInfo.AskForLanguageEachTime && (languages.Any() || captions.Any()))
            {
                var choice = await AudioChoicePopup.Show(languages, captions);
                // The captions first: an original version then imposes its captions.
                if (choice.Item2 >= 0 && choice.Item2 < captions.Count)
                    player.SelectedCaption = captions.ElementAt(choice.Item2);
                if (choice.Item1 >= 0 && choice.Item1 < languages.Count)
                    player.SelectedAudio = languages.ElementAt(choice.Item1);
            }
            if (parameters.VideoType == VideoType.MovieType)
                player.SeekToPosition(video.Bookmark);
            player.Play();
            if (parameters.IsStreamed && parameters.VideoType == VideoType.MovieType)
            {
                try
                {
                    question = Question(await IoC.Get<IMelnoDexService>().StartPlayAsync(userInfo.ClientId, ProgramId, userInfo.DeviceKey, TimeCode));
                    heartBeat.Interval = TimeSpan.FromSeconds(IoC.Get<IMelnoDexConfiguration>().HeartBeatPingFrequency);
                    heartBeat.Start();
                }
                catch (Exception)
                {
                    // Without a session the movie plays on, as it does when a beat is lost.
                }
            }
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            var inSession = heartBeat.IsEnabled;
            heartBeat.Stop();
            if (player.CurrentPlaylistItem != null)
            {
                var userInfo = IoC.Get<IUserInfoManager>();
                var service = IoC.Get<IMelnoDexService>();
                userInfo.VolumeLevel = player.VolumeLevel;
                if (parameters.VideoType == VideoType.MovieType)
                {
                    parameters.Video.Bookmark = TimeCode;
                    if (inSession)
                        service.StopPlayAsync(userInfo.ClientId, ProgramId, userInfo.DeviceKey, TimeCode).DoNotWait();
                    service.UpdateTimeCodeAsync(userInfo.ClientId, parameters.Video.Id, TimeCode).DoNotWait();
                }
            }
            player.Dispose();
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// The key of the manifest's PlayReady header, or null when it has none.
        /// </summary>
        private async Task<Guid?> GetKeyId(Uri uri, string filePath)
        {
            string manifest;
            if (parameters.IsStreamed)
            {
                manifest = await new WebClient().DownloadStringTaskAsync(uri);
            }
            else
            {
                // The manifest the download stored, which SmoothStreamingCacheImpl serves to the player.
                using (var file = File.OpenRead(new AssetInfo(parameters.Video.Id, filePath, new List<Uri> { uri }, 0, null, 50).ManifestPath(uri)))
                {
                    manifest = new StreamReader(new CacheResponse(file, true).Response).ReadToEnd();
                }
            }
            var header = GetProtectionHeader(manifest);
            var keyId = header == null ? null : PlayReady.ExtractKID(header);
            if (header != null && keyId == null)
                throw new LicenseException(null, parameters.Video);
            return keyId;
        }

        /// <summary>
        /// Returns when the licence of the key is held on this machine (a downloaded movie) or given by getLicence;
        /// otherwise throws LicenseException. A download asks for a persistent licence before it starts.
        /// </summary>
        internal static async Task EnsureLicense(VideoItem video, bool isStreamed, Guid keyId)
        {
            var licensesManager = IoC.Get<ILicensesManager>();
            await licensesManager.CheckLicense(keyId);
            var licenses = licensesManager.GetLicenses(keyId);
            if (!isStreamed && licenses != null && licenses.Length > 0)
                return;
            var userInfo = IoC.Get<IUserInfoManager>();
            var acquirer = new MelnoDexLicenseAcquirer(userInfo.ClientId, video.ArticleId, userInfo.DeviceDetails, isStreamed, video.LicenseDetails);
            var completed = new TaskCompletionSource<Exception>();
            acquirer.AcquireLicenseCompleted += (s, e) => completed.TrySetResult(e.Error);
            acquirer.AcquireLicenseAsync(keyId);
            if (await completed.Task != null)
                throw new LicenseException(acquirer.LicenseResponse, video);
        }

        /// <summary>
        /// The PlayReady header of a smooth manifest, read as SmoothDownloadWorker reads it, or null.
        /// </summary>
        private static string GetProtectionHeader(string manifest)
        {
            var reader = XmlReader.Create(new StringReader(manifest));
            if (!reader.ReadToFollowing("SmoothStreamingMedia") || !reader.ReadToDescendant("Protection") || !reader.ReadToDescendant("ProtectionHeader"))
                return null;
            var header = Encoding.Unicode.GetString(Convert.FromBase64String(reader.ReadElementContentAsString()));
            return header.Substring(header.IndexOf("<WRMHE"));
        }

        /// <summary>
        /// The licence server's refusal: the devices of the account when it holds too many, else its message.
        /// </summary>
        internal static void ShowLicenseError(GetLicenseResponse response)
        {
            var strings = LicenseStrings.Instance;
            var status = response == null ? null : response.Status;
            if (status == LicenseStatus.TOO_MANY_DEVICES_STATUS)
            {
                var devices = new DevicesViewModel(response.ChangesLeftCount, response.NextChange, response.Devices, strings.DownloadView_LicenseError_TooManyDevices1, strings.DownloadView_LicenseError_TooManyDevices2);
                var window = new ChildWindow { Title = strings.DownloadView_LicenseError, Content = new DevicesView { DataContext = devices } };
                devices.Closing += (s, e) => window.Close();
                window.Show();
                return;
            }
            string message;
            switch (status)
            {
                case LicenseStatus.ALREADY_IN_USE_STATUS:
                    message = strings.DownloadView_LicenseError_AlreadyInUse;
                    break;
                case LicenseStatus.NO_FRENCH_IP_STATUS:
                    message = strings.DownloadView_LicenseError_NoFrenchIP;
                    break;
                case LicenseStatus.NO_PORN_STATUS:
                    message = strings.DownloadView_LicenseError_NoPornAccess;
                    break;
                case LicenseStatus.NO_DEVICE_ID_STATUS:
                    message = strings.DownloadView_LicenseError_NoDeviceID;
                    break;
                case LicenseStatus.NO_PROXY_STATUS:
                    message = strings.DownloadView_LicenseError_NoProxy;
                    break;
                case LicenseStatus.UNKNOWN_MOVIE_STATUS:
                    message = strings.DownloadView_LicenseError_UnknownMovie;
                    break;
                case LicenseStatus.UNKNOWN_DEVICE_STATUS:
                    message = strings.DownloadView_LicenseError_UnknownDevice;
                    break;
                case LicenseStatus.NOT_A_SUBSCRIBER_STATUS:
                    message = strings.DownloadView_LicenseError_NotSubscriber;
                    break;
                default:
                    message = strings.DownloadView_LicenseError_Echec;
                    break;
            }
            MessageBox.Show(message, strings.DownloadView_LicenseError);
        }

        /// <summary>
        /// The question a session answer asks back in the next beat, or null.
        /// </summary>
        private static string Question(IEnumerable<KeyValuePair<string, string>> answer)
        {
            return answer == null ? null : answer.Where(p => p.Key == "question").Select(p => p.Value).FirstOrDefault();
        }

        private async void PingHeartBeat()
        {
            var userInfo = IoC.Get<IUserInfoManager>();
            try
            {
                // Each beat answers the question of the next one.
                question = await IoC.Get<IMelnoDexService>().PingHeartBeatAsync(userInfo.ClientId, ProgramId, userInfo.DeviceKey, TimeCode, question);
            }
            catch (Exception)
            {
                // A lost beat is followed by the next one.
            }
        }
    }
}
