using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigCopy
{
    /// <summary>
    /// View model for copying a stored backup of the source device onto the target device. Both
    /// devices' backup lists are read once, in the constructor.
    /// </summary>
    public class DialogViewModel
        : DialogViewModelBase, IDialogViewModel
    {
        private readonly ILog m_log;
        private readonly IService m_backup;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <param name="targetDevice"></param>
        /// <param name="backup"></param>
        /// <param name="log"></param>
        /// <param name="deviceReferenceFactory"></param>
        /// <param name="dialogService"></param>
        public DialogViewModel(
            IVendorDeviceNode sourceDevice,
            IVendorDeviceNode targetDevice,
            IService backup,
            ILog log,
            IDeviceReferenceFactory deviceReferenceFactory,
            IDialogService dialogService)
        {
            if (sourceDevice == null)
                throw new ArgumentNullException("sourceDevice");
            if (targetDevice == null)
                throw new ArgumentNullException("targetDevice");
            if (backup == null)
                throw new ArgumentNullException("backup");
            if (log == null)
                throw new ArgumentNullException("log");
            if (deviceReferenceFactory == null)
                throw new ArgumentNullException("deviceReferenceFactory");
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");

            SourceDevice = sourceDevice;
            TargetDevice = targetDevice;
            m_backup = backup;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_dialogService = dialogService;

            // The backup lists are read once. A copy made later through CopyDown is not added to
            // TargetDeviceBackups.
            SourceDeviceBackups = new ObservableCollection<ConfigurationInfo>(
                m_backup.Enumerate(deviceReferenceFactory.Create(sourceDevice)));
            TargetDeviceBackups = new ObservableCollection<ConfigurationInfo>(
                m_backup.Enumerate(deviceReferenceFactory.Create(targetDevice)));
        }

        /// <summary>
        /// Gets the source device.
        /// </summary>
        /// <value>The source device.</value>
        public IVendorDeviceNode SourceDevice { get; private set; }

        /// <summary>
        /// Gets the target device.
        /// </summary>
        /// <value>The target device.</value>
        public IVendorDeviceNode TargetDevice { get; private set; }

        /// <summary>
        /// Gets the source device id.
        /// </summary>
        /// <value>The source device id.</value>
        public string SourceDeviceId
        {
            get { return IdLabel(SourceDevice); }
        }

        /// <summary>
        /// Gets the target device id.
        /// </summary>
        /// <value>The target device id.</value>
        public string TargetDeviceId
        {
            get { return IdLabel(TargetDevice); }
        }

        /// <summary>
        /// Gets the source device backups.
        /// </summary>
        /// <value>The source device backups.</value>
        public ObservableCollection<ConfigurationInfo> SourceDeviceBackups { get; private set; }

        /// <summary>
        /// Gets the target device backups.
        /// </summary>
        /// <value>The target device backups.</value>
        public ObservableCollection<ConfigurationInfo> TargetDeviceBackups { get; private set; }

#pragma warning disable 0114

        private ConfigurationInfo m_selectedConfiguration;

        /// <summary>
        /// Gets or sets the selected configuration.
        /// </summary>
        /// <value>The selected configuration.</value>
        public ConfigurationInfo SelectedConfiguration
        {
            get { return m_selectedConfiguration; }
            set
            {
                if (Equals(m_selectedConfiguration, value))
                    return;

                m_selectedConfiguration = value;
                RaisePropertyChanged("SelectedConfiguration");
            }
        }

        #pragma warning restore 0114

        /// <summary>
        /// Gets the CopyDown command.
        /// </summary>
        /// <value>The CopyDown command.</value>
        public ICommand CopyDown
        {
            get { return new RelayCommand(CopyDownCommand, CommandCopyDownCanExecute); }
        }

        /// <summary>
        /// The selected configuration is not checked here, so the command can be enabled with
        /// nothing selected. CopyDownCommand then does nothing.
        /// </summary>
        private bool CommandCopyDownCanExecute()
        {
            return
                SourceDevice != null &&
                TargetDevice != null &&
                SourceDevice.ChassisId != null &&
                TargetDevice.ChassisId != null;
        }

        /// <summary>
        /// Copies the selected configuration to the target device.
        /// </summary>
        public void CopyDownCommand()
        {
            if (SourceDevice != null
                && TargetDevice != null
                && SelectedConfiguration != null)
            {
                try
                {
                    // A failed copy is logged as an error and shown to the user.
                    m_backup.Copy(m_deviceReferenceFactory.Create(TargetDevice), SelectedConfiguration);
                }
                catch (Exception ex)
                {
                    m_log.Error(ex);
                    m_dialogService.MessageBox($"Failed to copy the configuration: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private static string IdLabel(IVendorDeviceNode node)
        {
            return node.Hostname
                + (String.IsNullOrEmpty(node.Location) ? "" : "@")
                + node.Location
                + ", " + node.IPAddress
                + " (" + node.ChassisId.Value + ")";
        }
    }
}
