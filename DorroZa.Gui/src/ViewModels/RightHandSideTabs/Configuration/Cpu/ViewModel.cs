/*
 * Backs a tab for editing CPU bandwidth limits on network devices. ViewModel takes the currently
 * selected nodes that have no IP conflict and whose device supports CPU bandwidth editing, and
 * asks the CPU service for each node's configuration. When a read succeeds, it wraps the node in a
 * DeviceModel built by DeviceModelFactory and adds it to Nodes; Apply later sends every listed
 * node's settings back in a single dictionary. BusyCount counts outstanding service calls, and
 * continuations run on the UI task scheduler so they can change the count and Nodes safely.
 * ModeViewModel and UnitViewModel compare by their enum value, so values read from a device equal
 * the matching entries in each DeviceModel's choice lists.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Cpu;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.CPU;
using CpuConfiguration = DorroZa.Services.TaldeVik.CPU.Configuration;
using ServiceCpuLimitMode = DorroZa.Services.TaldeVik.CPU.CpuLimitMode;


namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu
{
    /// <summary>
    /// Holds the list of devices being edited and exposes the commands that add devices, remove
    /// them and apply their settings; every command is disabled while a service call is
    /// outstanding.
    /// </summary>
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISelectionService m_selectionService;
        private readonly IDeviceModelFactory m_deviceModelFactory;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly IService m_cpuService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        /// <summary>
        /// Number of service calls started but not yet finished; any value above zero makes IsBusy
        /// true.
        /// </summary>
        private int m_busyCount;
        /// <summary>
        /// Devices currently listed in the tab, one model per vendor node.
        /// </summary>
        private ObservableCollection<IDeviceModel> m_nodes;
        /// <summary>
        /// The subset of Nodes the user has selected, which Remove acts on.
        /// </summary>
        private ObservableCollection<IDeviceModel> m_selectedItems;

        /// <summary>
        /// Throws ArgumentNullException for any null dependency. globalState is not kept; it is
        /// only used to subscribe, so switching to another project empties both lists.
        /// </summary>
        public ViewModel(ISelectionService selectionService, IGlobalState globalState, IDeviceModelFactory deviceModelFactory, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory, IService cpuService, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (globalState == null) throw new ArgumentNullException("globalState");            
            if (deviceModelFactory == null) throw new ArgumentNullException("deviceModelFactory");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            if (cpuService == null) throw new ArgumentNullException("cpuService");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

            m_selectionService = selectionService;
            m_deviceModelFactory = deviceModelFactory;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_cpuService = cpuService;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            Nodes = new ObservableCollection<IDeviceModel>();
            SelectedItems = new ObservableCollection<IDeviceModel>();
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
        }

        /// <summary>
        /// Empties the existing collections in place, so only the collections' own change
        /// notifications fire, not the property-changed events raised in the setters.
        /// </summary>
        private void Clear()
        {
            Nodes.Clear();
            SelectedItems.Clear();
        }

        private void OnProjectChanged(IProject newProject)
        {
            Clear();
        }

        public ObservableCollection<IDeviceModel> Nodes
        {
            get { return m_nodes; }
            // Besides Nodes itself, this raises change events for the command properties so that
            // bindings read them again and get fresh commands whose CanExecute is evaluated
            // against the new list.
            set
            {
                if (Equals(m_nodes, value)) return;
                m_nodes = value;
                RaisePropertyChanged("AddSelected");
                RaisePropertyChanged("RemoveAll");
                RaisePropertyChanged("Apply");
                RaisePropertyChanged("Remove");
                RaisePropertyChanged("Nodes");
            }
        }

        public ObservableCollection<IDeviceModel> SelectedItems
        {
            get { return m_selectedItems; }
            set
            {
                if (Equals(m_selectedItems, value)) return;
                m_selectedItems = value;
                RaisePropertyChanged("RemoveAll");
                RaisePropertyChanged("Remove");
                RaisePropertyChanged("SelectedItems");
            }
        }

        public bool IsBusy
        {
            get { return m_busyCount > 0; }
        }

        /// <summary>
        /// Each read creates a new RelayCommand, which is why the setters raise change
        /// notifications under the command names.
        /// </summary>
        public ICommand AddSelected
        {
            get { return new RelayCommand(CommandAddSelected, CommandAddSelectedCanExecute); }
        }

        private void CommandAddSelected()
        {
            AddSelectedTaldeVikNodesToSelection();
        }

        private bool CommandAddSelectedCanExecute()
        {
            // Disabled while busy, and also when no selected node is both eligible and not yet
            // listed.
            return !IsBusy && CanAddSelectedTaldeVikNodesToSelection();
        }

        public ICommand RemoveAll
        {
            get { return new RelayCommand(CommandRemoveAll, CommandRemoveAllCanExecute); }
        }

        private void CommandRemoveAll()
        {
            Clear();
        }

        private bool CommandRemoveAllCanExecute()
        {
            // The Nodes null check covers any moment before the constructor has assigned the
            // collection.
            return !IsBusy && Nodes != null && Nodes.Count > 0;
        }

        public ICommand Apply
        {
            get { return new RelayCommand(CommandApply, CommandApplyCanExecute); }
        }

        /// <summary>
        /// An empty list cannot be applied, and a single node with invalid manual settings blocks
        /// the whole apply.
        /// </summary>
        private bool CommandApplyCanExecute()
        {
            return !IsBusy && Nodes != null && Nodes.Count > 0 && Nodes.All(n => n.IsSettingsValid);
        }

        /// <summary>
        /// Sends one configuration for each listed node, keyed by its original vendor node. Only
        /// Manual mode carries a speed limit; Auto and Disabled send null. For example, Manual with
        /// 50 and Mbps becomes CpuSpeedLimit { Speed = 50, Unit = MegaBitsPerSecond }. The busy
        /// count goes up before the call and comes back down in a continuation on the UI scheduler,
        /// which runs whether the call succeeds or fails.
        /// </summary>
        private void CommandApply()
        {
            BusyCount++;
            m_cpuService.ApplyConfigurations(Nodes.ToDictionary(d => d.OriginalNode, d =>
            {
                ServiceCpuLimitMode mode = ConvertLimitMode(d.SpeedLimitMode);

                return new CpuConfiguration
                {
                    CpuLimitMode = mode,
                    CpuSpeedLimit = mode == ServiceCpuLimitMode.Manual ? ConvertToSpeedLimit(d.SpeedValue, d.SpeedUnit) : null
                };
            })).ContinueWith(t => BusyCount--, m_uiThreadSynchronizer.UITaskScheduler);
        }

        /// <summary>
        /// Compares by reference, since == on interface types is reference equality; two different
        /// node objects for the same device count as different.
        /// </summary>
        private bool HasBeenAdded(IVendorDeviceNode node)
        {
            return Nodes.Any(d => d.OriginalNode == node);
        }

        /// <summary>
        /// Uses the same eligibility filter as CanAddSelectedTaldeVikNodesToSelection. Each node
        /// not already in Nodes starts a configuration read, and the count is raised after Add
        /// returns. On the UI thread the continuation's decrement is queued behind this method, so
        /// the count rises first. If Add fails synchronously, its catch has already decremented, so
        /// the count goes from 0 to -1 and back to 0.
        /// </summary>
        public void AddSelectedTaldeVikNodesToSelection()
        {
            var devices = m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IVendorDeviceNode>().Where(n => !n.IpConflict && m_vendor.Devices.Capabilities.SupportsCpuBandwidthEditing(m_deviceDescriptionFactory.Create(n)));
            foreach (IVendorDeviceNode device in devices)
            {
                if (!HasBeenAdded(device))
                {
                    Add(device);
                    BusyCount++;
                }
            }
        }

        /// <summary>
        /// Reads the node's current configuration without cancellation. The node appears in Nodes
        /// only after a successful read. A faulted read writes the error into the node's
        /// OperationStatus. A cancelled read has no exception, so only the busy count changes.
        /// </summary>
        private void Add(IVendorDeviceNode device)
        {
            try
            {
                m_cpuService.GetConfiguration(device, System.Threading.CancellationToken.None).ContinueWith(t =>
                {
                    // Decremented first, so the count is balanced whichever of the branches below
                    // runs.
                    BusyCount--;

                    if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                    {
                        IDeviceModel item = m_deviceModelFactory.Create(device);
                        PrepareViewModel(item, t.Result);
                        Nodes.Add(item);
                    }
                    else if (t.Exception != null)
                    {
                        device.OperationStatus = string.Format("Failed to read CPU bandwidth limit configuration ({0})", t.Exception.UnpackSingleAggregatedOrSelf().Message);
                    }
                }, m_uiThreadSynchronizer.UITaskScheduler);
            }
            catch (Exception e)
            {
                BusyCount--;
                device.OperationStatus = string.Format("Failed to read CPU bandwidth limit configuration ({0})", e.Message);
            }
        }

        /// <summary>
        /// True if at least one selected, eligible node is not listed yet; an empty selection gives
        /// false. A description is created for each node to ask about its capability.
        /// </summary>
        public bool CanAddSelectedTaldeVikNodesToSelection()
        {
            var addableDevices = m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IVendorDeviceNode>()
                .Where(n => !n.IpConflict && m_vendor.Devices.Capabilities.SupportsCpuBandwidthEditing(m_deviceDescriptionFactory.Create(n)));
            return addableDevices.Any(node => !HasBeenAdded(node));
        }

        /// <summary>
        /// A null configuration leaves the model's defaults in place (Auto mode, no unit). Any
        /// service mode other than Disabled or Auto is treated as Manual, and that branch reads
        /// CpuSpeedLimit, so a manual configuration is expected to carry one.
        /// </summary>
        private void PrepareViewModel(IDeviceModel item, CpuConfiguration cpuLimitConfiguration)
        {
            if (cpuLimitConfiguration != null)
            {
                if (cpuLimitConfiguration.CpuLimitMode == ServiceCpuLimitMode.Disabled)
                {
                    item.SpeedLimitMode = new ModeViewModel { CpuMode = CpuLimitMode.Disable };
                }
                else if(cpuLimitConfiguration.CpuLimitMode == ServiceCpuLimitMode.Auto)
                {
                    item.SpeedLimitMode = new ModeViewModel { CpuMode = CpuLimitMode.Auto };
                }
                else
                {
                    item.SpeedLimitMode = new ModeViewModel { CpuMode = CpuLimitMode.Manual };
                    item.SpeedValue = cpuLimitConfiguration.CpuSpeedLimit.Speed;
                    item.SpeedUnit = ConvertCurrentLimitUnit(cpuLimitConfiguration.CpuSpeedLimit);
                }
            }            
        }

        /// <summary>
        /// Any unit other than the three named cases maps to kfps. The result equals the matching
        /// entry in DeviceModel.SpeedUnits because UnitViewModel compares only by Unit.
        /// </summary>
        private UnitViewModel ConvertCurrentLimitUnit(CpuSpeedLimit limit)
        {
            switch (limit.Unit)
            {
                case CpuSpeedLimitUnit.MegaBitsPerSecond:
                    return new UnitViewModel { Description = "Mbps", Unit = CpuRateUnit.MegaBitsPerSecond };
                case CpuSpeedLimitUnit.KiloBitsPerSecond:
                    return new UnitViewModel { Description = "kbps", Unit = CpuRateUnit.KiloBitsPerSecond };
                case CpuSpeedLimitUnit.FramesPerSecond:
                    return new UnitViewModel {Description = "fps", Unit = CpuRateUnit.FramesPerSecond};
                default:
                    return new UnitViewModel { Description = "kfps", Unit = CpuRateUnit.KiloFramesPerSecond };
            }
        }

        /// <summary>
        /// Passes the number through unchanged, with no conversion between units; for example, 8
        /// with kfps becomes Speed 8, KiloFramesPerSecond. A unit not named here falls back to
        /// Mbps. Apply only reaches this for valid manual models, which always have a unit.
        /// </summary>
        private CpuSpeedLimit ConvertToSpeedLimit(uint speed, UnitViewModel unitViewModel)
        {
            switch (unitViewModel.Unit)
            {
                case CpuRateUnit.FramesPerSecond:
                    return new CpuSpeedLimit { Speed = speed, Unit = CpuSpeedLimitUnit.FramesPerSecond };                    
                case CpuRateUnit.KiloFramesPerSecond:
                    return new CpuSpeedLimit { Speed = speed, Unit = CpuSpeedLimitUnit.KiloFramesPerSecond };
                case CpuRateUnit.KiloBitsPerSecond:
                    return new CpuSpeedLimit { Speed = speed, Unit = CpuSpeedLimitUnit.KiloBitsPerSecond };
                default:
                    return new CpuSpeedLimit { Speed = speed, Unit = CpuSpeedLimitUnit.MegaBitsPerSecond };
            }
        }

        /// <summary>
        /// Manual, and any value not named here, map to the service's Manual mode.
        /// </summary>
        private ServiceCpuLimitMode ConvertLimitMode(ModeViewModel speedLimitMode)
        {
            switch (speedLimitMode.CpuMode)
            {
                case Gui.ViewModels.RightHandSideTabs.Configuration.Cpu.CpuLimitMode.Auto:
                    return ServiceCpuLimitMode.Auto;
                case Gui.ViewModels.RightHandSideTabs.Configuration.Cpu.CpuLimitMode.Disable:
                    return ServiceCpuLimitMode.Disabled;
                default:
                    return ServiceCpuLimitMode.Manual;
            }
        }

        public ICommand Remove
        {
            get { return new RelayCommand(CommandRemove, CommandRemoveCanExecute); }
        }

        /// <summary>
        /// Raises IsBusy only when the count leaves or reaches zero. For example, 0 to 1 and 1 to 0
        /// notify, while 1 to 2 does not, since IsBusy stays true. Setting the same value does
        /// nothing.
        /// </summary>
        private int BusyCount
        {
            get { return m_busyCount; }
            set
            {
                if (m_busyCount == value) return;
                var previousBusyCount = m_busyCount;
                m_busyCount = value;
                if (previousBusyCount == 0 || value == 0)
                    RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool CommandRemoveCanExecute()
        {
            return SelectedItems.Count > 0 && !IsBusy;
        }

        /// <summary>
        /// Loops over a copied list, so changes to SelectedItems while items leave Nodes cannot
        /// break the enumeration. The selection is then emptied, since its items are no longer
        /// listed.
        /// </summary>
        private void CommandRemove()
        {
            foreach (IDeviceModel item in SelectedItems.ToList())
            {
                Nodes.Remove(item);
            }
            SelectedItems.Clear();
        }        
    }






    /// <summary>
    /// Editable CPU limit settings for one vendor node, together with the choice lists for the mode
    /// and unit pickers and a range check on the speed value.
    /// </summary>
    public class DeviceModel : ValidatingViewModelBase, IDeviceModel
    {
        private UnitViewModel m_speedUnit;
        private uint m_cpuSpeedValue;
        private ModeViewModel m_limitMode;

        /// <summary>
        /// Starts in Auto mode with no unit selected. kbps and Mbps are always offered; fps and
        /// kfps are added only when the device's description reports frames-per-second support.
        /// </summary>
        public DeviceModel(IVendorDeviceNode node, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            OriginalNode = node;
            LimitModes = new ObservableCollection<ModeViewModel>
            {
                new ModeViewModel {CpuMode = CpuLimitMode.Auto},
                new ModeViewModel {CpuMode = CpuLimitMode.Manual},
                new ModeViewModel {CpuMode = CpuLimitMode.Disable},                
            };

            SpeedLimitMode = new ModeViewModel {CpuMode = CpuLimitMode.Auto};

            SpeedUnits = new ObservableCollection<UnitViewModel>
            {
                new UnitViewModel {Unit = CpuRateUnit.KiloBitsPerSecond, Description = "kbps"},
                new UnitViewModel {Unit = CpuRateUnit.MegaBitsPerSecond, Description = "Mbps"},                
            };

            if (vendor.Devices.Capabilities.SupportsCpuBandwidthLimitationInFramesPerSecond(deviceDescriptionFactory.Create(node)))
            {
                SpeedUnits.Add(new UnitViewModel { Unit = CpuRateUnit.FramesPerSecond, Description = "fps" });
                SpeedUnits.Add(new UnitViewModel { Unit = CpuRateUnit.KiloFramesPerSecond, Description = "kfps" });
            }
        }

        public IVendorDeviceNode OriginalNode { get; private set; }

        public string IPAddress { get { return OriginalNode.IPAddress.ToString(); } }

        /// <summary>
        /// Gives an empty string when the node has no netmask.
        /// </summary>
        public string Netmask { get { return OriginalNode.Netmask?.ToString() ?? ""; } }

        public string Hostname { get { return OriginalNode.Hostname; } }

        public string Location { get { return OriginalNode.Location; } }

        public ObservableCollection<UnitViewModel> SpeedUnits { get; private set; }
        public ObservableCollection<ModeViewModel> LimitModes { get; private set; }

        /// <summary>
        /// Changing the unit can change validity without touching the value. For example, 500 is
        /// valid in kbps (64 to 100000) but invalid in Mbps (1 to 100), so IsSettingsValid is
        /// raised again.
        /// </summary>
        public UnitViewModel SpeedUnit
        {
            get { return m_speedUnit; }
            set
            {
                if (Equals(m_speedUnit, value)) return;
                m_speedUnit = value;
                RaisePropertyChanged(() => IsSettingsValid);
                RaisePropertyChanged(() => SpeedUnit);
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Unsigned, so negative input cannot reach the range checks below.
        /// </summary>
        public uint SpeedValue
        {
            get { return m_cpuSpeedValue; }
            set
            {
                if (m_cpuSpeedValue == value) return;
                m_cpuSpeedValue = value;
                RaisePropertyChanged(() => IsSettingsValid);
                RaisePropertyChanged(() => SpeedValue);
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Attaches the unit-dependent range check to SpeedValue.
        /// </summary>
        protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
        {
            registrar.AddRule(() => SpeedValue, ValidateSpeedValue);
        }

        /// <summary>
        /// An empty string means valid, and all ranges include their bounds; for example, 7700 fps
        /// passes and 7699 fails. With no unit chosen the value counts as valid here, while
        /// IsSettingsValid separately requires a unit.
        /// </summary>
        private string ValidateSpeedValue(uint value)
        {
            if (m_speedUnit == null) return "";
            switch (m_speedUnit.Unit)
            {
                case CpuRateUnit.FramesPerSecond:
                    return value >= 7700 && value <= 1488000 ? "" : "Value must be between 7700 and 1488000";
                case CpuRateUnit.KiloFramesPerSecond:
                    return value >= 8 && value <= 1488 ? "" : "Value must be between 8 and 1488";
                case CpuRateUnit.KiloBitsPerSecond:
                    return value >= 64 && value <= 100000 ? "" : "Value must be between 64 and 100000";
                case CpuRateUnit.MegaBitsPerSecond:
                    return value >= 1 && value <= 100 ? "" : "Value must be between 1 and 100";
                default:
                    return "Unknown unit";
            }                            
        }

        /// <summary>
        /// Equality uses CpuMode, so assigning a new ModeViewModel with the same mode changes
        /// nothing and raises no events. IsManual is raised because it is derived from this
        /// property.
        /// </summary>
        public ModeViewModel SpeedLimitMode
        {
            get { return m_limitMode; }
            set
            {
                if (Equals(m_limitMode, value)) return;
                m_limitMode = value;
                RaisePropertyChanged(() => IsManual);
                RaisePropertyChanged(() => IsSettingsValid);
                RaisePropertyChanged(() => SpeedLimitMode);
                RaiseAllPropertiesChanged();
            }
        }

        public bool IsManual { get { return SpeedLimitMode.CpuMode == CpuLimitMode.Manual; } }

        /// <summary>
        /// Auto and Disable are always valid, whatever the value or unit. Manual needs a unit and
        /// an in-range value; for example, Manual with Mbps and 0 returns a range message, so this
        /// is false.
        /// </summary>
        public bool IsSettingsValid { get { return !IsManual || (SpeedUnit != null && string.IsNullOrEmpty(ValidateSpeedValue(SpeedValue))); } }
    }

    /// <summary>
    /// Passes its vendor and description factory to every DeviceModel it creates, so each model can
    /// query its own device's capabilities.
    /// </summary>
    public class DeviceModelFactory : IDeviceModelFactory
    {
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        public DeviceModelFactory(IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
        }

        public IDeviceModel Create(IVendorDeviceNode node)
        {
            return new DeviceModel(node, m_vendor, m_deviceDescriptionFactory);
        }
    }

    /// <summary>
    /// One entry in the limit-mode picker; the displayed text is the enum member's name.
    /// </summary>
    public class ModeViewModel
    {
        public string Description { get { return CpuMode.ToString(); } }

        public CpuLimitMode CpuMode { get; set; }

        /// <summary>
        /// Two instances are equal only if their runtime types match exactly and they hold the same
        /// CpuMode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ModeViewModel) obj);
        }

        protected bool Equals(ModeViewModel other)
        {
            return CpuMode == other.CpuMode;
        }

        /// <summary>
        /// Uses the enum's numeric value, so equal instances always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) CpuMode;
        }
    }

    /// <summary>
    /// One entry in the unit picker. Equality and the hash ignore Description, so "kbps" and any
    /// other text with the same Unit count as the same choice.
    /// </summary>
    public class UnitViewModel
    {
        public CpuRateUnit Unit { get; set; }

        public string Description { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((UnitViewModel) obj);
        }

        protected bool Equals(UnitViewModel other)
        {
            return Unit == other.Unit;
        }

        public override int GetHashCode()
        {
            return (int) Unit;
        }
    }
}
