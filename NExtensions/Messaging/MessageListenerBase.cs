/*
 * Holds the target through a weak reference, so listening never keeps it alive, and takes the
 * IMessenger from IoC. HandleMessage gives callbacks the living target or, once it has been
 * collected, disposes the listener, which unregisters it from all messages; the finalizer disposes
 * too.
 */
using System;
using NExtensions.InversionOfControl;
using GalaSoft.MvvmLight.Messaging;

namespace NExtensions.Messaging
{
    public abstract class MessageListenerBase<T> : IDisposable where T : class
    {

        protected WeakReference wr;

        protected IMessenger Messenger { get; private set; }

        public MessageListenerBase(T target)
        {
            wr = new WeakReference(target);
            Messenger = IoC.Get<IMessenger>();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Messenger is null after the first Dispose, so later calls do nothing.
            if (Messenger != null)
            {
                Messenger.Unregister(this);
                Messenger = null;
                wr = null;
            }
        }

        ~MessageListenerBase()
        {
            Dispose();
        }

        protected void HandleMessage(Action<T> onMessage)
        {
            var target = wr.Target as T;
            if (target == null)
            {
                Dispose();
                return;
            }
            onMessage(target);
        }

        public void Unregister<TMessage>()
        {
            Messenger.Unregister<TMessage>(this);
        }

    }
}
