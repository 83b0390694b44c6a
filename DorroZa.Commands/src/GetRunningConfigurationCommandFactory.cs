/*
 * Creates GetRunningConfigurationCommand instances that share one config service, log and device
 * reference factory, each bound to the node and cancellation token given at creation. Dependencies
 * are checked for null once, in the constructor. The node itself is not checked here, but a null
 * node makes the command's constructor throw ArgumentNullException from Create.
 */
using System;
using System.Threading;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Config;

namespace DorroZa.Commands
{
    public class GetRunningConfigurationCommandFactory : IGetRunningConfigurationCommandFactory
    {
        private readonly IService m_configService;
        private readonly log4net.ILog m_log;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GetRunningConfigurationCommandFactory(IService configService, log4net.ILog log, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (configService == null)
            {
                throw new ArgumentNullException("configService");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            m_configService = configService;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// Returns a new command on every call.
        /// </summary>
        public IGetRunningConfigurationCommand Create(IKnownDeviceNode node, CancellationToken cancellationToken)
        {
            return new GetRunningConfigurationCommand(node, m_configService, m_log, cancellationToken, m_deviceReferenceFactory);
        }
    }
}
