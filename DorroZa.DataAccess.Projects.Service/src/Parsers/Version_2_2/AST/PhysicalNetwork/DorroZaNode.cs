/*
 * A physical node that adds nothing beyond ReferenceId and Position except its own XML type.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class DorroZaNode : NetworkNode
    {
    }
}
