/*
 * Abstract serializable port with an integer ReferenceId attribute, plus its port id, type, name,
 * physical layer, port number and interface index. XmlInclude registers the OEM, vendor and
 * unknown port subclasses, so an array of Port can hold any of them.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    [XmlInclude(typeof(OemPort))]
    [XmlInclude(typeof(VendorPort))]
    [XmlInclude(typeof(UnknownPort))]
    public abstract class Port
    {
        [XmlAttribute]
        public Int32 ReferenceId { get; set; }
        public LldpPortId PortId { get; set; }
        public PortType Type { get; set; }
        public String Name { get; set; }
        public Boolean IsManuallyAdded { get; set; }
        public PhysicalLayer PhysicalLayer { get; set; }
        public Int32 PortNumber { get; set; }
        public Int32 InterfaceIndex { get; set; }
    }
}
