namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// Result of an update or add on a network.
    /// </summary>
    public class AddOrUpdateNodeResult
    {
        /// <summary>
        /// Neither argument is checked, so the resulting node may be null.
        /// </summary>
        public AddOrUpdateNodeResult(INetworkNode resultingNode, bool newNodeWasAdded)
        {
            ResultingNode = resultingNode;
            NewNodeWasAdded = newNodeWasAdded;
        }

        /// <summary>
        /// Gets the node that was updated or added.
        /// </summary>
        public INetworkNode ResultingNode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a new node was added due to the update.
        /// </summary>
        public bool NewNodeWasAdded { get; private set; }
    }
}
