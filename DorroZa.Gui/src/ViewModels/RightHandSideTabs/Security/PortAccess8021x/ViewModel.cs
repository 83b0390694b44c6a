/*
 * Drives an 802.1X port access editor. The user adds the selected network devices that support
 * 802.1X, the service reads their RADIUS and VLAN settings, and the user can edit them, fill them
 * from a shared RADIUS template, remove, clear or apply them back. Add and Apply are asynchronous:
 * IsBusy is set before the service call and cleared in a continuation on the UI task scheduler,
 * which also fills Devices or shows an error box. Overloads of Convert translate in both
 * directions between the view model objects and the service's transfer types. Opening another
 * project empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Security.PortAccess;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;
using IService = DorroZa.ApplicationServices.Security.PortAccess.IService;


namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISelectionService m_selectionService;
        private readonly IService m_portAccessService;
        /// <summary>
        /// Starts as an empty RadiusSettings and can never become null, because the setter rejects
        /// null; Fill and Reset rely on this.
        /// </summary>
        private IRadiusSettings m_radiusSettingsTemplate;
        private readonly IDialogService m_dialogService;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private bool m_isBusy;

        public ViewModel(
            IGlobalState globalState,
            ISelectionService selectionService,
            IDialogService dialogService,
            IVendor vendor,
            IDeviceDescriptionFactory deviceDescriptionFactory,
            IService portAccessService,
            IUIThreadSynchronizer uiThreadSynchronizer)
        {
            // globalState is only needed to subscribe to project changes, so it is not stored.
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
            if (portAccessService == null) throw new ArgumentNullException(nameof(portAccessService));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            
            m_selectionService = selectionService;
            m_dialogService = dialogService;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_portAccessService = portAccessService;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            m_radiusSettingsTemplate = new RadiusSettings();
            ResetRadiusSettingsTemplate = new RelayCommand(DoResetRadiusSettings, CanResetRadiusSettings);
            Add = new RelayCommand(DoAdd, CanAdd);
            Clear = new RelayCommand(DoClear, CanClear);
            Apply = new RelayCommand(DoApply, CanApply);
            // Has no can-execute check, so it stays enabled even with no devices, where it does
            // nothing.
            FillRadiusSettingsFromTemplate = new RelayCommand(DoFillRadiusSettingsFromTemplate);
            Remove = new RelayCommand(DoRemove, CanRemove);

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
        }

        public ObservableCollection<IDevice> Devices { get; } = new ObservableCollection<IDevice>();
        public ICommand ResetRadiusSettingsTemplate { get; }
        public ICommand FillRadiusSettingsFromTemplate { get; }
        public ICommand Add { get; }
        public ICommand Clear { get; }
        public ICommand Apply { get; }
        public ICommand Remove { get; }
        
        
        /// <summary>
        /// Gates Add, Clear and Apply while a service call is in flight; Remove does not check it.
        /// </summary>
        public bool IsBusy
        {
            set
            {
                if (m_isBusy == value) return;
                m_isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
            get { return m_isBusy; }
        }

        public IRadiusSettings RadiusSettingsTemplate
        {
            set
            {
                if (Equals(m_radiusSettingsTemplate, value)) return;
                // The equality check runs first, but the field is never null, so assigning null
                // always reaches the throw.
                if (value == null) throw new ArgumentNullException(nameof(value));
                m_radiusSettingsTemplate = value;
                RaisePropertyChanged(nameof(RadiusSettingsTemplate));
            }
            get { return m_radiusSettingsTemplate; }
        }

        /// <summary>
        /// A deferred query: nodes are reduced to vendor devices whose description supports 802.1X,
        /// that have no IP conflict and are not already listed by reference in Devices. It runs
        /// again on each enumeration, so CanAdd re-evaluates it on every requery.
        /// </summary>
        private IEnumerable<IVendorDeviceNode> GetSelectedDevices()
        {
            return from d in m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IVendorDeviceNode>()
                where m_vendor.Devices.Capabilities.Supports8021X(m_deviceDescriptionFactory.Create(d))
                where !d.IpConflict && !Devices.Any(alreadyAddedDevice => d == alreadyAddedDevice.DeviceNode)
                select d;
        }
        
        private void DoAdd()
        {
            try
            {
                // Set before the call so Add, Clear and Apply are disabled until the continuation
                // clears it.
                IsBusy = true;
                // Scheduling the continuation on the UI scheduler keeps changes to Devices and
                // IsBusy on the UI thread, where bound controls expect them.
                m_portAccessService.Get8021XSettings(GetSelectedDevices())
                    .ContinueWith(t =>
                        {
                            IsBusy = false;
                            // A cancelled task matches neither branch and ends silently with
                            // IsBusy cleared; for a faulted task the message shown is that of the
                            // wrapping AggregateException.
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                // ReSharper disable once PossibleNullReferenceException
                                foreach (KeyValuePair<IVendorDeviceNode, Settings> d in t.Result)
                                { 
                                    // Each result pair becomes one Device; the VLAN dictionary key
                                    // is the VLAN id and its value the VLAN's settings.
                                    Devices.Add(new Device(this, d.Key)
                                    {
                                        RadiusSettings = Convert(d.Value.RadiusSettings),
                                        Vlans = new ObservableCollection<Vlan>(d.Value.VlanSettings.Select(kvpVlan => Convert(kvpVlan.Key, kvpVlan.Value))),
                                    });
                                }
                            }
                            else if (t.Exception != null)
                            {
                                m_dialogService.MessageBox(
                                    $"Failed to read 802.1x settings: {t.Exception.Message}",
                                    "Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                            }
                        },
                        m_uiThreadSynchronizer.UITaskScheduler);
            }
            catch (Exception e)
            {
                // Reached only if the call throws before returning a task; failures inside the
                // task are reported by the continuation.
                IsBusy = false;
                m_dialogService.MessageBox(
                    $"Failed to read 802.1x settings: {e.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        private bool CanAdd()
        {
            return !IsBusy && GetSelectedDevices().Any();
        }

        private void DoClear()
        {
            Reset();
        }

        private bool CanClear()
        {
            return !IsBusy && Devices.Any();
        }
        
        private void DoApply()
        {
            try
            {
                IsBusy = true;
                m_portAccessService.Set8021XSettings(Convert(Devices))
                    .ContinueWith(t =>
                        {
                            IsBusy = false;
                            // Success shows nothing; only a faulted task produces a message.
                            if (t.Exception != null)
                                m_dialogService.MessageBox(
                                    $"Failed to apply 802.1x settings: {t.Exception.Message}",
                                    "Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                        },
                        m_uiThreadSynchronizer.UITaskScheduler);
            }
            catch (Exception e)
            {
                IsBusy = false;
                m_dialogService.MessageBox(
                    $"Failed to apply 802.1x settings: {e.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        private void DoRemove()
        {
            // Selected items are copied to an array first, because removing items from Devices
            // while enumerating it would throw.
            IDevice[] selectedDevices = Devices
                .Where(d => d.IsSelected)
                .ToArray();
            foreach (IDevice selectedDevice in selectedDevices)
            {
                Devices.Remove(selectedDevice);
            }
        }

        private bool CanRemove()
        {
            return Devices.Any(d => d.IsSelected);
        }
        

        /// <summary>
        /// ToDictionary throws ArgumentException if two entries share a DeviceNode; Add avoids this
        /// by skipping nodes already listed.
        /// </summary>
        private IDictionary<IVendorDeviceNode, Settings> Convert(IEnumerable<IDevice> perDeviceSettings)
        {
            return perDeviceSettings.ToDictionary(
                s => s.DeviceNode,
                Convert);
        }

        /// <summary>
        /// VLANs are keyed by Vid, so two VLANs with the same id would throw.
        /// </summary>
        private Settings Convert(IDevice deviceSettings)
        {
            return new Settings
            {
                RadiusSettings = Convert(deviceSettings.RadiusSettings),
                VlanSettings = deviceSettings.Vlans.ToDictionary(
                    v => v.Vid,
                    Convert),
            };
        }

        /// <summary>
        /// Servers and groups are converted separately, and each group converts its own member
        /// list, so a server that belongs to a group appears both at the top level and inside that
        /// group.
        /// </summary>
        private DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusSettings Convert(IRadiusSettings radiusSettings)
        {
            return new DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusSettings
            {
                RadiusServers = radiusSettings.Servers.Select(Convert).ToList(),
                RadiusServerGroups = radiusSettings.ServerGroups.Select(Convert).ToList(),
            };
        }

        private DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServerGroup Convert(IRadiusServerGroup radiusServerGroup)
        {
            return new DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServerGroup
            {
                Id = radiusServerGroup.Id,
                Description = radiusServerGroup.Description,
                UseForAuthentication = radiusServerGroup.UseForAuthentication,
                Servers = radiusServerGroup.Servers.Select(Convert).ToList(),
            };
        }

        private DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServer Convert(IRadiusServer radiusServer)
        {
            return new DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServer
            {
                Id = radiusServer.Id,
                Description = radiusServer.Description,
                UseForAuthentication = radiusServer.UseForAuthentication,
                Port = radiusServer.Port,
                Address = radiusServer.Address,
                Password = radiusServer.Password,
            };
        }

        private VlanSettings Convert(Vlan vlan)
        {
            return new VlanSettings
            {
                Is8021xEnabled = vlan.Is8021xEnabled,
                ExclusionPorts = vlan.ExclusionPorts.Select(Convert).ToList(),
            };
        }

        private DorroZa.Services.TaldeVik.Security.PortAccess8021x.Port Convert(Port port)
        {
            return new DorroZa.Services.TaldeVik.Security.PortAccess8021x.Port
            {
                PortName = port.PortName,
                IsAvailable = port.IsAvailable,
                IsExcluded = port.IsExcluded,
            };
        }
        
        private bool CanApply()
        {
            return !IsBusy && Devices.Any();
        }

        /// <summary>
        /// Each device gets its own clone, so later edits to one device change neither the template
        /// nor the other devices.
        /// </summary>
        private void DoFillRadiusSettingsFromTemplate()
        {
            foreach (var d in Devices)
            {
                d.RadiusSettings = m_radiusSettingsTemplate.Clone();
            }
        }

        private void DoResetRadiusSettings()
        {
            RadiusSettingsTemplate = new RadiusSettings();
        }

        /// <summary>
        /// Reset is offered only when the template has something to discard.
        /// </summary>
        private bool CanResetRadiusSettings()
        {
            return m_radiusSettingsTemplate.HasSettings;
        }

        /// <summary>
        /// Top-level servers are converted once and reused by the groups; the resulting entries
        /// list the groups first and then the servers, so 2 groups and 3 servers give 5 entries in
        /// that order.
        /// </summary>
        private IRadiusSettings Convert(DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusSettings radiusSettings)
        {
            RadiusServer[] radiusServers = radiusSettings.RadiusServers.Select(Convert).ToArray();
            return new RadiusSettings
            {
                SettingsEntries = new ObservableCollection<IRadiusSettingsEntry>(
                    radiusSettings.RadiusServerGroups.Select(
                        sg => Convert(sg, radiusServers))
                        .Cast<RadiusSettingsEntry>()
                        .Concat(
                            radiusServers
                        )
                )
            };
        }

        private RadiusServer Convert(DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServer s)
        {
            return new RadiusServer
            {
                Id = s.Id,
                Port = s.Port,
                Address = s.Address,
                Description = s.Description,
                Password = s.Password,
                UseForAuthentication = s.UseForAuthentication
            };
        }

        /// <summary>
        /// Members are resolved by Id against the already converted top-level servers, so a group
        /// shares those instances and drops ids without a match; for example, a group listing ids 1
        /// and 4 with top-level servers 1, 2 and 3 holds only server 1, and if two servers share an
        /// Id the first one wins.
        /// </summary>
        private RadiusServerGroup Convert(DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServerGroup sg, IList<RadiusServer> servers)
        {
            ObservableCollection<IRadiusServer> serversForServerGroup = new ObservableCollection<IRadiusServer>();
            foreach (DorroZa.Services.TaldeVik.Security.PortAccess8021x.RadiusServer s in sg.Servers)
            {
                RadiusServer match = servers.FirstOrDefault(ls => ls.Id == s.Id);
                if (match != null)
                {
                    serversForServerGroup.Add(match);
                }
            }
            return new RadiusServerGroup
            {
                Id = sg.Id,
                Description = sg.Description,
                UseForAuthentication = sg.UseForAuthentication,
                Servers = serversForServerGroup
            };
        }
        
        /// <summary>
        /// The VLAN id comes from the dictionary key, because the service's VlanSettings does not
        /// carry it.
        /// </summary>
        private Vlan Convert(uint vid, VlanSettings vlanSettings)
        {
            return new Vlan
            {
                Vid = vid,
                Is8021xEnabled = vlanSettings.Is8021xEnabled,
                ExclusionPorts = new ObservableCollection<Port>(vlanSettings.ExclusionPorts.Select(Convert))
            };
        }

        private Port Convert(DorroZa.Services.TaldeVik.Security.PortAccess8021x.Port p)
        {
            return new Port
            {
                PortName = p.PortName,
                IsAvailable = p.IsAvailable,
                IsExcluded = p.IsExcluded,
            };
        }


        /// <summary>
        /// The new project itself is not used; any project change just empties the device list.
        /// </summary>
        private void OnProjectChanged(IProject newProject)
        {
            Reset();
        }

        private void Reset()
        {
            Devices.Clear();
        }
    }

    /// <summary>
    /// Per-device VLAN row holding the 802.1X flag and the exclusion ports; Name formats Vid as
    /// text, so Vid 10 shows as "VLAN 10".
    /// </summary>
    public class Vlan
    {
        public Vlan()
        {
            // Starts empty so HasAnyUnavailablePorts works before any ports are assigned; the
            // Convert overloads replace it with a filled collection.
            ExclusionPorts = new ObservableCollection<Port>();
        }
        
        public uint Vid { get; set; }

        public string Name => $"VLAN {Vid}";
        public ObservableCollection<Port> ExclusionPorts { get; set; }

        /// <summary>
        /// Computed on every read and raises no change notification; an empty port list gives
        /// false.
        /// </summary>
        public bool HasAnyUnavailablePorts
        {
            get { return ExclusionPorts.Any(p => !p.IsAvailable); }
        }

        public bool Is8021xEnabled { get; set; }
    }
}
