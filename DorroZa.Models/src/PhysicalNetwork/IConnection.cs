using QuikGraph;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// Any edge of the physical graph between two network nodes.
    /// </summary>
    public interface IConnection : IEdge<INetworkNode>
    {
    }
}
