/*
 * Models a cable between two device ports and whether it is up; the constructor also points both
 * ports back at the new connection.
 */
using System;

namespace DorroZa.Simulator.Models
{
    public class Connection
    {
        public Connection(Device leftDevice, Port leftPort, Device rightDevice, Port rightPort, bool up)
        {
            if (leftDevice == null)
                throw new ArgumentNullException(nameof(leftDevice));
            if (leftPort == null)
                throw new ArgumentNullException(nameof(leftPort));
            if (rightDevice == null)
                throw new ArgumentNullException(nameof(rightDevice));
            if (rightPort == null)
                throw new ArgumentNullException(nameof(rightPort));

            LeftDevice = leftDevice;
            LeftPort = leftPort;
            RightDevice = rightDevice;
            RightPort = rightPort;

            // Overwrites any connection these ports held before, so each port refers to the most
            // recently built Connection; if both arguments are the same Port, that one port points
            // here.
            LeftPort.Connection = this;
            RightPort.Connection = this;

            Up = up;
        }

        public Device LeftDevice { get; }
        public Port LeftPort { get; }

        public Device RightDevice { get; }
        public Port RightPort { get; }

        public bool Up { get; set; }
    }
}
