namespace NExtensions.Connectivity
{
    /// <summary>
    /// Tells whether the internet can be reached; implementations send
    /// <see cref="NExtensions.Messaging.InternetConnectivityChanged"/> when it changes.
    /// </summary>
    public interface INetworkConnectivity
    {
        bool HasInternetAccess { get; }

        void Start();
    }
}
