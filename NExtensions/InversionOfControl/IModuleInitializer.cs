namespace NExtensions.InversionOfControl
{
    /// <summary>
    /// Per-assembly hook: PreInitialize runs before the IoC bindings, PostInitialize after the services start.
    /// </summary>
    public interface IModuleInitializer
    {
        void PreInitialize();

        void PostInitialize();
    }
}
