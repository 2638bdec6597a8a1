namespace MelnoDex.Messaging
{
    /// <summary>
    /// Asks the home page to show the downloaded videos.
    /// </summary>
    public class ShowCurrentDownloads
    {
    }
}
