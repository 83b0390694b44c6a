/*
 * Drives a scan, review and apply workflow for management hardening on the open project's vendor
 * device nodes. DoScan passes the supported nodes to the vulnerability service through the
 * network-wide task runner, and OnScanFinished turns the results into rows in Responses. After the
 * user edits those rows, DoApply builds one management policy per device, and
 * OnApplyPoliciesFinished swaps each row for a success or error row and copies reset passwords
 * into the device nodes. A three-value state lets only one operation run at a time, and both
 * continuations run on the UI task scheduler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DorroZa.Commands;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Security.Vulnerabilities;
using DorroZa.Services.TaldeVik.Security;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using VendorBranding;
using GalaSoft.MvvmLight.CommandWpf;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public partial class ViewModel
    {
        /// <summary>
        /// Only SetState changes the current value, so every transition also raises the property
        /// notifications.
        /// </summary>
        private enum State
        {
            IsIdle,
            IsScanning,
            IsApplying
        }

        private readonly IDialogService m_dialogService;
        private readonly DorroZa.Services.IPasswordEvaluator m_passwordEvaluator;
        private readonly IService m_vulnerabilityService;
        private readonly INetworkWideTaskRunner m_networkWideTaskRunner;
        /// <summary>
        /// Kept in a field, unlike the other commands, so the runner's IsIdleChanged handler can
        /// raise CanExecuteChanged on the same instance the view is bound to.
        /// </summary>
        private readonly RelayCommand m_scan;

        private State m_state = State.IsIdle;

        /// <summary>
        /// Not readonly: OnProjectChanged replaces it, and DoScan and OnScanFinished read whichever
        /// project is current at that moment.
        /// </summary>
        private IProject m_project;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly DorroZa.Common.IUIThreadSynchronizer m_uiThreadSynchronizer;

        /// <summary>
        /// The remove command acts on these rows. InternalClear and DoRemoveResponseEntry empty it.
        /// </summary>
        public ObservableCollection<ResponseBase> SelectedEntries { get; } = new ObservableCollection<ResponseBase>();

        public ViewModel(
            IGlobalState globalState,
            IDialogService dialogService,
            DorroZa.Services.IPasswordEvaluator passwordEvaluator,
            IService vulnerabilityService,
            IVendor vendor,
            IDeviceDescriptionFactory deviceDescriptionFactory,
            INetworkWideTaskRunner networkWideTaskRunner,
            DorroZa.Common.IUIThreadSynchronizer uiThreadSynchronizer)
        {
            // globalState is checked but not stored. It is only used below to read the current
            // project and to subscribe to project changes.
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (passwordEvaluator == null) throw new ArgumentNullException(nameof(passwordEvaluator));
            if (vulnerabilityService == null) throw new ArgumentNullException(nameof(vulnerabilityService));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
            if (networkWideTaskRunner == null) throw new ArgumentNullException(nameof(networkWideTaskRunner));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));

            m_dialogService = dialogService;
            m_passwordEvaluator = passwordEvaluator;
            m_vulnerabilityService = vulnerabilityService;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_networkWideTaskRunner = networkWideTaskRunner;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            // Must be assigned before anything reads Responses, because HasResults and the
            // ShouldShow properties enumerate it and would fail on null.
            Responses = new ObservableCollection<ResponseBase>();

            // The password option is written to its field directly, so no notifications fire here.
            // FillPassword starts as an empty string, not null, so FillPasswordStrength always has
            // a string to examine.
            m_passwordFillOption = AvailablePasswordFillOptions.First();
            FillPassword = "";

            // Each protocol option starts on the first entry of ProtocolFillOption.Values. These
            // assignments go through the setters.
            TelnetFillOption = AvailableTelnetFillOptions.First();
            IpConfigFillOption = AvailableIpConfigFillOptions.First();
            HttpFillOption = AvailableHttpFillOptions.First();
            Snmpv2WriteFillOption = AvailableSnmpv2WriteFillOptions.First();

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = globalState.CurrentlyOpenProject;

            // Scan is enabled only when both the shared network-wide runner and this view model
            // are idle. The runner's IsIdleChanged event forces a requery because that state lives
            // outside this class.
            m_scan = new RelayCommand(DoScan, () => m_networkWideTaskRunner.IsIdle && IsIdle);
            m_networkWideTaskRunner.IsIdleChanged += () => m_scan.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Results are dropped without confirmation, because every row refers to a device node of
        /// the previous project.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            m_project = project;
            InternalClear();
        }

        /// <summary>
        /// Assigns a new collection instead of clearing the old one, so the Responses setter raises
        /// the notifications for HasResults, the fill visibility flags and the commands.
        /// </summary>
        private void InternalClear()
        {
            Responses = new ObservableCollection<ResponseBase>();
            SelectedEntries.Clear();
        }

        public bool IsIdle => m_state == State.IsIdle;

        public bool IsScanning => m_state == State.IsScanning;

        public bool IsApplying => m_state == State.IsApplying;

        /// <summary>
        /// Like the ShouldShow properties below, this is computed on every read. It is only
        /// notified when the Responses setter replaces the collection.
        /// </summary>
        public bool HasResults => Responses.Any();

        /// <summary>
        /// True when any of the five fill sections applies to at least one scanned device.
        /// </summary>
        public bool ShouldShowAutofill => ShouldShowHttpFillOptions || ShouldShowSnmpv2WriteFillOptions || ShouldShowTelnetFillOptions || ShouldShowIpConfigFillOptions || ShouldShowPasswordFillOptions;

        public bool ShouldShowHttpFillOptions
        {
            get
            {
                // True if at least one vulnerable-device row lists HTTP among its protocols. The
                // three properties below do the same for SNMP, Telnet and IpConfig.
                return Responses.OfType<DeviceWithVulnerability>().Any(d => d.VulnerableProtocols.Any(p => p.Protocol == InsecureProtocol.Http));
            }
        }

        public bool ShouldShowSnmpv2WriteFillOptions
        {
            get
            {
                return Responses.OfType<DeviceWithVulnerability>().Any(d => d.VulnerableProtocols.Any(p => p.Protocol == InsecureProtocol.Snmp));
            }
        }

        public bool ShouldShowTelnetFillOptions
        {
            get
            {
                return Responses.OfType<DeviceWithVulnerability>().Any(d => d.VulnerableProtocols.Any(p => p.Protocol == InsecureProtocol.Telnet));
            }
        }

        public bool ShouldShowIpConfigFillOptions
        {
            get
            {
                return Responses.OfType<DeviceWithVulnerability>().Any(d => d.VulnerableProtocols.Any(p => p.Protocol == InsecureProtocol.IpConfig));
            }
        }

        public bool ShouldShowPasswordFillOptions
        {
            get
            {
                // Password filling depends on whether a row uses a default password, not on its
                // protocol list.
                return Responses.OfType<DeviceWithVulnerability>().Any(d => d.UsesDefaultPassword);
            }
        }

        public ICommand Scan => m_scan;

        /// <summary>
        /// Each read creates a fresh command. The Responses setter raises PropertyChanged for
        /// Clear, Apply and Fill, so bindings fetch a new instance whose CanExecute reflects the
        /// new rows.
        /// </summary>
        public ICommand Clear => new RelayCommand(DoClear, () => IsIdle && Responses.Any());

        /// <summary>
        /// Only vulnerable-device rows count, so a result list made up only of "no vulnerabilities"
        /// or error rows leaves Apply disabled.
        /// </summary>
        public ICommand Apply => new RelayCommand(DoApply, () => IsIdle && Responses.OfType<DeviceWithVulnerability>().Any());

        public ICommand RemoveResponseEntries => new RelayCommand(DoRemoveResponseEntry, CanRemoveResponseEntry);

        /// <summary>
        /// Has no CanExecute predicate, so Fill is always enabled.
        /// </summary>
        public ICommand Fill => new RelayCommand(DoFill);

        public void DoRemoveResponseEntry()
        {
            // Loops over a snapshot of the selection. Rows are removed in place from the current
            // collection, so the Responses setter and its dependent notifications do not run here.
            var nodesToRemove = SelectedEntries.ToList();
            foreach (var node in nodesToRemove)
            {
                Responses.Remove(node);
            }

            SelectedEntries.Clear();
        }

        public bool CanRemoveResponseEntry()
        {
            // Enabled only when idle and at least one row is selected.
            return IsIdle && SelectedEntries.Count > 0;
        }

        private void DoClear()
        {
            // Asks for confirmation only when vulnerable-device rows exist, since only those hold
            // unapplied edits. Error and "no vulnerabilities" rows are cleared without asking.
            if (Responses.OfType<DeviceWithVulnerability>().Any())
            {
                var result = m_dialogService.MessageBox(
                    "You have scanned results. If you continue, any unapplied changes will be lost.\r\n" +
                    "Do you want to continue clearing the scan results?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question);

                // The dialog defaults to No, so anything but an explicit Yes keeps the results.
                if (result != MessageBoxResult.Yes) return;
            }

            InternalClear();
        }

        private void DoApply()
        {
            try
            {
                // Builds one policy per vulnerable row, keyed by device node. For example, a row
                // with Reset on, new password "x", Telnet set to Disable and HTTP not set gives
                // the policy (true, "x", [Telnet]). A row with no password entry gives reset false
                // and an empty password. ToDictionary throws on two rows for the same node, and
                // the catch below reports that.
                var managementPolicies = Responses.OfType<DeviceWithVulnerability>().ToDictionary(
                    scannedDevicesWithVulnerability => scannedDevicesWithVulnerability.Device,
                    scannedDevicesWithVulnerability => new ManagementPolicy(
                        scannedDevicesWithVulnerability.VulnerablePassword != null && scannedDevicesWithVulnerability.VulnerablePassword.Reset,
                        scannedDevicesWithVulnerability.VulnerablePassword != null ? scannedDevicesWithVulnerability.VulnerablePassword.NewPassword : string.Empty,
                        scannedDevicesWithVulnerability.VulnerableProtocols.Where(p => p.Disable).Select(p => p.Protocol)))
                    .Where(d => d.Value.ResetPassword || d.Value.InsecureProtocols.Any())
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                // The continuation runs on the UI scheduler. It always returns the state to idle
                // first, whether the task succeeded, failed or was cancelled. A cancelled task has
                // no Exception, so it shows no message.
                m_vulnerabilityService.SetManagementPolicies(managementPolicies)
                    .ContinueWith(t =>
                        {
                            SetState(State.IsIdle);
                            if (t.Status == TaskStatus.RanToCompletion)
                                OnApplyPoliciesFinished(t.Result);
                            else if (t.Exception != null)
                                m_dialogService.MessageBox($"Failed to apply management policies: {t.Exception.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        },
                        m_uiThreadSynchronizer.UITaskScheduler);
                // Runs after the continuation is registered. If SetManagementPolicies throws
                // synchronously, the state stays idle and the catch reports the error.
                SetState(State.IsApplying);
            }
            catch (Exception ex)
            {
                m_dialogService.MessageBox($"Failed to apply management policies: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DoScan()
        {
            // Scanning is refused outright while any vendor node in the project has an IP
            // conflict.
            if (m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Any(v => v.IpConflict))
            {
                m_dialogService.MessageBox("There are IP conflicts. Please correct them before scanning.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Same confirmation as DoClear: only existing vulnerable-device rows trigger the
            // prompt.
            if (Responses.OfType<DeviceWithVulnerability>().Any())
            {
                var result = m_dialogService.MessageBox(
                    "You have scanned results already. If you continue, any unapplied changes will be lost.\r\n" +
                    "Do you want to continue scanning?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxResult.No,
                    MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes) return;
            }

            try
            {
                // The runner supplies a cancellation token. The Where that keeps only nodes whose
                // device description supports management hardening is deferred, so it is evaluated
                // when ScanVulnerabilities enumerates it.
                m_networkWideTaskRunner.Run(ct =>
                    m_vulnerabilityService.ScanVulnerabilities(
                        m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Where(d => m_vendor.Devices.Capabilities.SupportsManagementHardening(m_deviceDescriptionFactory.Create(d))), ct)
                        .ContinueWith(t =>
                        {
                            // As in DoApply, the state goes back to idle before the result is
                            // handled. On failure or cancellation the previous Responses stay
                            // untouched.
                            SetState(State.IsIdle);
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                OnScanFinished(t.Result);
                            }
                            else if (t.Exception != null)
                            {
                                m_dialogService.MessageBox($"Failed to scan hardening issues: {t.Exception.Message}",
                                               "Error",
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Error);
                            }
                        }, m_uiThreadSynchronizer.UITaskScheduler));
                // Set after the scan has been handed to the runner. A synchronous throw from Run
                // leaves the state idle and goes to the catch.
                SetState(State.IsScanning);
            }
            catch (Exception ex)
            {
                m_dialogService.MessageBox($"Failed to scan hardening issues: {ex.Message}",
                                               "Error",
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Single throws unless exactly one vulnerable row holds the result's device. Each row is
        /// replaced at its own index, so row order is kept.
        /// </summary>
        private void OnApplyPoliciesFinished(IDictionary<IVendorDeviceNode, SetManagementPolicyResult> results)
        {
            var passwordChanged = false;
            foreach (var kvp in results)
            {
                var vulnerableDevice = Responses.OfType<DeviceWithVulnerability>().Single(d => d.Device == kvp.Key);
                if (kvp.Value is SetManagementPolicyErrorResult)
                {
                    var errorResult = (SetManagementPolicyErrorResult)kvp.Value;
                    if (kvp.Value.ManagementPolicy.ResetPassword)
                    {
                        // Even when the policy fails overall, the node's stored admin password is
                        // updated if the password step passed. This keeps the project in step with
                        // the device's new password.
                        if (errorResult.AdminPasswordStepPassed)
                        {
                            kvp.Key.AdminPassword = kvp.Value.ManagementPolicy.AdminPassword;
                            passwordChanged = true;
                        }
                    }

                    Responses[Responses.IndexOf(vulnerableDevice)] = new ApplyErrorResponse(vulnerableDevice.Device)
                    {
                        ErrorMessage = errorResult.ErrorMessage
                    };
                }
                else
                {
                    // On success the project's admin password follows the policy whenever a reset
                    // was requested.
                    if (kvp.Value.ManagementPolicy.ResetPassword)
                    {
                        kvp.Key.AdminPassword = kvp.Value.ManagementPolicy.AdminPassword;
                        passwordChanged = true;
                    }

                    Responses[Responses.IndexOf(vulnerableDevice)] = new ApplySuccessResponse(vulnerableDevice.Device)
                    {
                        PasswordReset = kvp.Value.ManagementPolicy.ResetPassword,
                        TelnetDisabled = kvp.Value.ManagementPolicy.InsecureProtocols.Any(p => p == InsecureProtocol.Telnet),
                        HttpDisabled = kvp.Value.ManagementPolicy.InsecureProtocols.Any(p => p == InsecureProtocol.Http),
                        IpConfigDisabled = kvp.Value.ManagementPolicy.InsecureProtocols.Any(p => p == InsecureProtocol.IpConfig),
                        SnmpV2WriteCommunityDisabled = kvp.Value.ManagementPolicy.InsecureProtocols.Any(p => p == InsecureProtocol.Snmp)
                    };
                }
            }

            // One informational message at most, however many passwords changed, because the
            // project now holds unsaved credential changes.
            if (passwordChanged)
            {
                m_dialogService.MessageBox("At least one password was changed, and so was the corresponding device access password in the project file.\r\n" + 
                                           "Consider saving the project before exiting DorroZa.",
                                           "Information",
                                           MessageBoxButton.OK,
                                           MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Builds a new collection and assigns it once at the end, so the setter's notifications
        /// fire a single time. Each result is matched to a project node by ChassisId, and First
        /// throws if no node matches.
        /// </summary>
        private void OnScanFinished(IEnumerable<DeviceVulnerabilityBase> devicesVulnerabilitiesBase)
        {
            var responses = new ObservableCollection<ResponseBase>();

            foreach (var deviceVulnerabilityBase in devicesVulnerabilitiesBase)
            {
                if (deviceVulnerabilityBase is DeviceVulnerability)
                {
                    var responseItem = deviceVulnerabilityBase as DeviceVulnerability;
                    var dorroZaDevice = m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().First(v => v.ChassisId == responseItem.DeviceReference.ChassisId);

                    // For example, items {DefaultPassword, Telnet} give a password row preset to
                    // Reset and a protocol list of [Telnet, Disable]. Empty items give a
                    // NoVulnerabilitiesFoundResponse.
                    if (responseItem.Items.Any())
                    {
                        responses.Add(
                            new DeviceWithVulnerability(
                                dorroZaDevice,
                                m_vendor,
                                m_passwordEvaluator)
                            {
                                VulnerablePassword = responseItem.Items.Contains(Vulnerability.DefaultPassword) ? new VulnerablePassword(m_passwordEvaluator)
                                {
                                    Reset = true
                                } : null,
                                VulnerableProtocols = new ObservableCollection<VulnerableProtocol>(responseItem.Items.Select(MakeVulnerableProtocol).Where(p => p != null))
                            });
                    }
                    else
                    {
                        responses.Add(new NoVulnerabilitiesFoundResponse(dorroZaDevice));
                    }
                }
                else
                {
                    // Any result that is not a DeviceVulnerability is cast to ErrorResponse, and
                    // any other type throws here.
                    var responseItem = (ErrorResponse)deviceVulnerabilityBase;
                    var dorroZaDevice = m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().First(v => v.ChassisId == responseItem.DeviceReference.ChassisId);
                    responses.Add(new ScanningErrorResponse(dorroZaDevice, responseItem.ErrorMessage));
                }
            }

            Responses = responses;
        }

        /// <summary>
        /// Maps four vulnerabilities to protocols, each preset to Disable. DefaultSnmpCommunity
        /// maps to Snmp. Anything else, including DefaultPassword, returns null, and OnScanFinished
        /// filters those out.
        /// </summary>
        private static VulnerableProtocol MakeVulnerableProtocol(Vulnerability arg)
        {
            if (arg == Vulnerability.Http)
                return new VulnerableProtocol { Protocol = InsecureProtocol.Http, Disable = true };
            else if (arg == Vulnerability.IpConfig)
                return new VulnerableProtocol { Protocol = InsecureProtocol.IpConfig, Disable = true };
            else if (arg == Vulnerability.Telnet)
                return new VulnerableProtocol { Protocol = InsecureProtocol.Telnet, Disable = true };
            else if (arg == Vulnerability.DefaultSnmpCommunity)
                return new VulnerableProtocol { Protocol = InsecureProtocol.Snmp, Disable = true };
            return null;
        }

        private void SetState(State state)
        {
            m_state = state;
            // Raises the all-properties notification, so IsIdle, IsScanning, IsApplying and the
            // per-read commands whose CanExecute depends on IsIdle are read again.
            RaiseAllPropertiesChanged();
        }
    }
}
