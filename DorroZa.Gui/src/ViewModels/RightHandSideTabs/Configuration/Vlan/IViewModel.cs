/*
 * Declares the VLAN tab's view model: a device list that a selected VLAN filter can narrow, and
 * fill settings for primary and secondary addresses and service flags, each group switched by its
 * own enable flag. Its commands fill, create, add or remove VLANs, resolve conflicts and apply.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public interface IViewModel
    {
        ObservableCollection<Device> Devices { get; }
        ObservableCollection<VlanFilter> AvailableVlanFilters { get; }
        VlanFilter VlanFilter { get; set; }
        bool IsVlanFilterApplied { get; }

        // Filling Groups Related
        bool IsPrimaryAddressFillEnabled { get; set; }
        bool IsSecondaryAddressFillEnabled { get; set; }
        bool IsServicesFillEnabled { get; set; }

        /// <summary>
        /// The primary address, netmask and increment are held as text, with a matching secondary
        /// set below.
        /// </summary>
        string PrimaryFillIpAddressAsString { get; set; }
        string PrimaryFillNetmaskAsString { get; set; }
        string PrimaryFillIncrementAsString { get; set; }

        string SecondaryFillIpAddressAsString { get; set; }
        string SecondaryFillNetmaskAsString { get; set; }
        string SecondaryFillIncrementAsString { get; set; }

        bool FillSsh { get; set; }
        bool FillHttp { get; set; }
        bool FillHttps { get; set; }
        bool FillIpConfig { get; set; }
        bool FillSnmp { get; set; }

        // Commands
        ICommand Fill { get; }
        ICommand NewVlan { get; }
        ICommand AddVlan { get; }
        ICommand RemoveVlan { get; }
        ICommand ResolveConflicts { get; }
        ICommand AddSelected { get; }
        bool IsBusy { get; }
        ICommand RemoveAll { get; }
        ICommand Apply { get; }

        /// <summary>
        /// Adding is checked against a Device, while removing is checked against a Configuration,
        /// whatever the parameter name says.
        /// </summary>
        bool CanAddVlan(Device device);
        bool CanRemoveVlan(Configuration device);
    }
}
