/*
 * Builds a TaldeVik HTTP firmware upgrade command; unlike the FTP variant it takes no server
 * string, but it does take an IDisposable upgrade context.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands.TaldeVik
{
    public interface IFirmwareUpgradeViaHttpCommandFactory
    {
        ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, CancellationToken cancellationToken, IDisposable upgradeContext);
    }
}
