/*
 * Rekeys a loaded project's side files from chassis ids or MAC addresses to device Guids. Upgrade
 * runs three passes that each read only the project and touch separate files. The first rewrites
 * clip-art associations in an XML file, the second renames device attachment folders, and the
 * third renames or deletes configuration backup folders. Each pass finds devices among the
 * project's device nodes and uses the Guid's hyphenated "D" form as the new key. All file access
 * goes through the injected file system and XML services.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1
{
    public class Upgrader : IProjectUpgrader
    {
        /// <summary>
        /// Both services are required; a null for either throws ArgumentNullException before
        /// anything is stored.
        /// </summary>
        public Upgrader(IFileSystemService fileSystemService, IXmlIo xmlIo)
        {
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (xmlIo == null) throw new ArgumentNullException("xmlIo");
            m_fileSystemService = fileSystemService;
            m_xmlIo = xmlIo;
        }

        public void Upgrade(IProject project, String workingDirectory)
        {
            UpgradeClipArts(project, workingDirectory);
            UpgradeDeviceAttachments(project, workingDirectory);
            UpgradeConfigurationBackups(project, workingDirectory);
        }

        /// <summary>
        /// Returns at once when the Cliparts folder is absent. Otherwise it rewrites every
        /// Association element in Associations.xml. Each element gets a DeviceId attribute in place
        /// of its chassis id attributes when a matching device exists, and is removed when none
        /// does.
        /// </summary>
        private void UpgradeClipArts(IProject project, String workingDirectory)
        {
            String clipartsDirectory = Path.Combine(workingDirectory, "Cliparts");
            String associationsXmlFile = Path.Combine(clipartsDirectory, "Associations.xml");
            if (!m_fileSystemService.DirectoryExists(clipartsDirectory))
                return;

            XDocument associationsXml = m_xmlIo.Load(associationsXmlFile);
            Boolean saveNeeded = false;
            // ToList takes a snapshot because elements are removed from the tree inside the loop,
            // which would disturb a live Elements enumeration.
            foreach (XElement association in associationsXml.Root.Elements("Association").ToList())
            {
                // A missing attribute makes .Value throw, and so does a type name that Enum.Parse
                // does not know.
                var chassisIdType = (LldpChassisIdType)Enum.Parse(typeof(LldpChassisIdType), association.Attribute("ChassisIdType").Value);
                var chassisIdValue = association.Attribute("ChassisIdValue").Value;
                var chassisId = new LldpChassisId(chassisIdType, chassisIdValue);
                association.Attribute("ChassisIdType").Remove();
                association.Attribute("ChassisIdValue").Remove();

                // The static Equals returns false when a device's ChassisId is null, so such
                // devices never match.
                IDeviceNode device = project.PhysicalNetwork.Nodes.OfType<IDeviceNode>().FirstOrDefault(n => Equals(chassisId, n.ChassisId));
                if (device != null)
                {
                    // Device was found in the project, so add the device's ID to the association node
                    association.Add(new XAttribute("DeviceId", device.Id.ToString("D")));
                }
                else
                {
                    // Device was NOT found in the project, so do not save the device ID
                    association.Remove();
                }
                // Set for every element processed, so the file is saved exactly when it held at
                // least one Association.
                saveNeeded = true;
            }

            // If we modified the Xml, make sure we save it
            if (saveNeeded)
                m_xmlIo.Save(associationsXmlFile, associationsXml);
        }

        private void UpgradeDeviceAttachments(IProject project, String workingDirectory)
        {
            // Devices without a chassis id are skipped because the old folder name is built from
            // it.
            foreach (IDeviceNode device in project.PhysicalNetwork.Nodes.OfType<IDeviceNode>().Where(n => n.ChassisId != null))
            {
                String oldAttachmentDirectory = GetOldAttachmentDirectory(device, workingDirectory);
                // When two devices share a chassis id, the first one moves the folder and the
                // second finds nothing left to move.
                if (m_fileSystemService.DirectoryExists(oldAttachmentDirectory))
                {
                    m_fileSystemService.MoveDirectory(oldAttachmentDirectory, GetNewAttachmentDirectory(device, workingDirectory));
                }
            }
        }

        private String GetOldAttachmentDirectory(IDeviceNode device, String workingDirectory)
        {
            return Path.Combine(workingDirectory, "Data", "DeviceAttachments", MakeOldFileSystemSafeDirectoryName(device));
        }

        private String GetNewAttachmentDirectory(IDeviceNode device, String workingDirectory)
        {
            return Path.Combine(workingDirectory, "Data", "DeviceAttachments", MakeNewFileSystemSafeDirectoryName(device));
        }

        private String MakeNewFileSystemSafeDirectoryName(IDeviceNode device)
        {
            return device.Id.ToString("D");
        }

        /// <summary>
        /// Replaces each character that is invalid in file names with % plus its uppercase hex
        /// code, without padding. For example, "a/b" becomes "a%2Fb" and character 1 becomes "%1".
        /// The replacements contain only %, digits and A to F, so later passes never change them.
        /// The output must match the existing folder names exactly for the lookup to find them.
        /// </summary>
        private String MakeOldFileSystemSafeDirectoryName(IDeviceNode device)
        {
            var sb = new System.Text.StringBuilder(device.ChassisId.Value);    //first get the chassis id value, not affected by filtering

            foreach (char ch in Path.GetInvalidFileNameChars())
            {
                sb.Replace(ch.ToString(), EscapeChar(ch)); //then filter each known char escaping each
            }
            return sb.ToString();
        }

        private String EscapeChar(Char ch)
        {
            return String.Format("%{0:X}", (Int32)ch);
        }

        private void UpgradeConfigurationBackups(IProject project, String workingDirectory)
        {
            // Only subfolders named as six hyphen-separated pairs of hex digits, in either case,
            // are handled. Other folders, including ones already renamed to a Guid, are left
            // alone.
            String configBackupDirectory = Path.Combine(workingDirectory, "Configuration Backups");
            foreach (String subFolder in m_fileSystemService.EnumerateDirectories(configBackupDirectory).Where(n => s_macAddressRegex.IsMatch(Path.GetFileName(n))))
            {
                Boolean migrated = false;
                // Each hyphen becomes a colon before the name is parsed as a MAC address.
                var deviceMacAsString = Path.GetFileName(subFolder).Replace("-", ":");
                MacAddress deviceMac;
                if (MacAddress.TryParse(deviceMacAsString, out deviceMac))
                {
                    LldpChassisId chassisIdOfDevice = LldpChassisId.MacAddress(deviceMac);
                    IDeviceNode device = project.PhysicalNetwork.Nodes.OfType<IDeviceNode>().FirstOrDefault(d => d.ChassisId == chassisIdOfDevice);
                    if (device != null)
                    {
                        // Device was found in the project so move the backup to the new DorroZa 2.1 directory name
                        String newDirectory = Path.Combine(configBackupDirectory, device.Id.ToString("D"));
                        m_fileSystemService.MoveDirectory(subFolder, newDirectory);
                        migrated = true;
                    }
                }
                // The folder is deleted when its name does not parse as a MAC address or when no
                // device has that MAC as its chassis id.
                if (!migrated)
                    m_fileSystemService.DeleteDirectory(subFolder, true);
            }
        }
        private readonly IFileSystemService m_fileSystemService;
        private readonly IXmlIo m_xmlIo;
        private static readonly Regex s_macAddressRegex = new Regex(@"^[0-9a-f]{2}-[0-9a-f]{2}-[0-9a-f]{2}-[0-9a-f]{2}-[0-9a-f]{2}-[0-9a-f]{2}$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    }
}
