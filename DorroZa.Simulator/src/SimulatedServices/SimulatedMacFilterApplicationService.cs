/*
 * Stands in for the MAC filter service without keeping any state. Applying a filter only blocks
 * the calling thread for half a second. Reading settings always returns a new default MacFilter,
 * so applied ports are never reflected back.
 */
namespace DorroZa.Simulator.SimulatedServices
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using DorroZa.Services;
    using MC = DorroZa.Services.TaldeVik.Security.MacFilter;

    public class SimulatedMacFilterApplicationService : MC.IService
    {
        public void ApplyMacFilter(IDeviceReference deviceReference, CancellationToken cancellationToken, IEnumerable<MC.Port> ports)
        {
            // Simulate longer running operation
            Thread.Sleep(TimeSpan.FromSeconds(0.5));
        }

        public MC.MacFilter GetMacFilterSettings(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            return new MC.MacFilter();
        }
    }
}
