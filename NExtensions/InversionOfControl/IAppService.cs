namespace NExtensions.InversionOfControl
{
    /// <summary>
    /// A custom application service: resolved through IoC by the Initializer, then started.
    /// </summary>
    public interface IAppService
    {
        void Start();
    }
}
