/*
 * Serializable adapter entry with a name, a description and a CIDR address, all written as
 * attributes. The address goes through its string shadow, which maps null to null and otherwise
 * builds a CidrAddress from the text.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class NetworkAdapter
    {
        [XmlIgnore]
        public CidrAddress CidrAddress { get; set; }
        [XmlAttribute("CidrAddress")]
        public String CidrAddressAsString { get { return CidrAddress == null ? null : CidrAddress.ToString(); } set { CidrAddress = value == null ? null : new CidrAddress(value); } }
        [XmlAttribute]
        public String Name { get; set; }
        [XmlAttribute]
        public String Description { get; set; }
    }
}
