/*
 * Builds a project template from devices and connections by loading them into an undirected
 * QuikGraph graph and linking each device back to this template. It also keeps the DorroZa
 * connection, its position, an optional screenshot and the reserved addresses. Devices are added
 * as vertices before any connection is added as an edge.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using QuikGraph;

namespace DorroZa.Models.ProjectTemplates
{
    public class ProjectTemplate : IProjectTemplate
    {
        public ProjectTemplate(IEnumerable<IDevice> devices, IEnumerable<IConnection> connections, IDorroZaConnection dorroZaConnection, IPoint dorroZaPosition, IEnumerable<byte> screenshot, IEnumerable<IPAddress> unavailableAddresses)
        {
            if (devices == null)
                throw new ArgumentNullException("devices");

            if (connections == null)
                throw new ArgumentNullException("connections");

            if (dorroZaConnection == null)
                throw new ArgumentNullException("dorroZaConnection");

            if (unavailableAddresses == null)
                throw new ArgumentNullException("unavailableAddresses");

            // Parallel edges are allowed so two devices can be joined by several connections; the
            // comparer matches an edge to a vertex pair in either order, as an undirected graph
            // needs.
            var graph = new UndirectedGraph<IDevice, IConnection>(allowParallelEdges: true, edgeEqualityComparer: new EdgeEqualityComparer<IDevice>((edge, source, target) => (edge.Source == source && edge.Target == target) || (edge.Target == source && edge.Source == target)));
            foreach (var n in devices)
            {
                graph.AddVertex(n);
                // Device.Connections depends on this back-reference to reach the graph.
                n.ProjectTemplate = this;
            }
            foreach (var c in connections)
                graph.AddEdge(c);

            Graph = graph;
            DorroZaConnection = dorroZaConnection;
            DorroZaPosition = dorroZaPosition;
            // Position and screenshot are not null-checked; a null screenshot stays null,
            // otherwise the sequence is copied into an array once.
            Screenshot = screenshot != null ? screenshot.ToArray() : null;

            // Copied into an array so later changes to the caller's sequence do not affect the
            // template.
            ReservedAddresses = unavailableAddresses.ToArray();
        }

        public IDorroZaConnection DorroZaConnection { get; private set; }
        public IUndirectedGraph<IDevice, IConnection> Graph { get; private set; }
        public IPoint DorroZaPosition { get; private set; }
        public byte[] Screenshot { get; private set; }
        public IPAddress[] ReservedAddresses { get; private set; }
    }
}
