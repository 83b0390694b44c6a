/*
 * Disables insecure protocols on a simulated device by passing the device reference, the protocol
 * list and the cancellation token unchanged to the HardeningController given at construction; it
 * holds no state of its own.
 */
using System.Collections.Generic;
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedProtocolDisabler : IProtocolDisabler
    {
        private readonly HardeningController m_hardeningController;

        public SimulatedProtocolDisabler(HardeningController hardeningController)
        {
            m_hardeningController = hardeningController;
        }

        public void DisableProtocols(IDeviceReference deviceReference, IEnumerable<InsecureProtocol> insecureProtocols, CancellationToken cancellationToken)
        {
            m_hardeningController.DisableProtocols(deviceReference, insecureProtocols, cancellationToken);
        }
    }
}
