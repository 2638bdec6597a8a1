// Stand-in for Silverlight's System.Windows.IApplicationService (services kept in ApplicationLifetimeObjects).
namespace System.Windows
{
    public interface IApplicationService
    {
    }
}
