// Stand-in for Silverlight's Path, which (unlike WPF's sealed Path) can be derived from: a Shape drawing its Data.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NExtensions.Shapes
{
    public class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = System.Windows.Shapes.Path.DataProperty.AddOwner(typeof(Path));

        public Geometry Data
        {
            get { return (Geometry)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get { return Data ?? Geometry.Empty; }
        }
    }
}
