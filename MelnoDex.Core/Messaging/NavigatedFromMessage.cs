/*
 * MvvmLight message whose only data is the sender passed to MessageBase.
 */
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex.Core.Messaging
{
    public class NavigatedFromMessage : MessageBase
    {
        public NavigatedFromMessage(object sender)
            : base(sender)
        {
        }
    }
}
