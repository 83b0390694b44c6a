/*
 * Backs the basic-setup tab, where the user gathers devices into a list, fills IP address,
 * netmask, gateway, hostname and location into them, and pushes those settings to the devices.
 * Form fields are validated through the IDataErrorInfo indexer, and every change to a field
 * re-raises notifications for the indexer and for the Fill and FillAll commands. Fill copies the
 * form into the selected or all listed devices, stepping the IP address from one device to the
 * next. Apply validates every listed device, including a check that the PC can reach its current
 * and new address, asks for confirmation, and hands one parameter dictionary per device to the
 * basic setup service. Changing the open project empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.BasicSetup;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.BasicSetup
{
    /// <summary>
    /// Holds the form values in its own fields, while the device list lives in the injected list
    /// view model, which calls back into OnValidateDeviceProperty for per-device checks.
    /// </summary>
    public class ViewModel : WeViewModelBase, IDataErrorInfo, IViewModel
    {
        private readonly IDialogService m_dialogService;
        private readonly IService m_basicSetupService;
        private readonly IGlobalState m_globalState;
        private readonly IGuiActionExecutor m_guiActionExecutor;
        private readonly IVendor m_vendor;
        private readonly ILocalInterface m_localInterfaceService;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        public ViewModel(ISelectionService selectionService, ISortableDeviceListViewModel listModel, IDialogService dialogService, 
            IMessenger messenger, IService basicSetupService, IGlobalState globalState, IGuiActionExecutor guiActionExecutor, 
            IVendor vendor, ILocalInterface localInterfaceService, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (listModel == null) throw new ArgumentNullException(nameof(listModel));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (basicSetupService == null) throw new ArgumentNullException(nameof(basicSetupService));
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (guiActionExecutor == null) throw new ArgumentNullException(nameof(guiActionExecutor));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (localInterfaceService == null) throw new ArgumentNullException(nameof(localInterfaceService));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));

            List = listModel;
            // Starts the step at 1 so that consecutive devices get consecutive addresses; the
            // backing field would otherwise be 0, which the indexer reports as invalid.
            IncrementStep = 1;
            m_dialogService = dialogService;
            m_basicSetupService = basicSetupService;
            m_globalState = globalState;
            m_guiActionExecutor = guiActionExecutor;
            m_vendor = vendor;
            m_localInterfaceService = localInterfaceService;
            m_deviceDescriptionFactory = deviceDescriptionFactory;

            // Any change of the open project empties the list, so no devices from the previously
            // open project stay listed.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            // Lets the list ask this view model for extra per-device errors; only the IPAddress
            // property gets a check, see OnValidateDeviceProperty.
            listModel.DevicePropertyValidator = OnValidateDeviceProperty;
        }

        /// <summary>
        /// The object-level error is always empty, so all feedback comes per property through the
        /// indexer.
        /// </summary>
        public string Error => "";

        /// <summary>
        /// Returns an error text for the named form property, or null when it is valid or is not
        /// one of the six checked names. IpStart, Gateway and Netmask always go through the address
        /// check, while Hostname and Location are checked only when non-empty, so a blank value
        /// there is accepted.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string validationResult = null;

                if (name == nameof(IpStart))
                {
                    if (!DorroZaValidate.IPAddressString(IpStart))
                        validationResult = "Invalid IP Address.";
                }
                else if (name == nameof(Gateway))
                {
                    if (!DorroZaValidate.IPAddressString(Gateway))
                        validationResult = "Invalid IP Address.";
                }
                else if (name == nameof(Netmask))
                {
                    if (!DorroZaValidate.IPAddressString(Netmask))
                        validationResult = "Invalid netmask.";
                }
                else if (name == nameof(Hostname))
                {
                    if (!string.IsNullOrEmpty(Hostname) && !DorroZaValidate.Hostname(Hostname))
                        validationResult = "Invalid hostname.";
                }
                else if (name == nameof(Location))
                {
                    if (!string.IsNullOrEmpty(Location) && !DorroZaValidate.Location(Location))
                        validationResult = "Invalid location.";
                }
                else if (name == nameof(IncrementStep))
                {
                    // The allowed range is 1 to 1000 inclusive; both 0 and 1001 give an error.
                    if (IncrementStep < 1 || IncrementStep > 1000)
                        validationResult = "Invalid number.";
                }
                
                return validationResult;
            }
        }

        public ISortableDeviceListViewModel List { get; }

        private void OnProjectChanged(IProject newProject)
        {
            List.RemoveAll();
        }

        public uint IncrementStep
        {
            get => m_incrementStep;

            set
            {
                // Assigning the current value again raises no notifications.
                if (m_incrementStep == value) return;

                m_incrementStep = value;
                RaisePropertyChanged();
                // Raising "Item" announces that the indexer may return something different, so
                // bound validation can be read again. Fill and FillAll are raised because their
                // getters build a new command on every read.
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillAll));
            }
        }

        private uint m_incrementStep;

        public string Gateway
        {
            get => m_gateway;

            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and triggers the notifications.
                if (string.Equals(m_gateway, value, StringComparison.Ordinal)) return;

                m_gateway = value;
                RaisePropertyChanged();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillAll));
            }
        }

        private string m_gateway;

        public string Hostname
        {
            get => m_hostname;

            set
            {
                if (string.Equals(m_hostname, value, StringComparison.Ordinal)) return;

                m_hostname = value;
                RaisePropertyChanged();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillAll));
            }
        }

        private string m_hostname;

        public string Location
        {
            get => m_location;

            set
            {
                if (string.Equals(m_location, value, StringComparison.Ordinal)) return;

                m_location = value;
                RaisePropertyChanged();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillAll));
            }
        }

        private string m_location;

        public string IpStart
        {
            get => m_ipStart;

            set
            {
                if (string.Equals(m_ipStart, value, StringComparison.Ordinal)) return;

                m_ipStart = value;
                RaisePropertyChanged();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillAll));
            }
        }

        private string m_ipStart;

        public string Netmask
        {
            get => m_netmask;

            set
            {
                if (string.Equals(m_netmask, value, StringComparison.Ordinal)) return;

                m_netmask = value;
                RaisePropertyChanged();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillAll));
            }
        }

        private string m_netmask;

        /// <summary>
        /// Each getter creates a new RelayCommand on every read, so the instance a binding holds
        /// changes whenever a notification for that property makes the binding read it again.
        /// </summary>
        public ICommand AddSelected => new RelayCommand(CommandAddSelected, CommandAddSelectedCanExecute);
        public ICommand RemoveAll => new RelayCommand(CommandRemoveAll, CommandRemoveAllCanExecute);
        public ICommand Fill => new RelayCommand(() => CommandFill(false));
        public ICommand FillAll => new RelayCommand(() => CommandFill(true));

        /// <summary>
        /// Writes the form into the listed devices: all of them when all is true, otherwise only
        /// the selected ones. If any field fails validation, nothing is written and no message is
        /// shown. Empty fields are skipped, so an empty hostname leaves each device's hostname as
        /// it was.
        /// </summary>
        private void CommandFill(bool all)
        {
            if (DorroZaValidate.IPAddressString(IpStart) && DorroZaValidate.IPAddressString(Netmask) &&
                DorroZaValidate.IPAddressString(Gateway)
                && (string.IsNullOrEmpty(Hostname) || DorroZaValidate.Hostname(Hostname))
                && (string.IsNullOrEmpty(Location) || DorroZaValidate.Location(Location)))
            {
                ObservableCollection<IDeviceViewModel> devices = all ? List.Devices : List.SelectedDevices;
                IPAddress ip = string.IsNullOrEmpty(IpStart) ? null : IPAddress.Parse(IpStart);

                foreach (IDeviceViewModel device in devices)
                {
                    if (ip != null) device.IPAddress = ip.ToString();

                    if (!string.IsNullOrEmpty(Netmask)) device.Netmask = Netmask;

                    if (!string.IsNullOrEmpty(Gateway)) device.DefaultGateway = Gateway;

                    if (!string.IsNullOrEmpty(Hostname)) device.Hostname = Hostname;

                    if (!string.IsNullOrEmpty(Location)) device.Location = Location;

                    // When IpStart is empty and has passed validation, ip stays null for the whole
                    // loop and no device address is touched.
                    ip = ip?.Increment(IncrementStep);
                }
            }
        }

        public ICommand Apply => new RelayCommand(CommandApply, CommandApplyCanExecute);

        /// <summary>
        /// Applies the current settings of every listed device, not just the selected ones. All
        /// devices are validated before anything is sent, so one invalid device blocks the whole
        /// batch behind a single error box. Otherwise the user must answer Yes to a confirmation
        /// that states the device count; any other answer returns without sending.
        /// </summary>
        private void CommandApply()
        {
            bool valid = true;
            foreach (IDeviceViewModel device in List.Devices)
            {
                // Address and netmask are checked with the second argument false, unlike the
                // gateway, and gateway, hostname and location are checked only for devices that
                // support setting them. The || chain stops at the first failing test, so the
                // reachability check runs only after the address has passed its format check.
                if (!DorroZaValidate.IPAddressString(device.IPAddress, false) ||
                    !DorroZaValidate.IPAddressString(device.Netmask, false) ||
                    device.SupportsSettingDefaultGateway && !DorroZaValidate.IPAddressString(device.DefaultGateway) ||
                    device.SupportsSettingHostname && !DorroZaValidate.Hostname(device.Hostname) ||
                    device.SupportsSettingLocation && !DorroZaValidate.Location(device.Location) ||
                    ValidateIpAddressReachability(device) != null)
                {
                    valid = false;
                }
            }

            if (valid)
            {
                // The count chooses the wording: 3 devices give "3 devices", and any count of 1 or
                // less gives the one-device text.
                string message = List.Devices.Count > 1
                    ? $"You are about to apply basic settings to {List.Devices.Count} devices.\n\nDo you wish to continue?"
                    : "You are about to apply basic settings to 1 device.\n\nDo you wish to continue?";

                if (MessageBoxResult.Yes != m_dialogService.MessageBox(message, "Confirm",
                    MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
                    return;
            }
            else
            {
                m_dialogService.MessageBox("One or more parameters are invalid!", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Exceptions thrown while the dictionary is built or the call is started are passed to
            // ExecuteSafely with this caption. Failures inside the returned task reach the user
            // through the continuation below.
            m_guiActionExecutor.ExecuteSafely("Basic setup failed", () =>
            {
                m_basicSetupService
                    .Set(
                        m_globalState.CurrentlyOpenProject.PhysicalNetwork,
                        List.Devices.ToDictionary(d => (IDeviceNode)d.Model, MakeParameters))
                    .ContinueWith(t =>
                    {
                        // Only a faulted task produces a message; a cancelled or successful task
                        // passes silently.
                        if (t.Status == TaskStatus.Faulted)
                            m_dialogService.MessageBox(
                                $"An error occurred when issuing commands: {t.Exception?.Message ?? ""}", "Error",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
            });
        }

        /// <summary>
        /// Builds the parameter set for one device. Address and netmask are always included and
        /// parsed, so they must already be well-formed. The other three keys are added only when
        /// the device supports them, and a blank gateway is sent as a null value rather than left
        /// out.
        /// </summary>
        private IDictionary<Parameter, object> MakeParameters(IDeviceViewModel device)
        {
            Dictionary<Parameter, object> result = new Dictionary<Parameter, object>
            {
                {Parameter.Address, IPAddress.Parse(device.IPAddress)},
                {Parameter.Netmask, IPAddress.Parse(device.Netmask)}
            };

            if (device.SupportsSettingDefaultGateway)
                result[Parameter.DefaultGateway] = string.IsNullOrWhiteSpace(device.DefaultGateway)
                    ? null
                    : IPAddress.Parse(device.DefaultGateway);

            if (device.SupportsSettingHostname)
                result[Parameter.Hostname] = device.Hostname;

            if (device.SupportsSettingLocation)
                result[Parameter.Location] = device.Location;

            return result;
        }

        /// <summary>
        /// Apply, like RemoveAll, is disabled while the list is empty or busy.
        /// </summary>
        private bool CommandApplyCanExecute()
        {
            return List.Devices != null && List.Devices.Count > 0 && !List.IsBusy;
        }

        private void CommandAddSelected()
        {
            List.AddSelectedNodesToSelection(AddFilter);
        }

        private bool CommandAddSelectedCanExecute()
        {
            return List.CanAddSelectedNodesToSelection(AddFilter);
        }

        /// <summary>
        /// Accepts a node only if the vendor's capabilities report basic-setup support for the
        /// node's description; the devices already added are not taken into account.
        /// </summary>
        private bool AddFilter(IEnumerable<IDeviceViewModel> addedDevices, IKnownDeviceNode node)
        {
            return m_vendor.Devices.Capabilities.SupportsBasicSetup(m_deviceDescriptionFactory.Create(node));
        }

        private void CommandRemoveAll()
        {
            List.RemoveAll();
        }

        private bool CommandRemoveAllCanExecute()
        {
            return List.Devices != null && List.Devices.Count > 0 && !List.IsBusy;
        }

        /// <summary>
        /// Returns an error text when the PC cannot reach the device's current or new address, or
        /// null when the address is accepted. Non-vendor nodes, nodes whose firmware is unknown or
        /// does not fulfil Version5, and unchanged addresses are accepted at once. Otherwise both
        /// addresses must fall inside some local interface's addresses, though not necessarily on
        /// the same interface.
        /// </summary>
        private string ValidateIpAddressReachability(IDeviceViewModel device)
        {
            // only vendor devices on version >= 5
            if (!(device.Model is IVendorDeviceNode))
                return null;
            if (device.Model.FirmwareVersion == null || !device.Model.FirmwareVersion.Fullfills(DorroZa.Common.Version.Version5))
                return null;

            IPAddress currentAddress = device.Model.IPAddress;
            // IPAddress.Parse throws FormatException on malformed text, so this needs a
            // well-formed address string.
            IPAddress newAddress = IPAddress.Parse(device.IPAddress);
            if (Equals(currentAddress, newAddress))
                return null;

            // The interfaces are listed once per call and reused for both lookups.
            InterfaceDescriptor[] localInterfaces = m_localInterfaceService.Enumerate().ToArray();

            InterfaceDescriptor currentNetInterface = localInterfaces.FirstOrDefault(i => i.Addresses.Any(addr => addr.Includes(currentAddress)));
            if (currentNetInterface == null)
                return $"Current device address {currentAddress} is not reachable with any PC network card.";

            InterfaceDescriptor newNetInterface = localInterfaces.FirstOrDefault(i => i.Addresses.Any(addr => addr.Includes(newAddress)));
            if (newNetInterface == null)
                return $"Address is not reachable with any PC network card.";

            return null;
        }

        /// <summary>
        /// Callback registered with the list, where arg names the device property being validated.
        /// Only IPAddress gets the reachability rule above; every other property returns null,
        /// which means no error.
        /// </summary>
        private string OnValidateDeviceProperty(IDeviceViewModel device, string arg)
        {
            switch (arg)
            {
                case nameof(IDeviceViewModel.IPAddress):
                    return ValidateIpAddressReachability(device);

                default:
                    return null;
            }
        }
    }
}
