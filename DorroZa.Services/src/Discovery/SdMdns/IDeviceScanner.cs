/*
 * Declares asynchronous scanning for devices and listening for announcements until the returned
 * handle is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.Discovery.SdMdns
{
    public interface IDeviceScanner
    {
        Task<IEnumerable<ScannedDevice>> ScanAsync(CancellationToken cancellationToken);

        IDisposable ListenForAnnouncements(Action<ScannedDevice> callback);
    }
}
