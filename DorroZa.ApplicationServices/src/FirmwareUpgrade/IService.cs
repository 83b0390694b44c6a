/*
 * Declares firmware upgrade of known device nodes, done either one after another or in parallel.
 * Both calls take the firmware file, a secondary flag, a server string, upload and auto-backup
 * flags, a retry count, a network stabilization wait and a cancellation token. Only the sequential
 * form also receives the network.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.FirmwareUpgrade
{
    public interface IService
    {
        Task UpgradeSequentially(
            INetwork network,
            FirmwareFile firmwareFile,
            bool secondary,
            string server,
            IEnumerable<IKnownDeviceNode> nodes,
            bool upload,
            bool autoBackup,
            int retryCount,
            TimeSpan networkStabilizationTime,
            CancellationToken cancellationToken);

        Task UpgradeParallel(
            FirmwareFile firmwareFile,
            bool secondary,
            string server,
            IEnumerable<IKnownDeviceNode> nodes,
            bool upload,
            bool autoBackup,
            int retryCount,
            TimeSpan networkStabilizationTime,
            CancellationToken cancellationToken);
    }
}
