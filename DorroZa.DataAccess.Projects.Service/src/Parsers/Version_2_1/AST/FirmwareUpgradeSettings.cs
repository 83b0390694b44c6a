/*
 * Serializable firmware upgrade options: a retry count and a network stabilization wait. The wait
 * is written as invariant "G" TimeSpan text through its string shadow, and it is parsed back the
 * same way, throwing on unreadable text.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class FirmwareUpgradeSettings
    {
        public Int32 RetryCount { get; set; }
        [XmlIgnore]
        public TimeSpan NetworkStabilizationTime { get; set; }
        [XmlElement("NetworkStabilizationTime")]
        public String NetworkStabilizationTimeAsString { get { return NetworkStabilizationTime.ToString("G", System.Globalization.CultureInfo.InvariantCulture); } set { NetworkStabilizationTime = TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture); } }
    }
}
