using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace MelnoDex
{
    /// <summary>
    /// The start, as the Silverlight host did it: App is created on the UI thread, with its synchronization
    /// context, and runs in the window that shows its RootVisual.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            new App().Run(new Window());
        }
    }
}
