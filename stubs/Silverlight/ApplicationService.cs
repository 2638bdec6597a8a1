// Stand-in for Silverlight's System.Windows.IApplicationService (services kept in ApplicationLifetimeObjects).
namespace System.Windows
{
    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);

        void StopService();
    }

    public class ApplicationServiceContext
    {
    }
}
