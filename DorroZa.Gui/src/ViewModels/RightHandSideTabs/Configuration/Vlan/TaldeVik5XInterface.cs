/*
 * Edits a TaldeVik 5 interface as two flags and a free list of addresses copied from the service
 * object. The user types into NewAddress. The AddAddress command is enabled only when that text is
 * non-empty and ValidateNewAddress finds no error. Running it parses the text into the list and
 * clears it. When binding asks the indexer for NewAddress errors, the indexer also refreshes
 * AddAddress's CanExecute, so the command tracks validation as the user types. RemoveAddress
 * deletes the list entry passed as its parameter.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DorroZa.Common;
using TaldeVik5XService = DorroZa.Services.TaldeVik.Vlan.TaldeVik5XInterface;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    /// <summary>
    /// View model for a TaldeVik 5 VLAN interface: a free list of CIDR addresses with link-local and
    /// DHCP switches.
    /// </summary>
    public class TaldeVik5XInterface : Interface
    {
        private readonly RelayCommand m_addAddress;
        private readonly RelayCommand<CidrAddress> m_removeAddress;
        private bool _IsLinkLocalAddressEnabled;
        private bool _IsDhcpEnabled;
        private string _NewAddress;

        public TaldeVik5XInterface(Device owningDevice, TaldeVik5XService @interface) : base(owningDevice, @interface)
        {
            IsLinkLocalAddressEnabled = @interface.IsLinkLocalAddressEnabled;
            IsDhcpEnabled = @interface.IsDhcpEnabled;
            // A new collection holds the copied addresses, so adding and removing here does not
            // touch the service object's list.
            Addresses = new ObservableCollection<CidrAddress>(@interface.Addresses);
            m_addAddress = new RelayCommand(DoAddAddress, CanAddAddress);
            m_removeAddress = new RelayCommand<CidrAddress>(DoRemoveAddress);
        }

        
        public bool IsLinkLocalAddressEnabled
        {
            set
            {
                if (_IsLinkLocalAddressEnabled == value) return;
                _IsLinkLocalAddressEnabled = value;
                RaisePropertyChanged();
            }
            get => _IsLinkLocalAddressEnabled;
        }

        public bool IsDhcpEnabled
        {
            get => _IsDhcpEnabled;
            set
            {
                if (_IsDhcpEnabled == value) return;
                _IsDhcpEnabled = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<global::DorroZa.Common.CidrAddress> Addresses { get; }

        public string NewAddress
        {
            get => _NewAddress;
            set
            {
                if (string.Equals(_NewAddress, value, StringComparison.Ordinal)) return;
                _NewAddress = value;
                // "Item" is the CLR name of the class indexer. This notification concerns the
                // indexer that validates NewAddress.
                RaisePropertyChanged("Item");
                RaisePropertyChanged();
            }
        }

        public System.Windows.Input.ICommand AddAddress => m_addAddress;

        public System.Windows.Input.ICommand RemoveAddress => m_removeAddress;

        private bool CanAddAddress()
        {
            return !string.IsNullOrEmpty(NewAddress) && ValidateNewAddress() == null;
        }

        private void DoAddAddress()
        {
            // CanAddAddress has already required TryParse to succeed on this text, so the string
            // constructor receives a parseable address.
            Addresses.Add(new CidrAddress(NewAddress));
            NewAddress = "";
        }

        private void DoRemoveAddress(CidrAddress address)
        {
            // The entry is matched by Equals. If no entry matches, the collection is left
            // unchanged.
            Addresses.Remove(address);
        }

        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(NewAddress):
                        // Reading this error also refreshes the add command's enabled state.
                        m_addAddress.RaiseCanExecuteChanged();
                        return ValidateNewAddress();
                    default:
                        return base[columnName];
                }
            }
        }

        private string ValidateNewAddress()
        {
            if (string.IsNullOrEmpty(NewAddress)) return null;
            CidrAddress address;
            if (!CidrAddress.TryParse(NewAddress, out address))
                return "Please enter a valid address";
            if (Addresses.Contains(address))
                return "Address already bound to interface";
            if (Addresses.Any(a => Equals(a.IpAddress, address.IpAddress)))
                return "IP address already added with different netmask";
            return null;
        }
    }
}
