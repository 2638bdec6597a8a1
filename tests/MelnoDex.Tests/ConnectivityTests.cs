using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;
using Xunit;

namespace MelnoDex.Tests
{
    public class ConnectivityTests
    {
        private static void RunBackendScript(string name)
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "Backend", name)))
            {
                folder = Path.GetDirectoryName(folder);
            }
            Process.Start("bash", Path.Combine(folder, "stubs", "Backend", name)).WaitForExit();
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20));
        }

        [Fact]
        public void ProbeFollowsTheReplacementStoppingAndComingBack()
        {
            TestApp.Start();
            var connectivity = IoC.Get<INetworkConnectivity>();
            Assert.True(WaitUntil(() => connectivity.HasInternetAccess));
            var changes = 0;
            Messenger.Default.Register<InternetConnectivityChanged>(this, m => changes++);
            try
            {
                RunBackendScript("stop.sh");
                Assert.True(WaitUntil(() => !connectivity.HasInternetAccess));
            }
            finally
            {
                RunBackendScript("start.sh");
            }
            Assert.True(WaitUntil(() => connectivity.HasInternetAccess));
            Messenger.Default.Unregister(this);
            Assert.Equal(2, changes);
        }
    }
}
