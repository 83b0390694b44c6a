/*
 * Adapts a device node to the vendor-branding description interface by reading from the node on
 * every access rather than storing values, so later changes to the node show up here.
 */
using System;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public class DeviceDescription : VendorBranding.IDeviceDescription
    {
        private readonly IDeviceNode m_deviceNode;

        public DeviceDescription(IDeviceNode deviceNode)
        {
            if (deviceNode == null)
                throw new ArgumentNullException("deviceNode");

            m_deviceNode = deviceNode;
        }

        public string Family { get { return m_deviceNode.Family; } }
        public string Model { get { return m_deviceNode.Model; } }
        /// <summary>
        /// Each count is recomputed over the node's ports on every read; ports of any other type
        /// are counted in neither figure.
        /// </summary>
        public int NumberOfEthernetPorts { get { return m_deviceNode.Ports.Count(p => p.Type == PortType.Ethernet); } }
        public int NumberOfDslPorts { get { return m_deviceNode.Ports.Count(p => p.Type == PortType.Dsl); } }
        /// <summary>
        /// A missing version gives null.
        /// </summary>
        public string Version { get { return m_deviceNode.FirmwareVersion?.ToString(); } }
        public string MacAddress
        {
            get
            {
                // Gives the chassis ID value only when its type is MAC address; a null chassis ID
                // or any other type gives null.
                return m_deviceNode.ChassisId?.Type == LldpChassisIdType.MacAddress ? m_deviceNode.ChassisId.Value : null;
            }
        }
    }
}
