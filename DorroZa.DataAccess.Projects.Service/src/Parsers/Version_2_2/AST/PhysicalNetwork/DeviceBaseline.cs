using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    /// <summary>
    /// Baseline stored in the file as a single attribute string.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class DeviceBaseline
    {
        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        // This setter is technically used by XmlSerializer, which uses runtime reflection.
        [XmlAttribute]
        public string BackupBaseline { get; set; }
    }
}
