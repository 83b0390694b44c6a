/*
 * Wraps one vendor device node for the 802.1X port access view, passing its hostname, location and
 * address straight through from the node and holding the device's own RADIUS settings, VLAN list
 * and selection flag. Each settable property raises a change notification only when the new value
 * differs from the held one. The MakeTemplate command hands a copy of this device's RADIUS
 * settings to the parent view model as its template.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using DorroZa.Models.PhysicalNetwork;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class Device : WeViewModelBase, IDevice
    {
        private readonly IViewModel m_parentViewModel;
        private bool m_isSelected;
        /// <summary>
        /// Each device starts with its own empty settings object rather than a shared one.
        /// </summary>
        private IRadiusSettings m_radiusSettings = new RadiusSettings();
        private ObservableCollection<Vlan> m_vlans = new ObservableCollection<Vlan>();

        public Device([NotNull] IViewModel parentViewModel, [NotNull] IVendorDeviceNode device)
        {
            if (parentViewModel == null) throw new ArgumentNullException(nameof(parentViewModel));
            if (device == null) throw new ArgumentNullException(nameof(device));

            m_parentViewModel = parentViewModel;

            DeviceNode = device;

            MakeTemplate = new RelayCommand(DoMakeTemplate);
        }

        public string Hostname => DeviceNode.Hostname;

        public string Location => DeviceNode.Location;

        public IPAddress IPAddress => DeviceNode.IPAddress;

        public IVendorDeviceNode DeviceNode { get; }

        public IRadiusSettings RadiusSettings { get { return m_radiusSettings; } set { if (Equals(m_radiusSettings, value)) return;
                m_radiusSettings = value;
                RaisePropertyChanged(() => RadiusSettings);
            } }

        public ObservableCollection<Vlan> Vlans { get { return m_vlans; } set { if (Equals(m_vlans, value)) return;
                m_vlans = value;
                RaisePropertyChanged(() => Vlans);
            } }

        public bool IsSelected { get { return m_isSelected; } set { if (m_isSelected == value) return;
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            } }

        public ICommand MakeTemplate { get; }

        private void DoMakeTemplate()
        {
            // Clone copies every entry into a new settings object, so later edits on this device
            // leave the template unchanged, and the template gets fresh input fields and commands.
            m_parentViewModel.RadiusSettingsTemplate = RadiusSettings.Clone();
        }
    }
}
