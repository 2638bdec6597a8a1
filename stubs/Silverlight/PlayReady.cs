// Stand-in for the PlayReady client of the Silverlight runtime (a device): LicenseAcquirer sends a challenge
// through the project's OnAcquireLicense; a device stand-in cannot check a licence, so it keeps none, and
// LicenseManagement finds none on this machine.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Media
{
    public sealed class MediaLicense
    {
    }

    public static class LicenseManagement
    {
        public static IEnumerable<MediaLicense> SelectLicenses(Guid keyId)
        {
            return Enumerable.Empty<MediaLicense>();
        }
    }

    public class AcquireLicenseCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public class LicenseAcquirer
    {
        private const string HeaderNamespace = "http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader";

        /// <summary>Custom data sent with the challenge to the licence server.</summary>
        public string ChallengeCustomData { get; set; }

        public event EventHandler<AcquireLicenseCompletedEventArgs> AcquireLicenseCompleted;

        /// <summary>Makes the challenge for the key (its PlayReady header carries the key id) and hands it on.</summary>
        public void AcquireLicenseAsync(Guid keyId)
        {
            var header = "<WRMHEADER xmlns=\"" + HeaderNamespace + "\" version=\"4.0.0.0\"><DATA><KID>"
                + Convert.ToBase64String(keyId.ToByteArray()) + "</KID><CUSTOMATTRIBUTES>" + ChallengeCustomData
                + "</CUSTOMATTRIBUTES></DATA></WRMHEADER>";
            OnAcquireLicense(new MemoryStream(Text.Encoding.UTF8.GetBytes(header)), null);
        }

        protected virtual void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
        }

        /// <summary>An empty answer is a refusal; any other cannot be checked here, so no licence is kept either.</summary>
        protected void SetLicenseResponse(Stream licenseResponse)
        {
            var args = new AcquireLicenseCompletedEventArgs
            {
                Error = new InvalidOperationException(licenseResponse.Length == 0 ? "The licence server gave no licence." : "This device cannot check a licence.")
            };
            if (AcquireLicenseCompleted != null) AcquireLicenseCompleted(this, args);
        }
    }
}
