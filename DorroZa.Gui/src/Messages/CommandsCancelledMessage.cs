namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// An empty message type, sent once every running command has been cancelled.
    /// </summary>
    public class CommandsCancelledMessage
    {
    }
}
