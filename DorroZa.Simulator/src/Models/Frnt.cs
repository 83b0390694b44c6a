/*
 * Models a Frnt as a mode, two ports named M and N, and a replaceable list of RiCoUplink entries.
 * Each entry pairs a required port with an integer priority.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class RiCoUplink
    {
        public RiCoUplink(Port port, int priority)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }
            Port = port;
            Priority = priority;
        }

        public Port Port { get; }

        public int Priority { get; }
    }

    public class Frnt
    {
        public Frnt(FrntMode mode, Port portM, Port portN)
        {
            // Only the case where both ports are null is rejected, so either port may be null on
            // its own. The exception names portM even when both are missing.
            if (portM == null && portN == null)
            {
                throw new ArgumentNullException("portM");
            }
            Mode = mode;
            PortM = portM;
            PortN = portN;
        }

        public FrntMode Mode { get; }

        public Port PortM { get; }

        public Port PortN { get; }

        public IList<RiCoUplink> RiCoUplinks { get; set; } = new List<RiCoUplink>();
    }
}
