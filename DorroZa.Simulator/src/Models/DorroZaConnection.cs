/*
 * Links one host interface to a specific port on a device; all three parts are required and fixed
 * after construction, and unlike Connection it sets no back-reference on the port.
 */
using System;

namespace DorroZa.Simulator.Models
{
    public class DorroZaConnection
    {
        public DorroZaConnection(HostInterface @interface, Device device, Port port)
        {
            if (@interface == null)
                throw new ArgumentNullException(nameof(@interface));
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (port == null)
                throw new ArgumentNullException(nameof(port));

            Interface = @interface;
            Device = device;
            Port = port;
        }

        public HostInterface Interface { get; }
        public Device Device { get; }
        public Port Port { get; }
    }
}
