namespace DorroZa.Cli.TaldeVik.Commands.Dto.Eth
{
    using System;

    /// <summary>
    /// Packets which will be affected by a rate limiter, inbound corresponding to the ingress limiter or outbound corresponding to the egress limiter. Default value is {all}.
    /// </summary>
    [Flags]
    public enum IngressPacketMatch
    {
        /// <summary>
        /// All packets arriving/leaving on the port
        /// </summary>
        All = 0,

        /// <summary>
        /// Ethernet broadcast packets to or from any device in the Ethernet network segment
        /// </summary>
        Broadcast = 1,

        /// <summary>
        /// Ethernet multicast packets addressing any device in the Ethernet network segment
        /// </summary>
        Multicast = 1 << 1,

        /// <summary>
        /// Ethernet packets which SWITCH does not know to whom the packets are sent and will be flooded to all ports. Such packets are sent to a specific device but the SWITCH does not know on which port to forward them
        /// </summary>
        UnknownUnicast = 1 << 2
    }
}
