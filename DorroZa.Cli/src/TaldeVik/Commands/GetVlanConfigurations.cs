/*
 * Builds a snapshot of every VLAN on the device by running several read commands from the root
 * context. Port details are fetched first, and the physical ones become a lookup keyed by port
 * name. Each VLAN summary is turned into a Configuration whose tagged, untagged and unconfigured
 * port lists are resolved against that lookup. A second pass queries each VLAN's interface and
 * details by VID to fill the remaining fields. The root context is checked before the work starts
 * and again on the way out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Cli.TaldeVik.Commands.Internal.Vlan;
using VlanCommands = DorroZa.Cli.TaldeVik.Commands.Internal.Vlan;
using DorroZa.Cli.Commands.Exceptions;

namespace DorroZa.Cli.TaldeVik.Commands
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration;
    public class GetVlanConfigurations : Command<DeviceConfiguration>
    {
        public override DeviceConfiguration Execute()
        {
            ContextMustBe("/");

            try
            {
                var allNetPorts = Exec(new Internal.GetPortDetails());
                // Only physical ports are used when resolving VLAN membership, while AllPorts
                // below still holds every port the device reported.
                var allPhysicalPorts = allNetPorts
                    .Where(p => p.Key.IsPhysical)
                    .ToDictionary(p => p.Key, p => p.Value);
                // The name set is passed to range flattening so that a range only expands to ports
                // that exist on this device.
                var allPhysicalPortNames = new HashSet<SingleTaldeVikPortName>(allPhysicalPorts.Keys);

                // Cancellation is checked here and once per VLAN in the loop below, so a long run
                // stops between device round trips.
                CheckCancellation();

                var devConfig = new DeviceConfiguration
                {
                    AllPorts = allNetPorts.Values.ToList(),
                    Configurations = Exec(new GetVlanSummaries(allPhysicalPortNames))
                        .Select(vlanSummary => ToConfiguration(vlanSummary, allPhysicalPorts, allPhysicalPortNames))
                        .ToList()
                };

                foreach (var config in devConfig.Configurations)
                {
                    CheckCancellation();

                    // The interface is looked up by the VID with a "vlan" prefix; for example, VID
                    // 10 queries "vlan10".
                    config.Interface = Exec(new GetVlanInterface($"vlan{config.Vid}"));

                    var details = Exec(new GetVlanDetails(config.Vid));

                    config.IgmpSnoopingEnabled = details.IgmpSnoopingEnabled;
                    config.Priority = details.Priority;
                    config.Dot8021xInstance = details.Dot8021xInstance;
                    // The 802.1X exclusion ports go through the same resolution as VLAN
                    // membership, so they end up as full Port objects rather than raw names.
                    config.Dot8021xExclusionPorts = ResolvePorts(details.Dot1xExclusionPorts, allPhysicalPorts, allPhysicalPortNames).ToList();
                    config.MacAuthInstance = details.MacAuthInstance;
                }

                return devConfig;
            }
            finally
            {
                // This check sits in the finally block, so the root-context check also runs when
                // one of the commands above throws.
                ContextMustBe("/");
            }
        }

        /// <summary>
        /// The unconfigured ports are the physical ports that appear in neither the tagged list nor
        /// the untagged list of this VLAN.
        /// </summary>
        private Configuration ToConfiguration(Summary vlanSummary,
                                              IDictionary<SingleTaldeVikPortName, Port> allPorts,
                                              ISet<SingleTaldeVikPortName> allPortNames)
        {
            // ToList forces the lazy ResolvePorts once, so each list is reused both for the result
            // and for the unconfigured calculation.
            var taggedPorts = ResolvePorts(vlanSummary.TaggedPorts, allPorts, allPortNames).ToList();
            var unTaggedPorts = ResolvePorts(vlanSummary.UntaggedPorts, allPorts, allPortNames).ToList();

            var unconfiguredPorts = GetUnconfiguredPorts(taggedPorts.Concat(unTaggedPorts), allPorts);

            return new Configuration
            {
                Vid = vlanSummary.Vid,
                Name = vlanSummary.Name,
                TaggedPorts = taggedPorts.ToList(),
                UntaggedPorts = unTaggedPorts.ToList(),
                UnconfiguredPorts = unconfiguredPorts.ToList()
            };
        }

        private IEnumerable<Port> GetUnconfiguredPorts(IEnumerable<Port> configuredPorts,
            IEnumerable<KeyValuePair<SingleTaldeVikPortName, Port>> allPorts)
        {
            // The copy is keyed by LLDP port id, and ToDictionary throws if two physical ports
            // share an id. For example, with ports 1 to 4, where 1 is tagged and 2 is untagged,
            // ports 3 and 4 remain.
            var allTypedPorts = allPorts.ToDictionary(kv => kv.Value.LldpPortId, kv => kv.Value);

            foreach (var configuredTypedPort in configuredPorts)
            {
                // Removing an id that is already gone does nothing, so a port listed both tagged
                // and untagged causes no error.
                allTypedPorts.Remove(configuredTypedPort.LldpPortId);
            }

            return allTypedPorts.Values.ToList();
        }

        /// <summary>
        /// This is a lazy iterator that turns each reported name form into Ports copied from the
        /// lookup. The indexer throws if a resolved name is not a physical port, and a name of any
        /// type not matched below yields nothing.
        /// </summary>
        private IEnumerable<Port> ResolvePorts(IEnumerable<BasePortName> portNames,
                                               IDictionary<SingleTaldeVikPortName, Port> allPorts,
                                               ISet<SingleTaldeVikPortName> allPortNames)
        {
            foreach (var portName in portNames)
            {
                var asTaldeVikPortNameRange = portName as TaldeVikPortNameRange;
                if (asTaldeVikPortNameRange != null)
                {
                    // The range is flattened only over the known physical port names.
                    foreach (var singlePortName in PortNameParser.FlattenPortRanges(asTaldeVikPortNameRange, allPortNames))
                    {
                        yield return new Port { Name = singlePortName, LldpPortId = allPorts[singlePortName].LldpPortId,
                            Frnt = allPorts[singlePortName].Frnt, Rstp = allPorts[singlePortName].Rstp};
                    }
                }
                else if (portName is SingleTaldeVikPortName)
                {
                    yield return new Port { Name = (SingleTaldeVikPortName) portName, LldpPortId = allPorts[(SingleTaldeVikPortName)portName].LldpPortId,
                        Frnt = allPorts[(SingleTaldeVikPortName)portName].Frnt, Rstp = allPorts[(SingleTaldeVikPortName)portName].Rstp};
                }
                else if (portName is UntypedSinglePortName)
                {
                    var untypedPortName = (UntypedSinglePortName)portName;

                    // Untyped names carry no port type, so they are matched by slot, number and
                    // prefix. Single throws if no physical port matches, or if more than one does,
                    // for example when two port types share slot 1, number 3.
                    var matchingPort = allPorts.Keys.Single(k => k.Number == untypedPortName.Number &&
                                                            k.Slot == untypedPortName.Slot &&
                                                            string.Equals(k.PortNumberPrefix, untypedPortName.PortNumberPrefix));

                    yield return new Port { Name = matchingPort, LldpPortId = allPorts[matchingPort].LldpPortId,
                        Frnt = allPorts[matchingPort].Frnt, Rstp = allPorts[matchingPort].Rstp};
                }
                else if (portName is UntypedPortNameRange)
                {
                    // Each untyped name from the flattened range is matched the same way as a
                    // single untyped name, with the same throw on zero or several matches.
                    foreach (var untypedPortName in PortNameParser.FlattenPortRanges((UntypedPortNameRange) portName, allPortNames))
                    {
                        var matchingPort = allPorts.Keys.Single(k => k.Number == untypedPortName.Number &&
                                                                k.Slot == untypedPortName.Slot &&
                                                                string.Equals(k.PortNumberPrefix, untypedPortName.PortNumberPrefix));

                        yield return new Port { Name = matchingPort, LldpPortId = allPorts[matchingPort].LldpPortId,
                            Frnt = allPorts[matchingPort].Frnt, Rstp = allPorts[matchingPort].Rstp};
                    }
                }
                else if (portName is AllPortsName)
                {
                    // The all-ports form expands to every physical port in the lookup.
                    foreach (var portKv in allPorts)
                    {
                        yield return new Port { Name = portKv.Key, LldpPortId = portKv.Value.LldpPortId,
                            Frnt = allPorts[portKv.Key].Frnt, Rstp = allPorts[portKv.Key].Rstp};
                    }
                }
            }
        }
    }
}
