/*
 * Settings contract for the application: default folders, external tool paths, network view
 * behaviour, scan addresses, window and column layout, and recent projects. IAppSettingsService
 * loads values into an instance of this interface and saves them back from it. Members with only a
 * getter cannot be assigned through this interface.
 */
namespace DorroZa.DataAccess.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Xml.Linq;
    using DorroZa.Common;

    public interface IAppSettings
    {
        string DefaultProjectArchiveFolder { get; set; }

        string DefaultProjectTemplateFolder { get; set; }

        string InstallationFolder { get; }

        string UsersGuidePath { get; }

        XDocument UserDefinedCommands { get; set; }

        string FirmwareFolderPath { get; set; }

        string ExternalEditor { get; set; }

        string LayoutAlgorithmType { get; set; }

        /// <summary>
        /// The event passes no arguments, so a handler has to read DeviceRenderingMode itself to
        /// get the new value.
        /// </summary>
        event Action DeviceRenderingModeChanged;

        string DeviceRenderingMode { get; set; }

        string SshClientPath { get; set; }

        string SshClientParams { get; set; }

        int SnmpTrapItemRetainCount { get; set; }

        IProjectSettings DefaultProjectSettings { get; set; }

        /// <summary>
        /// Get true if the network pans to the device that has been clicked in the 
        /// Device List; otherwise, false
        /// </summary>
        bool PanOnNodeListClick { get; set; }

        /// <summary>
        /// Get true if the network view scrolls to a newly added device
        /// </summary>
        bool AutoScroll { get; set; }

        WindowSetting MainWindowSetting { get; }

        TimeSpan CliGarbageCollectionCycle { get; }

        IPAddress LastIcmpScanRangeStart { get; set; }

        IPAddress LastIcmpScanRangeEnd { get; set; }

        IPAddress LastBaseIPAddress { get; set; }

        IAppWindowSettings WindowSettings { get; }

        IList<string> RecentProjects { get; set; }

        /// <summary>
        /// This is a separate way to add an entry, alongside assigning a whole list through the
        /// RecentProjects setter.
        /// </summary>
        void AddRecentProjects(string project);

        string ExternalDiffviewer { get; set; }

        string VlanPortProjectionMode { get; set; }

        /// <summary>
        /// Nullable, so a splitter with no stored position is told apart from position zero.
        /// </summary>
        int? MainVerticalSplitterPosition { get; set; }

        int? MainHorizontalSplitterPosition { get; set; }

        IDictionary<string, int[]> ColumnSizes { get; set; }

        SshClientType SshClientType { get; set; }

        int CommandRetryCount { get; }

        bool AuthenticatedForSimulation { get; set; }

        /// <summary>
        /// Like DeviceRenderingModeChanged, this event passes no value, so handlers read
        /// ShowUserInterfaceForAdvancedUsers themselves.
        /// </summary>
        event Action ShowUserInterfaceForAdvancedUsersChanged;

        bool ShowUserInterfaceForAdvancedUsers { get; set; }
    }
}
