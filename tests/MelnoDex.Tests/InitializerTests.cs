using System.Reflection;
using NExtensions.InversionOfControl;
using Xunit;

namespace MelnoDex.Tests
{
    public interface ISingleImplemented { }

    public class SingleImplementor : ISingleImplemented { }

    public interface ITwiceImplemented { }

    public class FirstImplementor : ITwiceImplemented { }

    public class SecondImplementor : ITwiceImplemented { }

    public interface ISingletonService { }

    [Singleton]
    public class SingletonService : ISingletonService { }

    [Collection("IoC")]
    public class InitializerTests
    {
        [Fact]
        public void BindsOnlyInterfacesWithOneImplementor()
        {
            IoC.Clear();
            Initializer.InitializeAssembliesWithoutServices(Assembly.GetExecutingAssembly());

            Assert.IsType<SingleImplementor>(IoC.Get<ISingleImplemented>());
            Assert.NotSame(IoC.Get<ISingleImplemented>(), IoC.Get<ISingleImplemented>());
            Assert.False(IoC.IsRegistered<ITwiceImplemented>());
            Assert.Same(IoC.Get<ISingletonService>(), IoC.Get<ISingletonService>());
        }
    }
}
