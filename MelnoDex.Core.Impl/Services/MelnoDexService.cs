using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Json;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Model;
using MelnoDex.Core.Model.MelnoDexApi;
using MelnoDex.Core.Services;
using NExtensions.InversionOfControl;
using Ninject;
#if SILVERLIGHT
using System.Net.Browser;
#endif

namespace MelnoDex.Core.Impl.Services
{
    public class MelnoDexService : IMelnoDexService
    {
        #region Constants

        //REST Operation
        private const string GET_CATALOG_OP = "getCatalogue";
        private const string GET_FAVORITES_OP = "getFavoris";
        private const string GET_RECOMMENDATIONS_OP = "getRecommandationsForUser";
        private const string GET_LICENSE_OP = "getLicence";
        private const string GET_USERMOVIES_OP = "getUserMoviesFull";
        private const string GET_PENDINGDOWNLOADS_OP = "getPendingDownloads";
        private const string GET_RECOMMENDATIONS_FOR_MOVIE_OP = "getRecommandationsForMovie";
        private const string GET_PLAYERACTIONS_OP = "webPlayerGetActions";
        private const string REMOVE_PENDINGDOWNLOAD_OP = "removePendingDownload";
        private const string REMOVE_USERMOVIE_OP = "removeUserMovie";
        private const string REMOVE_DEVICE_OP = "removeDevice";
        private const string UPDATE_TIMECODE_OP = "updateTimeCode";
        private const string SEND_REPORT_OP = "errorTracker";
        private const string VIDEO_QUALITY_TRACKING_OP = "webPlayerTracking";
        private const string DELETE_PLAYERACTION_OP = "webPlayerDeleteAction";

        //REST Operation Parameters
        private const string CLIENT_ID_PARAM = "id_client";
        private const string MOVIE_ID_PARAM = "id_movie ";
        private const string ARTICLE_ID_PARAM = "id_article";
        private const string DRM_REQUEST_PARAM = "drmRequest";
        private const string DRM_TYPE_PARAM = "type_drm";
        private const string DEVICE_DETAILS_PARAM = "device_details";
        private const string IS_STREAMING_PARAM = "bl_is_streaming";
        private const string DEVICE_IS_MAC_PARAM = "device_is_mac";
        private const string PROGRAMID_PARAM = "idprogramme";
        private const string PROGRAM_ID_PARAM = "id_programme";
        private const string SESSION_ID_PARAM = "id_session";
        private const string TIMECODE_PARAM = "timecode";
        private const string QUALITY_PARAM = "debit";
        private const string REPORT_PARAM = "error_json";
        private const string ACTION_ID_PARAM = "id_action";
        private const string DEVICE_ID_PARAM = "str_id_device";

        //REST HeartBeat
        private const string HEARTBEAT_PING_OP = "pingHeartBeat";
        private const string HEARTBEAT_START_PLAY_OP = "startPlay";
        private const string HEARTBEAT_STOP_PLAY_OP = "stopPlay";
        private const string HEARTBEAT_DEVICE_ID_PARAM = "deviceId";
        private const string HEARTBEAT_USER_ID_PARAM = "userId";
        private const string HEARTBEAT_CONTENT_ID_PARAM = "contentId";
        private const string HEARTBEAT_TIMECODE_PARAM = "timecode";

        #endregion

        [Inject]
        public IMelnoDexConfiguration MelnoDexConfiguration { get; set; }

        #region User Operations

        public async Task<List<string>> GetPendingDownloads(int clientId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture))
            };

            try
            {
                using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_PENDINGDOWNLOADS_OP, wsParams))
                {
                    return ModelParser.ParsePendingDownloads(operationResult);
                }
            }
            catch
            {
                return null;
            }
        }

        public async Task RemovePendingDownload(int clientId, string programId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(PROGRAM_ID_PARAM, programId.ToString(CultureInfo.InvariantCulture))
            };

            try
            {
                using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, REMOVE_PENDINGDOWNLOAD_OP, wsParams)) { }
            }
            catch
            {
            }
        }

        public async Task RemoveUserMovieAsync(int clientId, string programId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(PROGRAM_ID_PARAM, programId)
            };

            using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, REMOVE_USERMOVIE_OP, wsParams)) { }
        }

        public async Task<RemoveDeviceResponse> RemoveDeviceAsync(int clientId, string deviceId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(DEVICE_ID_PARAM, deviceId)
            };

            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, REMOVE_DEVICE_OP, wsParams))
            {
                return new DataContractSerializer(typeof(RemoveDeviceResponse)).ReadObject(operationResult) as RemoveDeviceResponse;
            }
        }
        #endregion

        public async Task<IList<VideoItem>> GetVideoMetadata(params string[] programIds)
        {
            return await this.GetVideoMetadata(false, programIds);
        }

        public async Task<IList<VideoItem>> GetFavoritesAsync(int clientId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
               new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture))
            };

            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_FAVORITES_OP, wsParams))
            {
                var favoritesProgramIds = ModelParser.ParseFavoritesResponse(operationResult);
                if (favoritesProgramIds != null && favoritesProgramIds.Any())
                {
                    return await GetVideoMetadata(true, favoritesProgramIds.ToArray());
                }

                return new List<VideoItem>();
            }
        }

        public async Task<IList<VideoItem>> GetRecommendationsAsync(int clientId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
               new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture))
            };

            try
            {
                using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_RECOMMENDATIONS_OP, wsParams))
                {
                    var recommendationsIds = ModelParser.ParseRecommendationsResponse(operationResult);
                    if (recommendationsIds != null)
                    {
                        return await GetVideoMetadata(false,recommendationsIds.ToArray());
                    }

                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        public async Task<IList<VideoItem>> GetRecommendationsForMovieAsync(string programId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(PROGRAMID_PARAM, programId)
            };

            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_RECOMMENDATIONS_FOR_MOVIE_OP, wsParams))
            {
                var movieRecommendationsIds = ModelParser.ParseRecommendationsResponse(operationResult);

                return await GetVideoMetadata(false, movieRecommendationsIds.ToArray());
            }
        }

        private async Task<IList<VideoItem>> GetVideoMetadata(bool isFavorite, params string[] programIds)
        {
            string strIds = String.Join(",", programIds.ToArray());
            var wsParams = new List<KeyValuePair<string, string>>
            {
               new KeyValuePair<string, string>("str_ids", strIds)
            };

            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_CATALOG_OP, wsParams, false))
            {
                return ModelParser.ParseCatalog(operationResult, isFavorite);
            }
        }

        public async Task<VideoItem> GetUserVideo(int clientId, string movieId)
        {
            try
            {
                var movies = await GetUserMoviesAsync(clientId, movieId);
                return movies != null ? movies.FirstOrDefault(c => c.Id == movieId) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<VideoItem> GetVideoFromCatalogue(string movieId)
        {
            try
            {
                var movies = await GetVideoMetadata(movieId);
                return movies != null ? movies.FirstOrDefault(c => c.Id == movieId) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<IList<VideoItem>> GetUserMoviesAsync(int clientId, string movieId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
               new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
               new KeyValuePair<string, string>(DEVICE_IS_MAC_PARAM, Environment.OSVersion.Platform == PlatformID.MacOSX ? "1" : "0")

            };

            if (!string.IsNullOrEmpty(movieId))
            {
                wsParams.Add(new KeyValuePair<string, string>(MOVIE_ID_PARAM, movieId));
            }

            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_USERMOVIES_OP, wsParams))
            {
                var movies = ModelParser.ParseUserMoviesResponse(operationResult);

                if (movies != null)
                {
                    //There is no method to Api for get user video without metadata. 
                    try
                    {
                        var moviesCompleted = await this.GetVideoMetadata(false, movies.Select(v => v.Id).ToArray());

                        foreach (var movie in movies)
                        {
                            var movieCompleted = moviesCompleted.FirstOrDefault(c => c.Id == movie.Id);
                            if (movieCompleted != null)
                            {
                                movie.OneMinuteBeforeUrl = movie.OneMinuteBeforeUrl ?? movieCompleted.OneMinuteBeforeUrl;
                                movie.TwoMinutesAfterUrl = movie.TwoMinutesAfterUrl ?? movieCompleted.TwoMinutesAfterUrl;
                                movie.TrailerUrl = movie.TrailerUrl ?? movieCompleted.TrailerUrl;
                            }
                        }
                    }
                    catch { }                       
                }
                return movies;
            }
         }

        public async Task<GetLicenseResponse> GetLicense(int clientId, int itemId, string drmRequest, DrmType drmType, string deviceDetails, bool isStreaming)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
               new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
               new KeyValuePair<string, string>(ARTICLE_ID_PARAM, itemId.ToString(CultureInfo.InvariantCulture)),
               new KeyValuePair<string, string>(DRM_REQUEST_PARAM, drmRequest),
               new KeyValuePair<string, string>(DRM_TYPE_PARAM, drmType.ToString()),
               new KeyValuePair<string, string>(DEVICE_DETAILS_PARAM, deviceDetails),
               new KeyValuePair<string, string>(IS_STREAMING_PARAM, isStreaming ? "1" : "0"),
                new KeyValuePair<string, string>(DEVICE_IS_MAC_PARAM, Environment.OSVersion.Platform == PlatformID.MacOSX ? "1" : "0"),
            };

            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_LICENSE_OP, wsParams))
            {
                return ModelParser.ParseLicenseResponse(operationResult);
            }
        }

        #region HeartBeat

        public async Task<string> PingHeartBeatAsync(int clientId, int programId, string deviceKey, int timeCode, string question)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(HEARTBEAT_DEVICE_ID_PARAM, deviceKey),
                new KeyValuePair<string, string>(HEARTBEAT_USER_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string,string>(HEARTBEAT_CONTENT_ID_PARAM ,programId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(HEARTBEAT_TIMECODE_PARAM, timeCode.ToString(CultureInfo.InvariantCulture)),
            };

            try
            {
#if SILVERLIGHT
                WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);
                WebRequest.RegisterPrefix("https://", WebRequestCreator.ClientHttp);
#endif

                var client = new WebClient
                {
                    Encoding = Encoding.UTF8,
                };

                var uri = WebServiceHelper.GetUri(this.MelnoDexConfiguration.HeartBeatServiceHost, HEARTBEAT_PING_OP, true, this.MelnoDexConfiguration.HeartBeatServicePortNumber).ToString();

                uri += WebServiceHelper.GetParameters(wsParams, true);

                client.Headers["SecurityQuadanorHeartBeat"] = question;

                await client.DownloadStringTaskAsync(new Uri(uri));

                if (client.ResponseHeaders.AllKeys.Contains("SecurityQuadanorHeartBeat"))
                {
                    return client.ResponseHeaders["SecurityQuadanorHeartBeat"];
                }
                return null;
            }
            catch
            {
                throw;
            }
        }

        public async Task<List<KeyValuePair<string,string>>> StartPlayAsync(int clientId, int programId, string deviceKey, int timeCode)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(HEARTBEAT_DEVICE_ID_PARAM, deviceKey),
                new KeyValuePair<string, string>(HEARTBEAT_USER_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string,string>(HEARTBEAT_CONTENT_ID_PARAM ,programId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(HEARTBEAT_TIMECODE_PARAM, timeCode.ToString(CultureInfo.InvariantCulture)),
            };

            try
            {
#if SILVERLIGHT
                WebRequest.RegisterPrefix("http://", WebRequestCreator.ClientHttp);
                WebRequest.RegisterPrefix("https://", WebRequestCreator.ClientHttp);
#endif

                var client = new WebClient
                {
                    Encoding = Encoding.UTF8,
                };

                var uri = WebServiceHelper.GetUri(this.MelnoDexConfiguration.HeartBeatServiceHost, HEARTBEAT_START_PLAY_OP, true, this.MelnoDexConfiguration.HeartBeatServicePortNumber).ToString();

                uri += WebServiceHelper.GetParameters(wsParams, true);

                await client.DownloadStringTaskAsync(new Uri(uri));

                if (client.ResponseHeaders.AllKeys.Contains("SecurityQuadanorHeartBeat"))
                {
                    var security = client.ResponseHeaders["SecurityQuadanorHeartBeat"];
                    var securityBytes = Convert.FromBase64String(security);
                    var key = Encoding.UTF8.GetBytes(this.MelnoDexConfiguration.HeartBeatKey);
                    var iv = Encoding.UTF8.GetBytes(this.MelnoDexConfiguration.HeartBeatIV);
                    var securityResponse = CryptoHelper.DecryptStringFromBytes(securityBytes, key, iv);
                    var jsonResult = JsonValue.Parse(securityResponse);
                    var result = new List<KeyValuePair<string, string>>();
                    foreach (KeyValuePair<string, JsonValue> element in jsonResult)
                    {
                        result.Add(new KeyValuePair<string, string>(element.Key, (string)element.Value));
                    }
                    return result;
                }
                return null;
            }
            catch
            {
                throw;
            }
        }

        public async Task StopPlayAsync(int clientId, int programId, string deviceKey, int timeCode)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(HEARTBEAT_DEVICE_ID_PARAM, deviceKey),
                new KeyValuePair<string, string>(HEARTBEAT_USER_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string,string>(HEARTBEAT_CONTENT_ID_PARAM ,programId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(HEARTBEAT_TIMECODE_PARAM, timeCode.ToString(CultureInfo.InvariantCulture)),
            };
            try
            {
                using (await WebServiceHelper.ExecuteRESTRequest(this.MelnoDexConfiguration.HeartBeatServiceHost, HEARTBEAT_STOP_PLAY_OP, wsParams, true, this.MelnoDexConfiguration.HeartBeatServicePortNumber)) { }
            }
            catch
            {
                throw;
            }

        }

        #endregion

        #region Tracking Quality

        public async Task TrackVideoQuality(string programId, int quality, int timecode, string sessionId)
        {
            var userInfoManager = IoC.Get<IUserInfoManager>();

            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, userInfoManager.ClientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(PROGRAM_ID_PARAM, programId),
                new KeyValuePair<string, string>(TIMECODE_PARAM, timecode.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(QUALITY_PARAM, quality.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(SESSION_ID_PARAM, sessionId.ToString(CultureInfo.InvariantCulture))
            };

            try
            {
                using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, VIDEO_QUALITY_TRACKING_OP, wsParams)) { }
            }
            catch
            {
            }
        }

        public async Task UpdateTimeCodeAsync(int clientId, string programId, int timeCode)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, clientId.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(PROGRAM_ID_PARAM, programId),
                new KeyValuePair<string, string>(TIMECODE_PARAM, timeCode.ToString(CultureInfo.InvariantCulture))
            };

            try
            {
                using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, UPDATE_TIMECODE_OP, wsParams)) { }
            }
            catch
            {
            }
        }
        #endregion

        #region My Player Actions

        public async Task<IList<PlayerAction>> GetPlayerActions()
        {
            var userInfoManager = IoC.Get<IUserInfoManager>();

            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CLIENT_ID_PARAM, userInfoManager.ClientId.ToString(CultureInfo.InvariantCulture))
            };
            using (Stream operationResult = await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, GET_PLAYERACTIONS_OP, wsParams))
            {
                return ModelParser.ParsePlayerActionsResponse(operationResult);
            }
        }

        public async Task DeletePlayerActions(int actionId)
        {
            var wsParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(ACTION_ID_PARAM, actionId.ToString(CultureInfo.InvariantCulture))
            };
            using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, DELETE_PLAYERACTION_OP, wsParams)) { }
        }

        #endregion
        
        #region Report

        public async Task SendReport(Exception ex, string movieName = null, int? timecode = null)
        {
            var userInfoManager = IoC.Get<IUserInfoManager>();

            var reportObject = new JsonObject(new List<KeyValuePair<string, JsonValue>>
                                                {
                                                    new KeyValuePair<string, JsonValue>("clientId", new JsonPrimitive(userInfoManager.ClientId)),
                                                    new KeyValuePair<string, JsonValue>("platform", new JsonPrimitive(Environment.OSVersion.Platform.ToString())),
                                                    new KeyValuePair<string, JsonValue>("osVersion", new JsonPrimitive(Environment.OSVersion.Version.ToString())),
                                                    new KeyValuePair<string, JsonValue>("runtimeVersion", new JsonPrimitive(Deployment.Current.RuntimeVersion)),
                                                    new KeyValuePair<string, JsonValue>("applicationVersion", new JsonPrimitive(GetApplicationVersion())),
                                                    new KeyValuePair<string, JsonValue>("errorMessage", new JsonPrimitive(ex.Message))
                                                });

            if (Application.Current.IsRunningOutOfBrowser)
            {
                reportObject.Add(new KeyValuePair<string, JsonValue>("isOutOfBrowser", new JsonPrimitive(true)));
                reportObject.Add(new KeyValuePair<string, JsonValue>("navigationState", new JsonPrimitive(Application.Current.Host.NavigationState)));
            }
            else
            {
                reportObject.Add(new KeyValuePair<string, JsonValue>("isOutOfBrowser", new JsonPrimitive(false)));
            }
            if (timecode.HasValue)
            {
                reportObject.Add(new KeyValuePair<string, JsonValue>("timeCode", new JsonPrimitive(timecode.Value)));
            }

            if (!string.IsNullOrEmpty(movieName))
            {
                reportObject.Add(new KeyValuePair<string, JsonValue>("movieName", new JsonPrimitive(movieName)));
            }
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                reportObject.Add(new KeyValuePair<string, JsonValue>("stackTrace", new JsonPrimitive(ex.StackTrace)));
            }
            if (ex is WebException)
            {
                var webResponse = (ex as WebException).Response as HttpWebResponse;
                if (webResponse != null)
                {
                    reportObject.Add("webException", new JsonObject(new List<KeyValuePair<string, JsonValue>>
                                                                        {
                                                                            new KeyValuePair<string, JsonValue>("uri", new JsonPrimitive(webResponse.ResponseUri.OriginalString)),
                                                                            new KeyValuePair<string, JsonValue>("method", new JsonPrimitive(webResponse.Method)),
                                                                            new KeyValuePair<string, JsonValue>("statusCode", new JsonPrimitive(webResponse.StatusCode.ToString())),
                                                                        }));
                }
            }

            var wsParams = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(REPORT_PARAM, reportObject.ToString()) };
            try
            {
                using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, SEND_REPORT_OP, wsParams)) { }
            }
            catch
            {
            }
        }

        public async Task SendReport(string reason)
        {
            var userInfoManager = IoC.Get<IUserInfoManager>();

            var reportObject = new JsonObject(new List<KeyValuePair<string, JsonValue>>
                                                {
                                                    new KeyValuePair<string, JsonValue>("clientId", new JsonPrimitive(userInfoManager.ClientId)),
                                                    new KeyValuePair<string, JsonValue>("platform", new JsonPrimitive(Environment.OSVersion.Platform.ToString())),
                                                    new KeyValuePair<string, JsonValue>("osVersion", new JsonPrimitive(Environment.OSVersion.Version.ToString())),
                                                    new KeyValuePair<string, JsonValue>("runtimeVersion", new JsonPrimitive(Deployment.Current.RuntimeVersion)),
                                                    new KeyValuePair<string, JsonValue>("applicationVersion", new JsonPrimitive(GetApplicationVersion())),
                                                    new KeyValuePair<string, JsonValue>("errorMessage", new JsonPrimitive(reason))
                                                });

            if (Application.Current.IsRunningOutOfBrowser)
            {
                reportObject.Add(new KeyValuePair<string, JsonValue>("navigationState", new JsonPrimitive(Application.Current.Host.NavigationState)));
            }
            
            var wsParams = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(REPORT_PARAM, reportObject.ToString()) };
            try
            {
                using (await WebServiceHelper.ExecutePostRequest(this.MelnoDexConfiguration.MelnoDexServiceHost, SEND_REPORT_OP, wsParams)) { }
            }
            catch
            {
            }
        }
        private static string GetApplicationVersion()
        {
            try
            {
                System.Version version = new AssemblyName(Application.Current.GetType().Assembly.FullName).Version;
                if (version == null)
                {
                    return "unknown";
                }
                return version.ToString();
            }
            catch
            {
                return "unknown";
            }
        }

        #endregion

    }
}
