/*
 * A device node that carries a Baseline element; XmlInclude lets its Vendor and Oem subtypes be
 * read wherever KnownDeviceNode is declared.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    [XmlInclude(typeof(VendorDeviceNode))]
    [XmlInclude(typeof(OemDeviceNode))]
    public class KnownDeviceNode : DeviceNode
    {
        public DeviceBaseline Baseline { get; set; }
    }
}
