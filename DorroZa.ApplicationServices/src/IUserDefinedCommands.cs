/*
 * Declares the user-defined network node commands; each has a name and is applied to one device
 * node.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public interface IUserDefinedCommands
    {
        IEnumerable<IUserDefinedNetworkNodeCommand> NetworkNodeCommands { get; }
    }
    
    public interface IUserDefinedNetworkNodeCommand
    {
        string Name { get; }
        void Apply(IDeviceNode node);
    }
}
