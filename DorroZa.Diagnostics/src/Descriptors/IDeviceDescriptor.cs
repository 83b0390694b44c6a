/*
 * A read-only view of one device: its address, hostname, location and the measurement descriptors
 * available for it.
 */
using System.Collections.Generic;
using System.Net;

namespace DorroZa.Diagnostics.Descriptors
{
    public interface IDeviceDescriptor
    {
        IPAddress IPAddress { get; }

        string Hostname { get; }

        string Location { get; }

        IEnumerable<IAbstractMeasurementDescriptor> MeasurementDescriptors { get; }
    }
}
