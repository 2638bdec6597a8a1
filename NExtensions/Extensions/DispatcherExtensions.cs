/*
 * Wraps Dispatcher.BeginInvoke in a Task that completes once the queued action has run on the
 * dispatcher thread.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;


namespace NExtensions.Extensions
{
    public static class DispatcherExtensions
    {
        public static Task InvokeAsync(this Dispatcher dispatcher, System.Action a)
        {
            var resetEvent = new ManualResetEvent(false);
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    a();
                }
                catch
                {
                }
                finally
                {
                    // Set in finally so the task still completes when the action throws; the
                    // exception itself is discarded.
                    resetEvent.Set();
                }
            });
            // Waits on a thread-pool thread so the calling thread is not blocked while the
            // dispatcher runs the action.
            return TaskEx.Run(() => { using (resetEvent) return resetEvent.WaitOne(); });
        }
    }
}
