namespace MelnoDex.Messaging
{
    /// <summary>
    /// Sent when a deep link starts (IsLoading) and ends loading its video.
    /// </summary>
    public class DeeplinkParamsLoadedMessage
    {
        public bool IsLoading { get; set; }
    }
}
