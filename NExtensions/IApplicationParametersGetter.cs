using System.Windows;

namespace NExtensions
{
    public interface IApplicationParametersGetter
    {
        string GetParam(Application application, string key, System.StringComparer stringComparer);
    }
}
