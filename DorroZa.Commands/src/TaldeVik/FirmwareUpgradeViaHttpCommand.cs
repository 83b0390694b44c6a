/*
 * Pushes a firmware image to a device through ITaldeVik4XFirmwareService and turns the service's
 * progress callbacks into percentage and data-rate reports. DoPrepare builds the device reference
 * and reads the web URL that DoExecute uses. DoExecute runs the image through the firmware
 * optimizer with the caller's upgrade context, then blocks until the upload task ends. As in the
 * FTP variant, the outcome goes into the node's OperationStatus and errors are rethrown.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.FirmwareOptimizer;

namespace DorroZa.Commands.TaldeVik
{
    public class FirmwareUpgradeViaHttpCommand : CancellableCommand
    {
        private readonly IKnownDeviceNode m_device;
        private readonly FirmwareFile m_firmwareFile;
        private readonly bool m_secondary;
        private readonly ITaldeVik4XFirmwareService m_taldevik4XFirmwareService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly ITimeProvider m_timeProvider;
        private readonly IService m_firmwareOptimizer;
        /// <summary>
        /// Supplied for each command by the caller and only passed to Optimize. This class does not
        /// dispose it.
        /// </summary>
        private readonly IDisposable m_upgradeContext;

        private IDeviceReference m_deviceReference;
        private Uri m_uri;

        public FirmwareUpgradeViaHttpCommand(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, ITaldeVik4XFirmwareService taldevik4XFirmwareService, CancellationToken cancellationToken, IDeviceReferenceFactory deviceReferenceFactory, ITimeProvider timeProvider, IService firmwareOptimizer, IDisposable upgradeContext) : base(cancellationToken)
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

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            if (timeProvider == null)
            {
                throw new ArgumentNullException(nameof(timeProvider));
            }

            if (firmwareOptimizer == null)
            {
                throw new ArgumentNullException(nameof(firmwareOptimizer));
            }

            if (upgradeContext == null)
            {
                throw new ArgumentNullException(nameof(upgradeContext));
            }

            m_device = device;
            m_firmwareFile = firmwareFile;
            m_secondary = secondary;
            m_taldevik4XFirmwareService = taldevik4XFirmwareService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_timeProvider = timeProvider;
            m_firmwareOptimizer = firmwareOptimizer;
            m_upgradeContext = upgradeContext;
        }

        protected override void DoPrepare()
        {
            m_deviceReference = m_deviceReferenceFactory.Create(m_device);
            m_uri = m_device.WebUrl;
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Waiting for device to finish upgrade over HTTPS...");

            try
            {
                // start and bytesSentSoFarLastMeasure mark the beginning of the current rate
                // window, and the callback captures and updates them. rateInBytesPerSecond keeps
                // its last value between windows, so it reads 0 until the first window longer than
                // one second closes.
                var start = m_timeProvider.UtcNow;
                var bytesSentSoFarLastMeasure = 0L;
                var rateInBytesPerSecond = 0.0;

                var fileStream = m_firmwareOptimizer.Optimize(m_upgradeContext, m_deviceReference, m_firmwareFile);

                // The service reports the total size and the bytes sent so far to the callback
                // below. The final Wait takes no token, so cancellation reaches this call through
                // the callback's ThrowIfCancellationRequested and through the token given to the
                // service.
                m_taldevik4XFirmwareService.UpgradeWithObserver(m_uri, fileStream, null, m_secondary, true, m_deviceReference.AdminPassword, (totalFileSize, transferredSoFar) =>
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    // Once the whole file has been sent, the report switches to an indeterminate
                    // flashing message instead of a percentage. A zero-byte file also lands here.
                    if (totalFileSize == transferredSoFar)
                    {
                        commandStatusReporter.ReportProgress(-1, "Flashing in progress...");

                        return;
                    }

                    var now = m_timeProvider.UtcNow;
                    // The rate is recomputed only after more than a second has passed since the
                    // window started. For example, 3,000,000 bytes sent over 1.5 s gives 2,000,000
                    // B/s, and the window then restarts at now with the new byte count.
                    if (now - start > TimeSpan.FromSeconds(1))
                    {
                        var bytesSentSoFarSinceLastMeasure = transferredSoFar - bytesSentSoFarLastMeasure;
                        rateInBytesPerSecond = bytesSentSoFarSinceLastMeasure / (now - start).TotalSeconds;

                        start = now;
                        bytesSentSoFarLastMeasure = transferredSoFar;
                    }

                    // Multiplying by 100L before dividing keeps the percentage in integer
                    // arithmetic without early truncation. For example, 512 of 2048 bytes gives
                    // 51200 / 2048 = 25.
                    var finished = (int)(transferredSoFar * 100L / totalFileSize);
                    commandStatusReporter.ReportProgress(finished, $"Firmware is being uploaded at {FormatDataRate(rateInBytesPerSecond)}...");
                }, CancellationToken).Wait();
                m_device.OperationStatus = "Firmware upgrade finished.";
            }
            catch (Exception ex)
            {
                if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException == false)
                {
                    m_device.OperationStatus = $"Firmware upgrade failed: {ex.UnpackSingleAggregatedOrSelf().Message}";
                }

                ex.UnpackSingleAggregatedOrSelf().Rethrow();
            }
        }

        /// <summary>
        /// Scales by powers of 1024 and truncates toward zero. For example, 1536 B/s gives 1 KB/s
        /// and 2,000,000 B/s gives 1 MB/s. The value 1024 * 1024 * 1024 still fits in an int.
        /// </summary>
        private  string FormatDataRate(double rateInBytesPerSecond)
        {
            if (rateInBytesPerSecond < 1024)
            {
                return $"{(int)rateInBytesPerSecond} B/s";
            }
            
            if (rateInBytesPerSecond < 1024 * 1024)
            {
                return $"{(int)(rateInBytesPerSecond / 1024)} KB/s";
            }
            
            if (rateInBytesPerSecond < 1024 * 1024 * 1024)
            {
                return $"{(int)(rateInBytesPerSecond / 1024 / 1024)} MB/s";
            }

            return $"{(int)(rateInBytesPerSecond / 1024 / 1024 / 1024)} GB/s";
        }
    }
}
