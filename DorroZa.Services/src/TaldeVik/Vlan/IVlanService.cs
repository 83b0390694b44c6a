/*
 * Declares VLAN access to one device: two reads of the whole configuration, one taking a
 * cancellation token, and one write of a list of per-VLAN configurations that returns a results
 * object.
 */
using System.Collections.Generic;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands;

namespace DorroZa.Services.TaldeVik.Vlan
{
    /// <summary>
    /// Reads and writes the VLAN configurations of a device.
    /// </summary>
    public interface IVlanService
    {
        DeviceConfiguration GetConfiguration(IDeviceReference deviceReference);
        DeviceConfiguration GetConfiguration(IDeviceReference deviceReference, CancellationToken cancellationToken);
        SetVlanConfigurationsResults SetConfiguration(IDeviceReference deviceReference, IList<Configuration> deviceVlanConfigurations);
    }
}
