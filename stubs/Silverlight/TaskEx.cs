// Stand-in for TaskEx of Microsoft.Bcl.Async (not served here): hands on to Task.

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task<T> Run<T>(Func<T> function) { return Task.Run(function); }

        public static Task Run(Func<Task> function) { return Task.Run(function); }

        public static Task Delay(int milliseconds) { return Task.Delay(milliseconds); }
    }
}

namespace Microsoft.Threading.Tasks
{
    /// <summary>Namespace of Microsoft.Bcl.Async that the files import.</summary>
    internal static class BclAsyncNamespace { }
}

namespace Microsoft.Runtime.CompilerServices
{
    /// <summary>Namespace of Microsoft.Bcl.Async that the files import.</summary>
    internal static class BclAsyncNamespace { }
}
