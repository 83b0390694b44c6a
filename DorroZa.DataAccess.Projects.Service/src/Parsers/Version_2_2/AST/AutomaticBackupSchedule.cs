using System;
using System.Globalization;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    /// <summary>
    /// Backup schedule stored as strings in invariant culture so that parsing does not depend on
    /// the machine's regional settings.
    /// </summary>
    [Serializable]
    public class AutomaticBackupSchedule
    {
        [XmlIgnore]
        public DateTime StartTime { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("StartTime")]
        public string StartTimeAsString
        {
            // Invariant "G" writes the date as month/day/year with a 24-hour time, and the setter
            // parses it back in that same culture.
            get { return StartTime.ToString("G", CultureInfo.InvariantCulture); }
            set { StartTime = DateTime.Parse(value, CultureInfo.InvariantCulture); }
        }

        [XmlIgnore]
        public TimeSpan Periodicity { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("Periodicity")]
        public string PeriodicityAsString
        {
            get { return Periodicity.ToString("G", CultureInfo.InvariantCulture); }
            // A malformed or missing value makes TimeSpan.Parse throw, which fails deserialization
            // of the whole file.
            set { Periodicity = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        public bool Enabled { get; set; }
    }
}
