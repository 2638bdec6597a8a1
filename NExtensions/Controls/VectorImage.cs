namespace NExtensions.Controls
{
    /// <summary>
    /// A vector image: a shape drawing the geometry of its Data.
    /// </summary>
    public class VectorImage : NExtensions.Shapes.Path
    {
    }
}
