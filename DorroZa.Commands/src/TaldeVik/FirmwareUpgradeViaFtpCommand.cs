/*
 * Drives a firmware upgrade in which the device fetches the image from an FTP server, choosing the
 * TaldeVik5X or TaldeVik4X firmware service by the device's firmware version. DoPrepare takes a
 * snapshot of the version, a device reference and the web URL from the node. DoExecute uses only
 * those snapshots, so it depends on DoPrepare having run. The outcome is written to the node's
 * OperationStatus, and failures are rethrown rather than turned into a flag.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using Version = DorroZa.Common.Version;

namespace DorroZa.Commands.TaldeVik
{
    public class FirmwareUpgradeViaFtpCommand : CancellableCommand
    {

        readonly IKnownDeviceNode m_device;
        readonly FirmwareFile m_firmwareFile;
        readonly bool m_secondary;
        readonly string m_server;
        readonly ITaldeVik4XFirmwareService m_taldevik4XFirmwareService;
        readonly ITaldeVik5XFirmwareService m_taldevik5XFirmwareService;
        readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        /// <summary>
        /// Filled by DoPrepare. The version captured then, not the node's current one, decides
        /// which service DoExecute calls.
        /// </summary>
        Version m_deviceFirmwareVersion;
        IDeviceReference m_deviceReference;
        Uri m_uri;

        public FirmwareUpgradeViaFtpCommand(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, string server, ITaldeVik4XFirmwareService taldevik4XFirmwareService, ITaldeVik5XFirmwareService taldevik5XFirmwareService, CancellationToken cancellationToken, IDeviceReferenceFactory deviceReferenceFactory) : base(cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (firmwareFile == null)
            {
                throw new ArgumentNullException(nameof(firmwareFile));
            }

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

            m_device = device;
            m_firmwareFile = firmwareFile;
            m_secondary = secondary;
            m_server = server;
            m_taldevik4XFirmwareService = taldevik4XFirmwareService;
            m_taldevik5XFirmwareService = taldevik5XFirmwareService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        protected override void DoPrepare()
        {
            m_deviceFirmwareVersion = m_device.FirmwareVersion;
            m_deviceReference = m_deviceReferenceFactory.Create(m_device);
            m_uri = m_device.WebUrl;
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Waiting for device to finish upgrade over FTP...");

            try
            {
                var task = (m_deviceFirmwareVersion.Fullfills(Version.Version5)
                    ? m_taldevik5XFirmwareService.Upgrade(m_deviceReference, new Uri($"ftp://{m_server}/{m_firmwareFile.Name}"), !m_secondary, CancellationToken)
                    : m_taldevik4XFirmwareService.Upgrade(m_uri, m_firmwareFile, m_server, m_secondary, false, m_deviceReference.AdminPassword, CancellationToken));
                // Waiting with the token lets a cancel end the wait with
                // OperationCanceledException even while the task is still running.
                task.Wait(CancellationToken);
                m_device.OperationStatus = "Firmware upgrade finished.";
            }
            catch (Exception ex)
            {
                // A cancellation leaves OperationStatus untouched. Any other error is recorded
                // with the unwrapped exception's message, and in both cases the unwrapped
                // exception is passed to Rethrow.
                if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException == false)
                {
                    m_device.OperationStatus = $"Firmware upgrade failed: {ex.UnpackSingleAggregatedOrSelf().Message}";
                }

                ex.UnpackSingleAggregatedOrSelf().Rethrow();
            }
        }
    }
}
