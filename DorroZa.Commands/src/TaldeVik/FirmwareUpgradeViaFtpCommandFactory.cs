/*
 * Creates FTP firmware-upgrade commands and gives each one both the 4X and 5X firmware services
 * plus the device reference factory. Unlike the TaldeVik basic-setup factory, this one does not
 * look at the firmware version, because the command makes that choice itself from the version
 * captured in its DoPrepare.
 */
using System;
using System.Threading;
using JetBrains.Annotations;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;

namespace DorroZa.Commands.TaldeVik
{
    public class FirmwareUpgradeViaFtpCommandFactory : IFirmwareUpgradeViaFtpCommandFactory
    {
        private readonly ITaldeVik4XFirmwareService m_taldevik4XFirmwareService;
        private readonly ITaldeVik5XFirmwareService m_taldevik5XFirmwareService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public FirmwareUpgradeViaFtpCommandFactory(ITaldeVik4XFirmwareService taldevik4XFirmwareService, ITaldeVik5XFirmwareService taldevik5XFirmwareService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (taldevik4XFirmwareService == null)
            {
                throw new ArgumentNullException(nameof(taldevik4XFirmwareService));
            }

            if (taldevik5XFirmwareService == null)
            {
                throw new ArgumentNullException(nameof(taldevik5XFirmwareService));
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_taldevik4XFirmwareService = taldevik4XFirmwareService;
            m_taldevik5XFirmwareService = taldevik5XFirmwareService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// The cancellation token and all per-upgrade values come from the caller. The command's
        /// constructor rejects a null device or firmwareFile, while server is passed on without a
        /// check. Each call yields a separate command that shares the two services and the
        /// reference factory.
        /// </summary>
        [Pure]
        public ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, string server, CancellationToken cancellationToken)
        {
            return new FirmwareUpgradeViaFtpCommand(device, firmwareFile, secondary, server, m_taldevik4XFirmwareService, m_taldevik5XFirmwareService, cancellationToken, m_deviceReferenceFactory);
        }
    }
}
