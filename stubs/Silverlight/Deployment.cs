// Stand-in for Silverlight's System.Windows.Deployment: the application's deployment and its UI dispatcher.
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }

        /// <summary>The dispatcher of the application's UI thread.</summary>
        public DeploymentDispatcher Dispatcher
        {
            get
            {
#if WPF
                return new DeploymentDispatcher(Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher);
#else
                return new DeploymentDispatcher(System.Windows.Threading.Dispatcher.Main);
#endif
            }
        }

        public string RuntimeVersion
        {
            get { return Environment.Version.ToString(); }
        }
    }

    /// <summary>
    /// Silverlight's Dispatcher: BeginInvoke of an Action, and (through Bcl.Async) an InvokeAsync that gives a Task.
    /// </summary>
    public class DeploymentDispatcher
    {
        private readonly Dispatcher dispatcher;

        public DeploymentDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool CheckAccess()
        {
            return dispatcher.CheckAccess();
        }

        public void BeginInvoke(Action action)
        {
            dispatcher.BeginInvoke(action);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            dispatcher.BeginInvoke(method, args);
        }

        public Task InvokeAsync(Action action)
        {
            var completion = new TaskCompletionSource<object>();
            dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            }));
            return completion.Task;
        }

        public static implicit operator Dispatcher(DeploymentDispatcher deploymentDispatcher)
        {
            return deploymentDispatcher == null ? null : deploymentDispatcher.dispatcher;
        }
    }
}
