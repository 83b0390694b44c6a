/*
 * XML form of one stored syslog line. The timestamp is written as a round-trip "O" attribute and
 * parsed back with RoundtripKind, so its UTC kind survives a save and a load.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace DorroZa.ApplicationServices.Syslog.Persistence
{
    public class MessageDto
    {
        [XmlIgnore]
        public DateTime TimestampUtc { get; set; }

        [XmlAttribute("TimestampUtc")]
        public string TimestampUtcAsString
        {
            get
            {
                return TimestampUtc.ToString("O", CultureInfo.InvariantCulture);
            }
            set
            {
                // ParseExact throws on any attribute text that is not in the "O" layout.
                TimestampUtc = DateTime.ParseExact(value, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }

        [XmlElement("Line")]
        public string Line { get; set; }
    }
}
