/*
 * Serializable pair of double coordinates, X and Y, written as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class Point
    {
        [XmlAttribute]
        public Double X { get; set; }
        [XmlAttribute]
        public Double Y { get; set; }
    }
}
