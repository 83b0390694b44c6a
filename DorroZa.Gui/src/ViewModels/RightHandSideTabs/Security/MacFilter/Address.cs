/*
 * View model for one MAC filter entry: it holds a MAC wildcard, an organization text and the
 * owning port, and raises a change notification only when a value really changes. Setting Mac also
 * recomputes IsVendorAddress against the vendor's native MAC prefixes, so the two properties are
 * always updated together. Clone makes a new entry for the same vendor with the same Mac and
 * Organization.
 */
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Models;
using System;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class Address : WeViewModelBase, IAddress
    {
        protected readonly IVendor m_vendor;
        private MacAddressWildcard m_mac;
        private string m_organization;
        private IPort m_port;
        private bool m_isVendorAddress;

        public Address(IVendor vendor)
        {
            // The vendor is required because every Mac assignment reads its native prefix list.
            if (vendor == null) throw new ArgumentNullException("vendor");
            m_vendor = vendor;
        }

        public MacAddressWildcard Mac
        {
            set
            {
                if (Equals(m_mac, value)) return;
                m_mac = value;
                RaisePropertyChanged(nameof(Mac));
                // True only when the new MAC is non-null, has an OUI prefix and its OUI text
                // matches one of the native prefixes ignoring case, so "ab:cd:ef" matches a prefix
                // "AB:CD:EF"; setting null or a wildcard without an OUI prefix clears the flag,
                // and its notification follows the one for Mac.
                IsVendorAddress = m_mac != null
                    && m_vendor.Devices.NativeMacPrefixes.Any(
                        prefix => m_mac.HasOuiPrefix
                        && string.Equals(m_mac.OuiAddressAsText, prefix, StringComparison.OrdinalIgnoreCase));
            }
            get { return m_mac; }
        }

        public string Organization
        {
            set
            {
                if (string.Equals(m_organization, value, StringComparison.Ordinal)) return;
                m_organization = value;
                RaisePropertyChanged(nameof(Organization));
            }
            get { return m_organization; }
        }

        public bool IsDevice => false;

        public IPort Port
        {
            set
            {
                if (Equals(m_port, value)) return;
                m_port = value;
                RaisePropertyChanged(nameof(Port));
            }
            get { return m_port; }
        }

        public bool IsVendorAddress
        {
            get { return m_isVendorAddress; }
            private set
            {
                if (m_isVendorAddress == value) return;
                m_isVendorAddress = value;
                RaisePropertyChanged(nameof(IsVendorAddress));
            }
        }

        /// <summary>
        /// Port is not copied, so the clone has no port until one is set; IsVendorAddress is
        /// recomputed because Mac goes through its setter.
        /// </summary>
        public virtual IAddress Clone()
        {
            return new Address(m_vendor)
            {
                Mac = Mac,
                Organization = Organization
            };
        }

        private bool IsVendorMac(string prefix) => m_mac.HasOuiPrefix
            && string.Equals(m_mac.OuiAddressAsText, prefix, StringComparison.OrdinalIgnoreCase);
    }
}
