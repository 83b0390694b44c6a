/*
 * Builds a command whose result is the CommunicationDetails for one port of a device node.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public interface IGetCommunicationDetailsCommandFactory
    {
        ICommand<CommunicationDetails> Create(IDeviceNode targetNode, IPort targetPort);
    }
}
