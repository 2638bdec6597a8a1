/*
 * The indexer resolves a key through IoC.Get(string) and returns null for unknown names.
 */
using GalaSoft.MvvmLight;
namespace NExtensions.InversionOfControl
{
    public class IoCLocator
    {
        public object this[string key]
        {
            get
            {
                return IoC.Get(key);
            }
        }
    }
}
