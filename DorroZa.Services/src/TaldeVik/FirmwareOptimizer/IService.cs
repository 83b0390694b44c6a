using System;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.FirmwareOptimizer
{
    /// <summary>
    /// Shrinks a firmware file for one device before upload; the context holds the temporary
    /// files of one upgrade run.
    /// </summary>
    public interface IService
    {
        IDisposable CreateContext();
        FirmwareFile Optimize(IDisposable context, IDeviceReference device, FirmwareFile firmwareFile);
    }
}
