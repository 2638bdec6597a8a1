// Stand-in for the PlayReady client of the Silverlight runtime (a device): LicenseAcquirer sends a challenge
// through the project's OnAcquireLicense and keeps a licence only when the licence server answers one;
// LicenseManagement lists the licences this machine holds.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Media
{
    public sealed class MediaLicense
    {
        public MediaLicense(Guid keyId, byte[] data)
        {
            KeyId = keyId;
            Data = data;
        }

        public Guid KeyId { get; private set; }

        public byte[] Data { get; private set; }
    }

    public static class LicenseManagement
    {
        internal static readonly List<MediaLicense> Store = new List<MediaLicense>();

        public static IEnumerable<MediaLicense> SelectLicenses(Guid keyId)
        {
            lock (Store)
            {
                return Store.Where(license => license.KeyId == keyId).ToArray();
            }
        }
    }

    public class AcquireLicenseCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public class LicenseAcquirer
    {
        private const string HeaderNamespace = "http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader";
        private Guid pendingKeyId;

        /// <summary>Custom data sent with the challenge to the licence server.</summary>
        public string ChallengeCustomData { get; set; }

        public event EventHandler<AcquireLicenseCompletedEventArgs> AcquireLicenseCompleted;

        /// <summary>Makes the challenge for the key (its PlayReady header carries the key id) and hands it on.</summary>
        public void AcquireLicenseAsync(Guid keyId)
        {
            pendingKeyId = keyId;
            var header = "<WRMHEADER xmlns=\"" + HeaderNamespace + "\" version=\"4.0.0.0\"><DATA><KID>"
                + Convert.ToBase64String(keyId.ToByteArray()) + "</KID><CUSTOMATTRIBUTES>" + ChallengeCustomData
                + "</CUSTOMATTRIBUTES></DATA></WRMHEADER>";
            OnAcquireLicense(new MemoryStream(Text.Encoding.UTF8.GetBytes(header)), null);
        }

        protected virtual void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
        }

        /// <summary>An empty answer is a refusal; any other is stored as the licence of the pending key.</summary>
        protected void SetLicenseResponse(Stream licenseResponse)
        {
            var data = new MemoryStream();
            licenseResponse.CopyTo(data);
            var args = new AcquireLicenseCompletedEventArgs();
            if (data.Length == 0)
            {
                args.Error = new InvalidOperationException("The licence server gave no licence.");
            }
            else
            {
                lock (LicenseManagement.Store)
                {
                    LicenseManagement.Store.Add(new MediaLicense(pendingKeyId, data.ToArray()));
                }
            }
            if (AcquireLicenseCompleted != null) AcquireLicenseCompleted(this, args);
        }
    }
}
