/*
 * Builds GetCommunicationDetailsCommand instances for a node and one of its ports, reusing the
 * device query service it holds. The constructor rejects a null service.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public class GetCommunicationDetailsCommandFactory : IGetCommunicationDetailsCommandFactory
    {
        private readonly IDeviceQuery m_deviceQuery;

        public GetCommunicationDetailsCommandFactory(IDeviceQuery deviceQuery)
        {
            if (deviceQuery == null)
            {
                throw new ArgumentNullException(nameof(deviceQuery));
            }

            m_deviceQuery = deviceQuery;
        }

        public ICommand<CommunicationDetails> Create(IDeviceNode targetNode, IPort targetPort)
        {
            // Every command from here gets CancellationToken.None, so it cannot be cancelled
            // through a token.
            return new GetCommunicationDetailsCommand(targetNode, targetPort, m_deviceQuery, System.Threading.CancellationToken.None);
        }
    }
}
