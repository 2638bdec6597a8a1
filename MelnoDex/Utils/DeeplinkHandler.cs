#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using MelnoDex.Messaging;
using MelnoDex.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using NExtensions.InversionOfControl;
using NExtensions.Navigation;
using TELRENO.Common;

#endregion

namespace MelnoDex.Utils
{
    /// <summary>
    ///     Manage urls with the pattern: melnodex://{action}/{movie}/{params}
    /// </summary>
    public static class DeeplinkHandler
    {
        # region fields

        /// <summary>
        /// Prefix removed from each line before it is split into segments.
        /// </summary>
        private const string FilmoScheme = "melnodex://";

        /// <summary>
        /// Polling interval, in seconds, passed to the input checker.
        /// </summary>
        private const uint InputParameterCheckerTimerSeconds = 2;

        /// <summary>
        /// Query key whose value is exchanged for a user id; HandleQueryString lowercases keys, so
        /// this must stay lowercase to match.
        /// </summary>
        private const string TokenQueryKey = "token";

        /// <summary>
        /// Set only by Initialize; no links are handled before it runs.
        /// </summary>
        private static InputParameterChecker inputParameterChecker;

        # endregion fields

        # region public enums

        /// <summary>
        /// Actions parsed case-insensitively from the first path segment. Unknown is the default
        /// that a failed parse leaves. Start is never dispatched, so a start link can only
        /// authenticate through its token.
        /// </summary>
        public enum DeeplinkActions
        {
            Unknown,

            // ReSharper disable once InconsistentNaming
            Play,

            // ReSharper disable once InconsistentNaming
            Start,

            // ReSharper disable once InconsistentNaming
            Display,
            Download
        }

        /// <summary>
        /// Parsed from the segment after the action. In and Out open the one-minute-before and
        /// two-minutes-after clips.
        /// </summary>
        public enum LaunchType
        {
            Unknown,
            Movie,
            Trailer,
            In,
            Out
        }

        # endregion public enums

        # region public properties

        /// <summary>
        /// True only while SetUserInfo awaits the token exchange.
        /// </summary>
        public static bool AuthenticationInProgress { get; set; }

        /// <summary>
        /// Set to true when a deeplink begins loading a video, so other code reading it can skip
        /// the home view.
        /// </summary>
        public static bool IsSkipHomeView { get; set; }

        # endregion public properties

        # region public functions

        /// <summary>
        /// Subscribes before starting, so the first detection already reaches the handler.
        /// </summary>
        public static void Initialize()
        {
            inputParameterChecker = new InputParameterChecker("MelnoDex", TimeSpan.FromSeconds(InputParameterCheckerTimerSeconds));
            inputParameterChecker.InputParameterDetected += InputParameterCheckerInputParameterDetected;
            inputParameterChecker.Start();
        }

        # endregion public functions

        # region private functions

        private static async void ApplyDeepLinks(string links)
        {
            string content;
            // parse one action at a time and escape if there is an error
            using (var paramsActionsList = new StringReader(links))
            {
                while ((content = paramsActionsList.ReadLine()) != null)
                {
                    var paramsList = content.Replace(FilmoScheme, string.Empty).Trim(' ', '/').Split('/');
                    if (!paramsList.Any())
                    {
                        return;
                    }

                    var action = paramsList.FirstOrDefault();
                    var paramsActionList = paramsList.Skip(1);
                    var actionType = DeeplinkActions.Unknown;

                    // On failure TryParse leaves Unknown, the enum's zero value. No switch case
                    // matches it, so nothing is dispatched.
                    Enum.TryParse(action, true, out actionType);

                    LaunchType launchType;
                    string contentId;
                    string queryString;
                    ExtractParams(paramsActionList, actionType, out launchType, out contentId, out queryString);

                    var queryDic = HandleQueryString(queryString);
                    // Must finish before the authentication check, so that a link carrying a token
                    // can authenticate the user first.
                    await SetUserInfo(queryDic);

                    // A link without a token still proceeds when a user is already signed in. A
                    // failure here also drops every remaining line.
                    if (!IoC.Get<IUserInfoManager>().IsUserAuthenticated)
                    {
                        HandleDeeplinkErrors("=>>>>> Error: no clientID");
                        return;
                    }

                    switch (actionType)
                    {
                        case DeeplinkActions.Play:
                            HandlePlayAction(launchType, contentId);
                            break;
                        case DeeplinkActions.Display:
                            HandleDisplayAction(launchType, contentId);
                            break;
                        case DeeplinkActions.Download:
                            HandleDownloadAction(launchType, contentId);
                            break;
                    }
                    contentId = null;
                }
            }
        }

        /// <summary>
        /// Any early return leaves the outputs at Unknown and empty, so no token is read from that
        /// link.
        /// </summary>
        private static void ExtractParams(IEnumerable<string> paramsActionList, DeeplinkActions deeplinkAction, out LaunchType launchType, out string contentId, out string queryString)
        {
            launchType = LaunchType.Unknown;
            contentId = string.Empty;
            queryString = string.Empty;

            var paramList = paramsActionList as string[] ?? paramsActionList.ToArray();
            if (!paramList.Any())
            {
                HandleDeeplinkErrors("=>>>>> Error: empty params");
                return;
            }

            // Start links carry no launch type or content id, so only their query string is taken.
            if (deeplinkAction != DeeplinkActions.Start)
            {
                Enum.TryParse(paramList.FirstOrDefault(), true, out launchType);
                if (launchType == LaunchType.Unknown)
                {
                    HandleDeeplinkErrors(string.Format("=>>>>> Error: Can't parse Second param: {0}, launchType could't be unknown.", paramList.FirstOrDefault()));
                    return;
                }

                if (paramList.Count() > 1)
                {
                    // Anything after '?' is dropped, so "123?token=abc" becomes "123".
                    contentId = paramList.ElementAt(1);
                    if (contentId != null && contentId.Contains('?'))
                    {
                        contentId = contentId.Split('?').FirstOrDefault();
                    }
                }
            }

            // The last segment holds the query. With no '?' in it, for example "123",
            // HandleQueryString finds no '=' and returns an empty dictionary.
            queryString = paramList.LastOrDefault();
        }

        /// <summary>
        /// Returns the copy from the signed-in user's library, using the stored ClientId. Any
        /// service error becomes null, so callers treat "not owned" and "failed" the same way.
        /// </summary>
        private static async Task< VideoItem> GetUserVideo( string contentId)
        {
            try
            {
                return await IoC.Get<IMelnoDexService>().GetUserVideo(IoC.Get<IUserInfoManager>().ClientId, contentId);
            }
            catch (Exception)
            {
                HandleDeeplinkErrors("=>>>>> Error: cannot get video detail contentId:" + contentId);
                return null;
            }
        }

        /// <summary>
        /// Catalogue lookup by content id alone. As with GetUserVideo, any exception yields null.
        /// </summary>
        private static async Task<VideoItem> GetVideoFromCatalogue( string contentId)
        {
            try
            {
                return await IoC.Get<IMelnoDexService>().GetVideoFromCatalogue(contentId);
            }
            catch (Exception)
            {
                HandleDeeplinkErrors("=>>>>> Error: cannot get video detail contentId:" + contentId);
                return null;
            }
        }

        private static void HandleDeeplinkErrors(string message)
        {
        }

        /// <summary>
        /// Accepts only the Movie launch type with a non-empty content id. The loading message is
        /// sent only after these checks pass, so a rejected link sends neither the start nor the
        /// end message.
        /// </summary>
        private static async void HandleDisplayAction(LaunchType launchType, string contentId)
        {
            if (launchType != LaunchType.Movie || string.IsNullOrEmpty(contentId))
            {
                HandleDeeplinkErrors(string.Format("=>>>>> Error: Bad parameters for Download action, launchType: {0}, contentId: {1}", launchType, contentId));
                return;
            }

            IoC.Get<IMessenger>().Send(new DeeplinkParamsLoadedMessage { IsLoading = true });
            IsSkipHomeView = true;

            // The user copy is preferred because it's the one shown. The catalogue copy fills in
            // preview, replay and trailer URLs that the user copy lacks, and is shown when the user
            // does not own the movie.
            var videoFromGsp = await GetUserVideo(contentId);
            // Both lookups run in sequence even when the user copy is found, because the merge
            // below needs the catalogue copy.
            var videoFromCatalogue = await GetVideoFromCatalogue(contentId);

            // merge Video 
            if (videoFromGsp != null && videoFromCatalogue != null)
            {
                videoFromGsp.OneMinuteBeforeUrl = videoFromGsp.OneMinuteBeforeUrl ?? videoFromCatalogue.OneMinuteBeforeUrl;
                videoFromGsp.TwoMinutesAfterUrl = videoFromGsp.TwoMinutesAfterUrl ?? videoFromCatalogue.TwoMinutesAfterUrl;
                videoFromGsp.TrailerUrl = videoFromGsp.TrailerUrl ?? videoFromCatalogue.TrailerUrl;
            }
            // LaunchMovieDetail reports and stops when both lookups returned null.
            LaunchMovieDetail(videoFromGsp ?? videoFromCatalogue);
            IoC.Get<IMessenger>().Send(new DeeplinkParamsLoadedMessage {IsLoading = false });
        }

        /// <summary>
        /// Downloads only a copy the user owns. Otherwise the catalogue copy's detail view is
        /// opened instead.
        /// </summary>
        private static async void HandleDownloadAction(LaunchType launchType, string contentId)
        {
            if (launchType != LaunchType.Movie || string.IsNullOrEmpty(contentId))
            {
                HandleDeeplinkErrors(string.Format("=>>>>> Error: Bad parameters for Download action, launchType: {0}, contentId: {1}", launchType, contentId));
                return;
            }

            var video = await GetUserVideo(contentId);
            if (video == null)
            {
                video = await GetVideoFromCatalogue(contentId);
                LaunchMovieDetail(video);
                return;
            }

            // A throwaway view model is created only to run its download command.
            new VideoViewModel { Video = video}.DownloadCommand.Execute(null);
        }

        /// <summary>
        /// Starts loading before validation, unlike the display action. An unparsed launch type
        /// arrives here with an empty content id from ExtractParams, so it ends at the first check.
        /// </summary>
        private static async void HandlePlayAction(LaunchType launchType, string contentId)
        {
            IoC.Get<IMessenger>().Send(new DeeplinkParamsLoadedMessage { IsLoading = true });
            IsSkipHomeView = true;

            // The loading message has already been sent, so this early return ends it.
            if (string.IsNullOrEmpty(contentId))
            {
                HandleDeeplinkErrors("=>>>>> Error: null contentId");
                IoC.Get<IMessenger>().Send(new DeeplinkParamsLoadedMessage { IsLoading = false });
                return;
            }

            // get content from GSP call
            VideoItem gspVideo = null;
            VideoItem video;
            // Only a Movie link consults the user's library. Trailer and clip links rely on the
            // catalogue copy alone.
            if (launchType == LaunchType.Movie)
            {
                gspVideo = await GetUserVideo(contentId);
                video = gspVideo;

                if (video == null)
                {
                    video = await GetVideoFromCatalogue(contentId);
                }
            }
            else
            {
                video = await GetVideoFromCatalogue(contentId);
            }

            switch (launchType)
            {
                case LaunchType.Movie:
                    // The owned copy is kept in gspVideo separately from video, so a catalogue
                    // fallback is shown in detail rather than played.
                    if (gspVideo != null)
                    {
                        PlayMovie(gspVideo);
                    }
                    else
                    {
                        LaunchMovieDetail(video);
                    }
                    break;
                case LaunchType.Trailer:
                    LaunchTrailer(video);
                    break;
                case LaunchType.In:
                    LaunchOneMinuteBefore(video);
                    break;
                case LaunchType.Out:
                    LaunchTwoMinutesAfter(video);
                    break;
                default:
                    HandleDeeplinkErrors("=>>>>> Error : Unknown LaunchType:" + launchType);
                    break;
            }
            IoC.Get<IMessenger>().Send(new DeeplinkParamsLoadedMessage { IsLoading = false });
        }

        /// <summary>
        /// Takes the text after the last '?'. For "123?token=abc" that is "token=abc", which gives
        /// {token: abc}. Returns null for blank input.
        /// </summary>
        private static Dictionary< string, string> HandleQueryString(string queryStr)
        {
            if (string.IsNullOrWhiteSpace(queryStr))
            {
                return null;
            }

            var parametersStr = queryStr.Split('?').LastOrDefault();
            if (parametersStr == null)
            {
                return null;
            }

            // Keys are lowercased, so "Token" matches TokenQueryKey. Values stay as they are, and
            // anything after a second '=' is dropped. A repeated key keeps its first value.
            return parametersStr.Split('&')
                                .Select(s => s.Split('=')).Where(a => a != null && a.Length > 1)
                                .GroupBy(a => a[0].ToLower(), a => a[1])
                                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Ignores empty input so that ApplyDeepLinks runs only on real content.
        /// </summary>
        private static void InputParameterCheckerInputParameterDetected(object sender, InputParameterEventArgs e)
        {
            if (e == null || string.IsNullOrWhiteSpace(e.Content))
            {
                return;
            }

            ApplyDeepLinks(e.Content);
        }

        /// <summary>
        /// IsSkipHomeView is true only while the detail command runs, and is reset afterwards.
        /// </summary>
        private static void LaunchMovieDetail(VideoItem video)
        {
            if (video == null)
            {
                HandleDeeplinkErrors("=>>>>> Error: video == null");
                return;
            }
            var gspViewModel = new VideoViewModel();
            gspViewModel.Video = video;
            IsSkipHomeView = true;
            gspViewModel.ViewDetailCommand.Execute(null);
            IsSkipHomeView = false;
        }

        /// <summary>
        /// Falls back to the detail view when the clip URL is missing, and LaunchMovieDetail
        /// handles a null video. The trailer and two-minutes-after launchers below follow the same
        /// pattern.
        /// </summary>
        private static void LaunchOneMinuteBefore(VideoItem video)
        {
            if (video == null || video.OneMinuteBeforeUrl == null)
            {
                LaunchMovieDetail(video);
                return;
            }
            NavigateToPlayerView(video.OneMinuteBeforeUrl, new PlayerParameters(video, true, VideoType.OneMinuteBeforeType));
        }

        private static void LaunchTrailer(VideoItem video)
        {
            if (video == null || video.TrailerUrl == null)
            {
                LaunchMovieDetail(video);
                return;
            }
            NavigateToPlayerView(video.TrailerUrl, new PlayerParameters(video, true, VideoType.TrailerType));
        }

        private static void LaunchTwoMinutesAfter(VideoItem video)
        {
            if (video == null || video.TwoMinutesAfterUrl == null)
            {
                LaunchMovieDetail(video);
                return;
            }
            NavigateToPlayerView(video.TwoMinutesAfterUrl, new PlayerParameters(video, true, VideoType.TwoMinutesAfterType));
        }

        /// <summary>
        /// Builds a relative player route with the clip URI as contentUri and passes the player
        /// parameters along with the navigation.
        /// </summary>
        private static void NavigateToPlayerView(Uri uri, PlayerParameters playerParameters)
        {
            if (uri == null)
            {
                HandleDeeplinkErrors("=>>>>> Error : null uri");
                return;
            }
            var navigateUri = new Uri(string.Format("/Player/PlayerView?contentUri={0}", uri), UriKind.Relative);
            IoC.Get<NavigationService>().Navigate(navigateUri, playerParameters);
        }

        /// <summary>
        /// Sends VideoPlayMessage before navigating. A video that is not ready streams from
        /// StreamingUri, with the second PlayerParameters argument set to true. A ready video plays
        /// from DownloadUri, with it set to false. When neither holds, only the message is sent.
        /// The tp value from DateTime.Now.Ticks makes repeated plays of one video produce different
        /// URIs.
        /// </summary>
        internal static void PlayMovie(VideoItem video)
        {
            IoC.Get<IMessenger>().Send(new VideoPlayMessage(video));

            if (!video.IsReadyToPlay && video.StreamingUri != null)
            {
                var navigateUri = new Uri(string.Format("/Player/PlayerView?contentUri={0}&tp={1}", video.StreamingUri, DateTime.Now.Ticks), UriKind.Relative);
                IoC.Get<NavigationService>().Navigate(navigateUri, new PlayerParameters(video, true));
                return;
            }

            if (video.IsReadyToPlay)
            {
                var navigateUri = new Uri(string.Format("/Player/PlayerView?contentUri={0}&tp={1}", video.DownloadUri, DateTime.Now.Ticks), UriKind.Relative);
                IoC.Get<NavigationService>().Navigate(navigateUri, new PlayerParameters(video, false));
            }
        }

        /// <summary>
        /// Does nothing without a token. Otherwise it waits for IUserInfoManager to resolve the
        /// token, so the caller's authentication check sees the result.
        /// </summary>
        private static async Task SetUserInfo(IDictionary<string, string> queryDic)
        {
            if (queryDic != null && queryDic.ContainsKey(TokenQueryKey))
            {
                AuthenticationInProgress = true;
                string token = queryDic[TokenQueryKey];
                await IoC.Get<IUserInfoManager>().GetUserIdFromToken(token);
                AuthenticationInProgress = false;
            }
        }

        # endregion private functions
    }
}
