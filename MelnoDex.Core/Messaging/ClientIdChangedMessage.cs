/*
 * Carries no data; receiving the type alone is the whole signal.
 */
namespace MelnoDex.Core.Messaging
{
    public class ClientIdChangedMessage
    {
    }
}
