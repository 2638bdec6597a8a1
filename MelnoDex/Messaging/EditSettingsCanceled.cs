namespace MelnoDex.Messaging
{
    /// <summary>
    /// Sent when the settings panel is hidden without validating its edits.
    /// </summary>
    public class EditSettingsCanceled
    {
    }
}
