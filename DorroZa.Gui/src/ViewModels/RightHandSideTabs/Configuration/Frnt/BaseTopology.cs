/*
 * Validates an FRNT device arrangement and reports a status plus per-device and per-port error
 * messages. The base constructor subscribes to changes in the device collection, the network's
 * port connections, and each device's port selections, focal-point flag, enabled flag and coupling
 * RiCo flags; every one of these events funnels into Update. Update clears all stored messages,
 * runs the derived UpdateAux, and turns either normal completion or a thrown TopologyException
 * into Status, which in turn drives IsValid. Derived classes record messages through
 * SetErrorMessage while validating, and use GetNodeViewModel to find which listed device sits at
 * the other end of a port.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// Messages collected for one device during a single validation pass: one for the device as a
    /// whole and one for each of its M and N ports.
    /// </summary>
    public class ErrorMessageEntry
    {
        public string DeviceErrorMessage { get; set; }
        public string PortMErrorMessage { get; set; }
        public string PortNErrorMessage { get; set; }
        public IDictionary<TypedSinglePortName, string> RiCoErrorMessages { get; } = new Dictionary<TypedSinglePortName, string>();
    }

    public abstract class BaseTopology : ITopology
    {
        private readonly ObservableCollection<IDeviceViewModel> m_devices;
        /// <summary>
        /// Rebuilt from scratch on each Update, so entries only describe the latest pass; a device
        /// with no entry has no messages.
        /// </summary>
        private readonly Dictionary<IDeviceViewModel, ErrorMessageEntry> m_deviceErrorMessages = new Dictionary<IDeviceViewModel, ErrorMessageEntry>();
        private bool m_isValid;
        private TopologyStatus m_status;

        /// <summary>
        /// Does not run Update itself, because UpdateAux in a derived class may need fields that
        /// the derived constructor has not assigned yet; the derived constructor triggers the first
        /// validation. Devices already in the collection are hooked here because CollectionChanged
        /// only reports later additions.
        /// </summary>
        protected BaseTopology(ObservableCollection<IDeviceViewModel> devices, INetwork network)
        {
            if (devices == null)
                throw new ArgumentNullException(nameof(devices));
            if (network == null)
                throw new ArgumentNullException(nameof(network));

            m_devices = devices;
            devices.CollectionChanged += OnDevicesChanged;

            network.PortConnectionAdded += OnPortConnectionAdded;
            network.PortConnectionRemoved += OnPortConnectionRemoved;

            foreach (IDeviceViewModel viewModel in devices)
                HookDeviceEvents(viewModel);
        }

        protected IEnumerable<IDeviceViewModel> Devices => m_devices;

        private void HookDeviceEvents(IDeviceViewModel device)
        {
            device.SelectedPortMChanged += OnDeviceSelectedPortMNChanged;
            device.SelectedPortNChanged += OnDeviceSelectedPortMNChanged;
            device.FocalPointChanged += OnDeviceFocalPointChanged;
            device.EnabledChanged += OnDeviceEnabledChanged;

            foreach (ICouplingViewModel coupling in device.Couplings)
            {
                coupling.RiCoChanged += OnDeviceCouplingRiCoChanged;
            }
        }

        private void UnhookDeviceEvents(IDeviceViewModel device)
        {
            device.SelectedPortMChanged -= OnDeviceSelectedPortMNChanged;
            device.SelectedPortNChanged -= OnDeviceSelectedPortMNChanged;
            device.FocalPointChanged -= OnDeviceFocalPointChanged;
            device.EnabledChanged -= OnDeviceEnabledChanged;

            foreach (ICouplingViewModel coupling in device.Couplings)
            {
                coupling.RiCoChanged -= OnDeviceCouplingRiCoChanged;
            }
        }

        /// <summary>
        /// Keeps the per-device subscriptions in step with the collection by unhooking removed
        /// items and hooking added ones, then revalidates, since membership affects every check.
        /// </summary>
        private void OnDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IDeviceViewModel viewModel in e.OldItems)
                {
                    UnhookDeviceEvents(viewModel);
                }
            }

            if (e.NewItems != null)
            {
                foreach (IDeviceViewModel viewModel in e.NewItems)
                {
                    HookDeviceEvents(viewModel);
                }
            }

            Update();
        }

        /// <summary>
        /// Cabling changes can alter which listed device a selected port leads to, so connection
        /// changes also revalidate.
        /// </summary>
        private void OnPortConnectionAdded(INetwork arg1, IPortConnection arg2)
        {
            Update();
        }

        private void OnPortConnectionRemoved(INetwork arg1, IPortConnection arg2)
        {
            Update();
        }

        private void OnDeviceSelectedPortMNChanged()
        {
            Update();
        }

        private void OnDeviceFocalPointChanged()
        {
            Update();
        }

        private void OnDeviceCouplingRiCoChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void OnDeviceEnabledChanged()
        {
            Update();
        }

        /// <summary>
        /// Clearing first means messages from an earlier pass never linger after their cause is
        /// fixed. A TopologyException ends the pass at the first failing stage, but messages
        /// recorded before the throw stay readable through GetDeviceErrorMessage and
        /// GetPortErrorMessage; other exception types are not caught here.
        /// </summary>
        protected void Update()
        {
            m_deviceErrorMessages.Clear();
            try
            {
                UpdateAux();
                Status = TopologyStatus.Ok;
            }
            catch (TopologyException e)
            {
                Status = e.Status;
            }
        }

        /// <summary>
        /// Validates the current state and signals failure only by throwing TopologyException with
        /// the failing status; returning normally means Ok.
        /// </summary>
        protected abstract void UpdateAux();

        public event Action IsValidChanged;

        public bool IsValid
        {
            get => m_isValid;
            // Raises IsValidChanged only on an actual change, unlike Status, which notifies on
            // every assignment.
            private set
            {
                if (m_isValid != value)
                {
                    m_isValid = value;
                    IsValidChanged?.Invoke();
                }
            }
        }

        public event Action StatusChanged;

        public TopologyStatus Status
        {
            get => m_status;
            // Notifies on every assignment, even when the status is unchanged, so listeners
            // refresh after each Update; IsValid is derived first so it is already current when
            // StatusChanged fires.
            private set
            {
                m_status = value;
                IsValid = m_status == TopologyStatus.Ok;
                StatusChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns null when there are no devices, even though validating an empty list yields a
        /// non-Ok status such as NoFocalPoint, so an empty tab shows no error text. Statuses not
        /// listed fall to the internal-error text.
        /// </summary>
        public string GetErrorMessage()
        {
            if (!m_devices.Any() || Status == TopologyStatus.Ok)
                return null;

            switch (Status)
            {
                case TopologyStatus.Ok:
                    return null;
                case TopologyStatus.NoFocalPoint:
                    return "No device is focal point. Exactly one device must be a focal point.";
                case TopologyStatus.MoreThanOneFocalPoint:
                    return "More than one device are focal points. Exactly one device must be a focal point.";
                case TopologyStatus.CyclesDetected:
                    return "The topology in the current configuration is not that of a bus.";
                case TopologyStatus.UnconnectedDevicesExist:
                    return "There are devices in the current configuration that has no M or N port set.";
                case TopologyStatus.EdgeDevicesMustHaveUplinks:
                    return "Not all edge devices has a RiCo uplink defined in the current configuration.";
                case TopologyStatus.InteriorDevicesHaveUplinks:
                    return "At least one interior device has a RiCo up link defined in the current configuration.";
                case TopologyStatus.InvalidBusTopology:
                    return "The topology in the current configuration is not that of a bus.";
                case TopologyStatus.InvalidUplink:
                    return "At least one uplink is invalid.";
                case TopologyStatus.InteriorFocalPoint:
                    return "FRNT focal point is not an edge device.";
                case TopologyStatus.NotAllDevicesAreCompatible:
                    return "At least one device does not have the FRNT horseshow function.";
                case TopologyStatus.NotAllDevicesAreEnabled:
                    return "At least one device does not enable FRNT.";
                case TopologyStatus.GeneralConfigError:
                    return "Configuration error, please review M/N ports and RiCo uplinks.";
                default:
                    return "An internal error occurred.";
            }
        }

        /// <summary>
        /// Returns null for a device with no entry, which is every device the latest pass recorded
        /// nothing for.
        /// </summary>
        public string GetDeviceErrorMessage(IDeviceViewModel deviceViewModel)
        {
            if (!m_deviceErrorMessages.TryGetValue(deviceViewModel, out var entry))
                return null;

            return entry.DeviceErrorMessage;
        }

        public string GetPortErrorMessage(IDeviceViewModel deviceViewModel, bool portM)
        {
            if (!m_deviceErrorMessages.TryGetValue(deviceViewModel, out var entry))
                return null;

            return portM
                 ? entry.PortMErrorMessage
                 : entry.PortNErrorMessage;
        }

        /// <summary>
        /// Creates the entry on first use; a later call for the same device and port replaces the
        /// earlier text, so the last message set in a pass wins. For example, a port M that is both
        /// unconnected and aggregated ends up showing only the aggregate message in BusTopology.
        /// </summary>
        protected void SetErrorMessage(IDeviceViewModel deviceViewModel, bool portM, string errorMessageText)
        {
            if (!m_deviceErrorMessages.TryGetValue(deviceViewModel, out var entry))
                m_deviceErrorMessages.Add(deviceViewModel, entry = new ErrorMessageEntry());

            if (portM)
                entry.PortMErrorMessage = errorMessageText;
            else
                entry.PortNErrorMessage = errorMessageText;
        }

        protected void SetErrorMessage(IDeviceViewModel deviceViewModel, string errorMessageText)
        {
            if (!m_deviceErrorMessages.TryGetValue(deviceViewModel, out var entry))
                m_deviceErrorMessages.Add(deviceViewModel, entry = new ErrorMessageEntry());
            entry.DeviceErrorMessage = errorMessageText;
        }

        /// <summary>
        /// Finds the connection on the device's model whose end at this device has the given port
        /// name, then returns the listed view model whose Model is the opposite end. Returns null
        /// when the port has no connection or when the device at the other end is not in the list.
        /// </summary>
        protected IDeviceViewModel GetNodeViewModel(IDeviceViewModel device, TypedSinglePortName neighborPortName)
        {
            // && binds tighter than ||, so the predicate matches when either the source end or the
            // target end is this device's named port.
            IPortConnection connection = ((IDeviceNode)device.Model).PortConnections
                                                                    .FirstOrDefault(
                                                                         p => p.SourcePort.Device == device.Model
                                                                              && Equals(p.SourcePort.Name, neighborPortName)
                                                                              || p.TargetPort.Device == device.Model
                                                                              && Equals(p.TargetPort.Name, neighborPortName));
            if (connection == null)
                return null;

            var neighborDeviceModel = connection.SourcePort.Device == device.Model
                                         ? connection.TargetPort.Device
                                         : connection.SourcePort.Device;
            return m_devices.FirstOrDefault(d => d.Model == neighborDeviceModel);
        }
    }
}
