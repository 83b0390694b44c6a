/*
 * Reads and writes the alarm list as XML in AlarmList.xml inside the project's data directory. The
 * root AlarmList element carries Version 1.0 and NextNumber, and each alarm becomes an Alarm
 * element whose Type attribute names its concrete class. Each alarm serializes and deserializes
 * its own content. A missing file loads as an empty list numbering from 1. A wrong root, a missing
 * or unreadable version, or any version other than 1.0 raises an IOException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Version = System.Version;

using DorroZa.Common;
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms
{
    public class AlarmsSerializer : IAlarmsSerializer
    {
        private readonly IFileSystemService m_fileSystemService;
        private readonly IXmlIo m_xmlIo;

        public AlarmsSerializer(IFileSystemService fileSystemService, IXmlIo xmlIo)
        {
            if (fileSystemService == null)
            {
                throw new ArgumentNullException(nameof(fileSystemService));
            }
            if (xmlIo == null)
            {
                throw new ArgumentNullException(nameof(xmlIo));
            }

            m_fileSystemService = fileSystemService;
            m_xmlIo = xmlIo;
        }

        private string MakeAlarmListPath(IProject project)
        {
            return Path.Combine(project.DataDirectory, "AlarmList.xml");
        }

        public AlarmCollection LoadAlarms(IProject project)
        {
            var path = MakeAlarmListPath(project);
            if (!m_fileSystemService.FileExists(path))
            {
                return new AlarmCollection(1, new IAlarm[0]);
            }

            return LoadAlarms(m_xmlIo.Load(path));
        }

        public void StoreAlarms(IProject project, AlarmCollection alarms)
        {
            m_xmlIo.Save(MakeAlarmListPath(project), ToDocument(alarms));
        }

        private XDocument ToDocument(AlarmCollection alarms)
        {
            var alarmListElement = new XElement("AlarmList",
                new XAttribute("Version", "1.0"),
                new XAttribute("NextNumber", alarms.NextNumber));

            foreach (var alarm in alarms.Entries)
            {
                alarmListElement.Add(ToElement(alarm));
            }

            return new XDocument(alarmListElement);
        }

        private XElement ToElement(IAlarm alarm)
        {
            var alarmElement = new XElement("Alarm");
            // The full type name written here is what ParseAlarm later resolves to recreate the
            // alarm.
            alarmElement.Add(new XAttribute("Type", alarm.GetType().FullName));
            alarm.SerializeTo(alarmElement);
            return alarmElement;
        }

        private AlarmCollection LoadAlarms(XDocument document)
        {
            if (document.Root == null || document.Root.Name != "AlarmList")
            {
                throw new IOException("Corrupt alarm list file (missing AlarmList root element)");
            }
            var versionAttribute = document.Root.Attribute("Version");
            if (versionAttribute == null)
            {
                throw new IOException("Corrupt alarm list file (missing version attribute of root element).");
            }
            Version fileVersion;
            if (!Version.TryParse(versionAttribute.Value, out fileVersion))
            {
                throw new IOException("Corrupt alarm list file (version attribute of root element does not contain a version value).");
            }
            // Only exactly 1.0 is accepted. For example, "1.0.0" parses to Version(1,0,0), which
            // does not equal Version(1,0).
            if (fileVersion != new Version(1, 0))
            {
                throw new IOException("Alarm list version is not understood.");
            }

            return ParseAlarmList(document.Root, fileVersion);
        }

        private AlarmCollection ParseAlarmList(XElement alarmListElement, Version fileVersion)
        {
            // A file without a NextNumber attribute numbers new alarms from 1. A value that is not
            // a valid uint makes uint.Parse throw.
            var nextNumber = 1u; // backwards compatibility
            var nextNumberAttribute = alarmListElement.Attribute("NextNumber");
            if (nextNumberAttribute != null)
            {
                nextNumber = uint.Parse(nextNumberAttribute.Value);
            }

            // The Select is lazy, but the AlarmCollection constructor copies it into a list, so
            // every alarm is parsed here and any parse failure propagates to the caller.
            return new AlarmCollection(nextNumber, alarmListElement.Elements("Alarm").Select(alarmElement => ParseAlarm(alarmElement, fileVersion)));
        }

        private IAlarm ParseAlarm(XElement alarmElement, Version fileVersion)
        {
            var serializedTypeName = alarmElement.Attribute("Type").Value;
            var typeName = GetTypeName(serializedTypeName);
            // The type is looked up only in the executing assembly. Activator.CreateInstance needs
            // a public parameterless constructor on the alarm class.
            var alarmType = Assembly.GetExecutingAssembly().GetType(typeName);
            var alarm = (IAlarm)Activator.CreateInstance(alarmType);
            alarm.DeserializeFrom(alarmElement);
            return alarm;
        }

        private string GetTypeName(string serializedTypeName)
        {
            // Maps type names under DorroZa.Services.Alarms and DorroZa.Models.Services.Alarms
            // onto DorroZa.ApplicationServices.Alarms. For example,
            // DorroZa.Services.Alarms.ConfigurationBaselineDifferenceAlarm resolves to the class
            // in this namespace.
            return serializedTypeName.Replace("DorroZa.Services.Alarms.", "DorroZa.ApplicationServices.Alarms.")
                                     .Replace("DorroZa.Models.Services.Alarms.", "DorroZa.ApplicationServices.Alarms.");
        }
    }
}
