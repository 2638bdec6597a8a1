// Stand-in, for the net10.0 flavour only, of the WPF element types that non-visual code names. No element is ever
// shown in this flavour: elements have no visual children.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        /// <summary>
        /// Reads a "/Assembly;component/path" resource: the embedded resource named by the path in that assembly.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var parts = uriResource.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0])
                ?? Assembly.Load(parts[0]);
            // Reads the manifest resource named by the path and gives a null content type. WPF
            // reads the item from the assembly's compiled resources instead.
            var stream = assembly.GetManifestResourceStream(parts[1]);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            // Always the one UI dispatcher, where WPF gives the dispatcher of the thread that
            // created the object.
            get { return Dispatcher.Main; }
        }
    }

    public class UIElement : DependencyObject
    {
    }

    public class FrameworkElement : UIElement
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;

        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// Never takes the focus and always gives false, and nothing here raises LostFocus. WPF
        /// moves the focus and raises both.
        /// </summary>
        public bool Focus()
        {
            return false;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        public UIElement Child { get; set; }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        /// <summary>
        /// Every element has no parent and no children here, where WPF walks the real visual tree.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject reference) { return null; }

        public static int GetChildrenCount(DependencyObject reference) { return 0; }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { throw new ArgumentOutOfRangeException(nameof(childIndex)); }
    }
}

namespace System.Windows.Input
{
    public static class FocusManager
    {
        /// <summary>No element has the keyboard focus in this flavour.</summary>
        public static object GetFocusedElement() { return null; }
    }
}
