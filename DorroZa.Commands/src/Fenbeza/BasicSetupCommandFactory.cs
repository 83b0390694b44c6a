/*
 * Creates Fenbeza basic-setup commands and injects the setup service, log and device reference
 * factory held here. Callers supply only the device and the values to set.
 */
using System;
using System.Net;
using JetBrains.Annotations;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Fenbeza;

namespace DorroZa.Commands.Fenbeza
{
    public class BasicSetupCommandFactory : IBasicSetupCommandFactory
    {
        readonly IBasicSetupService m_basicSetupService;
        readonly ILog m_log;
        readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public BasicSetupCommandFactory(IBasicSetupService basicSetupService, ILog log, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (basicSetupService == null)
            {
                throw new ArgumentNullException(nameof(basicSetupService));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_basicSetupService = basicSetupService;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// This method does no checking of its own. A null targetObject or ip makes the
        /// BasicSetupCommand constructor throw ArgumentNullException, while netmask, hostname,
        /// location and gateway are passed on unchecked. Each call returns a new command that
        /// shares this factory's dependencies.
        /// </summary>
        [Pure]
        public IBasicSetupCommand Create(IDeviceNode targetObject, IPAddress ip, IPAddress netmask, string hostname, string location, IPAddress gateway)
        {
            return new BasicSetupCommand(targetObject, ip, netmask, hostname, location, gateway, m_log, m_basicSetupService, m_deviceReferenceFactory);
        }
    }
}
