/*
 * Holds the logger, address service, device reference factory and thread control, and hands the
 * same instances to every BasicSetupCommand it creates, so callers supply only the target node, IP
 * and netmask. Create does no checks of its own; a null node, IP or netmask makes the command's
 * constructor throw ArgumentNullException.
 */
using System;
using System.Net;
using DorroZa.Models.PhysicalNetwork;
using log4net;
using DorroZa.Services.Talrono;
using DorroZa.Models.Extensions;
using DorroZa.Common;

namespace DorroZa.Commands.Talrono
{
    public class BasicSetupCommandFactory : IBasicSetupCommandFactory
    {
        private readonly ILog m_log;
        private readonly IAddressService m_addressService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IThreadControl m_threadControl;

        public BasicSetupCommandFactory(ILog log, IAddressService addressService, IDeviceReferenceFactory deviceReferenceFactory, IThreadControl threadControl)
        {
            // The dependencies are checked here, so a factory that was constructed always passes
            // non-null services to its commands.
            if (log == null) throw new ArgumentNullException("log");
            if (addressService == null) throw new ArgumentNullException("addressService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");
            if (threadControl == null) throw new ArgumentNullException("threadControl");

            m_log = log;
            m_addressService = addressService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_threadControl = threadControl;
        }

        public IBasicSetupCommand Create(IDeviceNode targetObject, IPAddress ip, IPAddress netmask)
        {
            return new BasicSetupCommand(targetObject, ip, netmask, m_log, m_addressService, m_deviceReferenceFactory, m_threadControl);
        }
    }
}
