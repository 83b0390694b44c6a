/*
 * Declares enumerations for ingress packet matching, port speed limit units, SHDSL thresholds and
 * noise margins, and VLAN priorities.
 */
using System;

namespace DorroZa.Simulator.Models
{
    [Flags]
    public enum IngressPacketMatch
    {
        /// <summary>
        /// Zero is the empty flag set, so HasFlag(All) is true for every value, and Broadcast |
        /// UnknownUnicast gives 5.
        /// </summary>
        All = 0,
        Broadcast = 1,
        Multicast = 2,
        UnknownUnicast = 4,
    }

    public enum PortSpeedLimitUnit
    {
        FramesPerSecond,
        KiloFramesPerSecond,
        MegaFramesPerSecond,
        KiloBitsPerSecond,
        MegaBitsPerSecond,
        GigaBitsPerSecond,
    }

    public enum ShdslGhsThreshold
    {
        Disabled,
        Low,
        Medium,
        High,
    }

    public enum ShdslNoiseMargin
    {
        Reliable,
        Normal,
        HighSpeed,
    }

    public enum VlanPriority
    {
        Disabled = -1,
        Lowest0,
        Prio1,
        Prio2,
        Prio3,
        Prio4,
        Prio5,
        Prio6,
        Highest7,
    }
}
