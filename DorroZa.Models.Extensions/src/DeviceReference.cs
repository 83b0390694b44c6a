/*
 * Builds an immutable snapshot of a device's identity, addressing, credentials, firmware and
 * vendor data. A node-based constructor reads these from an IDeviceNode and lets the caller
 * override the address and netmask. The static From method lets callers supply any subset
 * directly. Both routes end in one private constructor, which also derives the per-device backup
 * folder from the project.
 */
using System;
using System.IO;
using System.Net;

using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

using Version = DorroZa.Common.Version;

namespace DorroZa.Models.Extensions
{
    public class DeviceReference : IDeviceReference
    {
        /// <summary>
        /// An override replaces the node's value only when it is non-null, so passing just an
        /// address still keeps the node's netmask. The node and its Network must be non-null
        /// because Network.Project is dereferenced. Architecture, Platform and Product are filled
        /// only for nodes that also implement IVendorDeviceNode; for any other node all three are
        /// null.
        /// </summary>
        public DeviceReference(IDeviceNode deviceNode, IPAddress overrideAddress = null, IPAddress overrideNetmask = null)
            : this(
                id: deviceNode.Id,
                ipAddress: overrideAddress ?? deviceNode.IPAddress,
                netmask: overrideNetmask ?? deviceNode.Netmask,
                chassisId: deviceNode.ChassisId,
                adminPassword: deviceNode.EffectiveAdminPassword,
                snmpReadCommunity: deviceNode.EffectiveSnmpReadCommunity,
                firmwareVersion: deviceNode.FirmwareVersion,
                hostname: deviceNode.Hostname,
                location: deviceNode.Location,
                family: deviceNode.Family,
                model: deviceNode.Model,
                project: deviceNode.Network.Project,
                architecture: (deviceNode as IVendorDeviceNode)?.Architecture,
                platform: (deviceNode as IVendorDeviceNode)?.Platform,
                product: (deviceNode as IVendorDeviceNode)?.Product
            ) { }

        public Guid Id { get; }
        public IPAddress IpAddress { get; }
        public IPAddress Netmask { get; }
        public LldpChassisId ChassisId { get; }
        public string AdminPassword { get; }
        public string SnmpReadCommunity { get; }
        public Version FirmwareVersion { get; }
        public string Hostname { get; }
        public string Location { get; }
        public string Family { get; }
        public string Model { get; }
        /// <summary>
        /// Null when no project was given; otherwise the project's backup root joined with a folder
        /// named after Id.
        /// </summary>
        public string BackupDirectory { get; }
        public string Architecture { get; }
        public string Platform { get; }
        public string Product { get; }

        private DeviceReference(Guid id, IPAddress ipAddress, IPAddress netmask, LldpChassisId chassisId,
                string adminPassword, string snmpReadCommunity, Version firmwareVersion, string hostname, string location, string family,
                string model, IProject project, string architecture, string platform, string product)
        {
            this.Id = id;
            this.IpAddress = ipAddress;
            this.Netmask = netmask;
            this.ChassisId = chassisId;
            this.AdminPassword = adminPassword;
            this.SnmpReadCommunity = snmpReadCommunity;
            this.FirmwareVersion = firmwareVersion;
            this.Hostname = hostname;
            this.Location = location;
            this.Family = family;
            this.Model = model;
            this.Architecture = architecture;
            this.Platform = platform;
            this.Product = product;

            // With no project there is no backup root to combine, so BackupDirectory is left null.
            if (project != null)
                BackupDirectory = DeviceBackupFolder(project.BackupDirectory, id);
        }

        /// <summary>
        /// Every argument is optional, so a caller can build a partial reference, for example from
        /// only an address; unset values stay null and Id becomes Guid.Empty.
        /// </summary>
        public static IDeviceReference From(Guid id = default(Guid), IPAddress ipAddress = null,
            LldpChassisId chassisId = null, string adminPassword = null, string snmpReadCommunity = null,
            Version firmwareVersion = null, string hostname = null, string location = null, string family = null,
            string model = null, IProject project = null, string architecture = null, string platform = null,
            string product = null, IPAddress netmask = default(IPAddress))
        {
            return new DeviceReference(id: id, ipAddress: ipAddress, netmask: netmask, chassisId: chassisId,
                adminPassword: adminPassword, snmpReadCommunity: snmpReadCommunity, firmwareVersion: firmwareVersion,
                hostname: hostname, location: location, family: family, model: model, project: project, architecture: architecture,
                platform: platform, product: product);
        }

        private string DeviceBackupFolder(string backupRoot, Guid id)
        {
            // The "D" format writes the 32 hex digits hyphenated in 8-4-4-4-12 groups without
            // braces, so a given Id always maps to the same folder name.
            var folderName = id.ToString("D");
            return Path.Combine(backupRoot, folderName);
        }
    }
}
