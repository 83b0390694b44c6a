/*
 * Asks the ports service for the current status of each port on one device node and returns the
 * statuses keyed by port name. There is no exception handling, so failures and cancellation reach
 * the caller unchanged. No completion progress is reported.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;

namespace DorroZa.Commands
{
    public class GetPortStatusesCommand : CancellableCommand<IDictionary<SingleTaldeVikPortName, PortStatus>>
    {
        private readonly IPortsService m_portsService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IDeviceNode m_device;

        public GetPortStatusesCommand(IDeviceNode device, IPortsService portsService,
            System.Threading.CancellationToken externalCancellationToken, IDeviceReferenceFactory deviceReferenceFactory)
            : base(externalCancellationToken)
        {
            if (portsService == null)
            {
                throw new ArgumentNullException("portsService");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            m_portsService = portsService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_device = device;
        }

        protected override IDictionary<SingleTaldeVikPortName, PortStatus> DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Getting port statuses...");
            // A device reference is created from the stored node on each execution. The dictionary
            // is returned exactly as the service gives it, with no filtering or reshaping here.
            return m_portsService.GetPortStatuses(m_deviceReferenceFactory.Create(m_device), CancellationToken);
        }
    }
}
