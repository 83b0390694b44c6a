using System.Net;
using DorroZa.Common;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto
{
    /// <summary>
    /// One device in the security status report; the settings sections are arrays of zero or one
    /// element, so the report can hide those that are empty.
    /// </summary>
    public class Device
    {
        private Aaa.Settings[] m_aaa;

        public IPAddress IPAddress { get; set; }
        public string Hostname { get; set; }
        public string Location { get; set; }
        public string Model { get; set; }
        public string Family { get; set; }
        public LldpChassisId ChassisId { get; set; }
        public string SerialNumber { get; set; }
        public Version FirmwareVersion { get; set; }
        public System.Drawing.Image Image { get; set; }
        public bool UsesDefaultAdminPassword { get; set; }

        public Port[] Ports { get; set; }
        public Vlan[] Vlans { get; set; }
        public Snmp.Settings[] Snmp { get; set; }
        public Vpn.Settings[] Vpn { get; set; }
        public Certificate[] InstalledCertificates { get; set; }
        public Certificate WebCertificate { get; set; }
        public Firewall.Settings[] Firewall { get; set; }
        public Ppp.PppoeSettings[] PppoeSettings { get; set; }
        public Ppp.ModemSettings[] ModemSettings { get; set; }

        public Aaa.Settings[] Aaa
        {
            get
            {
                return m_aaa;
            }
            set
            {
                // Same back-link handling as the AAA settings' own lists: the old settings lose
                // the link to this device before the new ones get it.
                m_aaa?.ForEach(a => a.Device = null);
                m_aaa = value;
                m_aaa?.ForEach(a => a.Device = this);
            }
        }
    }
}
