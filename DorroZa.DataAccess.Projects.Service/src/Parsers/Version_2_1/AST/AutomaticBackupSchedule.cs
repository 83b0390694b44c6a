/*
 * Serializable backup schedule holding a start time, a repeat period and an on/off switch. Both
 * time values pass through string shadow properties, so the XML holds invariant "G" text rather
 * than the serializer's own formats. The start time text carries no time-zone part, and unreadable
 * text makes the parse throw on load.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class AutomaticBackupSchedule
    {
        [XmlIgnore]
        public DateTime StartTime { get; set; }
        [XmlElement("StartTime")]
        public String StartTimeAsString { get { return StartTime.ToString("G", System.Globalization.CultureInfo.InvariantCulture); } set { StartTime = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture); } }
        [XmlIgnore]
        public TimeSpan Periodicity { get; set; }
        [XmlElement("Periodicity")]
        public String PeriodicityAsString { get { return Periodicity.ToString("G", System.Globalization.CultureInfo.InvariantCulture); } set { Periodicity = TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture); } }
        public Boolean Enabled { get; set; }
    }
}
