/*
 * Serializable device of a known kind, with an optional baseline. XmlInclude registers its vendor
 * and OEM subclasses.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    [XmlInclude(typeof(VendorDeviceNode))]
    [XmlInclude(typeof(OemDeviceNode))]
    public class KnownDeviceNode : DeviceNode
    {
        public DeviceBaseline Baseline { get; set; }
    }
}
