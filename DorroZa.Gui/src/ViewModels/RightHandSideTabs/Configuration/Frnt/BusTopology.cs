/*
 * Checks that the FRNT devices form one horseshoe-shaped bus: a single chain whose two ends carry
 * RiCo uplinks, whose inner devices carry none, and whose focal point is one of the ends.
 * UpdateAux runs staged checks in a fixed order: device capability, then enabled state, then an
 * undirected graph built from each device's selected M and N ports is tested for unreachable or
 * aggregated ports, cycles, isolated devices, branching, focal point and uplink rules. Each stage
 * records messages through the base class and throws a TopologyException once it finds a problem,
 * so later stages are not evaluated in that pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuikGraph;
using QuikGraph.Algorithms;
using VendorBranding;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public class BusTopology : BaseTopology
    {
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        /// <summary>
        /// Calls Update only after storing the vendor and description factory, because UpdateAux
        /// needs both and the base constructor runs before they are set.
        /// </summary>
        public BusTopology(ObservableCollection<IDeviceViewModel> devices, INetwork network, IVendor vendor,
                           IDeviceDescriptionFactory deviceDescriptionFactory)
            : base(devices, network)
        {
            if (vendor == null)
                throw new ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));

            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;

            Update();
        }

        /// <summary>
        /// Edge type for the device graph; it carries no port information, only the two devices
        /// that a selected port links.
        /// </summary>
        private class CellConnection : IEdge<IDeviceViewModel>
        {
            public CellConnection(IDeviceViewModel source, IDeviceViewModel target)
            {
                Source = source;
                Target = target;
            }

            public IDeviceViewModel Source { get; }

            public IDeviceViewModel Target { get; }
        }

        protected override void UpdateAux()
        {
            {
                // Every incompatible device is marked before throwing, so the user sees all
                // offending devices at once rather than only the first; the later stages follow
                // the same pattern.
                bool error = false;
                foreach (IDeviceViewModel d in Devices)
                {
                    if (!m_vendor.Devices.Capabilities.SupportsFrntHorseshoe(
                             m_deviceDescriptionFactory.Create(d.Model)))
                    {
                        SetErrorMessage(d, "Device does not support FRNT horse shoe configuration.");
                        error = true;
                    }
                }

                if (error)
                {
                    throw new TopologyException(TopologyStatus.NotAllDevicesAreCompatible);
                }
            }
            {
                bool error = false;

                foreach (IDeviceViewModel d in Devices)
                {
                    if (!d.Enabled)
                    {
                        error = true;
                        SetErrorMessage(d, "FRNT must be enabled in a horse shoe bus.");
                    }
                }

                if (error)
                {
                    throw new TopologyException(TopologyStatus.NotAllDevicesAreEnabled);
                }
            }

            // Parallel edges are disallowed, so when two neighbours each select a port towards the
            // other, the reversed second edge is rejected as a duplicate and each link counts once
            // in the adjacency degree.
            var graph = new UndirectedGraph<IDeviceViewModel, CellConnection>(false);

            graph.AddVertexRange(Devices);

            {
                // gEr collects aggregated-port errors and uEr collects ports that reach no listed
                // device; both are gathered over all devices, and when both occur the
                // unreachable-port status is the one thrown.
                bool gEr = false, uEr = false;

                foreach (IDeviceViewModel d in Devices)
                {
                    if (d.SelectedPortM != null)
                    {
                        // A port that leads to nothing, or to a device not in the list, gets a
                        // message and adds no edge.
                        IDeviceViewModel m = GetNodeViewModel(d, d.SelectedPortM.PortName);
                        if (m != null)
                        {
                            graph.AddEdge(new CellConnection(d, m));
                        }
                        else
                        {
                            SetErrorMessage(d, true,
                                            "Port is not connected to a device added to the FRNT tab. Either add device the FRNT tab for configuration, or unset port if this is an edge device.");
                            uEr = true;
                        }

                        if (d.SelectedPortM.IsAggregated)
                        {
                            SetErrorMessage(d, true, "Port M may not be a part of an aggregate port.");
                            gEr = true;
                        }
                    }

                    if (d.SelectedPortN != null)
                    {
                        IDeviceViewModel n = GetNodeViewModel(d, d.SelectedPortN.PortName);
                        if (n != null)
                        {
                            graph.AddEdge(new CellConnection(d, n));
                        }
                        else
                        {
                            SetErrorMessage(d, false,
                                            "Port is not connected to a device added to the FRNT tab. Either add device the FRNT tab for configuration, or unset port if this is an edge device.");
                            uEr = true;
                        }

                        if (d.SelectedPortN.IsAggregated)
                        {
                            SetErrorMessage(d, false, "Port N may not be a part of an aggregate port.");
                            gEr = true;
                        }
                    }
                }

                if (uEr)
                    throw new TopologyException(TopologyStatus.InvalidBusTopology);
                if (gEr)
                    throw new TopologyException(TopologyStatus.GeneralConfigError);
            }
            // Runs before the degree checks, so every later stage can assume the graph has no
            // cycles. A port cabled back to its own device yields a self-loop, which is also
            // caught here.
            if (DetectCycles(graph))
                throw new TopologyException(TopologyStatus.CyclesDetected);
            {
                bool error = false;
                var deviceViewModels = graph.Vertices.ToArray();
                foreach (IDeviceViewModel deviceViewModel in deviceViewModels)
                {
                    // Degree 0 here means both ports are unset, since a set port that reaches no
                    // listed device already failed above.
                    if (graph.AdjacentDegree(deviceViewModel) == 0)
                    {
                        SetErrorMessage(deviceViewModel, true, "Please specify an M-port.");
                        SetErrorMessage(deviceViewModel, false, "Please specify an N-port.");
                        error = true;
                    }
                }

                if (error)
                {
                    throw new TopologyException(TopologyStatus.UnconnectedDevicesExist);
                }
            }
            // In an acyclic graph without isolated devices, more than two degree-1 devices means
            // the links branch or split into several chains. For example, separate chains A-B and
            // C-D give four terminals, and a device linked to three others gives at least three,
            // while a single chain A-B-C has exactly the two terminals A and C.
            var terminals = graph.Vertices
                                 .Where(deviceViewModel => graph.AdjacentDegree(deviceViewModel) == 1)
                                 .ToArray();
            if (terminals.Length > 2)
                throw new TopologyException(TopologyStatus.InvalidBusTopology);
            var toplogyViewModels = graph.Vertices.Where(v => v.FocalPoint)
                                         .ToArray();
            if (toplogyViewModels.Length == 0)
                throw new TopologyException(TopologyStatus.NoFocalPoint);
            if (toplogyViewModels.Length > 1)
                throw new TopologyException(TopologyStatus.MoreThanOneFocalPoint);
            // The focal point must be one of the chain's two ends, that is, it must have exactly
            // one neighbour.
            if (graph.AdjacentDegree(toplogyViewModels.Single()) != 1)
                throw new TopologyException(TopologyStatus.InteriorFocalPoint);

            {
                bool error = false;

                foreach (IDeviceViewModel terminal in terminals)
                {
                    // An end device has only one neighbour, so having both ports set means both
                    // lead to that same neighbour and their two edges collapsed into one.
                    if (terminal.SelectedPortM != null && terminal.SelectedPortN != null)
                    {
                        error = true;
                        SetErrorMessage(terminal, true, "Edge devices may only set the M or N port, but not both.");
                        SetErrorMessage(terminal, false, "Edge devices may only set the M or N port, but not both.");
                    }
                }

                // Degree-2 devices are the inner links of the chain; with no cycles and at most
                // two terminals, no device can have a higher degree here.
                var interior = graph.Vertices.Where(v => graph.AdjacentDegree(v) == 2)
                                    .ToList();
                foreach (IDeviceViewModel viewModel in interior)
                {
                    if (viewModel.SelectedPortM == null)
                    {
                        error = true;
                        SetErrorMessage(viewModel, true, "Interior devices must set the M port.");
                    }

                    if (viewModel.SelectedPortN == null)
                    {
                        error = true;
                        SetErrorMessage(viewModel, false, "Interior devices must set the N port.");
                    }
                }

                if (error)
                {
                    throw new TopologyException(TopologyStatus.InvalidBusTopology);
                }

                bool upLinkError = false;

                foreach (IDeviceViewModel terminal in terminals)
                {
                    // Each end needs at least one coupling flagged RiCo; a missing uplink throws
                    // at once without a per-device message.
                    var uplinks = terminal.Couplings.Where(c => c.RiCo).ToArray();
                    if (!uplinks.Any())
                        throw new TopologyException(TopologyStatus.EdgeDevicesMustHaveUplinks);
                    foreach (ICouplingViewModel uplink in uplinks)
                    {
                        // An uplink is rejected when its port is cabled to a device that is itself
                        // in the list; uplinks with no connection, or leading to unlisted devices,
                        // pass.
                        IDeviceViewModel neighbor = GetNodeViewModel(terminal, uplink.Port.PortName);
                        if (neighbor != null)
                        {
                            upLinkError = true;
                            SetErrorMessage(terminal, "Ensure that all uplinks refer to a device on the master FRNT ring.");
                        }
                    }
                }

                if (upLinkError)
                    throw new TopologyException(TopologyStatus.InvalidUplink);

                // upLinkError is false at this point, because the previous check would otherwise
                // have thrown.
                foreach (IDeviceViewModel interiorDeviceViewModel in interior)
                {
                    if (interiorDeviceViewModel.Couplings.Any(c => c.RiCo))
                    {
                        upLinkError = true;
                        SetErrorMessage(interiorDeviceViewModel, "Uplinks not permitted on this device.");
                    }
                }

                if (upLinkError)
                    throw new TopologyException(TopologyStatus.InteriorDevicesHaveUplinks);
            }
        }

        /// <summary>
        /// Starts a depth-first search from each vertex with a fresh visited set and reports a
        /// cycle if any search finds one.
        /// </summary>
        private bool DetectCycles(IUndirectedGraph<IDeviceViewModel, CellConnection> graph)
        {
            return graph.Vertices.Any(v => DetectCycles(graph, v, new HashSet<IDeviceViewModel>(), null));
        }

        /// <summary>
        /// Reaching a vertex already in memory by any step other than back to the parent means a
        /// second path exists. In triangle A-B-C, the search goes from A to B and from B to C, then
        /// C reaches A, which is already in memory, so the result is true. In chain A-B-C, C has
        /// only its parent left, so the result is false. Add always succeeds here because Contains
        /// was checked first; it only marks v before recursing.
        /// </summary>
        private bool DetectCycles(IUndirectedGraph<IDeviceViewModel, CellConnection> graph, IDeviceViewModel v,
                                  ISet<IDeviceViewModel> memory, IDeviceViewModel parent)
        {
            return memory.Contains(v) ||
                   memory.Add(v) &&
                   graph.AdjacentEdges(v)
                        .Select(e => e.GetOtherVertex(v))
                        .Any(n => n != parent && DetectCycles(graph, n, memory, v));
        }
    }
}
