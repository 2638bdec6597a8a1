using MelnoDex.ViewModels;

namespace MelnoDex.Messaging
{
    /// <summary>
    /// Sent when the licence of a video is being checked before its download.
    /// </summary>
    public class LicenseCheckingMessage
    {
        public VideoViewModel VideoViewModel { get; set; }
    }
}
