/*
 * Builds a delete-configuration command for a network node and one ConfigurationInfo.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IDeleteConfigurationCommandFactory
    {
        ICommand Create(INetworkNode node, ConfigurationInfo config);
    }
}
