using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using MelnoDex.Core.Model.MelnoDexApi;
using NExtensions.InversionOfControl;
using System.Xml.Linq;
using NExtensions;

namespace MelnoDex.Core.Impl.Services
{
	public class MelnoDexLicenseAcquirer : LicenseAcquirer
	{
		private readonly int clientId;
		private readonly int contentId;
		private readonly string deviceDetails;
		private readonly bool isStreaming;
		private readonly LicenseDetails licenseDetails;

		public GetLicenseResponse LicenseResponse { get; private set; }
		public Guid KeyId { get; set; }

		public MelnoDexLicenseAcquirer(int clientId, int contentId, string deviceDetails, bool isStreaming, LicenseDetails licenseDetails)
		{
			this.clientId = clientId;
			this.contentId = contentId;
			this.deviceDetails = deviceDetails;
			this.isStreaming = isStreaming;
			this.licenseDetails = licenseDetails;

			FillCustomData();
		}

		protected override void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
		{
			// The challenge stream is rewound before it is read once for the request and again for
			// the key ID.
			licenseChallenge.Position = 0; // Seul endroit où on lui touche normalement
			RetrieveLicense(licenseChallenge).DoNotWait();
		}

		private void TryDecryptKeyId(string input)
		{
			try
			{
				// The KID element in the PlayReady header namespace holds the key ID in Base64,
				// and its bytes become the GUID; any parse failure leaves KeyId unchanged.
				var kidAsByteArray = Convert.FromBase64String(XDocument.Parse(input).Descendants(XName.Get("KID", "http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader")).First().Value);
				KeyId = new Guid(kidAsByteArray);
			}
			catch
			{
			}
		}

		private void FillCustomData()
		{
			var customData = new XDocument
				(
					new XElement("LicenseRequest",		// Root element
					  new XAttribute("Version", "1.1"),	// Attribute
					   new XElement("LicenseType", isStreaming ? "NonPersistent" : "Persistent")) // Child elements
				); 

			if (licenseDetails != null)
			{
				// A mettre ici les détails de licence, si jamais on a les propriétés à jour
				customData.Root.Add(new XElement("AnalogVideoProtectionLevel", licenseDetails.AnalogOutputProtectionLevel), 
									new XElement("DigitalVideoProtectionLevel", licenseDetails.DigitalOutputProtectionLevel));

				// Si on a une expiration licence, ajouter les propriétés liées
				if (licenseDetails.ExpirationDate.HasValue)
				{
					customData.Root.Add(new XElement("ExpirationUtcDateTime", licenseDetails.ExpirationDate));
				}

				// Si c'est une location temporaire, ajouter une durée de validité entre le moment de la première lecture et l'expiration
				if (licenseDetails.RentalDuration.HasValue)
				{
					customData.Root.Add(new XElement("FirstPlayExpiration", TimeSpan.FromHours(licenseDetails.RentalDuration.Value)));
				}
			}

			// HTML decoding turns entities produced by XML serialization back into raw characters
			// before the string goes into the challenge.
			ChallengeCustomData = System.Windows.Browser.HttpUtility.HtmlDecode(customData.ToString());
		}

		private async Task RetrieveLicense(Stream licenseChallenge)
		{
			try
			{
				using (var reader = new StreamReader(licenseChallenge))
				{
					LicenseResponse = await IoC.Get<IMelnoDexService>().GetLicense(clientId, contentId, reader.ReadToEnd(), DrmType.PLAYREADY, deviceDetails, isStreaming);

					if (LicenseResponse != null)
					{
						if (LicenseResponse.DeviceId.HasValue)
						{
							IoC.Get<IUserInfoManager>().DeviceId = LicenseResponse.DeviceId.Value;
						}
					}

					// This runs even when the response is null, and the exception that follows is
					// caught below.
					IoC.Get<IUserInfoManager>().DeviceKey = LicenseResponse.DeviceKey;

					licenseChallenge.Position = 0;
					string input = new StreamReader(licenseChallenge).ReadToEnd();

					// Tenter de décoder le KeyID pour le stocker en local, et permettre une éventuelle utilisation hors-ligne
					this.TryDecryptKeyId(input);

					var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(LicenseResponse.License));
					this.SetLicenseResponse(memoryStream);
				}
			}
			catch
			{
				// If we couldn't acquire the license, we won't be able to play the media
				this.SetLicenseResponse(new MemoryStream());
			}
		}
	}
}
