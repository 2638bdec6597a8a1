namespace MelnoDex.Messaging
{
    /// <summary>
    /// Sent when the licence check of a video has ended.
    /// </summary>
    public class LicenseCheckedMessage
    {
    }
}
