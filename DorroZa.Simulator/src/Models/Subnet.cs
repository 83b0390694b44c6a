/*
 * Groups the device and host interfaces that share one network address; the constructor requires
 * every argument and copies both sequences into new lists, so later changes to the caller's
 * collections do not reach the subnet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class Subnet
    {
        public Subnet(CidrAddress address, IEnumerable<DeviceInterface> deviceInterfaces, IEnumerable<HostInterface> hostInterfaces)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            if (deviceInterfaces == null)
                throw new ArgumentNullException(nameof(deviceInterfaces));
            if (hostInterfaces == null)
                throw new ArgumentNullException(nameof(hostInterfaces));

            Address = address;
            DeviceInterfaces = deviceInterfaces.ToList();
            HostInterfaces = hostInterfaces.ToList();
        }

        public CidrAddress Address { get; }

        public IList<DeviceInterface> DeviceInterfaces { get; }
        public IList<HostInterface> HostInterfaces { get; }
    }
}
