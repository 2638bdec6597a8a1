/*
 * Base view model with empty, overridable navigation and load hooks, except that leaving a page
 * sends a message.
 */
using System.Windows.Navigation;
using NExtensions.InversionOfControl;
using NExtensions.Navigation;
using NExtensions.ViewModel;
using MelnoDex.Core.Messaging;
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex.Views
{
    public class CoreViewModel : NotifyingObject
    {
        public virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        public virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Overrides must call this base method, or the message built from this instance is not
            // sent.
            IoC.Get<IMessenger>().Send(new NavigatedFromMessage(this));
        }

        public virtual void Load(object context) { }
    }
}
