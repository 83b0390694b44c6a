/*
 * Holds a device's backup baseline string and announces when it changes.
 */
using System;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDeviceBaseline
    {
        event Action<IDeviceBaseline> BackupBaselineChanged;
        string BackupBaseline { get; set; }
    }
}
