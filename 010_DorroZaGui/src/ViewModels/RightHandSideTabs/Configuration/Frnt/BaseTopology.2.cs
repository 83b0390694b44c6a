using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// Base for the FRNT topology validators. It watches the device list, each device's ring
    /// settings and the network's connections, and reports validity through IsValid and
    /// StatusChanged.
    /// </summary>
    public abstract class BaseTopology : ITopology
    {
        protected BaseTopology(ObservableCollection<IDeviceViewModel> devices, INetwork network)
        {
            if (devices == null) throw new ArgumentNullException(nameof(devices));
            if (network == null) throw new ArgumentNullException(nameof(network));
            Devices = devices;
            // Hooking comes before the first Connection_Changed pass, so devices present at
            // construction are watched. Subclasses still call Update themselves once their own
            // fields are set.
            HookCollectionChanged();
            m_network = network;
            m_network.PropertyChanged += Network_PropertyChanged;
            foreach (var device in Devices) Connection_Changed(device);
        }

        private INetwork m_network { get; }

        public bool IsValid { get; private set; }

        protected ObservableCollection<IDeviceViewModel> Devices { get; }

        public event Action StatusChanged;

        protected void Update()
        {
            // Clears every device message before validation, because SetErrorMessage only appends
            // when the message is exactly "". A null left over from an earlier success would
            // otherwise get the new message joined onto it.
            foreach (var d in Devices) d.ErrorMessage = "";
            try
            {
                // UpdateAux reports failure by throwing TopologyException after it has written its
                // per-device messages. Any other exception type passes out of Update unhandled.
                UpdateAux();
                SetValidationResult(TopologyStatus.Ok);
            }
            catch (TopologyException te)
            {
                SetValidationResult(te.Status);
            }
        }

        private void Network_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The cast assumes the network raises only DorroZaConnectionsChangedEventArgs. Any
            // other PropertyChangedEventArgs would throw InvalidCastException here.
            if (((DorroZaConnectionsChangedEventArgs)e).ConnectionsChanged != DorroZaConnectionsChanged.Changed) return;
            foreach (var deviceViewModel in Devices)
            {
                Connection_Changed(deviceViewModel);
            }
        }

        private void Connection_Changed(IDeviceViewModel sender)
        {
            // Marks at most one coupling as available per call. The return leaves both loops at
            // the first coupling port that reaches the sender on another device, and Available is
            // never set back to false here.
            foreach (var deviceViewModel in Devices.Where(d => !Equals(sender, d)))
            {
                foreach (var couplingViewModel in deviceViewModel.Couplings.Where(dv => !ReferenceEquals(null, sender.Model.GetPortOnOtherDevice(dv.Port.PortName.ToString()))))
                {
                    couplingViewModel.Available = true;
                    return;
                }
            }
        }

        public virtual string GetErrorMessage()
        {
            // Lists one line per device that has a non-blank message, for example "Device X:
            // Please specify an M-port.", with lines joined by CRLF.
            return String.Join("\r\n", Devices.Where(d => !String.IsNullOrWhiteSpace(d.ErrorMessage)).Select(d =>
                $"Device {d.Device.DeviceName}: {d.ErrorMessage}"));
        }

        private void SetValidationResult(TopologyStatus status)
        {
            if (status == TopologyStatus.Ok)
            {
                IsValid = true;
                // On success the messages become null rather than "". GetErrorMessage skips them
                // either way.
                foreach (var d in Devices) d.ErrorMessage = null;
            }
            else
            {
                IsValid = false;
            }
            // Raised on both outcomes, so listeners re-read IsValid and the message even when
            // validity did not change.
            StatusChanged?.Invoke();
        }

        /// <summary>
        /// toPortM is not used. Both M and N messages go into the same text, one per line.
        /// </summary>
        protected void SetErrorMessage(IDeviceViewModel d, bool toPortM, string message)
        {
            d.ErrorMessage = (d.ErrorMessage == "") ? message : d.ErrorMessage + "\r\n" + message;
        }

        private void OnDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Devices added after construction are not given OnDevicePropertyChanged. Only devices
            // present at hook time trigger re-validation on their own property edits.
            Update();
        }

        protected void HookCollectionChanged()
        {
            Devices.CollectionChanged += OnDevicesChanged;
            foreach (var d in Devices)
            {
                d.PropertyChanged += OnDevicePropertyChanged;
            }
        }

        protected void UnhookCollectionChanged()
        {
            Devices.CollectionChanged -= OnDevicesChanged;
            foreach (var d in Devices)
            {
                d.PropertyChanged -= OnDevicePropertyChanged;
            }
        }

        private void OnDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these property names cause re-validation. A new validated setting must be added
            // here, or edits to it will not refresh IsValid.
            string[] properties =
            {
                "Enabled", "FocalPoint", "SelectedPortM", "SelectedPortN"
            };
            if (Array.IndexOf(properties, e.PropertyName) != -1)
            {
                Update();
            }
        }

        protected abstract void UpdateAux();
    }
}
