/*
 * Lists the device configuration backups (*.cfg) found under the project's backup directory and
 * lets the user delete, edit, export, move, compare and import them. UpdateLists is the refresh
 * path: it rescans the disk, rebuilds ConfigFiles, links each file to the network node with the
 * same Id, and rebuilds DeviceList; the constructor and the move, bulk delete and import commands
 * call it. Moving is a two-step flow: MoveConfig with a file records OperateOn and clears IsIdle,
 * then MoveConfig with null moves that file to the device at SelectedDeviceListIndex. File
 * operations inside the commands catch their errors and log them, and changes to the backups mark
 * the project dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public class DialogViewModel
        : DialogViewModelBase, IDialogViewModel
    {
        private readonly IAppSettings m_appSettings;
        private readonly IFileSystemService m_fileSystemService;
        private readonly INetwork m_network;
        private readonly IProcessStarter m_processStarter;
        private readonly ITimeProvider m_timeProvider;
        private readonly IDiffer m_differ;
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;
        private readonly IConfigurationFileFactory m_configurationFileFactory;
        private readonly IDeviceFactory m_deviceFactory;
        /// <summary>
        /// Backing field for ConfigFiles. DoDeleteConfig also removes items from it directly, and
        /// the bound view sees that change through the collection's own change notification.
        /// </summary>
        private ObservableCollection<IConfigurationFile> m_configFiles;
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
        /// </summary>
        /// <param name="network"></param>
        /// <param name="appSettings"></param>
        /// <param name="fileSystemService"></param>
        /// <param name="dialogService"></param>
        /// <param name="log"></param>
        /// <param name="configurationFileFactory"></param>
        /// <param name="deviceFactory"></param>
        /// <param name="processStarter"></param>
        /// <param name="timeProvider"></param>
        /// <param name="differ"></param>
        public DialogViewModel(
            INetwork network,
            IAppSettings appSettings,
            IFileSystemService fileSystemService,
            IDialogService dialogService,
            ILog log,
            IConfigurationFileFactory configurationFileFactory,
            IDeviceFactory deviceFactory,
            IProcessStarter processStarter,
            ITimeProvider timeProvider,
            IDiffer differ)
        {
            if (network == null)
                throw new ArgumentNullException("network");
            if (appSettings == null)
                throw new ArgumentNullException("appSettings");
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");
            if (log == null)
                throw new ArgumentNullException("log");
            if (configurationFileFactory == null)
                throw new ArgumentNullException("configurationFileFactory");
            if (deviceFactory == null)
                throw new ArgumentNullException("deviceFactory");
            if (processStarter == null)
                throw new ArgumentNullException("processStarter");
            if (timeProvider == null)
                throw new ArgumentNullException("timeProvider");
            if (differ == null)
                throw new ArgumentNullException("differ");

            m_appSettings = appSettings;
            m_fileSystemService = fileSystemService;
            m_network = network;
            m_dialogService = dialogService;
            m_log = log;
            m_configurationFileFactory = configurationFileFactory;
            m_deviceFactory = deviceFactory;
            m_processStarter = processStarter;
            m_timeProvider = timeProvider;
            m_differ = differ;

            // CanCompare and CanDelete read SelectedItems.Count, so the collection has to exist
            // before any command is queried.
            SelectedItems = new ObservableCollection<IConfigurationFile>();

            // The dialog starts with no move pending. DoMoveConfig clears this until the move
            // finishes or DoCancelMove runs.
            IsIdle = true;

            // The disk and the network are read during construction, and nothing catches here, so
            // an exception from the file system service propagates out of the constructor instead
            // of being logged.
            UpdateLists ();
        }

        private void UpdateLists()
        {
            // The file list is first built as a local and completed by
            // GetDevicesAndUpdateConfigFiles. Only then is it published, so bindings receive files
            // whose device details are already filled in.
            var configFiles = new ObservableCollection<IConfigurationFile>(GetConfigFiles());
            var devices = GetDevicesAndUpdateConfigFiles(configFiles);

            ConfigFiles = configFiles;
            DeviceList = new ObservableCollection<IDevice>(devices);
        }

        /// <summary>
        /// For every vendor device node, creates one IDevice. It then copies the node's address,
        /// hostname and location onto each file whose Device.Id equals the node's Id, and clears
        /// IsOrphan on those files. Files that match no node keep the IsOrphan value the factory
        /// gave them. Several files for one device are all updated in place. The inner loop runs
        /// once per node, so 3 nodes and 10 files cost 30 Id comparisons.
        /// </summary>
        private IList<IDevice> GetDevicesAndUpdateConfigFiles(IList<IConfigurationFile> files)
        {
            var devices = new List<IDevice>();
            // Nodes that are not IVendorDeviceNode are skipped. They get no entry in DeviceList
            // and never match any file.
            foreach (var node in m_network.Nodes.OfType<IVendorDeviceNode>())
            {
                devices.Add(m_deviceFactory.Create(node));
                foreach (var configurationFile in files)
                {
                    if (configurationFile.Device.Id != node.Id) continue;
                    configurationFile.Device.IPAddress = node.IPAddress.ToString();
                    configurationFile.Device.Hostname = node.Hostname;
                    configurationFile.Device.Location = node.Location;
                    configurationFile.IsOrphan = false;
                }
            }
            return devices;
        }

        /// <summary>
        /// Takes each directory returned for the backup directory whose name is a Guid, lists the
        /// *.cfg files inside it, and turns every file path into an IConfigurationFile through the
        /// factory. A directory named like a Guid is included; one named, say, "archive" is skipped
        /// together with its files. ToList makes the enumeration run once.
        /// </summary>
        private IList<IConfigurationFile> GetConfigFiles()
        {
            return m_fileSystemService
                .EnumerateDirectories(m_network.Project.BackupDirectory)
                .Where(dir => IsDeviceConfigDirectory(dir))
                .SelectMany(
                    dir => m_fileSystemService.EnumerateFiles(dir, "*.cfg"),
                    (dir, file) => m_configurationFileFactory.Create(file))
                .ToList();
        }

        /// <summary>
        /// Only the last path segment is judged, by Guid.TryParse, and the parsed value is thrown
        /// away. A path ending in a separator gives an empty segment and is rejected.
        /// </summary>
        private bool IsDeviceConfigDirectory(string dir)
        {
            System.Guid id;
            return System.Guid.TryParse(Path.GetFileName(dir), out id);
        }

        /// <summary>
        /// Gets the collection of available config files
        /// </summary>
        /// <value>The list of available config files.</value>
        public ObservableCollection<IConfigurationFile> ConfigFiles
        {
            get { return m_configFiles; }
            private set
            {
                // ObservableCollection compares by reference, and UpdateLists always passes a new
                // collection, so every refresh raises ConfigFiles.
                if (Equals(ConfigFiles, value))
                    return;

                m_configFiles = value;
                RaisePropertyChanged("ConfigFiles");
            }
        }

        private ObservableCollection<IDevice> m_deviceList;
        
        /// <summary>
        /// Gets the list of available devices.
        /// </summary>
        /// <value>The list of available devices.</value>
        public ObservableCollection<IDevice> DeviceList
        {
            get { return m_deviceList; }
            private set
            {
                if (Equals(m_deviceList, value))
                    return;

                m_deviceList = value;
                // Each read of a command property returns a new RelayCommand, so raising
                // MoveConfig makes bindings fetch the command again along with the new device
                // list.
                RaisePropertyChanged("MoveConfig");
                RaisePropertyChanged("DeviceList");
            }
        }

        #pragma warning disable 0114

        private ObservableCollection<IConfigurationFile> m_selectedItems;

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public ObservableCollection<IConfigurationFile> SelectedItems
        {
            get { return m_selectedItems; }
            set
            {
                if (Equals(m_selectedItems, value))
                    return;

                m_selectedItems = value;
                // Raising Compare and Delete makes bindings fetch new commands, and their
                // CanCompare and CanDelete then run against the new collection. This happens only
                // when the collection itself is replaced; adding to or removing from the same
                // collection raises none of these names.
                RaisePropertyChanged("Compare");
                RaisePropertyChanged("Delete");
                RaisePropertyChanged("SelectedItems");
            }
        }

        #pragma warning restore 0114
        
        #pragma warning disable 0114

        /// <summary>
        /// Holds the file picked for a move between the two DoMoveConfig calls; it is null when no
        /// move is pending.
        /// </summary>
        private IConfigurationFile m_operateOn;
        
        /// <summary>
        /// Gets a value indicating the device configuration file to operate on.
        /// </summary>
        /// <value>The device configuration file to operate on.</value>
        public IConfigurationFile OperateOn
        {
            get { return m_operateOn; }
            private set
            {
                if (Equals (m_operateOn, value))
                    return;

                m_operateOn = value;
                RaisePropertyChanged("MoveConfig");
                RaisePropertyChanged("OperateOn");
            }
        }

        #pragma warning restore 0114
        
        /// <summary>
        /// Gets the DeleteConfig command.
        /// </summary>
        /// <value>The DeleteConfig command.</value>
        public ICommand DeleteConfig
        {
            get { return new RelayCommand<IConfigurationFile> (DoDeleteConfig); }
        }
        
        /// <summary>
        /// Deletes a single file chosen from a row. Any answer other than Yes returns before
        /// anything is touched. After confirmation the file is deleted on disk and the same object
        /// is removed from the list in place, without a rescan. If DeleteFile throws, the list and
        /// IsDirty stay unchanged and the error is only logged.
        /// </summary>
        private void DoDeleteConfig (IConfigurationFile file)
        {
            if (MessageBoxResult.Yes !=
                m_dialogService.MessageBox ("Do you really want to delete the configuration file?", "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
                return;
            
              try
            {
                m_fileSystemService.DeleteFile(file.FullPath);

                m_configFiles.Remove (file);
                m_network.Project.IsDirty = true;
            }
            catch (Exception ex)
            {
                m_log.Error("DoDeleteConfig", ex);
            }
        }
        
        /// <summary>
        /// Gets the EditConfig command.
        /// </summary>
        /// <value>The EditConfig command.</value>
        public ICommand EditConfig
        {
            get { return new RelayCommand<IConfigurationFile> (DoEditConfig); }
        }
        
        private void DoEditConfig (IConfigurationFile file)
        {
            try
            {
                // The path is wrapped in double quotes so that a path with spaces reaches the
                // editor as one argument. The project is marked dirty as soon as Start returns
                // without throwing, whether or not the file is ever changed.
                m_processStarter.Start(m_appSettings.ExternalEditor, "\"" + file.FullPath + "\"", false, false, false, null, null);
                m_network.Project.IsDirty = true;
            }
            catch (Exception ex)
            {
                m_log.Error("DoEditConfig", ex);
            }
        }
        
        /// <summary>
        /// Gets the ExportConfig command.
        /// </summary>
        /// <value>The ExportConfig command.</value>
        public ICommand ExportConfig
        {
            get { return new RelayCommand<IConfigurationFile> (DoExportConfig); }
        }
        
        private void DoExportConfig (IConfigurationFile file)
        {
            try
            {
                // The save dialog opens in the user's Personal folder and suggests the file's own
                // name. A null result means the user cancelled, so nothing is copied. Export
                // leaves IsDirty alone.
                var fileName = m_dialogService.SaveFileDialog(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Path.GetFileName(file.FullPath),
                    ".cfg",
                    "CFG|*.cfg");
                if (fileName != null)
                    m_fileSystemService.Copy(file.FullPath, fileName);
            }
            catch (Exception ex)
            {
                m_log.Error("DoExportConfig", ex);
            }
        }

#pragma warning disable 0114
        
        /// <summary>
        /// False while a move is pending, between the first and the second DoMoveConfig call. It is
        /// set back to true when the move completes, when it fails, or when DoCancelMove runs.
        /// </summary>
        private bool m_isIdle;

        /// <summary>
        /// Gets a value indicating whether this state machine is ready for the next action, i.e. IsIdle.
        /// </summary>
        /// <value><c>true</c> if this instance is idle; otherwise, <c>false</c>.</value>
        public bool IsIdle
        {
            get { return m_isIdle; }
            private set
            {
                if (m_isIdle == value)
                    return;

                m_isIdle = value;
                RaisePropertyChanged("IsIdle");
            }
        }

#pragma warning restore 0114
        
        /// <summary>
        /// Gets the MoveConfig command.
        /// </summary>
        /// <value>The MoveConfig command.</value>
        public ICommand MoveConfig
        {
            get { return new RelayCommand<IConfigurationFile> (DoMoveConfig); }
        }
        
        /// <summary>
        /// Works as a two-phase move. Called with a file, it only records OperateOn and leaves idle
        /// mode. Called with null, it moves OperateOn into the backup subdirectory named by the Id,
        /// in Guid "D" format, of the device at SelectedDeviceListIndex. It creates that directory
        /// if needed and then rescans. For example, with index 2 the file lands in the folder of
        /// DeviceList[2] and keeps its file name.
        /// </summary>
        private void DoMoveConfig(IConfigurationFile file)
        {
            if (file != null)
            {
                OperateOn = file;
                IsIdle = false;
            }
            else
            {
                // IsDirty is set before the try, so it stays set even when the move fails.
                m_network.Project.IsDirty = true;
                try
                {
                    // If OperateOn is null or SelectedDeviceListIndex lies outside DeviceList, the
                    // exception is caught below and only logged, and the file stays where it was.
                    var oldFile = OperateOn.FullPath;
                    var newDirectory = Path.Combine(
                        m_network.Project.BackupDirectory,
                        DeviceList[SelectedDeviceListIndex].Id.ToString("D"));

                    if (!m_fileSystemService.DirectoryExists(newDirectory))
                        m_fileSystemService.CreateDirectory(newDirectory);

                    m_fileSystemService.MoveFile(
                        oldFile,
                        newDirectory + "\\" + Path.GetFileName(OperateOn.FullPath));

                    UpdateLists();
                }
                catch (Exception ex)
                {
                    m_log.Error("DoMoveConfig", ex);
                }
                // This runs after both success and a logged failure, so the dialog always returns
                // to idle and drops the pending file.
                IsIdle = true;
                OperateOn = null;
            }
        }

#pragma warning disable 0114

        /// <summary>
        /// The index starts at 0, so completing a move without choosing a device targets the first
        /// entry in DeviceList.
        /// </summary>
        private int m_selectedDeviceListIndex;

        /// <summary>
        /// Gets or sets the index of the selected device list.
        /// </summary>
        /// <value>The index of the selected device list.</value>
        public int SelectedDeviceListIndex {
            get {return m_selectedDeviceListIndex;}
            set
            {
                if (m_selectedDeviceListIndex == value)
                    return;

                m_selectedDeviceListIndex = value;
                RaisePropertyChanged("MoveConfig");
                RaisePropertyChanged("SelectedDeviceListIndex");
            }
        }

#pragma warning restore 0114
        
        /// <summary>
        /// Gets the CancelMove command.
        /// </summary>
        /// <value>The CancelMove command.</value>
        public ICommand CancelMove
        {
            get { return new RelayCommand (DoCancelMove); }
        }
        
        /// <summary>
        /// Leaves all files untouched and only ends the pending move started by DoMoveConfig.
        /// </summary>
        private void DoCancelMove()
        {
            IsIdle = true;
            OperateOn = null;
        }
        
        /// <summary>
        /// Gets the Compare command.
        /// </summary>
        /// <value>The Compare command.</value>
        public ICommand Compare
        {
            get { return new RelayCommand (DoCompare, CanCompare); }
        }
        
        /// <summary>
        /// Exactly two files must be selected. DoCompare then passes the first and the second
        /// entry, in selection order, to the differ.
        /// </summary>
        private bool CanCompare()
        {
            return SelectedItems.Count == 2;
        }
        
        private void DoCompare()
        {
            try
            {
                m_differ.Show(
                    SelectedItems[0].FullPath,
                    SelectedItems[1].FullPath);
            }
            catch (Exception ex)
            {
                m_log.Error("DoCompare", ex);
            }
        }
               
        /// <summary>
        /// Gets the Delete command.
        /// </summary>
        /// <value>The Delete command.</value>
        public ICommand Delete
        {
            get { return new RelayCommand (DoDelete, CanDelete); }
        }
        
        private bool CanDelete()
        {
            return SelectedItems.Count > 0;
        }
        
        /// <summary>
        /// Deletes all selected files after a single confirmation. Files are deleted in order, and
        /// the loop stops at the first failure, so the later files stay on disk. UpdateLists still
        /// runs after the catch, so the list then shows what is actually left. IsDirty is set
        /// before any deletion, even if none succeeds.
        /// </summary>
        private void DoDelete()
        {
            if (MessageBoxResult.Yes !=
                m_dialogService.MessageBox ("Do you really want to delete the configuration file?", "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
                return;

            m_network.Project.IsDirty = true;

            try
            {
                foreach (var file in SelectedItems)
                {
                    m_fileSystemService.DeleteFile(file.FullPath);
                }
            }
            catch (Exception ex)
            {
                m_log.Error("DoDelete", ex);
            }

            UpdateLists();
        }

        /// <summary>
        /// Gets the Import command.
        /// </summary>
        /// <value>The Import command.</value>
        public ICommand Import
        {
            get { return new RelayCommand (DoImport); }
        }

        /// <summary>
        /// Copies one .cfg file chosen by the user into a fixed subdirectory of the backup
        /// directory, named from Guid.Empty in "D" format. Like any Guid in that format, the name
        /// passes IsDeviceConfigDirectory, so the next scan lists the file. Cancelling the open
        /// dialog returns before anything is created. The directory is created on demand, and
        /// IsDirty and the rescan happen only after the copy succeeds.
        /// </summary>
        private void DoImport()
        {
            var backupDirectory = Path.Combine(
                m_network.Project.BackupDirectory,
                System.Guid.Empty.ToString("D"));

            var fileName = m_dialogService.OpenFileDialog(
                m_appSettings.DefaultProjectArchiveFolder,
                String.Empty,
                ".cfg",
                "Configuration File|*.cfg");

            if (fileName == null)
                return;

            try
            {
                if (!m_fileSystemService.DirectoryExists(backupDirectory))
                    m_fileSystemService.CreateDirectory(backupDirectory);

                m_fileSystemService.Copy(fileName, Path.Combine(backupDirectory, GetBackupFileName(Path.GetFileName(fileName))));
                m_network.Project.IsDirty = true;

                UpdateLists();
            }
            catch (Exception ex)
            {
                m_log.Error("DoImport", ex);
            }
        }

        /// <summary>
        /// A name whose part before the extension already parses exactly as the backup timestamp
        /// pattern is kept unchanged. Any other name, such as "switch1.cfg", is replaced by the
        /// current UTC time in that pattern plus ".cfg". The parse uses the invariant culture and
        /// no styles, so an extra character or a different separator falls back to a new timestamp.
        /// </summary>
        private string GetBackupFileName(string suggestedName)
        {
            DateTime timestamp;
            if (DateTime.TryParseExact(
                Path.GetFileNameWithoutExtension(suggestedName),
                "yyyy-MM-ddTHH_mm_ssZ",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out timestamp))
                return suggestedName;

            return m_timeProvider.UtcNow.ToString("yyyy-MM-ddTHH_mm_ssZ") + ".cfg";
        }
    }
}
