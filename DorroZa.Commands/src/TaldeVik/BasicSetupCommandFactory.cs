/*
 * Picks the basic-setup implementation for a TaldeVik device by its firmware version, at creation
 * time. Firmware that Fullfills Version5 gets the interpreter-based TaldeVik5XBasicSetupCommand,
 * and anything else gets IpConfigBasicSetupCommand, driven by IDeviceQuery. The factory holds the
 * dependencies of both kinds and gives each command only the ones it takes.
 */
using System;
using System.Net;
using JetBrains.Annotations;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;
using Version = DorroZa.Common.Version;

namespace DorroZa.Commands.TaldeVik
{
    public class BasicSetupCommandFactory : IBasicSetupCommandFactory
    {
        private readonly IDeviceQuery m_deviceQuery;
        private readonly ILog m_log;
        private readonly IInterpreterService m_interpreterService;
        private IDeviceReferenceFactory m_deviceReferenceFactory;

        public BasicSetupCommandFactory(IDeviceQuery deviceQuery, ILog log, IInterpreterService interpreterService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (deviceQuery == null)
            {
                throw new ArgumentNullException(nameof(deviceQuery));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_deviceQuery = deviceQuery;
            m_log = log;
            m_interpreterService = interpreterService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        [Pure]
        public IBasicSetupCommand Create(IDeviceNode targetObject, IPAddress ip, IPAddress netmask, string hostname, string location, IPAddress gateway)
        {
            // A null FirmwareVersion makes the conditional yield null, which is not equal to true,
            // so a device with no known version takes the IpConfig path. The choice is fixed here,
            // and a later version change on the node does not switch a command that already
            // exists.
            if (targetObject.FirmwareVersion?.Fullfills(Version.Version5) == true)
            {
                return new TaldeVik5XBasicSetupCommand(targetObject, ip, netmask, hostname, location, gateway, m_interpreterService, m_log, m_deviceReferenceFactory);
            }

            return new IpConfigBasicSetupCommand(targetObject, ip, netmask, hostname, location, gateway, m_deviceQuery, m_log);
        }
    }
}
