/*
 * Describes one monitored network device for diagnostics. The constructor reads the address,
 * hostname and location from a known device node once. It stores the measurement descriptors that
 * apply to it, so later changes to the node are not seen here. ToString picks the most readable
 * label available.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public class DeviceDescriptor : IDeviceDescriptor
    {
        public DeviceDescriptor(
            IKnownDeviceNode device,
            IEnumerable<IAbstractMeasurementDescriptor> measurementDescriptors)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }
            if (measurementDescriptors == null)
            {
                throw new System.ArgumentNullException("measurementDescriptors");
            }

            IPAddress = device.IPAddress;
            Hostname = device.Hostname;
            Location = device.Location;
            // ToArray runs the sequence once and keeps its result, so a lazy input is not run
            // again on each read.
            MeasurementDescriptors = measurementDescriptors.ToArray();
        }

        public IPAddress IPAddress
        {
            get;
        }

        public string Hostname
        {
            get;
        }

        public string Location
        {
            get;
        }

        public IEnumerable<IAbstractMeasurementDescriptor> MeasurementDescriptors
        {
            get;
        }

        /// <summary>
        /// With hostname "sw1" and location "rack2" this gives "sw1@rack2", with no location "sw1",
        /// and with no hostname the address text.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Hostname))
            {
                return IPAddress.ToString();
            }
            if (string.IsNullOrEmpty(Location))
            {
                return Hostname;
            }
            return string.Format("{0}@{1}", Hostname, Location);
        }
    }
}
