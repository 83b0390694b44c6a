/*
 * Top of the filter tree. It builds a fixed set of thirteen group filters, each given the same
 * global state, network and messenger. Each filter therefore subscribes and recomputes on its own.
 * The trap filter also gets the trap database and a time provider, and the VLAN filter gets the UI
 * thread synchronizer. Root itself has no filter expression and compares equal to anything.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Traps;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class Root : Base
    {
        public Root(
            IGlobalState globalState, INetwork network, IMessenger messenger,
            ITrapDatabase trapDatabase, ITimeProvider timeProvider, IUIThreadSynchronizer uiThreadSynchronizer)
            : base()
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (network == null) throw new ArgumentNullException(nameof(network));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (trapDatabase == null) throw new ArgumentNullException(nameof(trapDatabase));
            if (timeProvider == null) throw new ArgumentNullException(nameof(timeProvider));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));

            // The order of these Add calls is the order of the groups in Filters.
            Filters.Add(new NetworkFilter(globalState, network, messenger));
            Filters.Add(new LocationFilter(globalState, network, messenger));
            Filters.Add(new HostnameFilter(globalState, network, messenger));
            Filters.Add(new FamilyFilter(globalState, network, messenger));
            Filters.Add(new ModelFilter(globalState, network, messenger));
            Filters.Add(new FirmwareFilter(globalState, network, messenger));
            Filters.Add(new BackupFirmwareFilter(globalState, network, messenger));
            Filters.Add(new SnmpReachabilityFilter(globalState, network, messenger));
            Filters.Add(new TrapFilter(globalState, network, messenger, trapDatabase, timeProvider));
            Filters.Add(new DefaultGatewayFilter(globalState, network, messenger));
            Filters.Add(new FrntFilter(globalState, network, messenger));
            Filters.Add(new NewlyDetectedFilter(globalState, network, messenger));
            Filters.Add(new VlanFilter(globalState, network, messenger, uiThreadSynchronizer));
        }

        /// <summary>
        /// The initializer runs before the constructor body, so Filters exists when the Add calls
        /// run.
        /// </summary>
        public ObservableCollection<FilterBase> Filters { get; } = new ObservableCollection<FilterBase>();

        public override bool Equals(Base obj)
        {
            return true;
        }
    }
}
