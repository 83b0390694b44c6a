/*
 * Presents one known network device in the selected-device tab. It exposes the device's identity,
 * network and health values as bindable properties, and lets the user back up, restore, edit,
 * delete, import, export and diff stored configurations. The constructor subscribes to the node's
 * change events, adding extra events for vendor and OEM node types; each handler raises
 * PropertyChanged for the matching property, and Dispose removes the same subscriptions. Device
 * operations are built by command factories and run through the command runner service, whose
 * progress and idle callbacks feed Status and re-evaluate the CanExecute of all nine commands.
 * Continuations run on the UI task scheduler, and UpdateConfigurationFileList rebuilds
 * ConfigurationBackups from the backup service.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments;
using ICommand = System.Windows.Input.ICommand;
using Version = DorroZa.Common.Version;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice
{
    /// <summary>
    /// Acts as the view model for one device node for its whole lifetime; callers must call Dispose
    /// to detach it from the node's events.
    /// </summary>
    public class SelectedViewModel : WeViewModelBase, ISelectedViewModel, IDisposable
    {
        /// <summary>
        /// Rebuilt by UpdateConfigurationFileList in the order the backup service enumerates them.
        /// LastBackup reads the first entry, and DoDiffConfig pairs each entry with the one after
        /// it.
        /// </summary>
        public ObservableCollection<ConfigurationInfoViewModel> ConfigurationBackups { get; } = new ObservableCollection<ConfigurationInfoViewModel>();
        private readonly IDialogService m_dialogService;
        /// <summary>
        /// The backup the user picked in the list, or null. Restore, delete, edit, export and
        /// diff-against-running all read its Model or File, and their CanExecute checks require it
        /// to be non-null.
        /// </summary>
        private ConfigurationInfoViewModel m_selectedConfiguration;
        private readonly ILog m_log;
        private readonly ITempFileSystemService m_tempFileSystemService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly IBackupCommandFactory m_backupCommandFactory;
        private readonly IRestoreCommandFactory m_restoreCommandFactory;
        private readonly IUpdateDetailsCommandFactory m_updateDetailsCommandFactory;
        private readonly IDeleteConfigurationCommandFactory m_deleteConfigurationCommandFactory;
        private readonly IEditCommandFactory m_editCommandFactory;
        private readonly IGetRunningConfigurationCommandFactory m_getRunningConfigurationCommandFactory;
        private readonly IVendor m_vendor;
        private readonly IDiffer m_differ;
        private readonly IKnownDeviceNode m_model;
        private readonly IService m_backup;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IGuiActionExecutor m_guiActionExecutor;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly RelayCommand m_backupConfig;
        private readonly RelayCommand m_restoreConfig;
        private readonly RelayCommand m_deleteConfig;
        private readonly RelayCommand m_editConfig;
        private readonly RelayCommand m_importConfig;
        private readonly RelayCommand m_exportConfig;
        private readonly RelayCommand m_refreshList;
        private readonly RelayCommand<ConfigurationInfoViewModel> m_diffConfig;
        private readonly RelayCommand m_diffRunning;
        /// <summary>
        /// Last progress text received from the command runner. Status only shows it while the node
        /// is busy.
        /// </summary>
        private string m_status;
        /// <summary>
        /// Raised after ConfigurationBackups has been rebuilt and LastBackup has been notified, so
        /// listeners see the complete new list.
        /// </summary>
        public event Action ConfigurationBackupsUpdated;

        public SelectedViewModel(
            IKnownDeviceNode node,
            ISelectionService selectionService,
            IDialogService dialogService,
            IService backup,
            ILog log,
            ITempFileSystemService tempFileSystemService,
            IFileSystemService fileSystemService,
            IBackupCommandFactory backupCommandFactory,
            IRestoreCommandFactory restoreCommandFactory,
            IUpdateDetailsCommandFactory updateDetailsCommandFactory,
            IDeleteConfigurationCommandFactory deleteConfigurationCommandFactory,
            IEditCommandFactory editCommandFactory,
            IGetRunningConfigurationCommandFactory getRunningConfigurationCommandFactory,
            DeviceAttachments.IViewModel deviceAttachmentsViewModel,
            CommunicationDetails.IViewModel communicationDetailsViewModel,
            IVendor vendor,
            IDiffer differ,
            DorroZa.Common.IUIThreadSynchronizer uiThreadSynchronizer,
            IGuiActionExecutor guiActionExecutor,
            DorroZa.Common.ICommandRunnerService commandRunnerService,
            IDeviceReferenceFactory deviceReferenceFactory,
            IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            // Every dependency that later code dereferences is validated up front, so a missing
            // one fails at construction rather than on a later click or event.
            if (node == null) throw new ArgumentNullException("node");
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (backup == null) throw new ArgumentNullException("backup");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (guiActionExecutor == null) throw new ArgumentNullException("guiActionExecutor");
            if (commandRunnerService == null) throw new ArgumentNullException("commandRunnerService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            if (log == null) throw new ArgumentNullException("log");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (tempFileSystemService == null) throw new ArgumentNullException("tempFileSystemService");
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (backupCommandFactory == null) throw new ArgumentNullException("backupCommandFactory");
            if (restoreCommandFactory == null) throw new ArgumentNullException("restoreCommandFactory");
            if (updateDetailsCommandFactory == null) throw new ArgumentNullException("updateDetailsCommandFactory");
            if (deleteConfigurationCommandFactory == null) throw new ArgumentNullException("deleteConfigurationCommandFactory");
            if (editCommandFactory == null) throw new ArgumentNullException("editCommandFactory");
            if (getRunningConfigurationCommandFactory == null) throw new ArgumentNullException("getRunningConfigurationCommandFactory");
            if (deviceAttachmentsViewModel == null) throw new ArgumentNullException("deviceAttachmentsViewModel");
            if (communicationDetailsViewModel == null) throw new ArgumentNullException("communicationDetailsViewModel");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (differ == null) throw new ArgumentNullException("differ");

            m_backup = backup;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_guiActionExecutor = guiActionExecutor;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_dialogService = dialogService;
            m_backup = backup;
            m_log = log;
            m_tempFileSystemService = tempFileSystemService;
            m_fileSystemService = fileSystemService;
            m_backupCommandFactory = backupCommandFactory;
            m_restoreCommandFactory = restoreCommandFactory;
            m_updateDetailsCommandFactory = updateDetailsCommandFactory;
            m_deleteConfigurationCommandFactory = deleteConfigurationCommandFactory;
            m_editCommandFactory = editCommandFactory;
            m_getRunningConfigurationCommandFactory = getRunningConfigurationCommandFactory;
            DeviceAttachments = deviceAttachmentsViewModel;
            CommunicationDetails = communicationDetailsViewModel;
            m_vendor = vendor;
            m_differ = differ;
            m_model = node;

            // Vendor nodes carry extra health values (memory, temperature, CPU load, FRNT mode,
            // backup firmware, uptime). Their events are only subscribed when the node implements
            // that interface, and Dispose must mirror this block.
            if (m_model is IVendorDeviceNode)
            {
                ((IVendorDeviceNode)m_model).AvailableMemoryChanged += ModelOnAvailableMemoryChanged;
                ((IVendorDeviceNode)m_model).ChassisTemperatureChanged += ModelOnChassisTemperatureChanged;
                ((IVendorDeviceNode)m_model).CpuUsage15Changed += ModelOnCpuUsage15Changed;
                ((IVendorDeviceNode)m_model).CpuUsage1Changed += ModelOnCpuUsage1Changed;
                ((IVendorDeviceNode)m_model).CpuUsage5Changed += ModelOnCpuUsage5Changed;
                ((IVendorDeviceNode)m_model).FRNTModeChanged += ModelOnFRNTModeChanged;
                ((IVendorDeviceNode)m_model).FirmwareBackupVersionChanged += ModelOnFirmwareBackupVersionChanged;
                ((IVendorDeviceNode)m_model).SystemUptimeChanged += ModelOnSystemUptimeChanged;
            }

            // This check is independent of the vendor check, so a node implementing both
            // interfaces gets both sets of subscriptions.
            if (m_model is IOemDeviceNode)
            {
                ((IOemDeviceNode)m_model).SelfTestChanged += ModelSelfTestChanged;
            }

            // These change events exist on every known device node. Each handler re-raises the one
            // or two view properties that read the changed value.
            m_model.DefaultGatewayChanged += ModelOnDefaultGatewayChanged;
            m_model.FamilyChanged += ModelOnFamilyChanged;
            m_model.FirmwareVersionChanged += ModelOnFirmwareVersionChanged;
            m_model.HostnameChanged += ModelOnHostnameChanged;
            m_model.IPAddressChanged += ModelOnIPAddressChanged;
            m_model.LocationChanged += ModelOnLocationChanged;
            m_model.ChassisIdChanged += ModelOnLldpChassisIdChanged;
            m_model.ModelChanged += ModelOnModelChanged;
            m_model.NetmaskChanged += ModelOnNetmaskChanged;
            m_model.SerialNumberChanged += ModelOnSerialNumberChanged;

            // Progress updates feed m_status. Idle changes trigger a re-query of every command's
            // CanExecute, because most of them depend on IsIdle for this node.
            m_commandRunnerService.RegisterCommandProgressEvent( m_model, OnCommandProgress );
            m_commandRunnerService.RegisterIdleChangedEvent( m_model, OnDeviceIdle );

            // Each command pairs an action with a predicate. The predicates are re-evaluated when
            // OnDeviceIdle raises CanExecuteChanged, and the CommandWpf RelayCommand also
            // re-queries them through the WPF CommandManager.
            m_backupConfig = new RelayCommand( DoBackupConfig, CanBackupConfig );
            m_restoreConfig = new RelayCommand( DoRestoreConfig, CanRestoreConfig);
            m_deleteConfig = new RelayCommand( DoDeleteConfig, CanDeleteConfig);
            m_editConfig = new RelayCommand( DoEditConfig, CanEditConfig);
            m_importConfig = new RelayCommand( DoImportConfig, CanImportConfig);
            m_exportConfig = new RelayCommand( DoExportConfig, CanExportConfig);
            m_refreshList = new RelayCommand( DoRefreshList, CanRefreshList);
            m_diffConfig = new RelayCommand<ConfigurationInfoViewModel>( DoDiffConfig, CanDiffConfig);
            m_diffRunning = new RelayCommand( DoDiffRunning, CanDiffRunning);
            // Starts empty so Status never returns null before the first progress report.
            m_status = "";
        }

        /// <summary>
        /// The isIdle flag itself is not needed. All predicates query the runner directly, so this
        /// only has to tell bound controls to re-query them and refresh Status.
        /// </summary>
        private void OnDeviceIdle( bool isIdle )
        {
            // The idle callback can arrive off the UI thread, so the notifications are marshalled
            // through the synchronizer before touching WPF command state.
            m_uiThreadSynchronizer.CallAsync(
                () =>
                {
                    m_backupConfig.RaiseCanExecuteChanged();
                    m_restoreConfig.RaiseCanExecuteChanged();
                    m_deleteConfig.RaiseCanExecuteChanged();
                    m_editConfig.RaiseCanExecuteChanged();
                    m_importConfig.RaiseCanExecuteChanged();
                    m_exportConfig.RaiseCanExecuteChanged();
                    m_refreshList.RaiseCanExecuteChanged();
                    m_diffConfig.RaiseCanExecuteChanged();
                    m_diffRunning.RaiseCanExecuteChanged();
                    // Status turns empty once the node is idle, so it must be re-read here to
                    // clear the last progress text.
                    RaisePropertyChanged( () => Status );
                },
                false );
        }

        /// <summary>
        /// Called by the command runner for each progress step. A negative percent means no
        /// percentage is known.
        /// </summary>
        private void OnCommandProgress( int percent, string status )
        {
            // For example, percent 40 and status "Backing up" give "Backing up (40% complete)",
            // while percent -1 gives just "Backing up".
            m_status = percent >= 0 ? $"{status} ({percent}% complete)" : status;
            RaisePropertyChanged( () => Status );
        }

        public ConfigurationInfoViewModel SelectedConfiguration
        {
            get { return m_selectedConfiguration; }
            set
            {
                // Skips re-selecting the same item, which avoids a redundant round of property
                // notifications.
                if (Equals( m_selectedConfiguration, value )) return;
                m_selectedConfiguration = value;
                RaisePropertyChanged( "SelectedConfiguration" );
                // Selection feeds several command predicates and views, so the base class's
                // all-properties refresh follows the specific notification.
                RaiseAllPropertiesChanged();
            }
        }

        public ICommand BackupConfig => m_backupConfig;
        public ICommand RestoreConfig => m_restoreConfig;
        public ICommand DeleteConfig => m_deleteConfig;
        public ICommand EditConfig => m_editConfig;
        public ICommand ImportConfig => m_importConfig;
        public ICommand ExportConfig => m_exportConfig;
        public ICommand RefreshList => m_refreshList;
        public ICommand DiffConfig => m_diffConfig;
        public ICommand DiffRunning => m_diffRunning;

        /// <summary>
        /// Fetches the device's running configuration, then opens the differ on that configuration
        /// and the selected stored backup, each written to its own temp file.
        /// </summary>
        private void DoDiffRunning()
        {
            m_guiActionExecutor.ExecuteSafely(
                "Diff against running configuration failed",
                () => m_commandRunnerService.RunCommand(
                        m_model,
                        m_getRunningConfigurationCommandFactory.Create(m_model, System.Threading.CancellationToken.None) )
                    .ContinueWith(
                        t =>
                        {
                            // Runs on the UI scheduler whatever the task's outcome, so bindings
                            // are refreshed even when the fetch failed or was cancelled.
                            RaiseAllPropertiesChanged();
                            // Only a completed task has a Result to read. A faulted or cancelled
                            // fetch stops here without allocating temp files.
                            if (t.Status != System.Threading.Tasks.TaskStatus.RanToCompletion) return;
                            // The running configuration and the backup each get a named temp file,
                            // so the differ shows two recognisable documents.
                            string tempFileRunningFile = m_tempFileSystemService.AllocateTempFile( "Running Configuration" );
                            string tempFileExisting = m_tempFileSystemService.AllocateTempFile( $"Backup_{Path.GetFileName( m_selectedConfiguration.File )}" );
                            // The stored backup's bytes come from the backup service, keyed by a
                            // reference to this device and the selected configuration's model.
                            m_fileSystemService.WriteAllBytes( tempFileExisting, m_backup.GetBackupFileContents( m_deviceReferenceFactory.Create( m_model ), m_selectedConfiguration.Model ) );
                            m_fileSystemService.WriteAllBytes( tempFileRunningFile, t.Result );
                            // The running configuration is passed first and the backup second. The
                            // callback frees both temp files once the differ no longer needs them.
                            m_differ.Show( tempFileRunningFile, tempFileExisting, () => { m_tempFileSystemService.FreeTempFile( tempFileRunningFile ); m_tempFileSystemService.FreeTempFile( tempFileExisting ); } );
                        },
                        m_uiThreadSynchronizer.UITaskScheduler ));
        }

        /// <summary>
        /// Needs a selected backup as well as backup support and an idle node, because
        /// DoDiffRunning compares against SelectedConfiguration.
        /// </summary>
        private bool CanDiffRunning()
        {
            return BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model ) && m_selectedConfiguration != null;
        }

        /// <summary>
        /// Unlike the other diff predicate, this one depends only on the device state and not on
        /// the configuration passed in.
        /// </summary>
        private bool CanDiffConfig(ConfigurationInfoViewModel configurationInfo)
        {
            return BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model );
        }

        /// <summary>
        /// Runs a backup command on the node and then rebuilds the list on the UI scheduler so the
        /// new backup appears.
        /// </summary>
        private void DoBackupConfig()
        {
            m_guiActionExecutor.ExecuteSafely( "Backup failed", () => m_commandRunnerService.RunCommand( m_model, m_backupCommandFactory.Create( m_model, System.Threading.CancellationToken.None ) ).ContinueWith(
                t =>
                {
                    // Runs after the backup task ends in any state, so the list is also refreshed
                    // after a failed backup.
                    UpdateConfigurationFileList();
                },
                m_uiThreadSynchronizer.UITaskScheduler ));
        }

        /// <summary>
        /// Asks the vendor's capability table, via a description built from the node, whether this
        /// device supports configuration backup. Almost every command predicate depends on it.
        /// </summary>
        private bool BackupSupported(IKnownDeviceNode node)
        {
            return m_vendor.Devices.Capabilities.SupportsBackup( m_deviceDescriptionFactory.Create( node ) );
        }

        /// <summary>
        /// Diffs a backup against the entry that follows it in ConfigurationBackups, which the
        /// list-building code also treats as its predecessor.
        /// </summary>
        private void DoDiffConfig( ConfigurationInfoViewModel configurationInfo )
        {
            // IndexOf gives -1 when the item is not in the list, which makes the partner index 0.
            var index = ConfigurationBackups.IndexOf( configurationInfo );
            // The last entry has no follower, so nothing is shown for it. For example, with three
            // entries, index 2 plus 1 equals Count 3.
            if (index + 1 < ConfigurationBackups.Count)
            {
                var configurationInfo2 = ConfigurationBackups[index + 1];
                m_differ.Show( configurationInfo.File, configurationInfo2.File );
            }
        }

        /// <summary>
        /// Lets the user pick a configuration file from disk, stores it as a backup for this device
        /// and refreshes the list.
        /// </summary>
        public void DoImportConfig()
        {
            // The extension comes from the device model's configuration file format: a format
            // extension "txt" gives ".txt", and no known format gives ".cfg". The same value
            // builds the dialog filter.
            var extension = "." + (m_vendor.Devices.GetConfigFileFormat( m_model.Model )?.Extension ?? "cfg");
            var open = m_dialogService.OpenFileDialog(
                Environment.GetFolderPath( Environment.SpecialFolder.Personal ),
                "",
                extension,
                $"Configuration Backup|*{extension}" );
            // A null path means the user cancelled the dialog, so nothing is imported.
            if (open == null) return;
            try
            {
                // The list is refreshed only when Import returns without throwing.
                m_backup.Import( m_deviceReferenceFactory.Create( m_model ), open );
                UpdateConfigurationFileList();
            }
            catch ( Exception ex)
            {
                // Import failures are only logged; unlike export, no message box is shown to the
                // user.
                m_log.Error("Failed to import configuration file", ex);
            }
        }

        /// <summary>
        /// Public entry point for the Refresh command; it rebuilds the list from the backup
        /// service.
        /// </summary>
        public void DoRefreshList()
        {
            UpdateConfigurationFileList();
        }

        /// <summary>
        /// An IP conflict blocks a backup, as it blocks a restore, in addition to the
        /// backup-support and idle checks.
        /// </summary>
        private bool CanBackupConfig()
        {
            return !m_model.IpConflict && BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model );
        }

        /// <summary>
        /// Asks for confirmation with No as the default answer, then runs the restore and a details
        /// update for the node.
        /// </summary>
        private void DoRestoreConfig()
        {
            const string message = "You are about to restore the configuration on this unit.\n\nDo you wish to continue?";
            // Any answer other than Yes, including closing the dialog, aborts the restore.
            if (MessageBoxResult.Yes != m_dialogService.MessageBox(
                    message,
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question ))
                return;
            // Both commands are issued inside one ExecuteSafely call under the message "Restore
            // failed".
            m_guiActionExecutor.ExecuteSafely( "Restore failed", () => {
                        // The restore factory takes the node as an IVendorDeviceNode together with
                        // the selected backup's model.
                        m_commandRunnerService.RunCommand( m_model, m_restoreCommandFactory.Create( (IVendorDeviceNode)m_model, SelectedConfiguration.Model ) );
                        // Issued after the restore so the device details shown here can be
                        // updated.
                        m_commandRunnerService.RunCommand( m_model, m_updateDetailsCommandFactory.Create( m_model, System.Threading.CancellationToken.None ) );
                    } );
        }

        /// <summary>
        /// Refuses to delete the security baseline backup; otherwise it confirms with the user,
        /// runs a delete command and rebuilds the list.
        /// </summary>
        private void DoDeleteConfig()
        {
            // The comparison is ordinal and case-sensitive, between the node's baseline label and
            // the selected backup's label.
            if (string.Equals( m_model.Baseline.BackupBaseline, SelectedConfiguration.Label ))
            {
                m_dialogService.MessageBox( $"This backup has been marked as a security baseline. You cannot delete it.", "Information", MessageBoxButton.OK, MessageBoxImage.Hand );
                return;
            }
            // For display, every "T" in the file name becomes a space and every "Z" is dropped.
            // For example, "aTbZ.cfg" is shown as "a b.cfg".
            var message = $"Do you want to delete the configuration file \"{Path.GetFileName( SelectedConfiguration.File ).Replace( "T", " " ).Replace( "Z", "" )}\"?";
            if (MessageBoxResult.Yes != m_dialogService.MessageBox(
                    message,
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question ))
                return;
            // The continuation rebuilds the list on the UI scheduler whether or not the delete
            // succeeded.
            m_guiActionExecutor.ExecuteSafely( "Delete failed", () => m_commandRunnerService.RunCommand( m_model, m_deleteConfigurationCommandFactory.Create( m_model, SelectedConfiguration.Model ) ).ContinueWith(
                t =>
                {
                    UpdateConfigurationFileList();
                },
                m_uiThreadSynchronizer.UITaskScheduler ));
        }

        /// <summary>
        /// Opens the selected backup for editing through an edit command, unless it is the security
        /// baseline.
        /// </summary>
        private void DoEditConfig()
        {
            // Uses the same baseline check as delete. The baseline can still be exported and
            // viewed outside the application.
            if (string.Equals( m_model.Baseline.BackupBaseline, SelectedConfiguration.Label ))
            {
                m_dialogService.MessageBox( "This backup has been marked as a security baseline. You cannot edit it." +
                "\r\nIf you want to view its contents, please export the file to the host file system" + "\r\nand open it with a text editor of choice.", "Information", MessageBoxButton.OK, MessageBoxImage.Hand );
            }
            else
                m_guiActionExecutor.ExecuteSafely( "Edit failed", () => m_commandRunnerService.RunCommand( m_model, m_editCommandFactory.Create( m_model, SelectedConfiguration.Model ) ) );
        }

        /// <summary>
        /// Writes the selected backup to a path the user chooses, using the same extension rule as
        /// import.
        /// </summary>
        private void DoExportConfig()
        {
            var extension = "." + (m_vendor.Devices.GetConfigFileFormat( m_model.Model )?.Extension ?? "cfg");
            var choice = m_dialogService.SaveFileDialog(
                Environment.GetFolderPath( Environment.SpecialFolder.Personal ),
                "",
                extension,
                $"Configuration Backup|*{extension}" );
            // A null path means the save dialog was cancelled.
            if (choice == null) return;
            try
            {
                m_backup.Export( SelectedConfiguration.Model, choice );
            }
            catch (Exception ex)
            {
                // Export failures are reported to the user with the exception message instead of
                // being only logged.
                m_dialogService.MessageBox(
                    $"Failed to export configuration: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Restore has the strictest predicate: no IP conflict, backup support, an idle node and a
        /// selected backup.
        /// </summary>
        private bool CanRestoreConfig()
        {
            return !m_model.IpConflict && BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model ) && SelectedConfiguration != null;
        }

        /// <summary>
        /// Delete and export share the same conditions: backup support, an idle node and a selected
        /// backup.
        /// </summary>
        private bool CanDeleteConfig()
        {
            return BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model ) && SelectedConfiguration != null;
        }

        private bool CanEditConfig()
        {
            // Editing also requires the model's configuration format to be textual. An unknown
            // format (null) counts as not editable.
            return BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model ) && SelectedConfiguration != null && (m_vendor.Devices.GetConfigFileFormat( m_model.Model )?.IsTextFormat ?? false);
        }

        private bool CanExportConfig()
        {
            return BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model ) && SelectedConfiguration != null;
        }

        /// <summary>
        /// Import needs no selection, because it adds a new backup instead of acting on an existing
        /// one.
        /// </summary>
        private bool CanImportConfig()
        {
            return BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model );
        }

        /// <summary>
        /// Refresh uses the same device conditions as import.
        /// </summary>
        private bool CanRefreshList()
        {
            return m_model != null && BackupSupported( m_model ) && m_commandRunnerService.IsIdle( m_model );
        }

        /// <summary>
        /// This and the two power properties give an empty string for nodes that are not vendor
        /// nodes; otherwise they give the value's ToString text.
        /// </summary>
        public string SumAlarm => ( m_model as IVendorDeviceNode )?.SumAlarm.ToString() ?? "";

        public string Power1 => ( m_model as IVendorDeviceNode )?.Power1.ToString() ?? "";

        public string Power2 => ( m_model as IVendorDeviceNode )?.Power2.ToString() ?? "";

        /// <summary>
        /// Child view models supplied by the constructor; the setter is private, so they are fixed
        /// for this view model's lifetime.
        /// </summary>
        public DeviceAttachments.IViewModel DeviceAttachments { get; private set; }

        public CommunicationDetails.IViewModel CommunicationDetails { get; private set; }

        /// <summary>
        /// Removes exactly the event subscriptions made in the constructor, with the same vendor
        /// and OEM type checks, so the node no longer holds a reference to this view model.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_model is IVendorDeviceNode)
            {
                ((IVendorDeviceNode)m_model).AvailableMemoryChanged -= ModelOnAvailableMemoryChanged;
                ((IVendorDeviceNode)m_model).ChassisTemperatureChanged -= ModelOnChassisTemperatureChanged;
                ((IVendorDeviceNode)m_model).CpuUsage15Changed -= ModelOnCpuUsage15Changed;
                ((IVendorDeviceNode)m_model).CpuUsage1Changed -= ModelOnCpuUsage1Changed;
                ((IVendorDeviceNode)m_model).CpuUsage5Changed -= ModelOnCpuUsage5Changed;
                ((IVendorDeviceNode)m_model).FRNTModeChanged -= ModelOnFRNTModeChanged;
                ((IVendorDeviceNode)m_model).FirmwareBackupVersionChanged -= ModelOnFirmwareBackupVersionChanged;
                ((IVendorDeviceNode)m_model).SystemUptimeChanged -= ModelOnSystemUptimeChanged;
            }

            if (m_model is IOemDeviceNode)
            {
                ((IOemDeviceNode)m_model).SelfTestChanged -= ModelSelfTestChanged;
            }

            m_model.DefaultGatewayChanged -= ModelOnDefaultGatewayChanged;
            m_model.FamilyChanged -= ModelOnFamilyChanged;
            m_model.FirmwareVersionChanged -= ModelOnFirmwareVersionChanged;
            m_model.HostnameChanged -= ModelOnHostnameChanged;
            m_model.IPAddressChanged -= ModelOnIPAddressChanged;
            m_model.LocationChanged -= ModelOnLocationChanged;
            m_model.ChassisIdChanged -= ModelOnLldpChassisIdChanged;
            m_model.ModelChanged -= ModelOnModelChanged;
            m_model.NetmaskChanged -= ModelOnNetmaskChanged;
            m_model.SerialNumberChanged -= ModelOnSerialNumberChanged;
        }

        /// <summary>
        /// Exposes the underlying node as INetworkNode to callers of this view model.
        /// </summary>
        public virtual INetworkNode NodeModel => m_model;

        private void ModelOnHostnameChanged()
        {
            RaisePropertyChanged( () => Hostname );
        }

        public string Hostname => m_model.Hostname;

        private void ModelOnIPAddressChanged( IDeviceNode node, System.Net.IPAddress oldIP, System.Net.IPAddress newIP )
        {
            RaisePropertyChanged( () => IPAddress );
        }

        /// <summary>
        /// Unlike Netmask and DefaultGateway, this gives null rather than an empty string when the
        /// node has no address.
        /// </summary>
        public string IPAddress => m_model.IPAddress?.ToString();

        private void ModelOnNetmaskChanged()
        {
            RaisePropertyChanged( () => Netmask );
        }

        public string Netmask => m_model.Netmask?.ToString() ?? "";

        /// <summary>
        /// Both the label and the text depend on ChassisId, so both are re-raised.
        /// </summary>
        private void ModelOnLldpChassisIdChanged()
        {
            RaisePropertyChanged( () => LldpChassisIdLabel );
            RaisePropertyChanged( () => LldpChassisIdText );
        }

        /// <summary>
        /// Maps the chassis ID subtype to a caption. A missing ChassisId, the MacAddress subtype
        /// and any unlisted subtype all give "MAC".
        /// </summary>
        public string LldpChassisIdLabel
        {
            get
            {
                if (m_model.ChassisId == null) return "MAC";
                switch (m_model.ChassisId.Type)
                {
                    case LldpChassisIdType.ChassisComponent:
                        return "ID: Chassis component";
                    case LldpChassisIdType.InterfaceAlias:
                        return "ID: Interface alias";
                    case LldpChassisIdType.PortComponent:
                        return "ID: Port component";
                    case LldpChassisIdType.MacAddress:
                        return "MAC";
                    case LldpChassisIdType.NetworkAddress:
                        return "ID: Network address";
                    case LldpChassisIdType.InterfaceName:
                        return "ID: Interface name";
                    case LldpChassisIdType.LocallyAssigned:
                        return "ID: Locally assigned";
                    default:
                        return "MAC";
                }
            }
        }
        /// <summary>
        /// Gives an empty string when no chassis ID has been received.
        /// </summary>
        public string LldpChassisIdText => m_model.ChassisId == null ? "" : m_model.ChassisId.Value;

        private void ModelOnFamilyChanged()
        {
            RaisePropertyChanged( () => Family );
        }

        public string Family => m_model.Family;

        private void ModelOnModelChanged()
        {
            RaisePropertyChanged( () => Model );
        }

        public string Model => m_model.Model;

        private void ModelOnSerialNumberChanged()
        {
            RaisePropertyChanged( () => SerialNumber );
        }

        public string SerialNumber => m_model.SerialNumber;

        private void ModelOnFirmwareVersionChanged()
        {
            RaisePropertyChanged( () => FirmwareVersion );
        }

        public Version FirmwareVersion => m_model.FirmwareVersion;

        private void ModelOnFirmwareBackupVersionChanged()
        {
            RaisePropertyChanged( () => FirmwareBackupVersion );
        }

        /// <summary>
        /// Null for nodes that are not vendor nodes, because only vendor nodes carry a backup
        /// firmware version.
        /// </summary>
        public Version FirmwareBackupVersion => (m_model as IVendorDeviceNode)?.FirmwareBackupVersion;

        private void ModelOnLocationChanged()
        {
            RaisePropertyChanged( () => Location );
        }

        public string Location => m_model.Location;

        private void ModelOnAvailableMemoryChanged()
        {
            RaisePropertyChanged( () => AvailableMemoryWithUnit );
        }

        /// <summary>
        /// The lifted comparison is false for non-vendor nodes (null &gt; 0) and for zero, and both
        /// give an empty string. For example, 2048 gives "2048 KB".
        /// </summary>
        public string AvailableMemoryWithUnit => (m_model as IVendorDeviceNode)?.AvailableMemory > 0
            ? (m_model as IVendorDeviceNode).AvailableMemory + " KB"
            : "";

        /// <summary>
        /// LoadAverage combines all three CPU figures, so each CPU handler re-raises it together
        /// with its own property.
        /// </summary>
        private void ModelOnCpuUsage1Changed()
        {
            RaisePropertyChanged( () => CpuUsage1 );
            RaisePropertyChanged( () => LoadAverage );
        }

        public int? CpuUsage1 => ( m_model as IVendorDeviceNode )?.CpuUsage1;

        private void ModelOnCpuUsage5Changed()
        {
            RaisePropertyChanged( () => CpuUsage5 );
            RaisePropertyChanged( () => LoadAverage );
        }

        public int? CpuUsage5 => ( m_model as IVendorDeviceNode )?.CpuUsage5;

        private void ModelOnCpuUsage15Changed()
        {
            RaisePropertyChanged( () => CpuUsage15 );
            RaisePropertyChanged( () => LoadAverage );
        }

        public int? CpuUsage15 => ( m_model as IVendorDeviceNode )?.CpuUsage15;

        /// <summary>
        /// Shows the 1, 5 and 15 minute figures scaled down by 100, and is empty unless the node is
        /// a vendor node and all three values are present.
        /// </summary>
        public string LoadAverage
        {
            get
            {
                if (!( m_model is IVendorDeviceNode ) || !CpuUsage1.HasValue || !CpuUsage5.HasValue || !CpuUsage15.HasValue)
                    return "";

                // The en-US culture fixes the decimal point regardless of the user's locale. For
                // example, 125, 80 and 40 give "1.25 [1 min],  0.80 [5 min],  0.40 [15 min]".
                return string.Format( new System.Globalization.CultureInfo( "en-US" ), "{0:f2} [1 min],  {1:f2} [5 min],  {2:f2} [15 min]", CpuUsage1.Value / 100.0F, CpuUsage5.Value / 100.0F, CpuUsage15.Value / 100.0F );
            }
        }

        private void ModelOnDefaultGatewayChanged()
        {
            RaisePropertyChanged( () => DefaultGateway );
        }

        /// <summary>
        /// Gives an empty string when no gateway is known.
        /// </summary>
        public string DefaultGateway => m_model.DefaultGateway?.ToString() ?? "";

        private void ModelOnFRNTModeChanged()
        {
            RaisePropertyChanged( () => FRNTMode );
        }

        public FrntMode? FRNTMode => ( m_model as IVendorDeviceNode )?.FRNTMode;

        private void ModelOnChassisTemperatureChanged()
        {
            RaisePropertyChanged( () => ChassisTemperatureInCelsius );
        }

        /// <summary>
        /// For non-vendor nodes the interpolated value is null, which formats as empty and leaves
        /// just " °C". For example, 45 gives "45 °C".
        /// </summary>
        public string ChassisTemperatureInCelsius => $"{( m_model as IVendorDeviceNode )?.ChassisTemperature} °C";

        private void ModelOnSystemUptimeChanged()
        {
            RaisePropertyChanged( () => SystemUptime );
        }

        public long? SystemUptime => ( m_model as IVendorDeviceNode )?.SystemUptime;

        /// <summary>
        /// Shows the latest progress text only while the runner reports the node as busy; once the
        /// node is idle the text is hidden without clearing m_status.
        /// </summary>
        public string Status
        {
            get
            {
                if (m_commandRunnerService.IsIdle( m_model )) return "";
                return m_status;
            }
        }

        /// <summary>
        /// These OEM values are null for other node types. Of them, only SelfTest has a change
        /// subscription; the others are read whenever a binding reads them.
        /// </summary>
        public string SelfTest => ( m_model as IOemDeviceNode )?.SelfTest;

        private void ModelSelfTestChanged()
        {
            RaisePropertyChanged( () => SelfTest );
        }

        public string OperatingMode => ( m_model as IOemDeviceNode )?.OperatingMode;

        public string NetworkRegistration => ( m_model as IOemDeviceNode )?.NetworkRegistration;

        public int? RfLevel => ( m_model as IOemDeviceNode )?.RfLevel;

        public string NetworkProvider => ( m_model as IOemDeviceNode )?.NetworkProvider;

        public string NetworkCellLocationId => ( m_model as IOemDeviceNode )?.NetworkCellLocationId;

        public string NetworkCellId => ( m_model as IOemDeviceNode )?.NetworkCellId;

        public string PacketNetworkConnectionState => ( m_model as IOemDeviceNode )?.PacketNetworkConnectionState;

        public int? PacketNetworkCurrentSessionTime => ( m_model as IOemDeviceNode )?.PacketNetworkCurrentSessionTime;

        public int? PacketNetworkTotalSessionTime => ( m_model as IOemDeviceNode )?.PacketNetworkTotalSessionTime;

        public string CsdNetworkConnectionState => ( m_model as IOemDeviceNode )?.CsdNetworkConnectionState;

        public int? CsdNetworkSessions => ( m_model as IOemDeviceNode )?.CsdNetworkSessions;

        public int? CsdNetworkCurrentSessionTime => ( m_model as IOemDeviceNode )?.CsdNetworkCurrentSessionTime;

        public int? CsdNetworkTotalSessionTime => ( m_model as IOemDeviceNode )?.CsdNetworkTotalSessionTime;

        /// <summary>
        /// Compares the node's family with "MRD" using a case-insensitive ordinal comparison. A
        /// null family gives false.
        /// </summary>
        public bool IsThreeGeeDevice => string.Equals( m_model.Family, "MRD", StringComparison.OrdinalIgnoreCase );

        /// <summary>
        /// Turns a backup label into a shorter display text by splitting on 'T', 'Z' and '.'.
        /// </summary>
        private string GetBackupLabel( string value )
        {
            var valueSplit = value.Split( 'T', 'Z', '.' );
            // With more than two parts, only the first two are kept, joined by a space:
            // "AAATBBB.CCCZ" splits into four parts and gives "AAA BBB". A label with none of the
            // separators, or with just one, is returned unchanged.
            return valueSplit.Length <= 2 ? value : valueSplit[0] + " " + valueSplit[1];
        }

        /// <summary>
        /// Uses the first entry in enumeration order, or "-" when there are no backups yet.
        /// </summary>
        public string LastBackup => ConfigurationBackups.Any() ? GetBackupLabel( ConfigurationBackups.First().Label ) : "-";

        /// <summary>
        /// Clears and refills ConfigurationBackups from the backup service, flagging each entry
        /// that differs from the entry after it, then notifies LastBackup and raises
        /// ConfigurationBackupsUpdated.
        /// </summary>
        public void UpdateConfigurationFileList()
        {
            ConfigurationBackups.Clear();
            var deviceReference = m_deviceReferenceFactory.Create( m_model );
            var configurationInfos = m_backup.Enumerate( deviceReference );
            // An array result is reused as is; any other sequence is copied once, so the indexed
            // loop can look ahead without enumerating again.
            var array = configurationInfos as ConfigurationInfo[] ?? configurationInfos.ToArray();
            for (var i = 0; i < array.Length; i++)
            {
                var current = array[i];
                // The next entry in the array serves as the comparison partner. For example, with
                // entries A, B and C, A is compared with B, B with C, and C has none.
                var prev = i < array.Length - 1 ? array[i + 1] : null;
                // The entry with no partner is never marked as different. The backup service
                // decides difference only when a partner exists.
                ConfigurationBackups.Add( new ConfigurationInfoViewModel( m_model, current,
                    prev != null && m_backup.AreDifferent( deviceReference, prev, current ) ) );
            }
            // LastBackup reads the rebuilt list, so it is notified only after the loop has
            // finished.
            RaisePropertyChanged( () => LastBackup );
            ConfigurationBackupsUpdated?.Invoke();
        }

        /// <summary>
        /// True exactly when the node is a vendor node, the same test that guards the vendor-only
        /// subscriptions and properties.
        /// </summary>
        public bool IsTaldeVik => m_model is IVendorDeviceNode;
    }
}
