/*
 * Declares what a project offers: its physical network; its working, attachment, data and backup
 * directories; settings whose replacement raises SettingsChanged with two settings objects; a file
 * name, name and password; and a dirty flag. Logical networks are created and destroyed through
 * the project, which lists them and has created and destroyed events that carry the project and
 * the network.
 */
using System;
using System.Collections.Generic;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;
using PhysicalNetworkInterfaces = DorroZa.Models.PhysicalNetwork;
using LogicalNetwork = DorroZa.Models.LogicalNetwork;
using Common = DorroZa.Common;
using LogicalNetworkInterfaces = DorroZa.Models.LogicalNetwork;

namespace DorroZa.Models
{
    public interface IProject
    {
        PhysicalNetworkInterfaces.INetwork PhysicalNetwork { get; }

        string WorkingDirectory { get; }
        string ProjectAttachmentsDirectory { get; }
        string DeviceAttachmentsRootDirectory { get; }
        string GetAttachmentDirectory(PhysicalNetworkInterfaces.IDeviceNode device);
        string DataDirectory { get; }
        string BackupDirectory { get; }

        event Action<Common.IProjectSettings, Common.IProjectSettings> SettingsChanged;

        Common.IProjectSettings Settings { get; set; }

        string FileName { get; set; }

        string Name { get; }

        string Password { get; set; }

        bool HasValidName { get; }

        event Action IsDirtyChanged;

        /// <summary>
        /// IsDirtyChanged passes no arguments, so handlers must read IsDirty to learn the new
        /// state.
        /// </summary>
        bool IsDirty { get; set; }

        bool IsPasswordProtected { get; }

        event Action<IProject, LogicalNetworkInterfaces.INetwork> LogicalNetworkCreated;

        event Action<IProject, LogicalNetworkInterfaces.INetwork> LogicalNetworkDestroyed;

        IEnumerable<LogicalNetworkInterfaces.INetwork> LogicalNetworks { get; }

        LogicalNetwork.INetwork CreateLogicalNetwork([Escape] string name);

        void DestroyLogicalNetwork(LogicalNetwork.INetwork logicalNetwork);
    }
}
