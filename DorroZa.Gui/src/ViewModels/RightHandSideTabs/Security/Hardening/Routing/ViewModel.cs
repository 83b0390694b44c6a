/*
 * Drives a routing-hardening view that scans network devices for RIP and OSPF interfaces not using
 * MD5 authentication, lets the user set keys, and pushes MD5 settings back to the devices. DoScan
 * sends the supported device nodes to the routing service through the network-wide task runner.
 * OnScanFinished turns the replies into DeviceWithVlans rows in Responses, which Fill, Apply,
 * Clear and RemoveSelectedEntries then work on. A private State value (idle, scanning, applying)
 * gates every command, and SetState republishes the properties. Task results are folded into the
 * rows on the UI task scheduler.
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
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Security.Routing;
using DorroZa.Common;
using DorroZa.Commands;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;
using IVendor = VendorBranding.IVendor;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// Created once and kept so the Responses setter can call RaiseCanExecuteChanged on it.
        /// Clear, Apply and RemoveSelectedEntries instead build a new command on each read.
        /// </summary>
        private readonly RelayCommand m_fill;
        private readonly IDialogService m_dialogService;
        private readonly IService m_routingService;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        /// <summary>
        /// Holds the scan rows. Scan and Clear replace it through the setter, and a project change
        /// empties it. Apply and Fill only read it, while RemoveSelectedEntries removes items from
        /// it in place.
        /// </summary>
        private ObservableCollection<DeviceWithVlans> m_responses;
        /// <summary>
        /// Starts at IsIdle and is changed only through SetState.
        /// </summary>
        private State m_state;
        /// <summary>
        /// Taken from the global state at construction and replaced on each
        /// CurrentlyOpenProjectChanged. Scan reads its physical network nodes, and OnScanFinished
        /// matches replies against them.
        /// </summary>
        private IProject m_project;

        public ViewModel(IGlobalState globalState,
            IDialogService dialogService,
            IService routingService,
            IVendor vendor,
            IDeviceDescriptionFactory deviceDescriptionFactory,
            IUIThreadSynchronizer uiThreadSynchronizer,
            INetworkWideTaskRunner networkWideTaskRunner)
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (routingService == null) throw new ArgumentNullException(nameof(routingService));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (networkWideTaskRunner == null) throw new ArgumentNullException(nameof(networkWideTaskRunner));

            m_dialogService = dialogService;
            m_routingService = routingService;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_networkWideTaskRunner = networkWideTaskRunner;

            m_responses = new ObservableCollection<DeviceWithVlans>();
            m_state = State.IsIdle;

            // Key identifier 1 is what Fill writes until FillKeyId is changed. FillKey has no
            // default and starts as null.
            FillKeyId = 1;

            m_fill = new RelayCommand(DoFill, CanFill);
            // Scan is enabled only when this view is idle and the shared network-wide runner is
            // idle too, so it cannot start while another network-wide task runs.
            m_scan = new RelayCommand(DoScan, () => IsIdle && m_networkWideTaskRunner.IsIdle);
            // The runner's idle flag is not one of this view's properties, so its change has to
            // re-query Scan's CanExecute explicitly.
            m_networkWideTaskRunner.IsIdleChanged += () => m_scan.RaiseCanExecuteChanged();

            m_project = globalState.CurrentlyOpenProject;
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
        }

        /// <summary>
        /// The old rows hold device nodes of the previous project, so both lists are emptied here.
        /// They are cleared in place, which does not go through the Responses setter or its
        /// notifications.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            m_project = project;
            SelectedEntries.Clear();
            Responses.Clear();
        }

        /// <summary>
        /// Rows chosen for removal. RemoveSelectedEntries empties it, and a project change clears
        /// it.
        /// </summary>
        public ObservableCollection<DeviceWithVlans> SelectedEntries { get; } = new ObservableCollection<DeviceWithVlans>();

        public ObservableCollection<DeviceWithVlans> Responses
        {
            get { return m_responses; }
            set
            {
                // ObservableCollection keeps reference equality, so assigning the same instance
                // again raises nothing.
                if (Equals(Responses, value)) return;

                m_responses = value;
                m_fill.RaiseCanExecuteChanged();
                // Clear and Apply return a new RelayCommand on every read. Raising a change for
                // them makes bindings fetch a command whose CanExecute sees the new rows.
                RaisePropertyChanged(nameof(Clear));
                RaisePropertyChanged(nameof(Apply));
                RaisePropertyChanged(nameof(HasResults));
                RaisePropertyChanged();
            }
        }

        public bool IsIdle => m_state == State.IsIdle;

        public bool IsScanning => m_state == State.IsScanning;

        public bool IsApplying => m_state == State.IsApplying;

        /// <summary>
        /// True once any row exists, including rows that only carry a scan error.
        /// </summary>
        public bool HasResults => m_responses.Any();

        public ICommand Scan => m_scan;

        #region Scan Command
        private readonly RelayCommand m_scan;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly INetworkWideTaskRunner m_networkWideTaskRunner;

        private void DoScan()
        {
            // A scan is refused while any vendor node reports an IP conflict. Replies are later
            // matched to nodes by IP address, and that match needs unique addresses.
            if (m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Any(v => v.IpConflict))
            {
                m_dialogService.MessageBox("There are IP conflicts. Please correct them before scanning.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Rescanning replaces Responses as a whole, so existing rows and any keys entered in
            // them are lost. The default button of the prompt is No.
            if (m_responses.Any())
            {
                var dialogResult = m_dialogService.MessageBox("You have scanned results already. If you continue, any unapplied changes will be lost.\r\n" +
                                    "Do you want to continue scanning?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question);

                if (dialogResult != MessageBoxResult.Yes)
                    return;
            }

            try
            {
                // Only nodes whose device description the vendor capabilities mark as supporting
                // routing hardening are sent. The lambda returns the scan task with its
                // continuation attached, and the continuation runs on the UI task scheduler so it
                // can update the collections.
                m_networkWideTaskRunner.Run(cancellationToken => m_routingService.ScanProtocols((from device in m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>()
                                                                                                 where m_vendor.Devices.Capabilities.SupportsRoutingHardening(m_deviceDescriptionFactory.Create(device))
                                                                                                 select device), cancellationToken)
                    .ContinueWith(t =>
                                  {
                                      // Idle is restored before the outcome is handled, whether
                                      // the task succeeded, faulted or was cancelled. A cancelled
                                      // task has neither RanToCompletion status nor an exception,
                                      // so it ends with no message and the old rows kept.
                                      SetState(State.IsIdle);

                                      if (t.Status == TaskStatus.RanToCompletion)
                                      {
                                          OnScanFinished(t.Result);
                                      }
                                      else if (t.Exception != null)
                                      {
                                          m_dialogService.MessageBox(string.Format("Failed to scan hardening issues: {0}", t.Exception.Message),
                                              "Error",
                                              MessageBoxButton.OK, MessageBoxImage.Hand);
                                      }
                                  }, m_uiThreadSynchronizer.UITaskScheduler));
                // State moves to IsScanning only after Run returns without throwing. If starting
                // fails, the catch shows the error and the view stays idle.
                SetState(State.IsScanning);
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(string.Format("Failed to scan hardening issues: {0}", e.Message),
                    "Error",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Builds a completely new collection and assigns it in one step, so the setter raises its
        /// notifications once rather than once per row.
        /// </summary>
        private void OnScanFinished(IList<DeviceVlanProtocolsResponseBase> devicesWithVlanProtocols)
        {
            var responses = new ObservableCollection<DeviceWithVlans>();

            foreach (var vlanProtocol in devicesWithVlanProtocols)
            {
                // A reply is matched to a node of the current project by IP address. Replies with
                // no matching node are dropped, so there can be fewer rows than replies.
                var device = m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>()
                    .FirstOrDefault(n => Equals(n.IPAddress, vlanProtocol.DeviceReference.IpAddress));

                if (device == null)
                    continue;

                var deviceWithVlans = new DeviceWithVlans
                                      {
                                          Device = device,
                                          VlanProtocols = new ObservableCollection<Vlan>()
                                      };

                // Error replies become rows that carry the error text and no VLANs, and Apply
                // skips such rows.
                if (vlanProtocol is ErrorResponse)
                {
                    deviceWithVlans.ScanErrorResponse = vlanProtocol.CastTo<ErrorResponse>().ErrorMessage;
                }
                else
                {
                    var deviceWithVlanProtocols = vlanProtocol.CastTo<DeviceVlanProtocolsResponse>();

                    // OSPF is converted before RIP, and both write into the same VlanProtocols
                    // list keyed by interface name. Example: interface vlan10 with plain-text OSPF
                    // and no RIP authentication gives one Vlan whose Ospf is PlainText with the
                    // secret as Key and whose Rip is NoAuthentication.
                    if (deviceWithVlanProtocols.RouterSettings.OspfSettings.IsEnabled)
                    {
                        ConvertVlanOspfSettings(deviceWithVlanProtocols.RouterSettings, deviceWithVlans);
                    }

                    if (deviceWithVlanProtocols.RouterSettings.RipSettings.IsEnabled)
                    {
                        ConvertVlanRipSettings(deviceWithVlanProtocols.RouterSettings, deviceWithVlans);
                    }
                }

                responses.Add(deviceWithVlans);
            }

            Responses = responses;
        }

        /// <summary>
        /// Adds a RIP entry for each interface that is not already on MD5. MD5 interfaces produce
        /// no entry, so a device that uses MD5 everywhere shows no VLANs. Any other authentication
        /// type still creates the Vlan but leaves Rip null.
        /// </summary>
        private static void ConvertVlanRipSettings(RouterSettings deviceWithVlanProtocols, DeviceWithVlans deviceWithVlans)
        {
            foreach (var kvp in deviceWithVlanProtocols.RipSettings.AuthSettingsPerInterface.Where(a => !(a.Value is Md5RouterAuthentication)))
            {
                // Reuses a Vlan already made for the same interface name, which keeps names unique
                // within a device. Apply depends on this when it keys its dictionaries by name.
                var vlan = deviceWithVlans.VlanProtocols.FirstOrDefault(v => v.Name == kvp.Key);

                if (vlan == null)
                {
                    vlan = new Vlan
                           {
                               Name = kvp.Key,
                           };
                    deviceWithVlans.VlanProtocols.Add(vlan);
                }

                if (kvp.Value is NoRouterAthentication)
                {
                    vlan.Rip = new RoutingProtocol
                               {
                                   Protocol = ProtocolName.RIP,
                                   ProtocolAuthentication = ProtocolAuthentication.NoAuthentication
                               };
                }
                else if (kvp.Value is PlainTextRouterAuthentication)
                {
                    // The current plain-text secret becomes the editable Key, so Apply reuses that
                    // secret under MD5 unless it is changed. KeyId is not assigned here.
                    vlan.Rip = new RoutingProtocol
                               {
                                   Protocol = ProtocolName.RIP,
                                   ProtocolAuthentication = ProtocolAuthentication.PlainText,
                                   Key = kvp.Value.CastTo<PlainTextRouterAuthentication>().Secret
                               };
                }
            }
        }

        /// <summary>
        /// Follows the same rules as ConvertVlanRipSettings but writes Ospf. It runs first, so the
        /// RIP pass finds and reuses the Vlan objects created here.
        /// </summary>
        private static void ConvertVlanOspfSettings(RouterSettings deviceWithVlanProtocols, DeviceWithVlans deviceWithVlans)
        {
            foreach (var kvp in deviceWithVlanProtocols.OspfSettings.AuthSettingsPerInterface.Where(a => !(a.Value is Md5RouterAuthentication)))
            {
                var vlan = deviceWithVlans.VlanProtocols.FirstOrDefault(v => v.Name == kvp.Key);

                if (vlan == null)
                {
                    vlan = new Vlan
                           {
                               Name = kvp.Key,
                           };
                    deviceWithVlans.VlanProtocols.Add(vlan);
                }

                if (kvp.Value is NoRouterAthentication)
                {
                    vlan.Ospf = new RoutingProtocol
                                {
                                    Protocol = ProtocolName.OSPF,
                                    ProtocolAuthentication = ProtocolAuthentication.NoAuthentication
                                };
                }
                else if (kvp.Value is PlainTextRouterAuthentication)
                {
                    vlan.Ospf = new RoutingProtocol
                                {
                                    Protocol = ProtocolName.OSPF,
                                    ProtocolAuthentication = ProtocolAuthentication.PlainText,
                                    Key = kvp.Value.CastTo<PlainTextRouterAuthentication>().Secret
                                };
                }
            }
        }

        #endregion Scan Command

        #region Clear Command

        /// <summary>
        /// A new command is built on each read, so its enabled state is refreshed whenever Clear is
        /// re-read after SetState or a Responses change.
        /// </summary>
        public ICommand Clear => new RelayCommand(DoClear, () => IsIdle && Responses.Any());

        private void DoClear()
        {
            // Declining the prompt, whose default is No, leaves every row and key unchanged.
            if (m_responses.Any())
            {
                var dialogResult = m_dialogService.MessageBox("You have scanned results. If you continue, any unapplied changes will be lost.\r\n" +
                                    "Do you want to continue clearing the scan results?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question);

                if (dialogResult != MessageBoxResult.Yes)
                    return;
            }

            // The collection is replaced rather than emptied so that the setter runs and refreshes
            // Fill, Clear, Apply and HasResults.
            Responses = new ObservableCollection<DeviceWithVlans>();
        }

        #endregion Clear Command

        #region Apply Command

        /// <summary>
        /// Enabled only when at least one row has no scan error and is not flagged
        /// NoVulnerabilitesFound. DoApply uses the same filter to choose what it sends.
        /// </summary>
        public ICommand Apply => new RelayCommand(DoApply, () => IsIdle && Responses.Any(d => string.IsNullOrEmpty(d.ScanErrorResponse) && !d.NoVulnerabilitesFound));

        private void DoApply()
        {
            // Builds one RouterSettings per eligible device. A protocol is enabled if any of the
            // device's VLANs carries it, and each such VLAN gets MD5 with its own KeyId and Key.
            // Example: vlan10 with RIP and OSPF plus vlan20 with OSPF only gives RIP on vlan10 and
            // OSPF on vlan10 and vlan20. Keying by Device means ToDictionary throws if one device
            // appears in two rows.
            var deviceVlanProtocols = m_responses.Where(d => string.IsNullOrEmpty(d.ScanErrorResponse) && !d.NoVulnerabilitesFound).ToDictionary(deviceVlanProtocol => deviceVlanProtocol.Device,
                                                                      deviceVlanProtocol => new RouterSettings
                                                                                            {
                                                                                                RipSettings = new RipSettings
                                                                                                              {
                                                                                                                  IsEnabled = deviceVlanProtocol.VlanProtocols.Any(p => p.HasRipProtocol),
                                                                                                                  AuthSettingsPerInterface = deviceVlanProtocol.VlanProtocols.Where(vlan => vlan.HasRipProtocol)
                                                                                                                                                 .ToDictionary(vlan => vlan.Name, vlan => (RouterAuthentication)new Md5RouterAuthentication
                                                                                                                                                                                                          {
                                                                                                                                                                                                              // Takes whatever the row holds at this point: the
                                                                                                                                                                                                              // former plain-text secret, the Fill values, or
                                                                                                                                                                                                              // values edited per VLAN.
                                                                                                                                                                                                              KeyId = vlan.Rip.KeyId,
                                                                                                                                                                                                              Key = vlan.Rip.Key
                                                                                                                                                                                                          })
                                                                                                              },
                                                                                                OspfSettings = new OspfSettings
                                                                                                               {
                                                                                                                   IsEnabled = deviceVlanProtocol.VlanProtocols.Any(p => p.HasOspfProtocol),
                                                                                                                   AuthSettingsPerInterface =
                                                                                                                       deviceVlanProtocol.VlanProtocols.Where(vlan => vlan.HasOspfProtocol)
                                                                                                                                         .ToDictionary(vlan => vlan.Name, vlan => (RouterAuthentication)new Md5RouterAuthentication
                                                                                                                                                                                                        {
                                                                                                                                                                                                            KeyId = vlan.Ospf.KeyId,
                                                                                                                                                                                                            Key = vlan.Ospf.Key
                                                                                                                                                                                                        })
                                                                                                               }
                                                                                            });

            try
            {
                // The continuation runs on the UI task scheduler. Unlike the scan path, it handles
                // the outcome first and returns to idle last, so the rows are updated before the
                // state change.
                m_routingService.SetProtocols(deviceVlanProtocols)
                    .ContinueWith(t =>
                                  {
                                      // A faulted task shows one message for the whole batch.
                                      // Failures of single devices instead arrive as error results
                                      // inside a task that completed.
                                      if (t.Exception != null)
                                          m_dialogService.MessageBox(string.Format("Failed to apply routing protocol settings: {0}", t.Exception.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                      else if (t.Status == TaskStatus.RanToCompletion)
                                          OnApplyVlanProtocolsFinished(t.Result);

                                      SetState(State.IsIdle);
                                  }, m_uiThreadSynchronizer.UITaskScheduler);
                // Set once SetProtocols has returned a task. If the call throws synchronously, the
                // catch reports the error and the state stays idle.
                SetState(State.IsApplying);
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(string.Format("Failed to apply routing protocol settings: {0}", e.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes each device's outcome onto the existing rows and does not replace Responses.
        /// </summary>
        private void OnApplyVlanProtocolsFinished(IDictionary<IVendorDeviceNode, SetDeviceRoutingProtocolsResult> results)
        {
            foreach (var kvp in results)
            {
                // Single throws if no row, or more than one row, holds this device.
                var deviceWithProtocols = m_responses.Single(d => d.Device == kvp.Key);
                // A failed device only gets an error text, and its VLAN entries keep their scanned
                // authentication type. A successful device has every RIP and OSPF entry marked
                // Md5.
                if (kvp.Value is SetDeviceRoutingProtocolErrorResult)
                {
                    var result = (SetDeviceRoutingProtocolErrorResult)kvp.Value;
                    deviceWithProtocols.ApplyErrorResponse = string.Format("Failed to apply settings: {0}", result.ErrorMessage);
                }
                else
                {
                    // update the state
                    foreach (var vlan in deviceWithProtocols.VlanProtocols)
                    {
                        if (vlan.HasOspfProtocol)
                        {
                            vlan.Ospf.ProtocolAuthentication = ProtocolAuthentication.Md5;
                        }
                        if (vlan.HasRipProtocol)
                        {
                            vlan.Rip.ProtocolAuthentication = ProtocolAuthentication.Md5;
                        }
                    }
                }
            }
        }

        #endregion Apply Command

        #region Fill command

        public ICommand Fill => m_fill;

        /// <summary>
        /// Copies FillKey and FillKeyId into every RIP and OSPF entry of each row that uses any
        /// VLAN protocol, overwriting values set for single VLANs. Example: with FillKeyId 1, a
        /// VLAN that has both protocols gets that key and id on both entries.
        /// </summary>
        private void DoFill()
        {
            foreach (var deviceWithProtocols in m_responses)
            {
                if (!deviceWithProtocols.UsesAnyVlanProtocol)
                    continue;

                foreach (var vlan in deviceWithProtocols.VlanProtocols)
                {
                    if (vlan.HasRipProtocol)
                    {
                        vlan.Rip.Key = FillKey;
                        vlan.Rip.KeyId = FillKeyId;
                    }
                    if (vlan.HasOspfProtocol)
                    {
                        vlan.Ospf.Key = FillKey;
                        vlan.Ospf.KeyId = FillKeyId;
                    }
                }
            }
        }

        /// <summary>
        /// The Responses setter calls RaiseCanExecuteChanged on the cached command, so this is
        /// checked again whenever the rows are replaced.
        /// </summary>
        private bool CanFill()
        {
            return m_state == State.IsIdle && m_responses.Any(r => r.UsesAnyVlanProtocol);
        }

        private string m_fillKey;
        public string FillKey
        {
            get { return m_fillKey; }
            set
            {
                // The comparison is ordinal, so a key that differs only in letter case counts as
                // new and raises a notification.
                if (string.Equals(m_fillKey, value, StringComparison.Ordinal)) return;
                m_fillKey = value;
                RaisePropertyChanged();
            }
        }

        private byte m_fillKeyId;
        /// <summary>
        /// Stored as a byte, so key identifiers range from 0 to 255. The constructor sets it to 1.
        /// </summary>
        public byte FillKeyId
        {
            get { return m_fillKeyId; }
            set
            {
                if (m_fillKeyId == value) return;
                m_fillKeyId = value;
                RaisePropertyChanged();
            }
        }

        #endregion Fill command

        #region Remove Selected Entries Command

        /// <summary>
        /// Built anew on each read, like Clear and Apply.
        /// </summary>
        public ICommand RemoveSelectedEntries => new RelayCommand(DoRemoveSelectedEntries, CanRemoveSelectedEntries);

        private void DoRemoveSelectedEntries()
        {
            // Copied first, because removing items from SelectedEntries while enumerating it would
            // throw.
            var entriesToRemove = SelectedEntries.ToList();
            foreach (var entry in entriesToRemove)
            {
                SelectedEntries.Remove(entry);
                // Removes the row from the current Responses collection in place, without going
                // through its setter.
                m_responses.Remove(entry);
            }
        }

        private bool CanRemoveSelectedEntries()
        {
            return IsIdle && SelectedEntries.Any();
        }

        #endregion Remove Selected Entries Command

        /// <summary>
        /// Every state change goes through here. RaiseAllPropertiesChanged is relied on to
        /// republish the state flags together with the command properties built on each read.
        /// </summary>
        private void SetState(State state)
        {
            m_state = state;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Only one operation can run at a time, because Scan, Clear, Apply, Fill and
        /// RemoveSelectedEntries each require IsIdle.
        /// </summary>
        private enum State
        {
            IsIdle,
            IsScanning,
            IsApplying
        }
    }
}
