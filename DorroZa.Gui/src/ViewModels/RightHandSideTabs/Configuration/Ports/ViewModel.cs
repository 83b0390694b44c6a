/*
 * Groups the Ethernet and Shdsl port configuration view models into one object. Both must be
 * non-null at construction, otherwise ArgumentNullException is thrown, and they are then exposed
 * as read-only properties.
 */
using System;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports {
    public class ViewModel: IViewModel {
        public ViewModel(Ethernet.IViewModel ethernet, Shdsl.IViewModel shdsl) {
            if (ethernet == null) throw new ArgumentNullException(nameof(ethernet));
            if (shdsl == null) throw new ArgumentNullException(nameof(shdsl));
            Ethernet = ethernet;
            Shdsl = shdsl;
        }

        public Ethernet.IViewModel Ethernet { get; }
        public Shdsl.IViewModel Shdsl { get; }
    }
}
