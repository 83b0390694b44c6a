/*
 * Global preferences for external tools: a firmware folder, an editor, an SSH client and a diff
 * viewer. Each path has a Browse command, and the SSH client type is chosen from SshClientTypes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public interface IGlobalSettingsViewModel
    {
        IEnumerable<SshClientType> SshClientTypes { get; }
        SshClientType SshClientType { get; set; }
        /// <summary>
        /// Read-only and separate from SshClientType, so the view can show PuTTY-specific fields
        /// without comparing enum values itself.
        /// </summary>
        bool SshClientTypeIsPutty { get; }
        bool IsModified { get; }
        string FirmwareFolder { get; set; }
        string ExternalEditor { get; set; }
        string SshClientPath { get; set; }
        string SshClientParams { get; set; }
        string ExternalDiffviewer { get; set; }
        /// <summary>
        /// Switches between the path in ExternalDiffviewer and no external viewer.
        /// </summary>
        bool UseExternalDiffviewer { get; set; }
        bool ShowUserInterfaceForAdvancedUsers { get; set; }
        ICommand BrowseForFirmwareFolder { get; }
        ICommand BrowseForExternalEditor { get; }
        ICommand BrowseForSshClient { get; }
        ICommand BrowseForExternalDiffviewer { get; }
    }
}
