/*
 * Snapshot of a device's security-relevant state, collected in DeviceData: address, SNMP, VPN,
 * certificates, AAA, firewall, VLANs, ports, PPP and routing. Sub-records come from sibling
 * namespaces and carry their namespace prefix, because several imported namespaces each declare a
 * class named Settings and a bare Settings would be ambiguous. Vlan ties the pieces together by
 * pointing at ports, a MAC filter list and an 802.1X instance from the AAA records.
 */
using System;
using System.Net;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Firewall;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Routing;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus
{
    /// <summary>
    /// Also used by the IPsec and SSL VPN records, and TlsAuthKey derives from it.
    /// </summary>
    public class Certificate
    {
        public string Label { get; set; }

        public string Subject { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime ValidTo { get; set; }
    }

    public class Connection
    {
        public Port SourcePort { get; set; }
        public Port TargetPort { get; set; }
    }

    public class DeviceData
    {
        public IPAddress Address { get; set; }
        public Snmp.Settings Snmp { get; set; }
        public Vpn.Settings Vpn { get; set; }
        public Certificate[] InstalledCertificates { get; set; }
        public Certificate WebCertificate { get; set; }
        public Aaa.Settings Aaa { get; set; }
        public Firewall.Settings Firewall { get; set; }
        public Vlan[] Vlans { get; set; }
        public Port[] Ports { get; set; }
        public Ppp.PppoeSettings[] PppoeSettings { get; set; }
        public Ppp.ModemSettings[] ModemSettings { get; set; }
        public Routing.Settings RouterSettings { get; set; }
    }

    /// <summary>
    /// Shadows Dto.Port inside this namespace and its children, so Connection, Vlan, VlanPort and
    /// the MAC filter entries all use this type.
    /// </summary>
    public class Port
    {
        public LldpPortId PortId { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsUp { get; set; }

        public BasePortName Name { get; set; }
    }

    public class Vlan
    {
        public UInt32 Vid { get; set; }
        public string[] EnabledServices { get; set; }
        public VlanPort[] AssignedPorts { get; set; }
        /// <summary>
        /// Same type as the entries of Aaa.Settings.MacFilterLists, so a VLAN can refer to one of
        /// those lists.
        /// </summary>
        public Aaa.MacFilter.List MacFilterList { get; set; }
        public Aaa.Ieee8021x.Settings Ieee8021xInstance { get; set; }
        public Port[] PortAccessExcludedPorts { get; set; }
        public CidrAddress[] InterfaceAddresses { get; set; }
    }

    public class VlanPort
    {
        public Port Port { get; set; }

        public bool IsTagged { get; set; }
    }
}
