/*
 * Declares one port in the MAC filter results: address entries including a sentinel, which
 * AddressesWithoutSentinel leaves out, and a connection mode with trunk, access and unused flags.
 * It also provides an enable flag and Clone, Merge and Optimize for combining scans.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Fdb;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IPort
    {
        ObservableCollection<IAddress> Addresses { get; set; }
        IEnumerable<IAddress> AddressesWithoutSentinel { get; }
        SingleTaldeVikPortName PortName { get; set; }
        bool IsDevice { get; }
        string Summary { get; }
        bool IsTrunk { get; }
        bool IsAccess { get; }
        bool IsUnused { get; }
        ConnectionMode ConnectionMode { get; }
        bool IsEnabled { get; set; }

        void AddNewAddress(MacAddressWildcard wildcard);
        IPort Clone();
        void Merge(IPort port);
        void Optimize();
    }
}
