/*
 * Creates HTTP firmware-upgrade commands from four shared dependencies: the 4X firmware service,
 * the device reference factory, the time provider used to measure upload rate, and the firmware
 * optimizer. The device, file, secondary flag, cancellation token and upgrade context change with
 * each call.
 */
using System;
using System.Threading;
using JetBrains.Annotations;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.FirmwareOptimizer;

namespace DorroZa.Commands.TaldeVik
{
    public class FirmwareUpgradeViaHttpCommandFactory : IFirmwareUpgradeViaHttpCommandFactory
    {
        private readonly ITaldeVik4XFirmwareService m_taldevik4XFirmwareService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly ITimeProvider m_timeProvider;
        private readonly IService m_firmwareOptimizer;

        public FirmwareUpgradeViaHttpCommandFactory(ITaldeVik4XFirmwareService taldevik4XFirmwareService, IDeviceReferenceFactory deviceReferenceFactory, ITimeProvider timeProvider, IService firmwareOptimizer)
        {
            if (taldevik4XFirmwareService == null)
            {
                throw new ArgumentNullException(nameof(taldevik4XFirmwareService));
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            if (firmwareOptimizer == null)
            {
                throw new ArgumentNullException(nameof(firmwareOptimizer));
            }

            m_taldevik4XFirmwareService = taldevik4XFirmwareService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_timeProvider = timeProvider;
            m_firmwareOptimizer = firmwareOptimizer;
        }

        /// <summary>
        /// The upgrade context passes through to the command, which hands it to the optimizer. The
        /// factory keeps no reference to it, so each upgrade can use its own. A null device,
        /// firmwareFile or upgradeContext makes the command's constructor throw
        /// ArgumentNullException.
        /// </summary>
        [Pure]
        public ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, CancellationToken cancellationToken, IDisposable upgradeContext)
        {
            return new FirmwareUpgradeViaHttpCommand(device, firmwareFile, secondary, m_taldevik4XFirmwareService, cancellationToken, m_deviceReferenceFactory, m_timeProvider, m_firmwareOptimizer, upgradeContext);
        }
    }
}
