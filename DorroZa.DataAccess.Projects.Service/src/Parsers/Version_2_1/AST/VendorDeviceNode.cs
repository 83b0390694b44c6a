/*
 * Serializable vendor device node that adds a firmware backup version and an optional FRNT mode.
 * The backup version is written as text through its shadow property, with null kept as null in
 * both directions.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class VendorDeviceNode : KnownDeviceNode
    {
        [XmlIgnore]
        public DorroZa.Common.Version FirmwareBackupVersion { get; set; }
        [XmlElement("FirmwareBackupVersion")]
        public String FirmwareBackupVersionAsString { get { return FirmwareBackupVersion == null ? null : FirmwareBackupVersion.ToString(); } set { FirmwareBackupVersion = value == null ? null : DorroZa.Common.Version.Parse(value); } }
        public FrntMode? FRNTMode { get; set; }
    }
}
