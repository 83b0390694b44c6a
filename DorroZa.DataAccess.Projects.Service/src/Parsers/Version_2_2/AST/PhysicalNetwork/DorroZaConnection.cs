/*
 * A Connection with one integer DevicePort and a PhysicalLayer, both stored as XML attributes; the
 * enum is written by its member name.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class DorroZaConnection : Connection
    {
        [XmlAttribute]
        public int DevicePort { get; set; }

        [XmlAttribute]
        public PhysicalLayer PhysicalLayer { get; set; }
    }
}
