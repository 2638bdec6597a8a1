namespace NExtensions.Navigation
{
    /// <summary>
    /// A page that receives the parameter handed to NavigationService.Navigate.
    /// </summary>
    public interface IPageWithParameters
    {
        void Load(object parameter);
    }

    public interface IPageWithParameters<T>
    {
        void Load(T parameter);
    }
}
