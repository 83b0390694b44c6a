/*
 * Uploads a firmware file to a Talrono device through IFirmwareService and turns the service's
 * upload callbacks into a percentage and a readable transfer rate. DoPrepare builds the device
 * reference that DoExecute passes to the service. Success, and any failure other than
 * cancellation, is written to the device's OperationStatus. Every exception is rethrown, so unlike
 * the Talrono basic setup command, failures reach the caller.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Talrono;

namespace DorroZa.Commands.Talrono
{
    public class FirmwareUpgradeViaHttpCommand : CancellableCommand
    {
        private readonly IKnownDeviceNode m_device;
        private readonly FirmwareFile m_firmwareFile;
        private readonly IFirmwareService m_talronoFirmwareService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly ITimeProvider m_timeProvider;
        private IDeviceReference m_deviceReference;

        public FirmwareUpgradeViaHttpCommand(IKnownDeviceNode device, FirmwareFile firmwareFile, IFirmwareService talronoFirmwareService, System.Threading.CancellationToken cancellationToken, IDeviceReferenceFactory deviceReferenceFactory, ITimeProvider timeProvider)
            : base(cancellationToken)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (firmwareFile == null)
                throw new ArgumentNullException("firmwareFile");
            if (talronoFirmwareService == null)
                throw new ArgumentNullException("talronoFirmwareService");
            if (deviceReferenceFactory == null)
                throw new ArgumentNullException("deviceReferenceFactory");
            if (timeProvider == null)
                throw new ArgumentNullException("timeProvider");

            m_device = device;
            m_firmwareFile = firmwareFile;
            m_talronoFirmwareService = talronoFirmwareService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_timeProvider = timeProvider;
        }

        protected override void DoPrepare()
        {
            m_deviceReference = m_deviceReferenceFactory.Create(m_device);
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            // Reports -1 before the first upload callback supplies a real percentage.
            commandStatusReporter.ReportProgress(-1, "Waiting for device to finish upgrade over HTTPS...");
                
            try
            {
                // t0, bytesSentSoFarLastMeasure and the rate are captured by the callback and keep
                // their values between its calls, forming a measurement window.
                var t0 = m_timeProvider.UtcNow;
                long bytesSentSoFarLastMeasure = 0;
                double rateInBytesPerSecond = 0;

                m_talronoFirmwareService.Upgrade(
                    deviceReference: m_deviceReference,
                    firmware: m_firmwareFile,
                    uploadCallback: (totalFileSize, transferredSoFar) =>
                    {
                        // Checked on every callback, so cancellation interrupts the upload from
                        // inside the service call.
                        CancellationToken.ThrowIfCancellationRequested();

                        var t1 = m_timeProvider.UtcNow;
                        // The rate is recomputed only once more than a second has passed. Between
                        // windows the previous rate is shown, and "0 B/s" is shown until the first
                        // window closes. For example, 3,000,000 bytes sent over 1.5 s gives
                        // 2,000,000 B/s.
                        if ((t1 - t0) > TimeSpan.FromSeconds(1))
                        {
                            var bytesSent = transferredSoFar - bytesSentSoFarLastMeasure;
                            rateInBytesPerSecond = bytesSent / (t1 - t0).TotalSeconds;
                            t0 = t1;
                            bytesSentSoFarLastMeasure = transferredSoFar;
                        }
                        // For example, 512 of 2048 bytes transferred gives 51200 / 2048 = 25.
                        int progressInPercent = (int)((transferredSoFar * 100) / totalFileSize);
                        commandStatusReporter.ReportProgress(progressInPercent,
                            string.Format("Firmware is being uploaded at {0}...", FormatDataRate(rateInBytesPerSecond)));
                    },
                    cancellationToken: CancellationToken);

                // Reached only if Upgrade returns without throwing.
                m_device.OperationStatus = "Firmware upgrade finished.";
            }
            catch (Exception ex)
            {
                // Cancellation leaves OperationStatus as it was; any other failure records the
                // unpacked exception's message.
                if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
                {
                    // No need to mark the device as having failed a firmware update
                }
                else
                {
                    m_device.OperationStatus = string.Format("Firmware upgrade failed: {0}", ex.UnpackSingleAggregatedOrSelf().Message);
                }

                // Rethrown in every case, after a single wrapped exception has been unpacked, so
                // the caller sees the cancellation or failure itself.
                ex.UnpackSingleAggregatedOrSelf().Rethrow();
            }
        }

        /// <summary>
        /// Picks the largest binary unit (steps of 1024) that keeps the value at 1 or more, then
        /// truncates to a whole number. For example, 2,000,000 B/s is below 1024³, so it prints
        /// 2,000,000 / 1,048,576 ≈ 1.9, shown as "1 MB/s"; 1023.9 prints "1023 B/s".
        /// </summary>
        private string FormatDataRate(double rateInBytesPerSecond)
        {
            if (rateInBytesPerSecond < 1024d)
            {
                return string.Format("{0} B/s", (int)rateInBytesPerSecond);
            }
            else if (rateInBytesPerSecond < 1024d * 1024)
            {
                return string.Format("{0} KB/s", (int)(rateInBytesPerSecond / 1024d));
            }
            else if (rateInBytesPerSecond < 1024d * 1024 * 1024)
            {
                return string.Format("{0} MB/s", (int)(rateInBytesPerSecond / (1024d * 1024)));
            }
            else
            {
                return string.Format("{0} GB/s", (int)(rateInBytesPerSecond / (1024d * 1024 * 1024)));
            }
        }
    }
}
