/*
 * A known device node that adds a firmware backup version and an optional FRNT mode. The version
 * is marked XmlIgnore and travels as text through a string property.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class VendorDeviceNode : KnownDeviceNode
    {
        [XmlIgnore]
        public Version FirmwareBackupVersion { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("FirmwareBackupVersion")]
        public string FirmwareBackupVersionAsString
        {
            get => FirmwareBackupVersion?.ToString();
            // Null maps to null in both directions, so the element is left out when there is no
            // backup version and reading that back gives null.
            set => FirmwareBackupVersion = value == null ? null : Version.Parse(value);
        }

        /// <summary>
        /// Nullable, so a project can leave the mode unset instead of being forced to a default
        /// enum value.
        /// </summary>
        public FrntMode? FRNTMode { get; set; }
    }
}
