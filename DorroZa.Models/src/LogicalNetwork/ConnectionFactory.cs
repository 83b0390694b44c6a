/*
 * Creates plain logical connections; Connection's constructor rejects null ends.
 */
namespace DorroZa.Models.LogicalNetwork
{
    public class ConnectionFactory : IConnectionFactory
    {
        public IConnection Create(INode source, INode target)
        {
            return new Connection(source, target);
        }
    }
}
