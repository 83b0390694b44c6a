/*
 * Builds an edit command for a network node and one ConfigurationInfo.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IEditCommandFactory
    {
        ICommand Create(INetworkNode node, ConfigurationInfo info);
    }
}
