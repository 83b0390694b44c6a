/*
 * Declares and implements the Talrono HTTP firmware upgrade factory. The factory binds a shared
 * firmware service, device reference factory and time provider to the device, firmware file and
 * cancellation token given in each call. Each call to Create returns a new
 * FirmwareUpgradeViaHttpCommand, typed only as ICommand.
 */
using System;
using System.Security.Cryptography;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Talrono;

namespace DorroZa.Commands.Talrono
{
    /// <summary>
    /// Unlike the TaldeVik variant, this takes neither a secondary flag nor an upgrade context.
    /// </summary>
    public interface IFirmwareUpgradeViaHttpCommandFactory
    {
        DorroZa.Common.ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, System.Threading.CancellationToken cancellationToken);
    }

    public class FirmwareUpgradeViaHttpCommandFactory : IFirmwareUpgradeViaHttpCommandFactory
    {
        private readonly IFirmwareService m_firmwareService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly ITimeProvider m_timeProvider;

        /// <summary>
        /// timeProvider is stored without a null check here; a null value makes each Create throw
        /// ArgumentNullException from the command's constructor.
        /// </summary>
        public FirmwareUpgradeViaHttpCommandFactory(IFirmwareService firmwareService, IDeviceReferenceFactory deviceReferenceFactory, ITimeProvider timeProvider)
        {
            if (firmwareService == null)
                throw new ArgumentNullException("firmwareService");
            if (deviceReferenceFactory == null)
                throw new ArgumentNullException("deviceReferenceFactory");

            m_firmwareService = firmwareService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_timeProvider = timeProvider;
        }

        /// <summary>
        /// The device, the firmware file and the service dependencies are null-checked by the
        /// command's constructor, not here.
        /// </summary>
        public ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, System.Threading.CancellationToken cancellationToken)
        {
            return new FirmwareUpgradeViaHttpCommand(
                device: device,
                firmwareFile: firmwareFile,
                talronoFirmwareService: m_firmwareService,
                cancellationToken: cancellationToken,
                deviceReferenceFactory: m_deviceReferenceFactory,
                timeProvider: m_timeProvider);
            }
        }
}
