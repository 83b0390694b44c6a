namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// An empty message type: asks the topology view to pan to the nodes the current filter shows.
    /// </summary>
    public class PanToFilteredNodesRequestMsg
    {
    }
}
