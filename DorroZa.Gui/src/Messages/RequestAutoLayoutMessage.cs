namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// An empty message type: asks the topology view to lay out the graph again.
    /// </summary>
    public class RequestAutoLayoutMessage
    {
    }
}
