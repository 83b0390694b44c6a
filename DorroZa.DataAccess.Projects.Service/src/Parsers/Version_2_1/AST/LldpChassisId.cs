/*
 * Serializable chassis id made of a text value and its type, both written as XML attributes.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class LldpChassisId
    {
        [XmlAttribute]
        public String Value { get; set; }
        [XmlAttribute]
        public LldpChassisIdType Type { get; set; }
    }
}
