/*
 * A DeviceNode subtype that adds nothing, kept apart from KnownDeviceNode only by its XML type.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class UnknownDeviceNode : DeviceNode
    {
    }
}
