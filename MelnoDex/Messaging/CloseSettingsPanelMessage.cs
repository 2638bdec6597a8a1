namespace MelnoDex.Messaging
{
    /// <summary>
    /// Asks for the settings panel to be closed.
    /// </summary>
    public class CloseSettingsPanelMessage
    {
    }
}
