/*
 * Declares downloading from a device URI to a file path.
 */
using System;
using System.Threading;

namespace DorroZa.Services
{
    public interface IDeviceTechSupport
    {
        void Download(Uri uri, string adminPassword, string targetPath, CancellationToken cancellationToken);
    }
}
