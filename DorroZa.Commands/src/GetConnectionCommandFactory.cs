/*
 * Builds GetConnectionCommand instances for a node and a caller-supplied cancellation token,
 * reusing the device query service and logger it holds.
 */
using System.Collections.Generic;
using System.Threading;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using LldpConnectionItem = DorroZa.Models.PhysicalNetwork.LldpConnectionItem;

namespace DorroZa.Commands
{
    public class GetConnectionCommandFactory : IGetConnectionCommandFactory
    {
        private readonly IDeviceQuery m_deviceQuery;
        private readonly ILog m_log;

        /// <summary>
        /// Neither argument is checked here. A null deviceQuery or log surfaces only when Create
        /// passes it to the GetConnectionCommand constructor, which throws ArgumentNullException.
        /// </summary>
        public GetConnectionCommandFactory(IDeviceQuery deviceQuery, ILog log)
        {
            m_deviceQuery = deviceQuery;
            m_log = log;
        }

        public ICommand<IList<LldpConnectionItem>> Create(IDeviceNode node, CancellationToken cancellationToken)
        {
            return new GetConnectionCommand(node, m_deviceQuery, cancellationToken, m_log);
        }
    }
}
