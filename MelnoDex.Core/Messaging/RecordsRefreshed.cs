/*
 * Carries no data; receiving the type is the entire notification.
 */
using MelnoDex.Core.Model;

namespace MelnoDex.Core.Messaging
{
    public class RecordsRefreshed
    {

    }
}
