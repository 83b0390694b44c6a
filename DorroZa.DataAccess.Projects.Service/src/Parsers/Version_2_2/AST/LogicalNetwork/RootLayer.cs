/*
 * The top layer of a logical network; it adds nothing to AbstractLayer except its own XML type.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    public class RootLayer : AbstractLayer
    {
    }
}
