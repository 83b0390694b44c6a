/*
 * Serializable baseline of a known device; its backup baseline is stored as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class DeviceBaseline
    {
        [XmlAttribute]
        public String BackupBaseline { get; set; }
    }
}
