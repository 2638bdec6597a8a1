/*
 * Caches license arrays per video id, refreshing them from LicenseManagement on the UI dispatcher
 * and broadcasting each refresh through the messenger. Readers get the last cached array, or null
 * for ids never successfully checked, and a bulk load checks the ids one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Services;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Runtime.CompilerServices;
using Microsoft.Threading.Tasks;
using NExtensions.InversionOfControl;
using System.Windows;

namespace MelnoDex.Core.Impl.Services
{
	/// <summary>
	/// Class LicensesManager.
	/// </summary>
	[Singleton]
	public class LicensesManager : ILicensesManager
	{
		private Dictionary<Guid, MediaLicense[]> idsToLicensesDic = new Dictionary<Guid, MediaLicense[]>();

		/// <summary>
		/// Checks the licenses.
		/// </summary>
		/// <param name="videoId">The video id.</param>
		/// <returns>Task.</returns>
		public Task CheckLicense(Guid videoId)
		{
			// The body runs on the dispatcher, so dictionary writes happen on the UI thread, and
			// the returned task ends when that work finishes.
			return Deployment.Current.Dispatcher.InvokeAsync(() =>
			{
				// Any exception is swallowed, so a failed selection leaves the earlier entry
				// unchanged and sends no message.
				try
				{
					var licenses = LicenseManagement.SelectLicenses(videoId).ToArray();
					if (idsToLicensesDic.ContainsKey(videoId))
					{
						idsToLicensesDic[videoId] = licenses;
					}
					else
					{
						idsToLicensesDic.Add(videoId, licenses);
					}
					IoC.Get<IMessenger>().Send(new LicenseStateChangedMessage() { KeyId = videoId, Licenses = licenses });
				}
				catch (Exception)
				{
				}
			});
		}

		/// <summary>
		/// Gets the licenses.
		/// </summary>
		/// <param name="videoId">The video identifier.</param>
		/// <returns>MediaLicense[].</returns>
		public MediaLicense[] GetLicenses(Guid videoId)
		{
			MediaLicense[] licences = null;
			// An unknown id leaves licences null.
			idsToLicensesDic.TryGetValue(videoId, out licences);
			return licences;
		}

		/// <summary>
		/// Loads the licenses.
		/// </summary>
		/// <param name="videoIds">The video ids.</param>
        public async void LoadLicenses(IEnumerable<Guid> videoIds)
		{
			foreach (var id in videoIds)
			{
			    // Awaiting each check keeps the refreshes in order, but as an async void method
			    // its caller cannot await the whole load.
			    await CheckLicense(id);
			}
		}
	}
}
