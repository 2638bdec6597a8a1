/*
 * Supplies favorite and user video lists, preferring the server and falling back to local data
 * when offline or when a call fails. Favorites fetched from the server are written to a
 * favoris.data file and their poster thumbnails are queued for background download; that file is
 * what the offline path reads back. User videos from the server are merged with the locally
 * recorded ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using MelnoDex.Core.IO;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using Ninject;
using System.Linq;

namespace MelnoDex.Core.Impl.Services
{
	public class VideoRepositoryService : IVideoRepositoryService
	{
		[Inject]
		public IDownloadService DownloadService { get; set; }

		[Inject]
		public ISettingsManager SettingsManager { get; set; }

		[Inject]
		public StorageManager StorageManager { get; set; }

		public async Task<IList<VideoItem>> GetFavoritesAsync(int clientId)
		{
			if (!IoC.Get<INetworkConnectivity>().HasInternetAccess)
			{
				return GetLocalFavorites();
			}

			try
			{
				return await GetRemoteFavoritesAsync(clientId);
			}
			catch
			{
				// Any failure in the remote fetch lands here, including one while saving the
				// cache; the result is null if no favorites file was ever saved.
				return GetLocalFavorites();
			}
		}

		public async Task<IList<VideoItem>> GetUserVideosAsync(int clientId)
		{
			if (!IoC.Get<INetworkConnectivity>().HasInternetAccess)
			{
				return IoC.Get<IRecordedVideosManager>().RecordedVideos;
			}

			var recordedVideos = IoC.Get<IRecordedVideosManager>().RecordedVideos;
			var downloadService = IoC.Get<IDownloadService>();

			try
			{
				var serverVideos = await IoC.Get<IMelnoDexService>().GetUserMoviesAsync(clientId);
				if (serverVideos == null)
				{
					return new List<VideoItem>();
				}

				// Si certaines vidéos sont dans la base locales mais plus sur le serveur, les supprimer

				if (recordedVideos != null && recordedVideos.Any())
				{
					foreach (var recordedVideo in recordedVideos)
					{
						// Recorded videos missing from the server list have their downloads
						// paused, and those still listed are resumed and take the server entry's
						// place. Example: server [A, B, C] with B recorded gives [A, local B, C].
						// B's bookmark is taken from the server entry only when it is above zero,
						// and its license details are always taken from that entry.
						if (serverVideos.All(userVideo => userVideo.Id != recordedVideo.Id))
						{
							// Pas besoin de menage, le gestionnaire de fichiers les supprimera tout seul
							downloadService.PauseDownload(recordedVideo.Id, recordedVideo.DownloadUri);
						}
						else
						{
							downloadService.ResumeDownload(recordedVideo.Id, recordedVideo.DownloadUri);

							// Remplacer localement s'il existe déjà
							var localVideoItem = serverVideos.First(userVideo => userVideo.Id == recordedVideo.Id);
							var index = serverVideos.IndexOf(localVideoItem);
							// Replacer à la même position au cas où
							serverVideos.RemoveAt(index);
							serverVideos.Insert(index, recordedVideo);

							// Récupérer le repère local si besoin
							if (localVideoItem.Bookmark > 0)
							{
								recordedVideo.Bookmark = localVideoItem.Bookmark;
							}

							// Récupérer la licence stockée
							recordedVideo.LicenseDetails = localVideoItem.LicenseDetails;
						}
					}
				}

				return serverVideos;
			}
			catch (WebException)
			{
				// Web errors reach the caller, while any other failure returns the local recorded
				// list unchanged.
				throw;
			}
			catch
			{
				return IoC.Get<IRecordedVideosManager>().RecordedVideos;
			}
		}

		private IList<VideoItem> GetLocalFavorites()
		{
			var favoritesPath = Path.Combine(SettingsManager.VideoStoreRoot, "Favoris");
			var mainDataFile = Path.Combine(favoritesPath, "favoris.data");

			IList<VideoItem> localVideos = null;
			if (File.Exists(mainDataFile))
			{
				localVideos = this.StorageManager.OpenFileAndGet(mainDataFile, FileMode.Open, ModelParser.ParseUserMoviesResponse);
			}
			return localVideos;
		}

		private async Task<IList<VideoItem>> GetRemoteFavoritesAsync(int clientId)
		{
			var serverVideos = await IoC.Get<IMelnoDexService>().GetFavoritesAsync(clientId);

			SaveFavorites(serverVideos);

			return serverVideos;
		}

		private void SaveFavorites(IList<VideoItem> videos)
		{
			var favoritesPath = Path.Combine(SettingsManager.VideoStoreRoot, "Favoris");

			if (!Directory.Exists(favoritesPath))
			{
				Directory.CreateDirectory(favoritesPath);
			}

			foreach (var video in videos)
			{
				// Thumbnails are named by video id plus the poster URL's extension, so id 42 with
				// a poster ending in .jpg becomes 42.jpg; a file that already exists is not
				// downloaded again.
				var thumbnailName = Path.Combine(favoritesPath, video.Id + Path.GetExtension(video.SmallPosterUrl.ToString()));
				if (File.Exists(thumbnailName))
					continue;

				this.DownloadService.AddDownload(video.Id, video.SmallPosterUrl, thumbnailName, DownloadType.DownloadInBackground);
			}

			var mainDataFile = Path.Combine(favoritesPath, "favoris.data");
			// Truncate is chosen only when the file already exists, so its old contents are
			// replaced; Create covers the first save.
			this.StorageManager.OpenFileAndDo(mainDataFile, this.StorageManager.FileExists(mainDataFile) ? FileMode.Truncate : FileMode.Create, FileAccess.Write, FileShare.None,
			                                  file => ModelParser.WriteXml(file, videos));
		}
	}
}
