using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Services;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelnoDex.Tests
{
    /// <summary>
    /// Starts the services as App.OnApplicationStartup does (net10.0 flavour), with the user's folders in a
    /// fresh temporary home.
    /// </summary>
    public static class TestApp
    {
        private static bool started;

        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "melnodex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            // The local application data (settings.dat) and the user's videos folder, where the video store lies
            // (GetFolderPath gives "" for a missing one).
            Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(home, "Videos"));
        }

        public static void Start()
        {
            if (started) return;
            started = true;
            new Application();
            IoC.Register<IMessenger>(Messenger.Default);
            Initializer.InitializeAssemblies(typeof(ISharedDownloadListManager).Assembly,
                                             typeof(SharedDownloadListManager).Assembly,
                                             typeof(INetworkConnectivity).Assembly);
            IoC.Get<INetworkConnectivity>().Start();
            IoC.Get<IMelnoDexConfiguration>().Initialize();
            IoC.Get<IRecordedVideosManager>().LoadRecords();
        }
    }
}
