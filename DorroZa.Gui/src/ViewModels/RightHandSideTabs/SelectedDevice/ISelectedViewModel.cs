using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice
{
    //
    // Provides an immutable view model of the device stored in Asset Inventory.
    // as to adhere by the intended overall context of the "selected device" tab.
    //
    // Taldevik and non-taldevik devices both share the same tab, but the stuff
    // that appears within it differs on both.

    public interface ISelectedViewModel : IDisposable
    {
        /// <summary>
        /// Reloads ConfigurationBackups and raises ConfigurationBackupsUpdated.
        /// </summary>
        void UpdateConfigurationFileList();

        INetworkNode NodeModel { get; }

        // Single Device
        string Hostname { get; }
        string IPAddress { get; }
        string Netmask { get; }
        string LldpChassisIdLabel { get; }
        string LldpChassisIdText { get; }

        string Family { get; }
        string Model { get; }
        string SerialNumber { get; }
        /// <summary>
        /// Version of the running firmware; the backup version is the second image.
        /// </summary>
        DorroZa.Common.Version FirmwareVersion { get; }
        DorroZa.Common.Version FirmwareBackupVersion { get; }

        string Location { get; }
        string AvailableMemoryWithUnit { get; } // i.e. memory converted to M or K amounts.
        /// <summary>
        /// Nullable because the device may not report load; null means unknown, not zero.
        /// </summary>
        int? CpuUsage1 { get; }
        int? CpuUsage5 { get; }
        int? CpuUsage15 { get; }
        string LoadAverage { get; }
        string DefaultGateway { get; }
        FrntMode? FRNTMode { get; }
        string ChassisTemperatureInCelsius { get; }
        /// <summary>
        /// Null when the device gives no uptime.
        /// </summary>
        long? SystemUptime { get; }

        // Three Gee Related

        string Status { get; }
        string SelfTest { get; }

        string OperatingMode { get; }
        string NetworkRegistration { get; }

        /// <summary>
        /// The mobile fields below apply only when IsThreeGeeDevice is true.
        /// </summary>
        int? RfLevel { get; }
        string NetworkProvider { get; }
        string NetworkCellLocationId { get; }
        string NetworkCellId { get; }

        string PacketNetworkConnectionState { get; }
        int? PacketNetworkCurrentSessionTime { get; }
        int? PacketNetworkTotalSessionTime { get; }

        string CsdNetworkConnectionState { get; }
        int? CsdNetworkSessions { get; }
        int? CsdNetworkCurrentSessionTime { get; }
        int? CsdNetworkTotalSessionTime { get; }

        bool IsThreeGeeDevice { get; }

        // Config info

        // BackupConfigList
        ObservableCollection<ConfigurationInfoViewModel> ConfigurationBackups { get; }

        // LastBackup
        string LastBackup { get; }

        // TaldeVik?
        bool IsTaldeVik { get; }

        /// <summary>
        /// The backup that restore, delete, edit, export and diff act on.
        /// </summary>
        ConfigurationInfoViewModel SelectedConfiguration { get; set; }

        ICommand BackupConfig { get; }
        ICommand RestoreConfig { get; }
        ICommand DeleteConfig { get; }
        ICommand EditConfig { get; }
        ICommand ImportConfig { get; }
        ICommand ExportConfig { get; }
        ICommand RefreshList { get; }
        /// <summary>
        /// DiffRunning compares the selected backup with the running configuration.
        /// </summary>
        ICommand DiffConfig { get; }
        ICommand DiffRunning { get; }

        // Power supplies
        string SumAlarm { get; }
        string Power1 { get; }
        string Power2 { get; }

        // Attachments View-Model
        DeviceAttachments.IViewModel DeviceAttachments { get; }
        CommunicationDetails.IViewModel CommunicationDetails { get; }

        event Action ConfigurationBackupsUpdated;
    }
}
