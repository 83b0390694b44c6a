using System;
using System.Windows;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Settings
{
    [Serializable]
    public class WindowSetting
    {
        /// <summary>
        /// Runtime-only flag. It is never written to the settings file.
        /// </summary>
        [XmlIgnore]
        public bool IsHandledOnce { get; set; }

        [XmlElement("IsDetached")]
        public bool IsDetached { get; set; }

        [XmlElement("Location")]
        public Point? Location { get; set; }

        [XmlElement("Size")]
        public Size? Size { get; set; }

        [XmlElement("IsMaximized")]
        public bool? IsMaximized { get; set; }

        /// <summary>
        /// True only when all three values are set.
        /// Save relies on this to skip incomplete entries.
        /// </summary>
        [XmlIgnore]
        public bool HasAllValues { get { return Location != null && Size != null && IsMaximized != null; } }
    }
}
