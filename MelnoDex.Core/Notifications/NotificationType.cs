/*
 * Three download-related notification kinds; DownloadStarted is the zero default.
 */
namespace MelnoDex.Core.Notifications
{
    public enum NotificationType
    {
        DownloadStarted,
        VideoReadyToPlay,
        DownloadCompleted,
    }
}
