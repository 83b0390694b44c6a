/*
 * Describes one network adapter by its name, description and CIDR address, all stored as XML
 * attributes; the address travels as text through a string shadow property.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class NetworkAdapter
    {
        [XmlIgnore]
        public CidrAddress CidrAddress { get; set; }

        [XmlAttribute("CidrAddress")]
        public string CidrAddressAsString
        {
            get => CidrAddress?.ToString();
            // A null value on either side maps to null, so when CidrAddress is unset the attribute
            // is left out and reading it back gives null again.
            set => CidrAddress = value == null ? null : new CidrAddress(value);
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }
    }
}
