using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik
{
    /// <summary>
    /// Upgrades a 4.x device over its web interface, by upload or from a server.
    /// </summary>
    public interface ITaldeVik4XFirmwareService
    {
        Task Upgrade(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, CancellationToken cancellationToken);
        Task UpgradeWithObserver(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, Action<long, long> uploadCallback, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Upgrades a 5.x device from a firmware URL through the CLI.
    /// </summary>
    public interface ITaldeVik5XFirmwareService
    {
        Task Upgrade(IDeviceReference deviceReference, Uri firmwareLocation, bool primary, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Running configuration access of 4.x devices (over HTTP).
    /// </summary>
    public interface ITaldeVik4XConfigService : Config.IService
    {
    }

    /// <summary>
    /// Running configuration access of 5.x devices (over the CLI).
    /// </summary>
    public interface ITaldeVik5XConfigService : Config.IService
    {
    }
}
