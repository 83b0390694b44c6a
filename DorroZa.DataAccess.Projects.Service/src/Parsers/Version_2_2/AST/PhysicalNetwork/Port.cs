/*
 * Abstract base of device ports, where ReferenceId is the only attribute and every other member is
 * a child element. XmlInclude lets OemPort, VendorPort and UnknownPort appear wherever Port is
 * declared.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    [XmlInclude(typeof(OemPort))]
    [XmlInclude(typeof(VendorPort))]
    [XmlInclude(typeof(UnknownPort))]
    public abstract class Port
    {
        /// <summary>
        /// Being a plain int, ReferenceId reads as 0 when the attribute is missing.
        /// </summary>
        [XmlAttribute]
        public int ReferenceId { get; set; }
        public LldpPortId PortId { get; set; }
        public PortType Type { get; set; }
        public string Name { get; set; }
        public bool IsManuallyAdded { get; set; }
        public PhysicalLayer PhysicalLayer { get; set; }
        public int PortNumber { get; set; }
        public int InterfaceIndex { get; set; }
    }
}
