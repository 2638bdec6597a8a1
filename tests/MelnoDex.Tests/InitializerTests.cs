/*
 * Checks how the IoC container is filled. Initializer scans an assembly and binds each interface
 * that has exactly one implementing class. Interfaces with several implementors are left unbound.
 * A class marked [Singleton] is bound as one shared instance, and other classes get a new instance
 * on each Get. Registrations can be found by interface type, by interface name, or by the class
 * name of a registered instance, and Unregister drops the name as well. TestApp.Start binds the
 * program's own services together with the shipped configuration.
 */
using System.Reflection;
using MelnoDex.Core;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Services;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using Xunit;

namespace MelnoDex.Tests
{
    public interface ISingleImplemented { }

    public class SingleImplementor : ISingleImplemented { }

    public interface ITwiceImplemented { }

    public class FirstImplementor : ITwiceImplemented { }

    public class SecondImplementor : ITwiceImplemented { }

    public interface INamedService { }

    public class NamedService : INamedService { }

    public class OtherNamedService : INamedService { }

    public interface ISingletonService { }

    [Singleton]
    public class SingletonService : ISingletonService { }

    public class InitializerTests
    {
        [Fact]
        public void BindsOnlyInterfacesWithOneImplementor()
        {
            // Only this assembly is scanned, so the small interfaces declared above are the whole
            // input: one implementor gives a binding and two give none.
            Initializer.InitializeAssembliesWithoutServices(Assembly.GetExecutingAssembly());

            Assert.IsType<SingleImplementor>(IoC.Get<ISingleImplemented>());
            // NotSame shows that a class without [Singleton] is created anew on every Get.
            Assert.NotSame(IoC.Get<ISingleImplemented>(), IoC.Get<ISingleImplemented>());
            Assert.False(IoC.IsRegistered<ITwiceImplemented>());
            Assert.Same(IoC.Get<ISingletonService>(), IoC.Get<ISingletonService>());
        }

        [Fact]
        public void ForgetsTheNameOfAnUnregisteredType()
        {
            IoC.Register(typeof(INamedService), typeof(NamedService));
            IoC.Unregister(typeof(INamedService));

            // Both the name lookup and Get by name follow the unregistration, and Get with an
            // unknown name returns null rather than throwing.
            Assert.False(IoC.IsRegistered(nameof(INamedService)));
            Assert.Null(IoC.Get(nameof(INamedService)));
        }

        [Fact]
        public void FindsAnInstanceRegisteredUnderItsInterfaceByItsClassName()
        {
            var instance = new OtherNamedService();
            IoC.Register<INamedService>(instance);

            // The lookup uses the instance's class name, not the interface it was registered
            // under. The registration is then removed because the static container is shared with
            // the other tests.
            Assert.Same(instance, IoC.Get(nameof(OtherNamedService)));
            IoC.Unregister(typeof(INamedService));
        }

        [Fact]
        public void BindsTheServicesOfTheProgram()
        {
            TestApp.Start();

            Assert.IsType<MelnoDexService>(IoC.Get<IMelnoDexService>());
            Assert.IsType<VideoRepositoryService>(IoC.Get<IVideoRepositoryService>());
            Assert.IsType<LicensesManager>(IoC.Get<ILicensesManager>());
            Assert.IsType<SharedDownloadListManager>(IoC.Get<ISharedDownloadListManager>());
            // From here on the services are checked for one shared instance rather than for their
            // concrete type.
            Assert.Same(IoC.Get<IUserInfoManager>(), IoC.Get<IUserInfoManager>());
            Assert.Same(IoC.Get<ISettingsManager>(), IoC.Get<ISettingsManager>());
            Assert.Same(IoC.Get<IDownloadService>(), IoC.Get<IDownloadService>());
            Assert.Same(IoC.Get<IRecordedVideosManager>(), IoC.Get<IRecordedVideosManager>());
            Assert.Same(IoC.Get<INetworkConnectivity>(), IoC.Get<INetworkConnectivity>());
            Assert.Same(IoC.Get<IMelnoDexConfiguration>(), IoC.Get<IMelnoDexConfiguration>());
        }

        [Fact]
        public void ReadsTheShippedConfiguration()
        {
            TestApp.Start();

            var configuration = IoC.Get<IMelnoDexConfiguration>();
            Assert.Equal("localhost", configuration.MelnoDexServiceHost);
            Assert.Equal(8443, configuration.HeartBeatServicePortNumber);
            // Only the UTF-8 byte lengths of the key and IV are checked, never their contents.
            Assert.Equal(16, System.Text.Encoding.UTF8.GetByteCount(configuration.HeartBeatKey));
            Assert.Equal(16, System.Text.Encoding.UTF8.GetByteCount(configuration.HeartBeatIV));
        }
    }
}
