/*
 * Immutable record of a device's network identity (IP address, netmask, MAC address, firmware
 * version and family name) that rejects null for every field at construction.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace DorroZa.Common.IpConfig
{
    public class DeviceIdentity
    {
        public DeviceIdentity(IPAddress ipAddress, IPAddress netmask, PhysicalAddress physicalAddress, Version firmwareVersion, string family)
        {
            // Each argument is checked before any property is set, so a half-built instance is
            // never returned, and the exception names the offending parameter.
            if (ipAddress == null) throw new ArgumentNullException("ipAddress");
            if (netmask == null) throw new ArgumentNullException("netmask");
            if (physicalAddress == null) throw new ArgumentNullException("physicalAddress");
            if (firmwareVersion == null) throw new ArgumentNullException("firmwareVersion");
            if (family == null) throw new ArgumentNullException("family");

            IPAddress = ipAddress;
            Netmask = netmask;
            PhysicalAddress = physicalAddress;
            FirmwareVersion = firmwareVersion;
            Family = family;
        }

        public IPAddress IPAddress { get; }
        public IPAddress Netmask { get; }
        public PhysicalAddress PhysicalAddress { get; }
        public Version FirmwareVersion { get; }
        public string Family { get; }

        /// <summary>
        /// FirmwareVersion is left out of the text, and the MAC prints as PhysicalAddress formats
        /// it, as hex digits without separators.
        /// </summary>
        public override string ToString()
        {
            return $"IP: {IPAddress}, Netmask: {Netmask}, MAC: {PhysicalAddress}, Family: {Family}";
        }
    }
}
