/*
 * Serializable alarm monitoring options. The cache expiration time goes into XML as a
 * CacheExpirationTime element holding invariant "G" TimeSpan text. For example, five minutes is
 * written as 0:00:05:00.0000000. On load, text that TimeSpan.Parse cannot read throws.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class AlarmMonitoringSettings
    {
        public Boolean Enabled { get; set; }
        public Boolean ShouldCombineLinkAndFrntDownAlarms { get; set; }
        [XmlIgnore]
        public TimeSpan CacheExpirationTime { get; set; }
        [XmlElement("CacheExpirationTime")]
        public String CacheExpirationTimeAsString { get { return CacheExpirationTime.ToString("G", System.Globalization.CultureInfo.InvariantCulture); } set { CacheExpirationTime = TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture); } }
        public EventLoggingSettings EventLogging { get; set; }
    }
}
