/*
 * Declares the asynchronous client contract for the remote service. It covers catalogue and
 * user-library queries, favourites and recommendations, and license retrieval. It also covers
 * playback start and stop with heartbeat pings and time-code updates, device removal,
 * pending-download and player-action bookkeeping, and error and quality reporting. Only four
 * members document throwing ServiceException when the service errors or is unreachable; the rest
 * say nothing either way. The user is identified by an integer clientId, while programs are passed
 * as int in some calls and as string in others, so callers must convert between the two.
 */
using MelnoDex.Core.Model;
using MelnoDex.Core.Model.MelnoDexApi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelnoDex.Core.Services
{
    public interface IMelnoDexService
    {
        Task DeletePlayerActions(int actionId);

        /// <exception cref="ServiceException">when service returns error or be unreachable.</exception>
        Task<IList<VideoItem>> GetFavoritesAsync(int clientId);

        /// <summary>
        /// drmType tells the service which scheme the drmRequest string belongs to.
        /// </summary>
        Task<GetLicenseResponse> GetLicense(int clientId, int itemId, string drmRequest, DrmType drmType, string deviceDetails, bool isStreaming);

        Task<List<string>> GetPendingDownloads(int clientId);

        Task<IList<PlayerAction>> GetPlayerActions();

        /// <exception cref="ServiceException">when service returns error or be unreachable.</exception>
        Task<IList<VideoItem>> GetRecommendationsAsync(int clientId);

        Task<IList<VideoItem>> GetRecommendationsForMovieAsync(string programId);

        /// <exception cref="ServiceException">when service returns error or be unreachable.</exception>
        Task<IList<VideoItem>> GetUserMoviesAsync(int clientId, string movieId = "");

        Task<VideoItem> GetUserVideo(int clientId, string movieId);

        Task<VideoItem> GetVideoFromCatalogue(string movieId);

        /// <summary>
        /// Because the parameter is params, callers can pass one id, several ids or none.
        /// </summary>
        Task<IList<VideoItem>> GetVideoMetadata(params string[] programIds);

        Task<string> PingHeartBeatAsync(int clientId, int programId, string deviceKey, int timeCode, string question);

        Task<RemoveDeviceResponse> RemoveDeviceAsync(int clientId, string deviceId);

        Task RemovePendingDownload(int clientId, string programId);

        Task RemoveUserMovieAsync(int clientId, string programId);

        Task SendReport(string reason);

        /// <summary>
        /// Overload taking an exception; movieName and timecode are optional and default to null.
        /// </summary>
        Task SendReport(Exception ex, string movieName = null, int? timecode = null);

        /// <exception cref="ServiceException">when service returns error or be unreachable.</exception>
        Task<List<KeyValuePair<string, string>>> StartPlayAsync(int clientId, int programId, string deviceKey, int timeCode);

        /// <summary>
        /// Takes the same arguments as StartPlayAsync but returns no result.
        /// </summary>
        Task StopPlayAsync(int clientId, int programId, string deviceKey, int timeCode);

        Task TrackVideoQuality(string programId, int quality, int timecode, string sessionId);

        Task UpdateTimeCodeAsync(int clientId, string programId, int timeCode);
    }
}
