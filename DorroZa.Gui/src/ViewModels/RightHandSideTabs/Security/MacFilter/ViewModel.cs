/*
 * Drives the MAC filter tab: it scans the forwarding databases of MAC-filter-capable vendor
 * devices in the open project, shows the learned addresses for each port, lets the user edit ports
 * and addresses, and writes the result back to the devices. A private State (idle, scanning,
 * finishing, applying) gates the CanExecute checks of all commands except the two port-toggling
 * ones. SetState raises every property so bindings and command states refresh. The MAC filter
 * service streams each scanned device to OnIntermediateResult, which converts it to an IDevice on
 * the UI thread and merges it into ScanResults. Apply converts the devices back into the service's
 * Device and Port types, and a project change clears the results and swaps the network.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using VendorBranding;
using log4net;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Fdb;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Security.MacFilters;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class ViewModel : WeViewModelBase, IFilterOptionSource, IViewModel
    {
        /// <summary>
        /// State moves from IsIdle to IsScanning when a scan starts, and to IsFinishing when the
        /// user stops it. IsApplying lasts while filters are written. The task continuations set
        /// IsIdle again.
        /// </summary>
        enum State
        {
            IsIdle,
            IsScanning,
            IsFinishing,
            IsApplying
        }

        private State m_currentState;

        private readonly IDialogService m_dialogService;
        private readonly ITimeProvider m_timeProvider;
        private readonly IOuiDatabase m_ouiDatabase;
        private INetwork m_network;
        private readonly ILog m_log;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IAddressFactory m_addressFactory;
        private readonly IPortFactory m_portFactory;
        private readonly IDeviceFactory m_deviceFactory;
        private readonly IScanResultsFactory m_scanResultsFactory;
        private readonly ISelectionService m_selectionService;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly IService m_macFilterService;

        private CancellationTokenSource m_scanCancellationSource;

        /// <summary>
        /// Wait passed to the scan when not every scanned device has LLDP enabled yet;
        /// GetLldpStabilizationDelayTime chooses between it and no wait.
        /// </summary>
        private static readonly TimeSpan s_lldpStabilizationTime = TimeSpan.FromSeconds(35.0);

        /// <summary>
        /// Ticks once a second during a scan, and each tick only re-announces RunningTime so the
        /// elapsed-time display updates.
        /// </summary>
        private readonly DispatcherTimer m_timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1.0)
        };

        private DateTime m_scanStartUtc;

        private FilterOption m_filterOption;

        public ViewModel(IDialogService dialogService, 
            ITimeProvider timeProvider, 
            IOuiDatabase ouiDatabase, 
            IGlobalState globalState,
            ILog log,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IAddressFactory addressFactory,
            IPortFactory portFactory,
            IDeviceFactory deviceFactory,
            IScanResultsFactory scanResultsFactory, 
            ISelectionService selectionService, 
            IVendor vendor, 
            IDeviceDescriptionFactory deviceDescriptionFactory,
            IService macFilterService)
        {
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (timeProvider == null) throw new ArgumentNullException(nameof(timeProvider));
            if (ouiDatabase == null) throw new ArgumentNullException(nameof(ouiDatabase));
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (addressFactory == null) throw new ArgumentNullException(nameof(addressFactory));
            if (portFactory == null) throw new ArgumentNullException(nameof(portFactory));
            if (deviceFactory == null) throw new ArgumentNullException(nameof(deviceFactory));
            if (scanResultsFactory == null) throw new ArgumentNullException(nameof(scanResultsFactory));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
            if (macFilterService == null) throw new ArgumentNullException(nameof(macFilterService));

            m_timer.Tick += OnTimerTick;
            m_dialogService = dialogService;
            m_timeProvider = timeProvider;
            m_ouiDatabase = ouiDatabase;
            m_log = log;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_addressFactory = addressFactory;
            m_portFactory = portFactory;
            m_deviceFactory = deviceFactory;
            m_scanResultsFactory = scanResultsFactory;
            m_selectionService = selectionService;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_macFilterService = macFilterService;


            m_currentState = State.IsIdle;
            // Picks the first option before anything can subscribe, so FilterChangedEvent has no
            // handlers at this point.
            SelectedFilterOption = FilterOptions.First();

            EnableAllUsedPorts = new RelayCommand(DoEnableAllUsedPorts);
            DisableAllUnusedPorts = new RelayCommand(DoDisableAllUnusedPorts);

            ScanResults = m_scanResultsFactory.Create();

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            // Stays null when no project is open; OnProjectChanged replaces it on every project
            // switch.
            m_network = globalState.CurrentlyOpenProject?.PhysicalNetwork;
        }

        private void OnProjectChanged(IProject project)
        {
            // Results from the previous project's devices are dropped before the new network is
            // taken.
            Clear();
            m_network = project?.PhysicalNetwork;
        }

        private void Clear()
        {
            ScanResults.Clear();
        }

        public bool IsIdle => m_currentState == State.IsIdle;
        public bool IsScanning => m_currentState == State.IsScanning;
        public bool IsApplying => m_currentState == State.IsApplying;

        public IScanResults ScanResults { get; }

        private object m_selectedItem;



        /// <summary>
        /// Setting a new item also announces Remove, so bindings fetch a fresh command and re-check
        /// CanRemove, which depends on the selection being an IAddress.
        /// </summary>
        public object SelectedItem
        {
            set
            {
                if (Equals(m_selectedItem, value))
                {
                    return;
                }
                m_selectedItem = value;
                RaisePropertyChanged(nameof(Remove));
                RaisePropertyChanged();
            }
            get { return m_selectedItem; }
        }

        /// <summary>
        /// Elapsed time since m_scanStartUtc. The timer re-announces it each second while scanning;
        /// it is not reset when a scan ends.
        /// </summary>
        public TimeSpan RunningTime => m_timeProvider.UtcNow - m_scanStartUtc;

        public IEnumerable<FilterOption> FilterOptions => FilterOption.Values;

        public FilterOption SelectedFilterOption
        {
            set
            {
                if (Equals(m_filterOption, value))
                {
                    return;
                }

                m_filterOption = value;
                RaisePropertyChanged(nameof(CurrentFilter));
                RaisePropertyChanged();
                // Handlers receive only the option's code; CurrentFilter returns the same code.
                FilterChangedEvent?.Invoke(m_filterOption.Value);
            }
            get { return m_filterOption; }
        }

        public event Action<FilterOption.Code> FilterChangedEvent;

        public FilterOption.Code CurrentFilter => m_filterOption.Value;

        private void SetState(State newState)
        {
            m_currentState = newState;
            // Every property is raised, not just the Is* flags, because the command properties'
            // CanExecute checks depend on m_currentState too.
            RaiseAllPropertiesChanged();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => RunningTime);
        }

        public ICommand Remove
        {
            get
            {
                return new RelayCommand(DoRemove, CanRemove);
            }
        }

        private void DoRemove()
        {
            // CanRemove only allows this when SelectedItem is an IAddress; the address is then
            // removed from its own port's collection.
            var address = (IAddress) SelectedItem;
            address.Port.Addresses.Remove(address);
        }

        private bool CanRemove()
        {
            return m_currentState == State.IsIdle && SelectedItem is IAddress;
        }

        public ICommand Optimize
        {
            get
            {
                return new RelayCommand(DoOptimize, CanOptimize);
            }
        }

        private void DoOptimize()
        {
            ScanResults.Optimize();
        }

        private bool CanOptimize()
        {
            return m_currentState == State.IsIdle && !ScanResults.IsEmpty;
        }

        public ICommand Apply
        {
            get
            {
                return new RelayCommand(DoApply, CanApply);
            }
        }

        private void DoApply()
        {
            // An unreliable scan gets a warning and a reliable one gets a plain confirmation. Both
            // default to No, and anything but Yes aborts.
            if (!ScanResults.AreResultsReliable)
            {
                var result = m_dialogService.MessageBox(
                    "Current scan results are not reliable.\r\nDo you still want to apply configuration?",
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Exclamation
                    );

                if(result != MessageBoxResult.Yes) return;
            }
            else
            {
                var result = m_dialogService.MessageBox(
                    "Current settings will be applied to all devices in the scan result.\r\nDo you want to proceed?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question
                    );

                if(result != MessageBoxResult.Yes) return;
            }

            try
            {
                // The state is set before the call, so Apply and the other idle-only commands are
                // disabled while the service works.
                SetState(State.IsApplying);

                // Each IDevice is converted by FromDevice into the service's type, and no
                // cancellation is possible here.
                m_macFilterService.Apply(
                            ScanResults.Devices.Select(d => FromDevice(d)),
                            CancellationToken.None
                        )
                    .ContinueWith(
                            t =>
                            {
                                // The continuation runs on the UI scheduler, so resetting the
                                // state and showing the error dialog happen on the UI thread.
                                SetState(State.IsIdle);
                                if (t.IsFaulted)
                                {
                                    m_dialogService.MessageBox($"Failed to apply MAC filters: {t.Exception.UnpackSingleAggregatedOrSelf().Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            },
                            m_uiThreadSynchronizer.UITaskScheduler
                        );
            }
            catch (Exception ex)
            {
                // Catches only exceptions thrown while starting the call; failures inside the
                // running task are reported by the continuation above.
                m_dialogService.MessageBox($"Failed to apply MAC filters: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private bool CanApply()
        {
            // Apply also requires LLDP on all scanned devices, the same condition that removes the
            // LLDP stabilization wait from later scans.
            return m_currentState == State.IsIdle && 
                    !ScanResults.IsEmpty &&
                    ScanResults.IsLldpEnabledOnAllDevices
                    ;
        }

        public ICommand FinishScanning
        {
            get
            {
                return new RelayCommand(DoFinishScanning, () => IsScanning);
            }
        }

        private void DoFinishScanning()
        {
            var result = m_dialogService.MessageBox(
                    "Do you really want to finish the scanning?",
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Exclamation
                );
            if (result != MessageBoxResult.Yes) return;

            m_timer.Stop();

            // IsFinishing is set before cancelling, so the scan continuation sees it and accepts
            // the result as final.
            SetState(State.IsFinishing);
            m_scanCancellationSource.Cancel();
        }

        public ICommand EnableAllUsedPorts { get; }
        private void DoEnableAllUsedPorts()
        {
            // A port counts as used if it is not in access mode, for example a trunk, or if it has
            // learned any address besides the sentinel entry.
            var portsToEnable =
                    from p in ScanResults.Devices.SelectMany(d => d.Ports)
                    where
                        p.ConnectionMode != ConnectionMode.Access ||
                        p.AddressesWithoutSentinel.Any()
                    select p;

            foreach (var p in portsToEnable)
            {
                p.IsEnabled = true;
            }
        }

        public ICommand DisableAllUnusedPorts { get; }
        private void DoDisableAllUnusedPorts()
        {
            // This is the exact complement of the used-port test: an access-mode port with no
            // addresses besides the sentinel. A trunk port with no addresses is enabled by the
            // other command and left alone here.
            var portsToDisable =
                    from p in ScanResults.Devices.SelectMany(d => d.Ports)
                    where
                        p.ConnectionMode == ConnectionMode.Access &&
                        !p.AddressesWithoutSentinel.Any()
                    select p;

            foreach (var p in portsToDisable)
            {
                p.IsEnabled = false;
            }
        }

        public ICommand Scan
        {
            get
            {
                return new RelayCommand(DoScan, CanScan);
            }
        }

        private void DoScan()
        {
            // Any vendor device with an IP conflict blocks the scan entirely.
            if (m_network.Nodes.OfType<IVendorDeviceNode>().Any(v => v.IpConflict))
            {
                m_dialogService.MessageBox("There are IP conflicts. Please correct them before scanning.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);            
            }
            else
            {
                // With existing results, Yes keeps them so new devices merge in, No clears them
                // first, and Cancel aborts.
                if (!ScanResults.IsEmpty)
                {
                    var result = m_dialogService.MessageBox(
                        "Would you like to add to the previous scan?\r\n"
                        + "Clicking Yes will add to the previous scan results, and \r\n"
                        + "clicking No will replace the previous scan results.",
                        "Warning",
                        MessageBoxButton.YesNoCancel,
                        MessageBoxResult.Cancel,
                        MessageBoxImage.Question
                    );

                    if (result == MessageBoxResult.Cancel) return;

                    if (result == MessageBoxResult.No)
                    {
                        ScanResults.Clear();
                    }
                }

                try
                {
                    // The selection is reduced to vendor devices that support MAC filtering. If
                    // none qualify, the question is skipped and the whole network is scanned.
                    var nodesSelected = m_selectionService.SelectedNetworkNodesAs<INetworkNode>()
                                                          .OfType<IVendorDeviceNode>()
                                                          .Where(d => m_vendor.Devices.Capabilities.SupportsMacFilter(m_deviceDescriptionFactory.Create(d)))
                                                          .ToArray()
                                                          ;

                    bool scanFromSelection = false;
                    if (nodesSelected.Any())
                    {
                        var result = m_dialogService.MessageBox(
                            "You have selected device(s). Would you like to perform the scan on the selected device(s)?\r\n"
                            + "Clicking Yes will only scan the selected device(s), and \r\n"
                            + "clicking No will scan the entire network.",
                            "Information",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxResult.Cancel,
                            MessageBoxImage.Question
                        );

                        if (result == MessageBoxResult.Cancel) return;
                        scanFromSelection = result == MessageBoxResult.Yes;
                    }

                    var nodesToBeScanned = !scanFromSelection ? m_network.Nodes.OfType<IVendorDeviceNode>() : nodesSelected;

                    // The capability filter is applied again because the whole-network path has
                    // not been filtered yet.
                    ScanForwardingDatabases(
                            nodesToBeScanned
                            .Where(d => m_vendor.Devices.Capabilities.SupportsMacFilter(m_deviceDescriptionFactory.Create(d)))
                        );

                }
                catch (Exception ex)
                {
                    // Errors from this part are only logged, not shown to the user.
                    m_log.Error("Scanning devices failed:", ex);
                }
            }
        }

        private bool CanScan()
        {
            // Scanning needs the idle state and at least one MAC-filter-capable vendor device in
            // the network.
            return m_currentState == State.IsIdle &&
                    m_network.Nodes
                             .OfType<IVendorDeviceNode>()
                             .Any(d => m_vendor.Devices.Capabilities.SupportsMacFilter(m_deviceDescriptionFactory.Create(d))
                    )
                ;
        }

        public ICommand RemoveAll
        {
            get
            {
                return new RelayCommand(DoRemoveAll, CanRemoveAll);
            }
        }

        private void DoRemoveAll()
        {
            var result = m_dialogService.MessageBox(
                "Do you really want to clear the results?\r\nThis cannot be undone.",
                "Warning",
                MessageBoxButton.YesNo,
                MessageBoxResult.No,
                MessageBoxImage.Exclamation
            );
            if (result != MessageBoxResult.Yes) return;
            ScanResults.Clear();
        }

        private bool CanRemoveAll()
        {
            return m_currentState == State.IsIdle && !ScanResults.IsEmpty;
        }

        private void OnIntermediateResult(ScannedDevice scannedDevice)
        {
            // The service may report from a non-UI thread, so the merge is queued through the UI
            // synchronizer.
            m_uiThreadSynchronizer.CallAsync(
                    () => OnSynchronizedIntermediateResult(scannedDevice),
                    false
                );
        }

        private void OnSynchronizedIntermediateResult(ScannedDevice scannedDevice)
        {
            // The single device is wrapped in its own results object so the existing Merge logic
            // combines it with what is already shown.
            ScanResults.Merge(
                    m_scanResultsFactory.Create(new[] { ToDevice(scannedDevice) })
                );
        }

        private TimeSpan? GetLldpStabilizationDelayTime()
        {
            // Returns null (no wait) when all devices in ScanResults have LLDP enabled, otherwise
            // the 35-second stabilization time.
            return ScanResults.IsLldpEnabledOnAllDevices 
                ? default(TimeSpan?) 
                : s_lldpStabilizationTime;
        }

        private void ScanForwardingDatabases(IEnumerable<IVendorDeviceNode> nodes)
        {
            try
            {
                // A new source is created for each scan; DoFinishScanning cancels whichever one is
                // current.
                m_scanCancellationSource = new CancellationTokenSource();

                m_macFilterService.Scan(
                            nodes,
                            GetLldpStabilizationDelayTime(),
                            OnIntermediateResult,
                            m_scanCancellationSource.Token
                        )
                    .ContinueWith(
                            t =>
                            {
                                // The state is captured before it is reset to idle, because the
                                // result handling below depends on how the scan ended.
                                var state = m_currentState;
                                SetState(State.IsIdle);

                                // A cancelled task returns here without changing reliability or
                                // the filter.
                                if (t.IsCanceled) return;

                                if (t.IsFaulted)
                                {
                                    m_dialogService.MessageBox($"Failed to scan traffic: {t.Exception.UnpackSingleAggregatedOrSelf().Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                                else
                                {
                                    var scanIsReliable = t.Result;

                                    // A scan that finishes by itself (still IsScanning) leaves the
                                    // reliability flag unchanged. Only a user-finished scan stores
                                    // the service's reliability result and resets the filter to
                                    // All.
                                    switch (state)
                                    {
                                        case State.IsScanning:
                                            break;
                                        case State.IsFinishing:
                                            ScanResults.AreResultsReliable = scanIsReliable;
                                            // The field is set directly, bypassing the setter, so
                                            // FilterChangedEvent is not raised and only
                                            // SelectedFilterOption is announced.
                                            m_filterOption = FilterOptions.Single(o => o.Value == FilterOption.Code.All);
                                            RaisePropertyChanged(() => SelectedFilterOption);
                                            break;
                                    }
                                }
                            },
                            m_uiThreadSynchronizer.UITaskScheduler
                        );

                // The start time, timer and state are set after the service call returns; if that
                // call throws, the catch below leaves the state idle.
                m_scanStartUtc = DateTime.UtcNow;
                m_timer.Start();
                SetState(State.IsScanning);
            }
            catch (Exception ex)
            {
                m_dialogService.MessageBox($"Failed to scan traffic: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private IDevice ToDevice(ScannedDevice scannedDevice)
        {
            // The view model itself is passed to the device factory; it is an IFilterOptionSource
            // and can supply the current filter to devices.
            var device = m_deviceFactory.Create(scannedDevice.DeviceModel, this,
                GetPortDetails(scannedDevice.Ports));

            device.IsLldpEnabled = scannedDevice.IsLldpEnabled;
            device.ErrorMessage = scannedDevice.ErrorMessage;

            return device;
        }

        private DorroZa.ApplicationServices.Security.MacFilters.Device FromDevice(IDevice device)
        {
            return new DorroZa.ApplicationServices.Security.MacFilters.Device
                    {
                        VendorDeviceNode = device.NetworkNode,
                        Ports = device.Ports.Select(p => new DorroZa.ApplicationServices.Security.MacFilters.Port
                                {
                                    PortName = p.PortName,
                                    IsEnabled = p.IsEnabled,
                                    IsTrunk = p.IsTrunk,
                                    Addresses = p.AddressesWithoutSentinel.Select(a => a.Mac).ToList(),
                                })
                                .ToList()
                    };
        }

        private ObservableCollection<IPort> GetPortDetails(IList<ScannedPort> fdbPortList) 
        {
            var portList = new ObservableCollection<IPort>();

            foreach (var fdbPort in fdbPortList)
            {
                // The factory receives the connection mode, so port objects can differ between
                // access and other modes.
                var port = m_portFactory.Create(fdbPort.ConnectionMode);
                port.PortName = fdbPort.PortName;
                port.Addresses = GetFdbAddresses(fdbPort.ScannedAddresses);
                port.IsEnabled = fdbPort.IsEnabled;
                portList.Add(port);
            }
            return portList;
        }

        private ObservableCollection<IAddress> GetFdbAddresses(ISet<MacAddressWildcard> scannedAddresses)
        {
            var fdbAddresses = new ObservableCollection<IAddress>();

            foreach (var address in scannedAddresses)
            {
                var addressTemp = m_addressFactory.Create();

                // Each MAC is rebuilt from its string form, so the stored address is a new
                // instance separate from the scanned set.
                addressTemp.Mac = new MacAddressWildcard(address.ToString());
                addressTemp.Organization = GetOrganization(address);
                
                fdbAddresses.Add(addressTemp);          
            }
            return fdbAddresses;
        }

        private string GetOrganization(MacAddressWildcard macAddressWildcard)
        {
            // Addresses without an OUI prefix get a placeholder instead of a database lookup.
            if (!macAddressWildcard.HasOuiPrefix) return "<No OUI present>";

            var macAddress = macAddressWildcard.OuiAddress;

            // Multiple matches are joined with ", ". For example, two organizations A and B give
            // "A, B", and no match gives an empty string, which becomes "<Unknown OUI>".
            var organization = string.Join(", ", m_ouiDatabase.LookupOrganization(macAddress));
            return organization.Length == 0 ? "<Unknown OUI>" : organization;
        }
    }
}
