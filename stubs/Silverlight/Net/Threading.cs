// Stand-in, for the net10.0 flavour only, of WPF's Dispatcher and DispatcherTimer: the application's UI thread is
// one dedicated thread that runs queued work in order, with its own SynchronizationContext.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private static readonly Lazy<Dispatcher> main = new Lazy<Dispatcher>(() => new Dispatcher());
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        private Dispatcher()
        {
            // One background UI thread serves the whole process, while WPF gives each thread that
            // asks its own dispatcher.
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        /// <summary>The dispatcher of the application's UI thread.</summary>
        public static Dispatcher Main
        {
            get { return main.Value; }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            queue.Add(() => method.DynamicInvoke(args));
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (CheckAccess())
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw error;
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            dispatcher.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>Raises Tick on the UI thread every Interval while enabled.</summary>
    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return timer != null; }
        }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            // Interval is read only on Start, so changing it while the timer runs has no effect.
            // WPF reschedules a running timer instead. Ticks always go to the UI dispatcher, not
            // the creating thread's.
            timer = new Timer(_ => Dispatcher.Main.BeginInvoke(() => { if (timer != null && Tick != null) Tick(this, EventArgs.Empty); }), null, Interval, Interval);
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
