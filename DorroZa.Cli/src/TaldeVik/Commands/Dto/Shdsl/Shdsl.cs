/*
 * SHDSL device configuration and status. Per-port settings are PortConfiguration subclasses keyed
 * by port name. The link rate is a small type hierarchy whose concrete class tells auto,
 * turbo-auto or manual rate, and only ManualLinkRate carries a value in kilobits per second.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl
{
    public class AutoLinkRate : LinkRate
    {
    }

    public class CoPortConfiguration : PortConfiguration
    {
        public LinkRate LinkRate { get; set; }
        public NoiseMargin NoiseMargin { get; set; }
    }

    public class CpePortConfiguration : PortConfiguration
    {
    }

    public class DeviceConfiguration
    {
        /// <summary>
        /// Dictionary lookups rely on how SingleTaldeVikPortName defines equality and hashing.
        /// </summary>
        public IDictionary<SingleTaldeVikPortName, PortConfiguration> PortConfigurations { get; set; }

        public bool IsTurboCapable { get; set; }
    }

    /// <summary>
    /// Has no members; consumers distinguish rates by runtime type.
    /// </summary>
    public abstract class LinkRate
    {
    }

    public class ManualLinkRate : LinkRate
    {
        public int KiloBitsPerSecond { get; set; }
    }

    public class PafCapableDeviceConfiguration : DeviceConfiguration
    {
        public bool Paf { get; set; }
    }

    public abstract class PortConfiguration
    {
        public GhsThreshold GhsThreshold { get; set; }
        public bool Emf { get; set; }
        public bool LowJitter { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class PortStatus
    {
        public bool IsLinkUp { get; set; }
    }

    public class Status
    {
        public Dictionary<SingleTaldeVikPortName, PortStatus> PortStatuses { get; set; }
        public DeviceConfiguration Configuration { get; set; }
    }

    public class TurboAutoLinkRate : LinkRate
    {
    }
}
