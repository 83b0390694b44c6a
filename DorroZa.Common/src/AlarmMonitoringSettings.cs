/*
 * Holds alarm monitoring options in a form XmlSerializer can read and write, with a nested group
 * for event logging. The constructor sets the defaults: everything disabled, 1000 lines per CSV
 * file, no export directory and a one-day cache expiration. Both classes compare by value over all
 * of their properties. Their hash codes combine the same properties, so equal instances hash
 * alike.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.Common
{
    public class AlarmMonitoringSettings
    {
        public AlarmMonitoringSettings()
        {
            Enabled = false;
            ShouldCombineLinkAndFrntDownAlarms = false;
            EventLogging = new EventLoggingSettings
            {
                Enabled = false,
                LinesPerCsvFile = 1000,
                ExportDirectoryPath = null,
            };
            CacheExpirationTime = TimeSpan.FromDays(1);
        }


        [XmlElement("Enabled")]
        public bool Enabled { get; set; }

        [XmlElement("ShouldCombineLinkAndFrntDownAlarms")]
        public bool ShouldCombineLinkAndFrntDownAlarms { get; set; }

        /// <summary>
        /// XmlIgnore keeps the TimeSpan itself out of the XML. Its value is written and read as
        /// text through CacheExpirationTimeAsString instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan CacheExpirationTime { get; set; }

        /// <summary>
        /// Uses the invariant general long format, so one day is written as 1:00:00:00.0000000 and
        /// parses back the same on any machine locale. Text that cannot be parsed makes
        /// TimeSpan.Parse throw during deserialization.
        /// </summary>
        [XmlElement("CacheExpirationTime")]
        public string CacheExpirationTimeAsString
        {
            get { return CacheExpirationTime.ToString("G", System.Globalization.CultureInfo.InvariantCulture); }
            set { CacheExpirationTime = TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture); }
        }

        [XmlElement("EventLogging")]
        public EventLoggingSettings EventLogging { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so a subclass instance never equals a base instance,
            // even when their values agree.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((AlarmMonitoringSettings)obj);
        }

        /// <summary>
        /// EventLogging is compared with object.Equals, which counts two null groups as equal and
        /// otherwise calls the nested class's override.
        /// </summary>
        protected bool Equals(AlarmMonitoringSettings other)
        {
            return Enabled == other.Enabled &&
                   ShouldCombineLinkAndFrntDownAlarms == other.ShouldCombineLinkAndFrntDownAlarms &&
                   CacheExpirationTime.Equals(other.CacheExpirationTime) &&
                   Equals(EventLogging, other.EventLogging);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next property. Unchecked lets the
                // multiplication wrap instead of throwing on overflow, and a null EventLogging
                // contributes 0.
                var hashCode = Enabled.GetHashCode();
                hashCode = (hashCode * 397) ^ ShouldCombineLinkAndFrntDownAlarms.GetHashCode();
                hashCode = (hashCode * 397) ^ CacheExpirationTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (EventLogging?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Event logging options, serialized under the EventLogging element.
        /// </summary>
        public class EventLoggingSettings
        {
            [XmlElement("Enabled")]
            public bool Enabled { get; set; }

            [XmlElement("LinesPerCsvFile")]
            public int LinesPerCsvFile { get; set; }

            [XmlElement("ExportDirectoryPath")]
            public string ExportDirectoryPath { get; set; }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((EventLoggingSettings)obj);
            }

            protected bool Equals(EventLoggingSettings other)
            {
                // string.Equals here is ordinal and case-sensitive, and two null paths count as
                // equal.
                return Enabled == other.Enabled && LinesPerCsvFile == other.LinesPerCsvFile && string.Equals(ExportDirectoryPath, other.ExportDirectoryPath);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Enabled.GetHashCode();
                    // The int is mixed in directly as its own hash.
                    hashCode = (hashCode * 397) ^ LinesPerCsvFile;
                    hashCode = (hashCode * 397) ^ (ExportDirectoryPath?.GetHashCode() ?? 0);
                    return hashCode;
                }
            }
        }
    }
}
