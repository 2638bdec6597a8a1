// Stand-in for Silverlight's LocalMessageReceiver and ListenFailedException (System.Windows.Messaging): Listen
// claims the receiver name for this process as a named mutex, held until the process ends; while another process
// holds it, Listen throws ListenFailedException. No message is carried.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Messaging
{
    public sealed class LocalMessageReceiver
    {
        private static readonly List<Mutex> held = new List<Mutex>();

        public LocalMessageReceiver(string receiverName)
        {
            ReceiverName = receiverName;
        }

        public string ReceiverName { get; private set; }

        public void Listen()
        {
            bool createdNew;
            var mutex = new Mutex(true, ReceiverName, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                throw new ListenFailedException("The receiver name " + ReceiverName + " is already in use.");
            }
            lock (held) held.Add(mutex);
        }
    }

    public class ListenFailedException : InvalidOperationException
    {
        public ListenFailedException(string message) : base(message)
        {
        }
    }
}
