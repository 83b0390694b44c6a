/*
 * An address entry that acts as an input row: AddWildcard hands the typed MAC to the owning port
 * and then empties the row for the next entry. Cloning gives a fresh empty sentinel instead of a
 * copy of its values.
 */
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Models;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class AddressSentinel : Address, IAddressSentinel
    {
        public AddressSentinel(IVendor vendor) : base(vendor)
        {
            AddWildcard = new RelayCommand(DoAddWildcardCommand, CanAddWildcardCommand);
        }

        public override IAddress Clone()
        {
            return new AddressSentinel(m_vendor);
        }

        public ICommand AddWildcard { get; }

        private void DoAddWildcardCommand()
        {
            // Port must already be set here; clearing Mac afterwards also resets IsVendorAddress
            // and disables the command again.
            Port.AddNewAddress(Mac);
            Mac = null;
        }

        private bool CanAddWildcardCommand()
        {
            return Mac != null;
        }
    }
}
