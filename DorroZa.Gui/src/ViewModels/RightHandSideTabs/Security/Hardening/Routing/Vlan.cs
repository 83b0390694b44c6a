/*
 * Holds the RIP and OSPF entries of one interface for the routing hardening view and raises change
 * notifications so bound rows update. A protocol counts as present exactly when its property is
 * not null, and setting it also announces the matching Has flag.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing
{
    public class Vlan : WeViewModelBase
    {
        private string m_name;
        public string Name
        {
            set
            {
                if (string.Equals(m_name, value, StringComparison.Ordinal)) return;
                m_name = value;
                RaisePropertyChanged(nameof(VlanRepresentation));
                RaisePropertyChanged();
            }
            get { return m_name; }
        }

        /// <summary>
        /// Upper-cases Name for display. Name must be set before this is read, because ToUpper on
        /// null throws.
        /// </summary>
        public string VlanRepresentation => Name.ToUpper();

        private RoutingProtocol m_ospf;
        public RoutingProtocol Ospf
        {
            set
            {
                if (Equals(m_ospf, value)) return;
                m_ospf = value;
                RaisePropertyChanged(nameof(HasOspfProtocol));
                RaisePropertyChanged();
            }
            get { return m_ospf; }
        }

        private RoutingProtocol m_rip;
        public RoutingProtocol Rip
        {
            set
            {
                if (Equals(m_rip, value)) return;
                m_rip = value;
                RaisePropertyChanged(nameof(HasRipProtocol));
                RaisePropertyChanged();
            }
            get { return m_rip; }
        }

        public bool HasOspfProtocol => Ospf != null;

        public bool HasRipProtocol => Rip != null;
    }
}
