/*
 * Reads port state from a TaldeVik device through the interpreter service and reshapes it into a
 * dictionary keyed by port name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services.Cli;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik
{
    public class PortsService : IPortsService
    {
        private readonly IInterpreterService m_interpreterService;

        public PortsService(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }

            m_interpreterService = interpreterService;
        }

        public IDictionary<SingleTaldeVikPortName, PortStatus> GetPortStatuses(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            // Runs synchronously on the caller's thread; each entry's Enabled and Up flags are
            // copied into a new PortStatus under the same key.
            return m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetPortStatuses()).ToDictionary(pd => pd.Key, pd => new PortStatus(pd.Value.Enabled, pd.Value.Up));
        }
    }
}
