/*
 * Builds a TaldeVik FTP firmware upgrade command from a known device, a firmware file, a server
 * string, a secondary flag and a cancellation token.
 */
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands.TaldeVik
{
    public interface IFirmwareUpgradeViaFtpCommandFactory
    {
        ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, string server, CancellationToken cancellationToken);
    }
}
