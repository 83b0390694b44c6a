/*
 * A WPF view model for a firmware upgrade tab. The user picks a firmware image from a database
 * list, sets options (backup image slot, parallel or sequential run, HTTP(S) upload or FTP with a
 * server IP, config backup) and fills a device list. The list view model calls back into
 * AnalyzeIssues for each device, and any setter that changes the analysis asks the list to
 * reanalyze. DoUpdate runs its checks and confirmations, then DoUpgradeFirmware starts the service
 * task. A CancellationTokenSource is non-null only while that task runs; it drives
 * IsUpgradeInProgress and abort, and a continuation on the UI thread clears it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

using DorroZa.Services;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.FirmwareUpgrade;
using DorroZa.ApplicationServices;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Common;
using System.Windows;
using DorroZa.Models.PhysicalNetwork;
using VendorBranding;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.FirmwareUpgrade
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly IFirmwareDatabase m_firmwareDatabase;
        private readonly IDialogService m_dialogService;
        /// <summary>
        /// Read directly by the issue analysis; it is written only through SelectedFirmware, so
        /// every change also triggers reanalysis.
        /// </summary>
        private FirmwareFile m_selectedFirmware;
        /// <summary>
        /// When true, the analysis compares against the device's backup firmware version instead of
        /// its running version, and only IVendorDeviceNode devices qualify.
        /// </summary>
        private bool m_secondary;
        /// <summary>
        /// Defaults to true, so the HTTP(S) capability check applies and CanUpdate does not require
        /// a valid ServerIP until the user switches this off.
        /// </summary>
        private bool m_upload = true;
        /// <summary>
        /// Set once the user confirms an abort and cleared when the run ends or fails to start; it
        /// disables AbortUpdate so a second abort cannot be requested.
        /// </summary>
        private bool m_isAborting;

        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IService m_firmwareService;
        private readonly IGlobalState m_globalState;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        /// <summary>
        /// Local interfaces are enumerated only on the first read of LocalAddresses and then
        /// cached, so addresses added later do not appear.
        /// </summary>
        private readonly Lazy<ObservableCollection<String>> m_localAddresses;
        /// <summary>
        /// Kept as a single instance, unlike the other commands, so that RaiseCanExecuteChanged
        /// reaches the command the UI is bound to.
        /// </summary>
        private readonly RelayCommand m_updateFirmware;

        /// <summary>
        /// Non-null exactly from the start of a run until its continuation (or the catch block)
        /// disposes it; IsUpgradeInProgress is derived from this.
        /// </summary>
        private System.Threading.CancellationTokenSource m_cancel;

        public ViewModel(
            ISortableDeviceListViewModel listViewModel,
            IFirmwareDatabase firmwareDatabase,
            IDialogService dialogService,
            IMessenger messenger,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IService firmwareService,
            ILocalInterface localInterfaceService,
            IGlobalState globalState,
            IVendor vendor,
            IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (listViewModel == null) throw new ArgumentNullException("listViewModel");
            if (firmwareDatabase == null) throw new ArgumentNullException("firmwareDatabase");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (messenger == null) throw new ArgumentNullException("messenger");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (firmwareService == null) throw new ArgumentNullException("firmwareService");
            if (localInterfaceService == null) throw new ArgumentNullException("localInterfaceService");
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            m_dialogService = dialogService;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_firmwareService = firmwareService;
            m_globalState = globalState;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;

            ListVM = listViewModel;

            m_firmwareDatabase = firmwareDatabase;
            // The handler is attached before the request so the completion is not missed;
            // AvailableFirmwares stays null until it arrives.
            m_firmwareDatabase.GetImageListCompleted += firmwareDatabase_GetImageListCompleted;
            m_firmwareDatabase.GetImageListAsync(null);
            BackupConfigBeforeUpgrade = true;
            m_updateFirmware = new RelayCommand(DoUpdate, CanUpdate);
            // The list view model calls this delegate per device whenever it reanalyzes, so this
            // view model's options feed every device's issue list.
            ListVM.AnalyzeIssues = AnalyzeIssues;

            m_localAddresses = new Lazy<ObservableCollection<string>>(() =>
            {
                var addresses =
                    from i in localInterfaceService.Enumerate()
                    from a in i.Addresses
                    orderby ToUnsignedInt(a.IpAddress)
                    select a.IpAddress.ToString();

                return new ObservableCollection<string>(addresses);
            });
        }

        private static uint ToUnsignedInt(IPAddress address)
        {
            uint ret = 0;
            ret += address.GetAddressBytes()[3];
            ret += ((uint) address.GetAddressBytes()[2]) << 8;
            ret += ((uint) address.GetAddressBytes()[1]) << 16;
            ret += ((uint) address.GetAddressBytes()[0]) << 24;
            return ret;
        }

        /// <summary>
        /// An iterator, so the body runs only when the caller enumerates it; it yields at most one
        /// issue, and the can-execute refresh of UpdateFirmware happens once enumeration passes the
        /// end.
        /// </summary>
        private IEnumerable<Issue> AnalyzeIssues(IKnownDeviceNode deviceNode)
        {
            string message;
            IssueCode issueCode;
            if (!AnalyzeSelectedFirmwareAgainstNode(deviceNode, out issueCode, out message))
            {
                yield return new Issue
                {
                    Code = issueCode,
                    Message = message
                };
            }
            m_updateFirmware.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: transport support, firmware
        /// chosen, firmware version known, backup slot support, device version known, downgrade,
        /// major change, minor jump. Only when all pass does it return true with NoIssue.
        /// </summary>
        private bool AnalyzeSelectedFirmwareAgainstNode(IKnownDeviceNode deviceNode, out IssueCode issueCode, out string message)
        {
            issueCode = IssueCode.NoIssue;
            message = null;
            // The transport check comes before the firmware check, so an incapable device shows an
            // Error even while no firmware is selected.
            if (Upload)
            {
                if (!m_vendor.Devices.Capabilities.SupportsFirmwareUpgradeViaHttp(m_deviceDescriptionFactory.Create(deviceNode)))
                {
                    issueCode = IssueCode.Error;
                    message = "Does not support upgrade via HTTP(S).";
                    return false;
                }
            }
            else
            {
                if (!m_vendor.Devices.Capabilities.SupportsFirmwareUpgradeViaFtp(m_deviceDescriptionFactory.Create(deviceNode)))
                {
                    issueCode = IssueCode.Error;
                    message = "Does not support upgrade via FTP.";
                    return false;
                }
            }

            // No selection is reported as Information rather than an error, as the user simply has
            // not picked a file yet.
            if (m_selectedFirmware == null)
            {
                issueCode = IssueCode.Information;
                message = "Select firmware file.";
                return false;
            }

            if (m_selectedFirmware.Version == null || !m_selectedFirmware.Version.IsValid)
            {
                issueCode = IssueCode.Warning;
                message = "Don't know version of selected firmware file.";
                return false;
            }

            bool checkingSecondaryVersion = m_secondary;
            // Backup versions are only exposed by IVendorDeviceNode, so any other node type fails
            // here when the backup slot is targeted.
            if (checkingSecondaryVersion && !(deviceNode is IVendorDeviceNode))
            {
                issueCode = IssueCode.Error;
                message = "Device does not support backup firmwares.";
                return false;
            }

            DorroZa.Common.Version deviceRunningVersion = checkingSecondaryVersion
                ? ((IVendorDeviceNode)deviceNode).FirmwareBackupVersion
                : deviceNode.FirmwareVersion;

            if (deviceRunningVersion == null || !deviceRunningVersion.IsValid)
            {
                issueCode = IssueCode.Warning;
                message = "Cannot understand version of currently running firmware.";
                return false;
            }
            
            // Only the sign matters: negative means the selected image is older than the device's,
            // positive newer, zero equal.
            int versionCheck = m_selectedFirmware.Version.CompareTo(deviceRunningVersion);
            bool downgrade = versionCheck < 0;
            bool upgrade = versionCheck > 0;

            if (downgrade)
            {
                issueCode = IssueCode.Warning;
                message = "Operation will downgrade device.";
                return false;
            }

            // Equal versions fall through to true, so reinstalling the same version raises no
            // issue. Example: device 3.4 with image 3.5 passes; 3.6 warns (minor diff 2); 4.0
            // warns (major diff 1).
            if (upgrade)
            {
                int majorDiff = m_selectedFirmware.Version.Major - deviceRunningVersion.Major;
                if (majorDiff != 0)
                {
                    issueCode = IssueCode.Warning;
                    message = "Operation will perform a platform generation upgrade.";
                    return false;
                }

                // Reached only when the major numbers match, so only the minor step is measured;
                // changes below minor level never warn here.
                int minorDiff = m_selectedFirmware.Version.Minor - deviceRunningVersion.Minor;
                if (minorDiff > 1)
                {
                    issueCode = IssueCode.Warning;
                    message = "Operation will upgrade more than one feature release step.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The first read triggers the lazy interface enumeration.
        /// </summary>
        public ObservableCollection<string> LocalAddresses {
            get { return m_localAddresses.Value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<FirmwareFile> m_availableFirmwares;

        public ISortableDeviceListViewModel ListVM { get; private set; }

        public ObservableCollection<FirmwareFile> AvailableFirmwares
        {
            get
            {
                return m_availableFirmwares;
            }
            set
            {
                // ObservableCollection compares by reference, so every new collection from the
                // database replaces the old one and raises the change.
                if (Object.Equals(m_availableFirmwares, value)) return;
                m_availableFirmwares = value;
                RaisePropertyChanged("AvailableFirmwares");
            }
        }

        public FirmwareFile SelectedFirmware
        {
            get
            {
                return (FirmwareFile) this.m_selectedFirmware;
            }
            set
            {
                if (Object.Equals(this.m_selectedFirmware, value))
                    return;

                this.m_selectedFirmware = value;
                RaisePropertyChanged("SelectedFirmware");

                // The selected image feeds the version checks, so every device's issues must be
                // recomputed.
                ListVM.ReanalyzeIssues();
            }
        }

        public bool Secondary
        {
            get
            {
                return m_secondary;
            }
            set
            {
                if (m_secondary == value) return;

                m_secondary = value;
                RaisePropertyChanged("Secondary");

                ListVM.ReanalyzeIssues();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_parallel;

        /// <summary>
        /// Not part of the issue analysis, so no reanalysis; it only affects the network connection
        /// check in DoUpdate and which service method runs.
        /// </summary>
        public bool Parallel
        {
            get
            {
                return m_parallel;
            }
            set
            {
                if (this.m_parallel == value) return;
                this.m_parallel = value;
                RaisePropertyChanged("Parallel");
            }
        }

        public bool Upload
        {
            get
            {
                return m_upload;
            }
            set
            {
                if (m_upload == value) return;

                m_upload = value;
                RaisePropertyChanged("Upload");

                // Switching transport changes which capability check applies, so issues are
                // recomputed.
                ListVM.ReanalyzeIssues();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_serverIP;

        public string ServerIP
        {
            get
            {
                return m_serverIP;
            }
            set
            {
                // Ordinal comparison; the value is validated only in CanUpdate, and only when
                // Upload is false.
                if (String.Equals(this.m_serverIP, value, StringComparison.Ordinal)) return;
                this.m_serverIP = value;
                RaisePropertyChanged("ServerIP");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_backupConfigBeforeUpgrade;

        public bool BackupConfigBeforeUpgrade
        {
            get
            {
                return m_backupConfigBeforeUpgrade;
            }
            set
            {
                if (this.m_backupConfigBeforeUpgrade == value) return;
                this.m_backupConfigBeforeUpgrade = value;
                RaisePropertyChanged("BackupConfigBeforeUpgrade");
            }
        }

        private void firmwareDatabase_GetImageListCompleted(object sender, GetImageListCompletedEventArgs e)
        {
            // Each completion replaces the whole collection; SelectedFirmware is left as it was.
            AvailableFirmwares = new ObservableCollection<FirmwareFile>(e.Images);
        }

        public ICommand RefreshAvailableFirmwares
        {
            get
            {
                // A new command instance is created on every read of the property.
                return new RelayCommand(DoRefreshAvailableFirmwares);
            }
        }

        private void DoRefreshAvailableFirmwares()
        {
            // Same request as in the constructor; the result arrives through the same completion
            // handler.
            m_firmwareDatabase.GetImageListAsync(null);
        }
        
#region UpdateFirmware

        public ICommand UpdateFirmware
        {
            get
            {
                return m_updateFirmware;
            }
        }

        public ICommand AbortUpdate
        {
            get
            {
                return new RelayCommand(DoAbortUpdate, CanAbortUpdate);
            }
        }

        /// <summary>
        /// Three gates in order: network connection check, a confirmation if any issue exists, then
        /// a final confirmation showing the device count; declining any of them starts nothing.
        /// </summary>
        private void DoUpdate()
        {
            // A sequential run over more than one device needs a DorroZa connection in the
            // physical network; a parallel run, or a single device, does not.
            if (!Parallel && ListVM.Devices.Count > 1 && !DorroZaPositionIsKnown)
            {
                m_dialogService.MessageBox("It is not known where DorroZa connects to your network. Either wait for DorroZa to discover the connection, or add the connection manually.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // Blocking issues already disable the command through CanUpdate, so this prompt is
            // reached for the remaining, non-blocking ones.
            if (ListVM.HasAnyIssue)
            {
                var userWish = m_dialogService.MessageBox(
                    "There are issues with the selected firmware and selected devices.\r\n\r\nPlease review issues before proceeding. Do you want to proceed anyway?",
                    "Firmware Upgrade Issues",
                    MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);

                if (userWish != MessageBoxResult.Yes)
                    return;
            }

            String question = String.Format("You are about to update {0} devices.\n\n", ListVM.Devices.Count) +
                              "Upgrading multiple devices will take some time. Do not interrupt while upgrading.\n\nDo you wish to continue?";

            if (m_dialogService.MessageBox(question, "Firmware Upgrade",
                MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question) == MessageBoxResult.Yes)
                this.DoUpgradeFirmware();
        }

        /// <summary>
        /// All conditions must hold; the server IP matters only for the FTP path, and an upgrade in
        /// progress disables a second start.
        /// </summary>
        private bool CanUpdate()
        {
            return !IsUpgradeInProgress
                && this.ListVM.Devices != null
                && this.ListVM.Devices.Count > 0
                && this.SelectedFirmware != null
                && !ListVM.HasAnyBlockingIssue
                && (Upload || DorroZaValidate.IPAddressString(ServerIP, false));
        }

        /// <summary>
        /// True when the open project's physical network has at least one IDorroZaConnection.
        /// </summary>
        private bool DorroZaPositionIsKnown
        {
            get
            {
                return
                    m_globalState
                        .CurrentlyOpenProject
                        .PhysicalNetwork
                        .Connections
                        .OfType<IDorroZaConnection>()
                        .Any();
            }
        }

        private void DoUpgradeFirmware()
        {
            // The devices are copied into a list and the list view is locked, so edits during the
            // run cannot change the set being upgraded.
            var nodes = this.ListVM.Devices.Select(vm => vm.Model).ToList();
            ListVM.IsLocked = true;

            // Retry and stabilization settings are read once here; changes during the run have no
            // effect on it.
            var retries = m_globalState.CurrentlyOpenProject.Settings.FirmwareUpgradeSettings.RetryCount;
            var stabilizationTime = m_globalState.CurrentlyOpenProject.Settings.FirmwareUpgradeSettings.NetworkStabilizationTime;
            try
            {
                // Created before the service call so IsUpgradeInProgress is already true when the
                // change notification below is raised.
                m_cancel = new System.Threading.CancellationTokenSource();
                Task task;
                if (Parallel)
                {
                    task = this.m_firmwareService.UpgradeParallel(
                        this.SelectedFirmware,
                        this.m_secondary,
                        this.ServerIP,
                        nodes,
                        this.Upload,
                        this.BackupConfigBeforeUpgrade,
                        retries,
                        stabilizationTime,
                        m_cancel.Token);
                }
                else
                {
                    task = this.m_firmwareService.UpgradeSequentially(
                        m_globalState.CurrentlyOpenProject.PhysicalNetwork,
                        this.SelectedFirmware,
                        this.m_secondary,
                        this.ServerIP,
                        nodes,
                        this.Upload,
                        this.BackupConfigBeforeUpgrade,
                        retries,
                        stabilizationTime,
                        m_cancel.Token);
                }
                RaisePropertyChanged(() => IsUpgradeInProgress);

                // ContinueWith runs this whether the task completes, faults or is cancelled; on
                // the UI scheduler it resets the abort flag, disposes and clears the token source,
                // refreshes commands and properties, then unlocks the list.
                task.ContinueWith(
                    t =>
                    {
                        m_isAborting = false;
                        m_cancel.Dispose();
                        m_cancel = null;
                        m_updateFirmware.RaiseCanExecuteChanged();
                        RaiseAllPropertiesChanged();
                        ListVM.IsLocked = false;
                    },
                    m_uiThreadSynchronizer.UITaskScheduler);
            }
            catch (Exception e)
            {
                m_cancel.Dispose();
                m_cancel = null;
                ListVM.IsLocked = false;
                m_isAborting = false;

                m_dialogService.MessageBox(
                    e.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        private void DoAbortUpdate()
        {
            MessageBoxResult userWish = m_dialogService.MessageBox(
                "Are you sure you want to abort? Devices may already have begun\r\n" +
                "the firmware replacement procedure. As such, those devices will\r\n" +
                "ignore any aborts.\r\n\r\n" +
                "Press Yes to abort, press No to continue upgrade.",
                "Confirm",
                MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question);
            // The null check covers the run finishing while the confirmation dialog was open.
            if (userWish != MessageBoxResult.Yes || m_cancel == null) return;
                
            // Set and announced before cancelling so AbortUpdate is disabled at once; devices
            // already replacing firmware may not stop.
            m_isAborting = true;
            RaiseAllPropertiesChanged();
            m_cancel.Cancel();
        }

        public bool IsUpgradeInProgress
        {
            get { return m_cancel != null; }
        }

        /// <summary>
        /// Available only while a run is active and no abort has been requested yet.
        /// </summary>
        private bool CanAbortUpdate()
        {
            return IsUpgradeInProgress && !m_isAborting;
        }
#endregion

#region AddRemove

        public ICommand AddSelected
        {
            get { return new RelayCommand(DoAddSelected, CanAddSelected); }
        }

        private void DoAddSelected()
        {
            this.ListVM.AddSelectedNodesToSelection(AddFilter);
        }

        /// <summary>
        /// Admits a node only if its device description supports firmware upgrade and it has no IP
        /// conflict; the same rule drives CanAddSelected.
        /// </summary>
        private bool AddFilter(IEnumerable<IDeviceViewModel> alreadyAdded, IKnownDeviceNode node)
        {
            var d = m_deviceDescriptionFactory.Create(node);
            return
                m_vendor.Devices.Capabilities.SupportsFirmwareUpgrade(d) &&
                !node.IpConflict;
        }

        private bool CanAddSelected()
        {
            // Adding is disabled during a run, matching the locked list.
            return 
                !IsUpgradeInProgress &&
                ListVM.CanAddSelectedNodesToSelection(AddFilter);
        }

        public ICommand RemoveAll
        {
            get { return new RelayCommand(CommandRemoveAll, CommandRemoveAllCanExecute); }
        }

        private void CommandRemoveAll()
        {
            ListVM.RemoveAll();
        }

        private bool CommandRemoveAllCanExecute()
        {
            // Removal is disabled during a run and when the list is null or empty.
            return !IsUpgradeInProgress && this.ListVM.Devices != null && this.ListVM.Devices.Count > 0;
        }

        #endregion
    }
}
