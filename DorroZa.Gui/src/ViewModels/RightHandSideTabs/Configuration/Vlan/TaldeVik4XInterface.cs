/*
 * Keeps the TaldeVik 4 addressing as the raw text the user types, and mirrors it into two parsed
 * CidrAddress properties. Every text setter and both SetXxxAddress methods write the string
 * fields, then call SyncPrimaryAddress or SyncSecondaryAddress. These set the parsed value, or
 * null when either half is not a valid address. Validation exists twice: the indexer returns
 * per-field messages for binding, and HasValidConfiguration combines the same checks before
 * deferring to the base class. Both rest on ValidateIpAddress. The enable and dynamic flags raise
 * a change for all properties, because they decide which fields are checked at all.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.Command;
using System.Net;
using System.Text.RegularExpressions;
using DorroZa.Common;
using TaldeVik4XService = DorroZa.Services.TaldeVik.Vlan.TaldeVik4XInterface;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    /// <summary>
    /// View model for a TaldeVik 4 VLAN interface: one primary address that is either dynamic or
    /// static, plus one optional static secondary address, each edited as separate IP and netmask
    /// strings.
    /// </summary>
    public class TaldeVik4XInterface : Interface
    {
        private static readonly Regex s_rxIpAddress = new Regex(@"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$", RegexOptions.Compiled);

        // TaldeVik4 stuff
        private bool m_isIpAddressEnabled;

        // handling primary address
        private bool m_isPrimaryIpAddressDynamic;
        private string m_primaryIpAddressAsString;
        private string m_primaryNetmaskAsString;
        private bool _IsIpConfigEnabled;
        private CidrAddress _PrimaryInterfaceAddress;
        private CidrAddress _SecondaryInterfaceAddress;
        public bool IsIpConfigEnabled
        {
            get => _IsIpConfigEnabled;
            set
            {
                if (_IsIpConfigEnabled == value) return;
                _IsIpConfigEnabled = value;
                RaisePropertyChanged();
            }
        }

        private string m_secondaryIpAddressAsString;

        // handling a static secondary address
        private string m_secondaryNetmaskAsString;

        public TaldeVik4XInterface(Device owningDevice, TaldeVik4XService @interface)
            : base(owningDevice, @interface)
        {
            if (owningDevice == null) throw new ArgumentNullException(nameof(owningDevice));
            if (@interface == null) throw new ArgumentNullException(nameof(@interface));
            m_isIpAddressEnabled = @interface.IsIpAddressEnabled;
            // The primary address is dynamic exactly when the service has none. Its text fields
            // are then empty strings.
            m_isPrimaryIpAddressDynamic = @interface.PrimaryAddress == null;
            m_primaryIpAddressAsString = @interface.PrimaryAddress?.IpAddress.ToString() ?? "";
            m_primaryNetmaskAsString = @interface.PrimaryAddress?.Netmask.ToString() ?? "";
            m_secondaryIpAddressAsString = @interface.SecondaryAddress?.IpAddress.ToString() ?? "";
            m_secondaryNetmaskAsString = @interface.SecondaryAddress?.Netmask.ToString() ?? "";
            IsIpConfigEnabled = @interface.IsIpConfigEnabled;
            // The parsed properties are derived only after all four string fields are filled, so
            // they match the initial text.
            SyncPrimaryAddress();
            SyncSecondaryAddress();
        }

        public override bool HasValidConfiguration
        {
            // take note of secondary stuff only when enabled 
            get
            {
                // The primary fields are checked only when IP addressing is on and the primary is
                // static. A dynamic primary with empty text therefore passes.
                if (!m_isPrimaryIpAddressDynamic && m_isIpAddressEnabled && !ValidateIpAddress(m_primaryIpAddressAsString))
                    return false;
                if (!m_isPrimaryIpAddressDynamic && m_isIpAddressEnabled && !ValidateIpAddress(m_primaryNetmaskAsString))
                    return false;
                // The secondary fields are checked whenever IP addressing is on, whatever the
                // primary mode. Both secondary fields blank counts as valid.
                if (m_isIpAddressEnabled && (!IsValidSecondaryIpAddressInput || !IsValidSecondaryNetmaskInput))
                    return false;
                return base.HasValidConfiguration;
            }
        }

        public bool IsIpAddressEnabled
        {
            get
            {
                return m_isIpAddressEnabled;
            }

            set
            {
                // There is no equality check. Every set raises changes for all properties, because
                // the enabled flag changes what the validation indexer reports for the other
                // fields.
                m_isIpAddressEnabled = value;
                RaiseAllPropertiesChanged();
            }
        }

        public bool IsPrimaryIpAddressDynamic
        {
            get
            {
                return m_isPrimaryIpAddressDynamic;
            }

            set
            {
                m_isPrimaryIpAddressDynamic = value;
                RaiseAllPropertiesChanged();
            }
        }

        public string PrimaryIpAddressAsString
        {
            get
            {
                return m_primaryIpAddressAsString;
            }

            set
            {
                // The raw text is kept even when it is invalid. The sync below then sets
                // PrimaryInterfaceAddress to null until both primary fields parse.
                m_primaryIpAddressAsString = value;
                RaisePropertyChanged(() => PrimaryIpAddressAsString);
                SyncPrimaryAddress();
            }
        }

        public string PrimaryNetmaskAsString
        {
            get
            {
                return m_primaryNetmaskAsString;
            }

            set
            {
                m_primaryNetmaskAsString = value;
                RaisePropertyChanged(() => PrimaryNetmaskAsString);
                SyncPrimaryAddress();
            }
        }

        public CidrAddress PrimaryInterfaceAddress
        {
            get => _PrimaryInterfaceAddress;
            private set
            {
                if (Equals(_PrimaryInterfaceAddress, value)) return;
                _PrimaryInterfaceAddress = value;
                RaisePropertyChanged();
            }
        }

        public string SecondaryIpAddressAsString
        {
            get
            {
                return m_secondaryIpAddressAsString;
            }

            set
            {
                m_secondaryIpAddressAsString = value;
                RaisePropertyChanged(() => SecondaryIpAddressAsString);
                // The netmask is notified too, because its error depends on this field. For
                // example, a valid IP with a blank netmask makes the netmask invalid.
                RaisePropertyChanged(() => SecondaryNetmaskAsString);
                SyncSecondaryAddress();
            }
        }

        public string SecondaryNetmaskAsString
        {
            get
            {
                return m_secondaryNetmaskAsString;
            }

            set
            {
                m_secondaryNetmaskAsString = value;
                RaisePropertyChanged(() => SecondaryNetmaskAsString);
                // This mirrors the IP setter, because the IP field's error depends on the netmask
                // text.
                RaisePropertyChanged(() => SecondaryIpAddressAsString);
                SyncSecondaryAddress();
            }
        }

        public CidrAddress SecondaryInterfaceAddress
        {
            get => _SecondaryInterfaceAddress;
            private set
            {
                if (Equals(_SecondaryInterfaceAddress, value)) return;
                _SecondaryInterfaceAddress = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Always turns IP addressing on. A null address switches the primary to dynamic and clears
        /// both texts. Otherwise the primary becomes static with the address's text.
        /// </summary>
        public void SetPrimaryAddress(CidrAddress address)
        {
            m_isIpAddressEnabled = true;
            if (address == null)
            {
                m_isPrimaryIpAddressDynamic = true;
                m_primaryIpAddressAsString = "";
                m_primaryNetmaskAsString = "";
            }
            else
            {
                m_isPrimaryIpAddressDynamic = false;
                m_primaryIpAddressAsString = address.IpAddress.ToString();
                m_primaryNetmaskAsString = address.Netmask.ToString();
            }
            SyncPrimaryAddress();
            RaiseAllPropertiesChanged();
        }

        public void SetSecondaryAddress(CidrAddress address)
        {
            // A null address clears the secondary texts and leaves the enabled flag unchanged.
            // Only a non-null address forces IP addressing on.
            if (address == null)
            {
                m_secondaryIpAddressAsString = "";
                m_secondaryNetmaskAsString = "";
            }
            else
            {
                m_isIpAddressEnabled = true;
                m_secondaryIpAddressAsString = address.IpAddress.ToString();
                m_secondaryNetmaskAsString = address.Netmask.ToString();
            }
            SyncSecondaryAddress();
            RaiseAllPropertiesChanged();
        }

        private void SyncPrimaryAddress()
        {
            IPAddress addr, mask;
            if (ParseIpAddress(m_primaryIpAddressAsString, out addr) &&
                ParseIpAddress(m_primaryNetmaskAsString, out mask))
            {
                PrimaryInterfaceAddress = new CidrAddress(addr, mask);
            }
            else
            {
                PrimaryInterfaceAddress = null;
            }
        }

        /// <summary>
        /// Works the same way for the secondary pair. Blank secondary fields leave
        /// SecondaryInterfaceAddress null.
        /// </summary>
        private void SyncSecondaryAddress()
        {
            IPAddress addr, mask;
            if (ParseIpAddress(m_secondaryIpAddressAsString, out addr) &&
                ParseIpAddress(m_secondaryNetmaskAsString, out mask))
            {
                SecondaryInterfaceAddress = new CidrAddress(addr, mask);
            }
            else
            {
                SecondaryInterfaceAddress = null;
            }
        }

        // new input can be either
        private bool IsValidSecondaryIpAddressInput
        {
            get
            {
                // both blank?
                if (m_secondaryIpAddressAsString.Length == 0 && m_secondaryNetmaskAsString.Length == 0)
                {
                    // consider this input 'not yet' invalid
                    return true;
                }
                // or IP blank, netmask not blank?
                if (m_secondaryIpAddressAsString.Length == 0 && ValidateIpAddress(m_secondaryNetmaskAsString))
                {
                    // this is input invalid
                    return false;
                }
                // or Ip OK, and new netmask not blank?
                return ValidateIpAddress(m_secondaryIpAddressAsString);
            }
        }

        /// <summary>
        /// Same rule with the roles swapped. Both blank gives true; a blank netmask beside a valid
        /// IP gives false. Otherwise the netmask text alone decides.
        /// </summary>
        private bool IsValidSecondaryNetmaskInput
        {
            get
            {
                // both blank?
                if (m_secondaryIpAddressAsString.Length == 0 && m_secondaryNetmaskAsString.Length == 0)
                {
                    // consider this input 'not yet' invalid
                    return true;
                }
                // or netmask OK && IP blank?
                if (m_secondaryNetmaskAsString.Length == 0 && ValidateIpAddress(m_secondaryIpAddressAsString))
                {
                    // this is input invalid
                    return false;
                }
                return ValidateIpAddress(m_secondaryNetmaskAsString);
            }
        }

        /// <summary>
        /// Both stages must pass: the regex for shape, then IPAddress.TryParse for the group
        /// values.
        /// </summary>
        private bool ValidateIpAddress(string addressString)
        {
            if (!s_rxIpAddress.Match(addressString).Success)
                return false;
            return IPAddress.TryParse(addressString, out _);
        }

        private bool ParseIpAddress(string addressString, out IPAddress address)
        {
            if (!ValidateIpAddress(addressString))
            {
                address = null;
                return false;
            }
            // Parse cannot fail here, because ValidateIpAddress just accepted the same string.
            address = IPAddress.Parse(addressString);
            return true;
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification =
                "Suppressed. Not currently used/actively maintained, will be overhauled when modify functionality is added"
        )]
        public override string this[string columnName]
        {
            get
            {
                // Returns a message for a failing field and otherwise falls through to the base
                // indexer. Unlike HasValidConfiguration, each case here also requires IsEnabled
                // before it reports an error.
                switch (columnName)
                {
                    case nameof(PrimaryIpAddressAsString):
                        if (IsEnabled && !m_isPrimaryIpAddressDynamic && m_isIpAddressEnabled &&
                            !ValidateIpAddress(m_primaryIpAddressAsString)) return "Invalid primary IP address";
                        break;
                    case nameof(PrimaryNetmaskAsString):
                        if (IsEnabled && !m_isPrimaryIpAddressDynamic && m_isIpAddressEnabled &&
                            !ValidateIpAddress(m_primaryNetmaskAsString)) return "Invalid primary netmask";
                        break;
                    case nameof(SecondaryIpAddressAsString):
                        if (IsEnabled && m_isIpAddressEnabled && !IsValidSecondaryIpAddressInput)
                            return "Invalid secondary IP address";
                        break;
                    case nameof(SecondaryNetmaskAsString):
                        if (IsEnabled && m_isIpAddressEnabled && !IsValidSecondaryNetmaskInput)
                            return "Invalid secondary netmask";
                        break;
                }
                return base[columnName];
            }
        }
    }
}
