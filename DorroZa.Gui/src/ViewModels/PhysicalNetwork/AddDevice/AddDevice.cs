/*
 * Backs an add-device popup. It lists the vendor's device models with drawn images and holds the
 * entered IP address, hostname, location and chosen model. The model list is fixed at
 * construction: sorted by family, then model, with an "Unknown device" entry appended last and
 * selected by default. IP validity is exposed three ways: through HasValidIPAddress, through
 * IPAddress and through the IDataErrorInfo indexer. All three re-parse the current text on every
 * read, so the IPAddressAsText setter raises a change notice for each of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Media;
using VendorBranding;
using DorroZa.ApplicationServices;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.AddDevice
{
    /// <summary>
    /// One selectable model entry. A null model means a family-only entry, such as the unknown
    /// device, whose Description is then the family alone.
    /// </summary>
    public class AddDeviceModel
    {
        public AddDeviceModel(ImageSource image, string family, string model)
        {
            Image = image;
            Family = family;
            Model = model;
            // For family "Router" and model "X1" the description is "Router X1".
            Description = model == null ? Family : $"{Family} {Model}";
        }

        public ImageSource Image { get; }
        public string Description { get; }
        public string Family { get; }
        public string Model { get; }
    }

    public class PopupControlViewModel : WeViewModelBase, IDataErrorInfo
    {
        private readonly AddDeviceModel[] m_availableDeviceModels;

        public PopupControlViewModel(IVendor vendor, IDevicePainter devicePainter)
        {
            if (vendor == null)
                throw new ArgumentNullException("vendor");
            if (devicePainter == null)
                throw new ArgumentNullException("devicePainter");

            var unknownDevice = new AddDeviceModel(devicePainter.UnknownDevice, "Unknown device", null);
            // Each device description is represented by its first model name only, for both
            // drawing and labelling. First throws if a description has no model names. Concat runs
            // after sorting, so the unknown device stays last whatever its family name.
            m_availableDeviceModels = vendor.Devices.DeviceDescriptions
                .Select(dd => new AddDeviceModel(devicePainter.DrawDevice(dd.ModelNames.First()), dd.Family, dd.ModelNames.First()))
                .OrderBy(dm => dm.Family)
                .ThenBy(dm => dm.Model)
                .Concat(new[] {unknownDevice})
                .ToArray();
            // SelectedModel therefore starts non-null.
            SelectedModel = unknownDevice;
        }

        private string m_ipAddress = "";
        public string IPAddressAsText
        {
            get { return m_ipAddress; }
            set
            {
                if (String.Equals(m_ipAddress, value, StringComparison.Ordinal))
                    return;
                m_ipAddress = value;
                // Update any observable properties..
                RaisePropertyChanged(() => HasValidIPAddress);
                RaisePropertyChanged(() => IPAddress);
                // The "Item" notice targets the indexer, so its validation message for
                // IPAddressAsText is re-read.
                RaisePropertyChanged("Item");
                RaisePropertyChanged(() => IPAddressAsText);
            }
        }

        private string m_hostname = "";
        public string Hostname
        {
            get { return m_hostname; }
            set
            {
                if (String.Equals(m_hostname, value, StringComparison.Ordinal))
                    return;
                m_hostname = value;
                RaisePropertyChanged(() => Hostname);
            }
        }

        private string m_location = "";
        public string Location
        {
            get { return m_location; }
            set
            {
                if (String.Equals(m_location, value, StringComparison.Ordinal))
                    return;
                m_location = value;
                RaisePropertyChanged(() => Location);
            }
        }

        public bool HasValidIPAddress => ParseIPAddress(m_ipAddress) != null;

        public IPAddress IPAddress => ParseIPAddress(m_ipAddress);

        public IEnumerable<AddDeviceModel> AvailableModels => m_availableDeviceModels;

        private AddDeviceModel m_selectedModel;
        public AddDeviceModel SelectedModel
        {
            get { return m_selectedModel; }
            set
            {
                // AddDeviceModel does not override Equals, so this compares references.
                if (Equals(m_selectedModel, value))
                    return;
                m_selectedModel = value;
                RaisePropertyChanged(() => SelectedModel);
            }
        }

        /// <summary>
        /// Requires four dot-separated groups of one to three digits. IPAddress.TryParse alone also
        /// accepts shorter forms such as "10.1" and IPv6 text. Groups above 255 pass the regex but
        /// are rejected by TryParse.
        /// </summary>
        private readonly Regex m_rxIpAddress = new Regex(@"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$", RegexOptions.Compiled);

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "IPAddressAsText":
                        // Returning a message marks the field invalid, and null for every other
                        // column means no error. Empty text fails the regex and is reported
                        // invalid.
                        if (ParseIPAddress(m_ipAddress) == null)
                            return "Invalid IP Address";
                        break;
                }

                return null;
            }
        }

        private IPAddress ParseIPAddress(string ipAddressAsText)
        {
            if (!m_rxIpAddress.IsMatch(ipAddressAsText))
                return null;

            IPAddress address;
            if (!IPAddress.TryParse(m_ipAddress, out address))
                return null;

            return address;
        }

        /// <summary>
        /// An empty string means no object-level error; only per-column errors come from the
        /// indexer.
        /// </summary>
        public string Error => "";
    }
}
