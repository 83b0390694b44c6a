/*
 * Holds the alarm monitoring settings as they appear in XML, including a nested event logging
 * block. CacheExpirationTime is marked XmlIgnore and is stored instead through a string shadow
 * property.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    [Serializable]
    public class AlarmMonitoringSettings
    {
        public bool Enabled { get; set; }
        public bool ShouldCombineLinkAndFrntDownAlarms { get; set; }

        [XmlIgnore]
        public TimeSpan CacheExpirationTime { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("CacheExpirationTime")]
        public string CacheExpirationTimeAsString
        {
            // Format "G" with the invariant culture turns five minutes into 0:00:05:00.0000000,
            // and TimeSpan.Parse reads that back under the same culture; a malformed element
            // throws during deserialization.
            get { return CacheExpirationTime.ToString("G", CultureInfo.InvariantCulture); }
            set { CacheExpirationTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        public EventLoggingSettings EventLogging { get; set; }
    }
}
