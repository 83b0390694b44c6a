/*
 * Extends an address entry with an AddWildcard command. IPort.AddressesWithoutSentinel shows that
 * such entries sit among a port's addresses.
 */
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Fdb;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IAddressSentinel : IAddress
    {
        ICommand AddWildcard { get; }
    }
}
