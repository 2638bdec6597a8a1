/*
 * Carries no data; receiving it is the whole signal.
 */
namespace MelnoDex.Core.Messaging
{
    public class VideoStoreChanged
    {
    }
}
