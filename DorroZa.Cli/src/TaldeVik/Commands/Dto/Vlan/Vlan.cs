/*
 * VLAN records for the device. DeviceConfiguration lists all ports and one Configuration per VLAN.
 * Each Configuration has tagged, untagged and unconfigured port lists, IGMP snooping, a priority,
 * optional 802.1X and MAC-auth instances, and an Interface whose concrete subclass matches the OS
 * generation. Summary and Details are lighter views, and Summary names its ports by BasePortName
 * instead of full Port objects.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.Vlan
{
    public class Details
    {
        public bool IgmpSnoopingEnabled { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Nullable instance numbers, so a VLAN without an instance can be told apart from instance
        /// 0.
        /// </summary>
        public uint? Dot8021xInstance { get; set; }
        public IList<BasePortName> Dot1xExclusionPorts { get; set; }
        public uint? MacAuthInstance { get; set; }
    }

    public class DeviceConfiguration
    {
        /// <summary>
        /// Port here resolves to Dto.Port from the enclosing namespace.
        /// </summary>
        public IList<Port> AllPorts { get; set; }
        public IList<Configuration> Configurations { get; set; }
    }
    
    /// <summary>
    /// Settings shared by the VLAN interface types. TaldeVik4XInterface and TaldeVik5XInterface add fields
    /// for their own OS generation.
    /// </summary>
    public abstract class Interface
    {
        public bool IsEnabled { get; set; }
        public bool IsSshEnabled { get; set; }
        public bool IsHttpEnabled { get; set; }
        public bool IsHttpsEnabled { get; set; }
        public bool IsSnmpEnabled { get; set; }
        public bool IsTelnetEnabled { get; set; }
        /// <summary>
        /// A byte, so the value is limited to 0–255.
        /// </summary>
        public byte Distance { get; set; }
    }

   public  class Configuration
   {
       public uint Vid { get; set; }
       public string Name { get; set; }
       public IList<Port> TaggedPorts { get; set; }
       public IList<Port> UntaggedPorts { get; set; }
       public IList<Port> UnconfiguredPorts { get; set; }
       public Interface Interface { get; set; }
       public bool IgmpSnoopingEnabled { get; set; }
       public Int32 Priority { get; set; }
       public uint? Dot8021xInstance { get; set; }
       public IList<Port> Dot8021xExclusionPorts { get; set; }
       public uint? MacAuthInstance { get; set; }
   }

   public class Summary
   {
       public uint Vid { get; set; }
       public string Name { get; set; }
       public IList<BasePortName> TaggedPorts { get; set; }
       public IList<BasePortName> UntaggedPorts { get; set; }
   }

    public class TaldeVik4XInterface : Interface
    {
        public bool IsIpAddressEnabled { get; set; }
        public CidrAddress PrimaryAddress { get; set; }
        public CidrAddress SecondaryAddress { get; set; }
        public bool IsIpConfigEnabled { get; set; }
    }

    public class TaldeVik5XInterface : Interface
    {
        public bool IsLinkLocalAddressEnabled { get; set; }

        public bool IsDhcpEnabled { get; set; }
        /// <summary>
        /// Starts as an empty array, so an interface with no addresses enumerates as zero entries
        /// instead of being null.
        /// </summary>
        public CidrAddress[] Addresses { get; set; } = new CidrAddress[0];
    }
}
