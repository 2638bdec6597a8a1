using MelnoDex.Core.Model;

namespace MelnoDex.Messaging
{
    /// <summary>
    /// Asks for the picture of the given video as background; IsHomePage when sent by the home page.
    /// </summary>
    public class BackgroundImageChanged
    {
        public VideoItem Video { get; set; }

        public bool IsHomePage { get; set; }
    }
}
