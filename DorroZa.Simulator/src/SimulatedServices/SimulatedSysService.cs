/*
 * Reports the same fixed architecture string for any device, ignoring both the device reference
 * and the cancellation token.
 */
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Sys;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedSysService
        : ISysService
    {
        public SystemInfo GetSystemInfo(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            return new SystemInfo
            {
                Architecture = "xscale",
            };
        }
    }
}
