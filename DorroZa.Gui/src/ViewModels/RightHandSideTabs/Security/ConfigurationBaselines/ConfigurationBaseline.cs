using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// The stored backups of one device, offered as its baseline. The device's current baseline
    /// label is selected at start; Apply writes the selected label back to the device.
    /// </summary>
    public class ConfigurationBaseline : WeViewModelBase, IConfigurationBaseline
    {
        private readonly IVendorDeviceNode m_device;
        private readonly IService m_backup;
        private readonly IDeviceReference m_deviceReference;
        private ConfigurationBase m_selectedConfiguration;

        public ConfigurationBaseline(IVendorDeviceNode device, IService backup, IDeviceReference deviceReference)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (backup == null) throw new ArgumentNullException(nameof(backup));
            if (deviceReference == null) throw new ArgumentNullException(nameof(deviceReference));

            m_device = device;
            m_backup = backup;
            m_deviceReference = deviceReference;
            Refresh = new RelayCommand(DoRefresh);
            DoRefresh();
        }

        public ObservableCollection<ConfigurationBase> Configurations { get; } = new ObservableCollection<ConfigurationBase>();

        public ConfigurationBase SelectedConfiguration
        {
            get { return m_selectedConfiguration; }
            set
            {
                if (ReferenceEquals(m_selectedConfiguration, value)) return;
                m_selectedConfiguration = value;
                RaisePropertyChanged(nameof(SelectedConfiguration));
            }
        }

        public ICommand Refresh { get; }

        /// <summary>
        /// Nothing selected leaves the device's baseline as it is.
        /// </summary>
        public void Apply()
        {
            if (SelectedConfiguration != null)
                m_device.Baseline.BackupBaseline = SelectedConfiguration.Id;
        }

        /// <summary>
        /// Reads the backups again; the selection stays on the same label if it is still there,
        /// and otherwise falls back to the device's baseline.
        /// </summary>
        private void DoRefresh()
        {
            var selectedId = SelectedConfiguration?.Id ?? m_device.Baseline.BackupBaseline;
            Configurations.Clear();
            foreach (var configuration in m_backup.Enumerate(m_deviceReference))
                Configurations.Add(new Configuration(configuration));
            SelectedConfiguration = Configurations.FirstOrDefault(c => c.Id == selectedId);
        }
    }
}
