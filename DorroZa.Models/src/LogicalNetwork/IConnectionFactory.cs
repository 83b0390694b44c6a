/*
 * Builds a logical connection from a source node to a target node.
 */
namespace DorroZa.Models.LogicalNetwork
{
    public interface IConnectionFactory
    {
        IConnection Create(INode source, INode target);
    }
}
