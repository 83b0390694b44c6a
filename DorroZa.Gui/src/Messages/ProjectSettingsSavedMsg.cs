namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// An empty message type, sent after the project settings dialog has applied its changes.
    /// </summary>
    public class ProjectSettingsSavedMsg
    {
    }
}
