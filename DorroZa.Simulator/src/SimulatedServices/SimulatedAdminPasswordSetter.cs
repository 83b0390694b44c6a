using System.Threading;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Simulated service to set the admin password of a device.
    /// </summary>
    public class SimulatedAdminPasswordSetter : IAdminPasswordSetter
    {
        /// <summary>
        /// Password changes go through the hardening controller, so they land in the shared
        /// simulated topology where ScanDevice can see them.
        /// </summary>
        private readonly HardeningController m_hardeningController;

        /// <summary>
        /// Creates a new simulated admin password setter.
        /// </summary>
        public SimulatedAdminPasswordSetter(HardeningController hardeningController)
        {
            // A null controller is not rejected here. It would only fail later when SetPassword is
            // called.
            m_hardeningController = hardeningController;
        }

        /// <inheritdoc />
        public void SetPassword(IDeviceReference deviceReference, string password,
            CancellationToken cancellationToken)
        {
            m_hardeningController.SetPassword(deviceReference, password, cancellationToken);
        }
    }
}
