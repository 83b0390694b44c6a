/*
 * Turns one service-layer VLAN configuration into an editable view model. The constructor copies
 * VID, name, priority and IGMP snooping. It then groups every tagged, untagged and unconfigured
 * port into per-port-type lists of PortConfiguration, each tied to the aggregate port that
 * contains it, and sorts each list. The interface part is wrapped in a TaldeVik 4 or TaldeVik 5
 * view model chosen by its runtime type. PerTypePortConfigurations presents the groups DSL first,
 * then Ethernet, then any other type. Validity is delegated entirely to that interface view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Vlan;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class Configuration : WeViewModelBase
    {
        private readonly IDictionary<PortType, IList<PortConfiguration>> m_portConfigurations;
        private VlanPriorityDescriptor _Priority;
        private bool _IgmpSnoopingEnabled;
        private bool _HasAnyConflicts;

        public Configuration(Device owningDevice, global::DorroZa.Services.TaldeVik.Vlan.Configuration value)
        {
            if (owningDevice == null) throw new ArgumentNullException(nameof(owningDevice));
            if (value == null) throw new ArgumentNullException(nameof(value));

            OwningDevice = owningDevice;
            Vid = value.Vid;
            Name = value.Name;
            // The static descriptor list is initialised before any instance is built, so it is
            // ready here. Single throws if the service priority matches no descriptor's Value, or
            // more than one.
            Priority = s_availablePriorityDescriptors.Single(v => v.Value == value.Priority);
            IgmpSnoopingEnabled = value.IgmpSnoopingEnabled;
            m_portConfigurations = new Dictionary<PortType, IList<PortConfiguration>>();
            // Tagged, untagged and unconfigured ports are merged into the same per-type lists. A
            // port listed in two of these sets gets two entries, one per mode.
            MergePorts(value.TaggedPorts, PortMode.Tagged, owningDevice.AllPorts);
            MergePorts(value.UntaggedPorts, PortMode.Untagged, owningDevice.AllPorts);
            MergePorts(value.UnconfiguredPorts, PortMode.None, owningDevice.AllPorts);
            // The keys are copied to an array first so the loop does not enumerate the dictionary
            // while writing new lists into it.
            foreach (var type in m_portConfigurations.Keys.ToArray())
            {
                // make sure they are selected in order: slot - type - number
                m_portConfigurations[type] = m_portConfigurations[type]
                    .OrderBy(p => p.Slot)
                    .ThenBy(p => p.Prefix).ThenBy(p => p.Number)
                    .ToList();
            }
            // Anything that is not a TaldeVik 4 interface is cast to TaldeVik 5; any other type throws
            // here.
            if (value.Interface is global::DorroZa.Services.TaldeVik.Vlan.TaldeVik4XInterface)
                Interface = new TaldeVik4XInterface(owningDevice, (global::DorroZa.Services.TaldeVik.Vlan.TaldeVik4XInterface)value.Interface);
            else
                Interface =
                    new TaldeVik5XInterface(owningDevice, (global::DorroZa.Services.TaldeVik.Vlan.TaldeVik5XInterface)value.Interface);
        }

        /// <summary>
        /// Appends one PortConfiguration per port, bucketed by the port name's type. The mode is
        /// the same for the whole call.
        /// </summary>
        private void MergePorts(IEnumerable<Port> ports, PortMode portMode, ICollection<Port> allPorts)
        {
            foreach (var port in ports)
            {
                // find or create collection for that type
                IList<PortConfiguration> configurations;
                // A type's list is created the first time a port of that type is seen, so the
                // dictionary only ever holds non-empty lists.
                if (!m_portConfigurations.TryGetValue(port.PortName.Type, out configurations))
                    m_portConfigurations.Add(port.PortName.Type, configurations = new List<PortConfiguration>());
                // push the port
                configurations.Add(new PortConfiguration(this, port, GetAggregateParent(port, allPorts), portMode));
            }
        }

        /// <summary>
        /// Scans every aggregate in allPorts and returns the first one with a component whose
        /// PortName equals this port's. Returns null when no aggregate contains the port.
        /// </summary>
        private global::DorroZa.Services.TaldeVik.Vlan.AggregatePort GetAggregateParent(Port port, ICollection<Port> allPorts)
        {
            // search for an aggregate that contains it
            return allPorts.OfType<global::DorroZa.Services.TaldeVik.Vlan.AggregatePort>().FirstOrDefault(
                aggregatePort => aggregatePort.ComponentPorts.Any(cp => Equals(cp.PortName, port.PortName)));
        }

        public uint Vid { get; }

        public string Name { get; }

        public Device OwningDevice { get; }

        public VlanPriorityDescriptor Priority
        {
            get => _Priority;
            set
            {
                if (Equals(_Priority, value)) return;
                _Priority = value;
                RaisePropertyChanged();
            }
        }

        public bool IgmpSnoopingEnabled
        {
            get => _IgmpSnoopingEnabled;
            set
            {
                if (_IgmpSnoopingEnabled == value) return;
                _IgmpSnoopingEnabled = value;
                RaisePropertyChanged();
            }
        }

        public IEnumerable<VlanPriorityDescriptor> AvailablePriorities => s_availablePriorityDescriptors;

        // this is tricky:
        // the key is the port type (e.g. ethernet)
        // the value is the port configuration
        public IEnumerable<TypedPortConfigurations> PerTypePortConfigurations => m_portConfigurations
            .OrderBy(kv => MakePortTypeSortOrder(kv.Key))
            .Select(kv => new TypedPortConfigurations(MakeLabel(kv.Key), kv.Value));

        /// <summary>
        /// Flat view of all port configurations. It follows dictionary enumeration order, not the
        /// tab order used by PerTypePortConfigurations.
        /// </summary>
        public IEnumerable<PortConfiguration> PortConfigurations =>
            m_portConfigurations.Values.SelectMany(v => v);

        public bool HasAnyConflicts
        {
            get => _HasAnyConflicts;
            set
            {
                if (_HasAnyConflicts == value) return;
                _HasAnyConflicts = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The array order is the order AvailablePriorities presents. The constructor's Single
        /// lookup needs each Value to appear exactly once.
        /// </summary>
        private static readonly IList<VlanPriorityDescriptor> s_availablePriorityDescriptors =
            new[]
            {
                new VlanPriorityDescriptor((VlanPriority)(-1)), new VlanPriorityDescriptor(VlanPriority.Lowest0),
                new VlanPriorityDescriptor(VlanPriority.Prio1), new VlanPriorityDescriptor(VlanPriority.Prio2),
                new VlanPriorityDescriptor(VlanPriority.Prio3),
                new VlanPriorityDescriptor(VlanPriority.Prio4),
                new VlanPriorityDescriptor(VlanPriority.Prio5), new VlanPriorityDescriptor(VlanPriority.Prio6),
                new VlanPriorityDescriptor(VlanPriority.Highest7)
            };

        // index as displayed in type tabs
        private int MakePortTypeSortOrder(PortType key)
        {
            // DSL sorts to 0 and Ethernet to 1. Every other type gets the same larger value, so it
            // lands after them. OrderBy is stable, so several such types keep dictionary order.
            switch (key)
            {
                case PortType.Dsl:
                    return 0;
                case PortType.Ethernet:
                    return 1;
            }
            return 666;
        }

// actually a ToString() alternative, hence no property
        public string MakeLabel(PortType type)
        {
            // Types other than DSL and Ethernet all share the "Unknown" label.
            switch (type)
            {
                case PortType.Dsl:
                    return "DSL";
                case PortType.Ethernet:
                    return "Ethernet";
            }
            return "Unknown";
        }

        public Interface Interface { get; }

        /// <summary>
        /// Evaluated on each read, so it reflects the interface's current input.
        /// </summary>
        public bool HasValidConfiguration => Interface.HasValidConfiguration;
    }
}
