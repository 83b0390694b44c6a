/*
 * Serializable connection that adds a device port number and a physical layer, both written as
 * attributes beside Source and Target.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class DorroZaConnection : Connection
    {
        [XmlAttribute]
        public Int32 DevicePort { get; set; }
        [XmlAttribute]
        public PhysicalLayer PhysicalLayer { get; set; }
    }
}
