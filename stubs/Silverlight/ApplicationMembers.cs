// Stand-in for the Silverlight members of System.Windows.Application (Host, RootVisual, IsRunningOutOfBrowser,
// HasElevatedPermissions, ApplicationLifetimeObjects, UnhandledException), given as C# 14 extension members.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System.Windows
{
    public static class SilverlightApplicationMembers
    {
        private class State
        {
            public readonly SilverlightHost Host = new SilverlightHost();
            public readonly IList LifetimeObjects = new List<object>();
            public UIElement RootVisual;
            public UnhandledExceptionEvent UnhandledException;
        }

        private static readonly ConditionalWeakTable<Application, State> states = new ConditionalWeakTable<Application, State>();

        extension(Application application)
        {
            public SilverlightHost Host => states.GetOrCreateValue(application).Host;

            public UIElement RootVisual
            {
                get => states.GetOrCreateValue(application).RootVisual;
                set
                {
                    states.GetOrCreateValue(application).RootVisual = value;
#if WPF
                    if (application.MainWindow != null) application.MainWindow.Content = value;
#endif
                }
            }

            /// <summary>The desktop program always runs out of the browser.</summary>
            public bool IsRunningOutOfBrowser => true;

            /// <summary>The desktop program has the file access of an elevated-trust application.</summary>
            public bool HasElevatedPermissions => true;

            public IList ApplicationLifetimeObjects => states.GetOrCreateValue(application).LifetimeObjects;

            public UnhandledExceptionEvent UnhandledException
            {
                get => states.GetOrCreateValue(application).UnhandledException ??= new UnhandledExceptionEvent(application);
                set => states.GetOrCreateValue(application).UnhandledException = value;
            }
        }
    }

    /// <summary>
    /// Silverlight's SilverlightHost: the application's source (the package it was installed from, which the
    /// back end replacement serves), navigation state and content of the plug-in.
    /// </summary>
    public class SilverlightHost
    {
#if WPF
        public SilverlightHost()
        {
            // The out-of-browser installation of the package, as the Silverlight runtime kept it.
            var folder = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Silverlight", "OutOfBrowser", "1." + Source.Host);
            if (!IO.Directory.Exists(folder))
            {
                IO.Directory.CreateDirectory(folder);
                IO.File.WriteAllText(IO.Path.Combine(folder, "metadata"), "OriginalSourceUri=" + Source, Text.Encoding.Unicode);
            }
        }
#endif

        public Uri Source { get; set; } = new Uri("http://localhost/ClientBin/MelnoDex.xap");

        public string NavigationState { get; set; } = string.Empty;

        public Interop.Content Content { get; } = new Interop.Content();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exceptionObject, bool handled)
        {
            ExceptionObject = exceptionObject;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Application.UnhandledException as a property whose += and -= add and remove handlers; in WPF the
    /// dispatcher's unhandled exceptions are handed to them.
    /// </summary>
    public class UnhandledExceptionEvent
    {
        private readonly List<EventHandler<ApplicationUnhandledExceptionEventArgs>> handlers = new List<EventHandler<ApplicationUnhandledExceptionEventArgs>>();

        public UnhandledExceptionEvent(Application application)
        {
#if WPF
            application.DispatcherUnhandledException += (sender, e) => e.Handled = Raise(sender, e.Exception);
#endif
        }

        /// <summary>Calls every handler; true when one of them handled the exception.</summary>
        public bool Raise(object sender, Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            foreach (var handler in handlers.ToArray())
            {
                handler(sender, args);
            }
            return args.Handled;
        }

        public static UnhandledExceptionEvent operator +(UnhandledExceptionEvent e, EventHandler<ApplicationUnhandledExceptionEventArgs> handler)
        {
            e.handlers.Add(handler);
            return e;
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>Silverlight's plug-in content: full screen state.</summary>
    public class Content
    {
        private bool isFullScreen;

        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set
            {
                if (isFullScreen == value) return;
                isFullScreen = value;
#if WPF
                var window = Application.Current != null ? Application.Current.MainWindow : null;
                if (window != null)
                {
                    window.WindowStyle = value ? WindowStyle.None : WindowStyle.SingleBorderWindow;
                    window.WindowState = value ? WindowState.Maximized : WindowState.Normal;
                }
#endif
                if (FullScreenChanged != null) FullScreenChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler FullScreenChanged;
    }
}
