/*
 * Holds the firmware upgrade options stored in the project XML: a retry count and a network
 * stabilization wait. The wait is a TimeSpan that the serializer ignores, so it is written through
 * a string property instead.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    [Serializable]
    public class FirmwareUpgradeSettings
    {
        public int RetryCount { get; set; }

        [XmlIgnore]
        public TimeSpan NetworkStabilizationTime { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("NetworkStabilizationTime")]
        public string NetworkStabilizationTimeAsString
        {
            // Round-trips through the invariant "G" form, so 90 seconds is written as
            // 0:00:01:30.0000000.
            get { return NetworkStabilizationTime.ToString("G", CultureInfo.InvariantCulture); }
            set { NetworkStabilizationTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }
    }
}
