/*
 * Reads and writes projects in the 2.2 XML format, covering settings, the physical network and the
 * logical networks layered over it. Loading deserializes the XDocument into AST classes and
 * rebuilds the settings, then physical nodes with their ports, then connections. It finally
 * recreates each logical network's nested layers, resolving file reference ids through a
 * dictionary filled during the node pass. Saving first numbers every physical node, port and
 * logical node in a FromModelContext, then converts the model into AST objects that refer to each
 * other by those numbers and serializes them. Secret strings are encrypted on save and decrypted
 * on load by one StringEncryptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using QuikGraph;

using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;

using DeviceNode = DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork.DeviceNode;
using IDeviceNode = DorroZa.Models.PhysicalNetwork.IDeviceNode;
using INetwork = DorroZa.Models.PhysicalNetwork.INetwork;
using IConnection = DorroZa.Models.PhysicalNetwork.IConnection;
using Network = DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork.Network;
using PortConnection = DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork.PortConnection;
using Project = DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.Project;
using ProjectSettings = DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.ProjectSettings;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2
{
    /// <summary>
    /// All per-call state lives in locals and in the FromModelContext, so Parse and Serialize keep
    /// nothing between calls.
    /// </summary>
    public class Parser : IProjectParser
    {
        /// <summary>
        /// Each factory is checked by a throw expression as it is assigned, so a null argument
        /// fails construction with ArgumentNullException naming that parameter. The encryptor is
        /// built last from the static key and IV.
        /// </summary>
        public Parser(
            IProjectFactory projectFactory,
            IVendorDeviceNodeFactory vendorDeviceNodeFactory,
            IVendorPortFactory vendorPortFactory,
            IOemDeviceNodeFactory oemDeviceNodeFactory,
            IOemPortFactory oemPortFactory,
            IDorroZaNodeFactory dorroZaNodeFactory,
            IUnknownDeviceNodeFactory unknownDeviceNodeFactory,
            IAggregatePortConnectionFactory aggregatePortConnectionFactory,
            IDorroZaConnectionFactory dorroZaConnectionFactory,
            IPortConnectionFactory portConnectionFactory,
            IUnknownPortFactory unknownPortFactory)
        {
            m_projectFactory = projectFactory ?? throw new ArgumentNullException(nameof(projectFactory));
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory ?? throw new ArgumentNullException(nameof(vendorDeviceNodeFactory));
            m_vendorPortFactory = vendorPortFactory ?? throw new ArgumentNullException(nameof(vendorPortFactory));
            m_oemDeviceNodeFactory = oemDeviceNodeFactory ?? throw new ArgumentNullException(nameof(oemDeviceNodeFactory));
            m_oemPortFactory = oemPortFactory ?? throw new ArgumentNullException(nameof(oemPortFactory));
            m_dorroZaNodeFactory = dorroZaNodeFactory ?? throw new ArgumentNullException(nameof(dorroZaNodeFactory));
            m_unknownDeviceNodeFactory = unknownDeviceNodeFactory ?? throw new ArgumentNullException(nameof(unknownDeviceNodeFactory));
            m_aggregatePortConnectionFactory = aggregatePortConnectionFactory ?? throw new ArgumentNullException(nameof(aggregatePortConnectionFactory));
            m_dorroZaConnectionFactory = dorroZaConnectionFactory ?? throw new ArgumentNullException(nameof(dorroZaConnectionFactory));
            m_portConnectionFactory = portConnectionFactory ?? throw new ArgumentNullException(nameof(portConnectionFactory));
            m_unknownPortFactory = unknownPortFactory ?? throw new ArgumentNullException(nameof(unknownPortFactory));
            m_stringEncryptor = new StringEncryptor(s_cryptoKey, s_cryptoInitializationVector);
        }

        /// <summary>
        /// The document is written back to text and read by an XmlSerializer that knows every AST
        /// subclass; the resulting tree is then converted by ToModel.
        /// </summary>
        public IProject Parse(string workingDirectory, XDocument document)
        {
            var serializer = new XmlSerializer(typeof(Project), s_parserTypes);

            using (var reader = new StringReader(document.ToString()))
                return ToModel((Project)serializer.Deserialize(reader), workingDirectory);
        }

        /// <summary>
        /// Converts the model to an AST, serializes it to a string and parses that string into an
        /// XDocument. It uses the same root type and extra-type list as Parse, so both directions
        /// agree on element types.
        /// </summary>
        public XDocument Serialize(IProject project)
        {
            var serializer = new XmlSerializer(typeof(Project), s_parserTypes);

            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, FromModel(project));
                return XDocument.Parse(writer.ToString());
            }
        }

        /// <summary>
        /// The numbering context is built before any conversion, because nodes, ports, connections
        /// and logical device nodes all write reference ids taken from it. Logical networks get ids
        /// counted from 1 in their project order.
        /// </summary>
        private Project FromModel(IProject project)
        {
            var context = MakeFromModelContext(project);
            var ast =
                new Project
                {
                    Settings = FromModel(project.Settings),
                    PhysicalNetwork = FromModel(project.PhysicalNetwork, context),
                    LogicalNetworks =
                        project.LogicalNetworks.Select((ln, index) => FromModel(index + 1, ln, context)).ToArray()
                };

            return ast;
        }

        /// <summary>
        /// The SNMP community is encrypted only when set; null stays null. Each nested settings
        /// object is converted by its own overload and is dereferenced, so none may be null.
        /// </summary>
        private ProjectSettings FromModel(IProjectSettings projectSettings)
        {
            var astProjectSettings =
                new ProjectSettings
                {
                    AlarmMonitoring = FromModel(projectSettings.AlarmMonitoring),
                    AutoDiscoverUnits = projectSettings.AutoDiscoverUnits,
                    AutoUpdateSNMP = projectSettings.AutoUpdateSNMP,
                    BackupSchedule = FromModel(projectSettings.BackupSchedule),
                    FirmwareUpgradeSettings = FromModel(projectSettings.FirmwareUpgradeSettings),
                    ShowHostnameAndLocation = projectSettings.ShowHostnameAndLocation,
                    SnmpAutoRefreshInterval = projectSettings.SnmpAutoRefreshInterval,
                    SnmpReadCommunity = projectSettings.SnmpReadCommunity == null ? null : m_stringEncryptor.Encrypt(projectSettings.SnmpReadCommunity),
                    SyslogSettings = FromModel(projectSettings.SyslogSettings),
                };
            return astProjectSettings;
        }

        /// <summary>
        /// Writes syslog enablement and the retained line count; ToModel(AST.SyslogSettings) reads
        /// them back on load.
        /// </summary>
        private AST.SyslogSettings FromModel(SyslogSettings syslogSettings)
        {
            return new AST.SyslogSettings { IsEnabled = syslogSettings.IsEnabled, LineRetainCount = syslogSettings.LineRetainCount };
        }

        /// <summary>
        /// Copies the backup schedule's enable flag, periodicity and start time.
        /// </summary>
        private AST.AutomaticBackupSchedule FromModel(IAutomaticBackupSchedule backupSchedule)
        {
            return new AST.AutomaticBackupSchedule { Enabled = backupSchedule.Enabled, Periodicity = backupSchedule.Periodicity, StartTime = backupSchedule.StartTime };
        }

        /// <summary>
        /// Retry count and stabilization time are written unchanged.
        /// </summary>
        private AST.FirmwareUpgradeSettings FromModel(FirmwareUpgradeSettings firmwareUpgradeSettings)
        {
            return
                new AST.FirmwareUpgradeSettings
                {
                    NetworkStabilizationTime = firmwareUpgradeSettings.NetworkStabilizationTime,
                    RetryCount = firmwareUpgradeSettings.RetryCount,
                };
        }

        /// <summary>
        /// Alarm settings are written field by field, with event logging converted by its own
        /// overload.
        /// </summary>
        private AST.AlarmMonitoringSettings FromModel(AlarmMonitoringSettings alarmMonitoringSettings)
        {
            return
                new AST.AlarmMonitoringSettings
                {
                    CacheExpirationTime = alarmMonitoringSettings.CacheExpirationTime,
                    Enabled = alarmMonitoringSettings.Enabled,
                    EventLogging = FromModel(alarmMonitoringSettings.EventLogging),
                    ShouldCombineLinkAndFrntDownAlarms = alarmMonitoringSettings.ShouldCombineLinkAndFrntDownAlarms,
                };
        }

        /// <summary>
        /// Event logging fields map one to one onto the AST element.
        /// </summary>
        private AST.EventLoggingSettings FromModel(AlarmMonitoringSettings.EventLoggingSettings eventLoggingSettings)
        {
            return
                new AST.EventLoggingSettings
                {
                    Enabled = eventLoggingSettings.Enabled,
                    ExportDirectoryPath = eventLoggingSettings.ExportDirectoryPath,
                    LinesPerCsvFile = eventLoggingSettings.LinesPerCsvFile,
                };
        }

        /// <summary>
        /// Nodes and connections are written in the model's enumeration order. Connections refer to
        /// nodes only through ids fixed earlier in MakeFromModelContext, so this order does not
        /// change any id.
        /// </summary>
        private AST.PhysicalNetwork.Network FromModel(INetwork network, FromModelContext context)
        {
            var ast =
                new AST.PhysicalNetwork.Network
                {
                    Nodes = network.Nodes.Select(n => FromModel(n, context)).ToArray(),
                    Connections = network.Connections.Select(connection => FromModel(connection, context)).ToArray()
                };

            return ast;
        }

        /// <summary>
        /// The type-specific overload builds the element, then the shared reference id and position
        /// are filled in. A node that MakeFromModelContext did not number makes the dictionary
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private AST.PhysicalNetwork.NetworkNode FromModel(INetworkNode networkNode, FromModelContext context)
        {
            AST.PhysicalNetwork.NetworkNode ast;

            if (networkNode is IDeviceNode)
                ast = FromModel((IDeviceNode)networkNode, context);
            else if (networkNode is IDorroZaNode)
                ast = FromModel((IDorroZaNode)networkNode);
            else
                throw new ArgumentException("Not a valid network node", nameof(networkNode));

            ast.ReferenceId = context.PhysicalNodeReferenceIds[networkNode];
            ast.Position = new AST.Point { X = networkNode.Position.X, Y = networkNode.Position.Y };
            return ast;
        }

        /// <summary>
        /// The DorroZa node carries no fields of its own; its id and position are set by the
        /// caller.
        /// </summary>
        private AST.PhysicalNetwork.DorroZaNode FromModel(IDorroZaNode dorroZaNode)
        {
            return new AST.PhysicalNetwork.DorroZaNode();
        }

        /// <summary>
        /// Unknown device nodes add no fields; all their data, ports included, is filled in by
        /// FromModel(IDeviceNode, ...).
        /// </summary>
        private AST.PhysicalNetwork.UnknownDeviceNode FromModel(IUnknownDeviceNode unknownDeviceNode)
        {
            return new AST.PhysicalNetwork.UnknownDeviceNode();
        }

        /// <summary>
        /// IKnownDeviceNode is tested before IUnknownDeviceNode, so a node implementing both is
        /// written as a known device. After the element is made, every shared device field is
        /// copied; secrets are encrypted, and a null port or VLAN collection is written as null
        /// rather than as an empty array.
        /// </summary>
        private DeviceNode FromModel(IDeviceNode deviceNode, FromModelContext context)
        {
            DeviceNode ast;

            if (deviceNode is IKnownDeviceNode)
                ast = FromModel((IKnownDeviceNode)deviceNode);
            else if (deviceNode is IUnknownDeviceNode)
                ast = FromModel((IUnknownDeviceNode)deviceNode);
            else
                throw new ArgumentException("Not a valid node", nameof(deviceNode));

            ast.Id = deviceNode.Id;
            ast.IPAddress = deviceNode.IPAddress;
            ast.Hostname = deviceNode.Hostname;
            ast.Location = deviceNode.Location;
            ast.IsManuallyAdded = deviceNode.IsManuallyAdded;
            ast.ChassisId = deviceNode.ChassisId == null ? null : new AST.PhysicalNetwork.LldpChassisId { Type = deviceNode.ChassisId.Type, Value = deviceNode.ChassisId.Value };
            ast.ArpMAC = deviceNode.ArpMAC;
            ast.Netmask = deviceNode.Netmask;
            ast.Family = deviceNode.Family;
            ast.Model = deviceNode.Model;
            ast.SerialNumber = deviceNode.SerialNumber;
            ast.DefaultGateway = deviceNode.DefaultGateway;
            ast.ScannedNetwork = deviceNode.ScannedNetwork;
            ast.ScannedNetworkMask = deviceNode.ScannedNetworkMask;
            ast.SnmpReadCommunity = deviceNode.SnmpReadCommunity == null ? null : m_stringEncryptor.Encrypt(deviceNode.SnmpReadCommunity);
            ast.AdminPassword = deviceNode.AdminPassword == null ? null : m_stringEncryptor.Encrypt(deviceNode.AdminPassword);
            // Each port's reference id comes from the context, where ports are numbered per node
            // starting at 1.
            ast.Ports = deviceNode.Ports?.Select(p => FromModel(p, context)).ToArray();
            ast.VlanIds = deviceNode.VlanIds?.ToArray();
            ast.FirmwareVersion = deviceNode.FirmwareVersion;
            return ast;
        }

        /// <summary>
        /// The baseline is written only when the node has one; on load, a missing baseline becomes
        /// a null BackupBaseline.
        /// </summary>
        private AST.PhysicalNetwork.KnownDeviceNode FromModel(IKnownDeviceNode knownDeviceNode)
        {
            AST.PhysicalNetwork.KnownDeviceNode ast;

            if (knownDeviceNode is IOemDeviceNode)
                ast = FromModel((IOemDeviceNode)knownDeviceNode);
            else if (knownDeviceNode is IVendorDeviceNode)
                ast = FromModel((IVendorDeviceNode)knownDeviceNode);
            else
                throw new ArgumentException("Not a valid node", nameof(knownDeviceNode));

            ast.Baseline = knownDeviceNode.Baseline == null ? null : FromModel(knownDeviceNode.Baseline);

            return ast;
        }

        /// <summary>
        /// The dispatch order is OEM, vendor, then unknown, and the first matching interface
        /// decides the element type. Everything else is common to all ports and filled in
        /// afterwards, including the per-node reference id that connections use.
        /// </summary>
        private AST.PhysicalNetwork.Port FromModel(IPort port, FromModelContext context)
        {
            AST.PhysicalNetwork.Port ast;

            if (port is IOemPort)
                ast = FromModel((IOemPort)port);
            else if (port is IVendorPort)
                ast = FromModel((IVendorPort)port);
            else if (port is IUnknownPort)
                ast = FromModel((IUnknownPort)port);
            else
                throw new ArgumentException("Not a valid port", nameof(port));

            ast.ReferenceId = context.PortReferenceIds[port];
            ast.PortId = new AST.PhysicalNetwork.LldpPortId { Type = port.PortId.Type, Value = port.PortId.Value };
            ast.Type = port.Type;
            // A port without a name is written without one; on load, unknown ports turn that back
            // into a null name.
            ast.Name = port.Name?.ToString();
            ast.IsManuallyAdded = port.IsManuallyAdded;
            ast.PhysicalLayer = port.PhysicalLayer;
            ast.PortNumber = port.PortNumber;
            ast.InterfaceIndex = port.InterfaceIndex;

            return ast;
        }

        /// <summary>
        /// OEM, unknown and vendor port elements only select the element type; all their values
        /// come from FromModel(IPort, ...).
        /// </summary>
        private AST.PhysicalNetwork.OemPort FromModel(IOemPort port)
        {
            return new AST.PhysicalNetwork.OemPort();
        }

        private AST.PhysicalNetwork.UnknownPort FromModel(IUnknownPort port)
        {
            return new AST.PhysicalNetwork.UnknownPort();
        }

        private AST.PhysicalNetwork.VendorPort FromModel(IVendorPort port)
        {
            return new AST.PhysicalNetwork.VendorPort();
        }

        /// <summary>
        /// Only the backup baseline is stored.
        /// </summary>
        private AST.PhysicalNetwork.DeviceBaseline FromModel(IDeviceBaseline deviceBaseline)
        {
            return new AST.PhysicalNetwork.DeviceBaseline { BackupBaseline = deviceBaseline.BackupBaseline };
        }

        /// <summary>
        /// OEM nodes add no fields; vendor nodes add the firmware backup version and FRNT mode.
        /// </summary>
        private AST.PhysicalNetwork.OemDeviceNode FromModel(IOemDeviceNode oemDeviceNode)
        {
            return new AST.PhysicalNetwork.OemDeviceNode();
        }

        private AST.PhysicalNetwork.VendorDeviceNode FromModel(IVendorDeviceNode vendorDeviceNode)
        {
            var ast =
                new AST.PhysicalNetwork.VendorDeviceNode { FirmwareBackupVersion = vendorDeviceNode.FirmwareBackupVersion, FRNTMode = vendorDeviceNode.FRNTMode, };

            return ast;
        }

        /// <summary>
        /// Source and Target are written as physical node ids from the context for both connection
        /// kinds; the type-specific overload supplies the rest.
        /// </summary>
        private AST.PhysicalNetwork.Connection FromModel(IConnection connection, FromModelContext context)
        {
            AST.PhysicalNetwork.Connection ast;

            if (connection is IAggregatePortConnection)
                ast = FromModel((IAggregatePortConnection)connection, context);
            else if (connection is IDorroZaConnection)
                ast = FromModel((IDorroZaConnection)connection, context);
            else
                throw new ArgumentException("Not a valid connection", nameof(connection));

            ast.Source = context.PhysicalNodeReferenceIds[connection.Source];
            ast.Target = context.PhysicalNodeReferenceIds[connection.Target];
            return ast;
        }

        /// <summary>
        /// Port connections are written in model order, each carrying its per-node endpoint port
        /// ids.
        /// </summary>
        private AST.PhysicalNetwork.AggregatePortConnection FromModel(IAggregatePortConnection connection, FromModelContext context)
        {
            var ast =
                new AST.PhysicalNetwork.AggregatePortConnection
                {
                    PortConnections = connection.PortConnections.Select(pc => FromModel(pc, context)).ToArray()
                };
            return ast;
        }

        /// <summary>
        /// The device port is written by its per-node id, and PhysicalLayer is copied from that
        /// port.
        /// </summary>
        private AST.PhysicalNetwork.DorroZaConnection FromModel(IDorroZaConnection connection, FromModelContext context)
        {
            var ast =
                new AST.PhysicalNetwork.DorroZaConnection
                {
                    DevicePort = context.PortReferenceIds[connection.DevicePort],
                    PhysicalLayer = connection.DevicePort.PhysicalLayer
                };
            return ast;
        }

        /// <summary>
        /// Port ids are per node, so SourcePort only has meaning together with the connection's
        /// Source id, and TargetPort with Target. On load, only Up and the two port ids are passed
        /// to the factory.
        /// </summary>
        private AST.PhysicalNetwork.PortConnection FromModel(IPortConnection portConnection, FromModelContext context)
        {
            var ast =
                new AST.PhysicalNetwork.PortConnection
                {
                    Up = portConnection.Up,
                    PhysicalLayer = portConnection.PhysicalLayer,
                    SourcePort = context.PortReferenceIds[portConnection.SourcePort],
                    TargetPort = context.PortReferenceIds[portConnection.TargetPort]
                };

            return ast;
        }

        /// <summary>
        /// Numbers physical nodes from 1 in PhysicalNetwork.Nodes order, and restarts at 1 for the
        /// ports of each device node, so port ids are unique only within their node. Example: nodes
        /// A (device, 2 ports), B (DorroZa node) and C (device, 3 ports) get ids 1, 2 and 3; A's
        /// ports get 1 and 2, C's get 1, 2 and 3, and B has none. Logical nodes are numbered from 1
        /// continuously across all logical networks, in AllNodes order. The same node or port
        /// object appearing twice makes Dictionary.Add throw.
        /// </summary>
        private FromModelContext MakeFromModelContext(IProject project)
        {
            var nodeReferenceIds = new Dictionary<INetworkNode, int>();
            var portReferenceIds = new Dictionary<IPort, int>();

            var i = 1;
            foreach (var node in project.PhysicalNetwork.Nodes)
            {
                if (node is IDeviceNode deviceNode)
                {
                    var j = 1;
                    foreach (var port in deviceNode.Ports)
                    {
                        portReferenceIds.Add(port, j++);
                    }
                }
                nodeReferenceIds.Add(node, i++);
            }

            var logicalNodeReferenceIds = new Dictionary<INode, int>();
            var n = 1;
            foreach (var node in project.LogicalNetworks.SelectMany(AllNodes))
            {
                logicalNodeReferenceIds.Add(node, n++);
            }

            return new FromModelContext(nodeReferenceIds, portReferenceIds, logicalNodeReferenceIds);
        }

        /// <summary>
        /// Walks a logical network starting from its root layer.
        /// </summary>
        private IEnumerable<INode> AllNodes(DorroZa.Models.LogicalNetwork.INetwork network)
        {
            return AllNodes(network.RootLayer);
        }

        /// <summary>
        /// A pre-order, depth-first walk: each node is yielded before the contents of its sublayer.
        /// Example: a root holding [L, D1], where L's layer holds [D2], yields L, D2, D1.
        /// </summary>
        private IEnumerable<INode> AllNodes(IAbstractLayer layer)
        {
            foreach (var node in layer.Nodes)
            {
                yield return node;
                if (node is ILayerNode subLayerNode)
                {
                    foreach (var subNode in AllNodes(subLayerNode.Layer))
                    {
                        yield return subNode;
                    }
                }
            }
        }


        /// <summary>
        /// The root layer goes through the general layer overload, which returns a RootLayer
        /// element for any layer that is not an ILayer, hence the cast.
        /// </summary>
        private Network FromModel(int id, DorroZa.Models.LogicalNetwork.INetwork network, FromModelContext context)
        {
            var ast =
                new Network
                {
                    Id = id,
                    Name = network.Name,
                    RootLayer = (AST.LogicalNetwork.RootLayer)FromModel(network.RootLayer, context)
                };

            return ast;
        }

        /// <summary>
        /// Named layers (ILayer) become Layer elements carrying their name; anything else becomes
        /// the RootLayer element. Child nodes are converted recursively, and a missing viewport is
        /// written as null instead of a Rect.
        /// </summary>
        private AST.LogicalNetwork.AbstractLayer FromModel(IAbstractLayer abstractLayer, FromModelContext context)
        {
            AST.LogicalNetwork.AbstractLayer ast;
            if (abstractLayer is ILayer layer)
            {
                ast = new AST.LogicalNetwork.Layer { Name = layer.Name };
            }
            else
            {
                ast = new AST.LogicalNetwork.RootLayer();
            }

            ast.Nodes = abstractLayer.Nodes.Select(n => FromModel(n, context)).ToArray();
            ast.ViewPort = abstractLayer.ViewPort == null ? null : new AST.Rect { X = abstractLayer.ViewPort.Value.X, Y = abstractLayer.ViewPort.Value.Y, Width = abstractLayer.ViewPort.Value.Width, Height = abstractLayer.ViewPort.Value.Height };
            return ast;
        }


        /// <summary>
        /// A layer node recurses into its sublayer. Every other logical node is cast to a logical
        /// device node and written only as the physical node id of its Model, so the logical tree
        /// stores no device data of its own. A node of any other kind fails that cast with
        /// InvalidCastException.
        /// </summary>
        private AST.LogicalNetwork.Node FromModel(INode node, FromModelContext context)
        {
            AST.LogicalNetwork.Node ast;
            if (node is ILayerNode layerNode)
            {
                ast = new AST.LogicalNetwork.LayerNode { Layer = (AST.LogicalNetwork.Layer)FromModel(layerNode.Layer, context) };
            }
            else
            {
                ast =
                    new AST.LogicalNetwork.DeviceNode
                    {
                        PhysicalNodeId = context.PhysicalNodeReferenceIds[((DorroZa.Models.LogicalNetwork.IDeviceNode)node).Model]
                    };
            }
            ast.Position = new AST.Point { X = node.Position.X, Y = node.Position.Y };
            return ast;
        }

        /// <summary>
        /// The settings element is converted without a null check, so it must be present. Physical
        /// nodes, then connections, then logical networks are built in this order, because each
        /// later step resolves ids through nodeAndPortMemory and the logical layers match their
        /// device entries to the physical nodes built earlier.
        /// </summary>
        private IProject ToModel(Project project, string workingDirectory)
        {
            var nodeAndPortMemory = new Dictionary<int, NetworkNodeReference>();
            var model = m_projectFactory.Create(workingDirectory, ToModel(project.Settings));

            foreach (var networkNode in project.PhysicalNetwork.Nodes.Select(n => ToModel(model.PhysicalNetwork, n, nodeAndPortMemory)))
            {
                model.PhysicalNetwork.AddOrUpdateNode(networkNode, false);
            }

            foreach (var connection in project.PhysicalNetwork.Connections.Select(n => ToModel(n, nodeAndPortMemory)))
            {
                model.PhysicalNetwork.AddConnection(connection);
            }

            foreach (var network in project.LogicalNetworks)
            {
                // Each logical network is created by name, then its layers, viewports and
                // positions are rebuilt from the file.
                var logicalNetwork = model.CreateLogicalNetwork(network.Name);
                CreateLogicalNetworkLayers(logicalNetwork.RootLayer, network.RootLayer, nodeAndPortMemory);
            }

            model.IsDirty = false;
            return model;
        }

        /// <summary>
        /// Sets the root viewport, then rebuilds the layer tree beneath it. rootLayer is passed
        /// down unchanged so that every level of the recursion can look devices up in the root.
        /// </summary>
        private void CreateLogicalNetworkLayers(IRootLayer rootLayer, AST.LogicalNetwork.AbstractLayer layer, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            rootLayer.ViewPort =
                layer.ViewPort == null
                    ? (System.Windows.Rect?)null
                    : new System.Windows.Rect(
                        new System.Windows.Point(layer.ViewPort.X, layer.ViewPort.Y),
                        new System.Windows.Size(layer.ViewPort.Width, layer.ViewPort.Height));
            CreateLogicalNetworkLayers(rootLayer, rootLayer, layer, nodeAndPortMemory);
        }

        /// <summary>
        /// Rebuilds one layer level: first every sublayer, recursively, then this level's device
        /// nodes. Each sublayer is created empty and filled by the recursive call before its layer
        /// node is taken into layerModel and positioned.
        /// </summary>
        private void CreateLogicalNetworkLayers(IRootLayer rootLayer, IAbstractLayer layerModel, AST.LogicalNetwork.AbstractLayer layer, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            var layers =
                layer.Nodes
                    .OfType<AST.LogicalNetwork.LayerNode>()
                    .Select(ln => new { Node = ln, Layer = ln.Layer })
                    .ToArray();

            foreach (var l in layers)
            {
                // Passing no nodes creates an empty sublayer within layerModel; the recursive call
                // below then moves its devices in.
                var logicalLayer = layerModel.ReduceToLayer(new INode[0]);
                logicalLayer.Name = l.Layer.Name;
                logicalLayer.ViewPort =
                    l.Layer.ViewPort == null
                        ? (System.Windows.Rect?)null
                        : new System.Windows.Rect(
                            new System.Windows.Point(l.Layer.ViewPort.X, l.Layer.ViewPort.Y),
                            new System.Windows.Size(l.Layer.ViewPort.Width, l.Layer.ViewPort.Height));
                CreateLogicalNetworkLayers(rootLayer, logicalLayer, l.Layer, nodeAndPortMemory);
                // The new layer's node is taken into layerModel, and only then given the position
                // recorded in the file.
                layerModel.Take(logicalLayer.LayerNode);
                logicalLayer.LayerNode.Position = new System.Windows.Point(l.Node.Position.X, l.Node.Position.Y);
            }

            var deviceNodes = layer.Nodes.OfType<AST.LogicalNetwork.DeviceNode>().ToArray();
            foreach (var deviceNode in deviceNodes)
            {
                // Devices are always searched among the root layer's nodes and matched to the
                // physical node registered under PhysicalNodeId. Single throws unless exactly one
                // logical device node there has that Model, so the network returned by
                // CreateLogicalNetwork must already hold one such entry per device in its root.
                // Example: PhysicalNodeId 4 resolves to the physical node with ReferenceId 4, and
                // its logical counterpart is picked from the root.
                var logicalDeviceNode = rootLayer.Nodes.OfType<DorroZa.Models.LogicalNetwork.IDeviceNode>().Single(d => d.Model == nodeAndPortMemory[deviceNode.PhysicalNodeId].NetworkNode);

                // A device listed at root level already sits in the root and is only positioned; a
                // device listed in a sublayer is first taken into that layer.
                if (layerModel != rootLayer)
                    layerModel.Take(logicalDeviceNode);
                logicalDeviceNode.Position = new System.Windows.Point(deviceNode.Position.X, deviceNode.Position.Y);
            }
        }

        /// <summary>
        /// Only aggregate-port and DorroZa connections are accepted; any other element throws
        /// ArgumentException.
        /// </summary>
        private IConnection ToModel(AST.PhysicalNetwork.Connection connection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            if (connection is AST.PhysicalNetwork.AggregatePortConnection)
                return ToModel((AST.PhysicalNetwork.AggregatePortConnection)connection, nodeAndPortMemory);
            else if (connection is AST.PhysicalNetwork.DorroZaConnection)
                return ToModel((AST.PhysicalNetwork.DorroZaConnection)connection, nodeAndPortMemory);
            else
                throw new ArgumentException("Not a valid connection", nameof(connection));
        }

        /// <summary>
        /// Both endpoints must be device nodes, or the casts throw InvalidCastException; each port
        /// connection is resolved against the source and target nodes' own port tables.
        /// </summary>
        private IAggregatePortConnection ToModel(AST.PhysicalNetwork.AggregatePortConnection connection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            var networkConnection = m_aggregatePortConnectionFactory.Create((IDeviceNode)nodeAndPortMemory[connection.Source].NetworkNode, (IDeviceNode)nodeAndPortMemory[connection.Target].NetworkNode);
            foreach (var portConnection in connection.PortConnections)
            {
                networkConnection.PortConnections.Add(ToModel(connection, portConnection, nodeAndPortMemory));
            }
            return networkConnection;
        }


        /// <summary>
        /// Ports are looked up per node: SourcePort in Source's table and TargetPort in Target's.
        /// An id missing from that node's table throws KeyNotFoundException.
        /// </summary>
        private IPortConnection ToModel(AST.PhysicalNetwork.Connection connection, AST.PhysicalNetwork.PortConnection portConnection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            return m_portConnectionFactory.Create(portConnection.Up, nodeAndPortMemory[connection.Source].PortReferences[portConnection.SourcePort], nodeAndPortMemory[connection.Target].PortReferences[portConnection.TargetPort]);
        }

        /// <summary>
        /// The DorroZa node must be the source and a device node the target; DevicePort is resolved
        /// among the target's ports, the same way FromModel wrote it.
        /// </summary>
        private IDorroZaConnection ToModel(AST.PhysicalNetwork.DorroZaConnection connection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            return m_dorroZaConnectionFactory.Create((IDorroZaNode)nodeAndPortMemory[connection.Source].NetworkNode, (IDeviceNode)nodeAndPortMemory[connection.Target].NetworkNode, nodeAndPortMemory[connection.Target].PortReferences[connection.DevicePort]);
        }

        /// <summary>
        /// DorroZa nodes are registered here without any ports, while device nodes register
        /// themselves inside their concrete converters. Position is applied afterwards for both
        /// kinds.
        /// </summary>
        private INetworkNode ToModel(INetwork network, AST.PhysicalNetwork.NetworkNode networkNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            INetworkNode node;

            if (networkNode is AST.PhysicalNetwork.DeviceNode)
                node = ToModel(network, (AST.PhysicalNetwork.DeviceNode)networkNode, nodeAndPortMemory);
            else if (networkNode is AST.PhysicalNetwork.DorroZaNode)
            {
                node = m_dorroZaNodeFactory.Create(network);
                nodeAndPortMemory.Add(networkNode.ReferenceId, new NetworkNodeReference(node));
            }
            else
                throw new ArgumentException("Not a valid network node", nameof(networkNode));

            node.Position = new System.Windows.Point(networkNode.Position.X, networkNode.Position.Y);
            return node;
        }

        /// <summary>
        /// Builds the concrete node, which registers itself and its ports, then copies the shared
        /// fields. The SNMP community and admin password are decrypted only when present, and a
        /// missing VLAN list adds nothing.
        /// </summary>
        private IDeviceNode ToModel(INetwork network, AST.PhysicalNetwork.DeviceNode deviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IDeviceNode node;

            if (deviceNode is AST.PhysicalNetwork.KnownDeviceNode)
            {
                node = ToModel(network, (AST.PhysicalNetwork.KnownDeviceNode)deviceNode, nodeAndPortMemory);
            }
            else if (deviceNode is AST.PhysicalNetwork.UnknownDeviceNode)
            {
                node = ToModel(network, (AST.PhysicalNetwork.UnknownDeviceNode)deviceNode, nodeAndPortMemory);
            }
            else
                throw new ArgumentException("Not a valid node", nameof(deviceNode));

            node.IPAddress = deviceNode.IPAddress;
            node.Hostname = deviceNode.Hostname;
            node.Location = deviceNode.Location;
            node.IsManuallyAdded = deviceNode.IsManuallyAdded;
            // A missing chassis id stays null; otherwise its type and value are copied into a new
            // LldpChassisId.
            node.ChassisId = deviceNode.ChassisId == null ? null : new LldpChassisId(deviceNode.ChassisId.Type, deviceNode.ChassisId.Value);
            node.ArpMAC = deviceNode.ArpMAC;
            node.Netmask = deviceNode.Netmask;
            node.Family = deviceNode.Family;
            node.Model = deviceNode.Model;
            node.SerialNumber = deviceNode.SerialNumber;
            node.DefaultGateway = deviceNode.DefaultGateway;
            node.ScannedNetwork = deviceNode.ScannedNetwork;
            node.ScannedNetworkMask = deviceNode.ScannedNetworkMask;
            node.SnmpReadCommunity = deviceNode.SnmpReadCommunity == null ? null : m_stringEncryptor.Decrypt(deviceNode.SnmpReadCommunity);
            node.AdminPassword = deviceNode.AdminPassword == null ? null : m_stringEncryptor.Decrypt(deviceNode.AdminPassword);
            foreach (var vlanId in deviceNode.VlanIds ?? new int[0]) node.VlanIds.Add(vlanId);

            return node;
        }

        /// <summary>
        /// A missing baseline element sets BackupBaseline to null on the Baseline object the
        /// created node already holds.
        /// </summary>
        private IKnownDeviceNode ToModel(INetwork network, AST.PhysicalNetwork.KnownDeviceNode knownDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IKnownDeviceNode node;

            if (knownDeviceNode is AST.PhysicalNetwork.OemDeviceNode)
                node = ToModel(network, (AST.PhysicalNetwork.OemDeviceNode)knownDeviceNode, nodeAndPortMemory);
            else if (knownDeviceNode is AST.PhysicalNetwork.VendorDeviceNode)
                node = ToModel(network, (AST.PhysicalNetwork.VendorDeviceNode)knownDeviceNode, nodeAndPortMemory);
            else
                throw new ArgumentException("Not a valid node", nameof(knownDeviceNode));

            node.Baseline.BackupBaseline = knownDeviceNode.Baseline?.BackupBaseline;

            return node;
        }

        /// <summary>
        /// Registration in nodeAndPortMemory comes before port conversion, so each port can add
        /// itself to this node's port table. Cast requires every port of an OEM node to be an
        /// OemPort element; anything else throws InvalidCastException.
        /// </summary>
        private IOemDeviceNode ToModel(INetwork network, AST.PhysicalNetwork.OemDeviceNode oemDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            var oemDeviceNodeModel = m_oemDeviceNodeFactory.Create(oemDeviceNode.Id, network, new IOemPort[0]);
            var networkNodeReference = new NetworkNodeReference(oemDeviceNodeModel);
            nodeAndPortMemory.Add(oemDeviceNode.ReferenceId, networkNodeReference);

            foreach (var port in oemDeviceNode.Ports.Cast<AST.PhysicalNetwork.OemPort>().Select(p => ToModel(p, networkNodeReference)))
                oemDeviceNodeModel.Ports.Add(port);

            oemDeviceNodeModel.FirmwareVersion = oemDeviceNode.FirmwareVersion;

            return oemDeviceNodeModel;
        }

        /// <summary>
        /// Follows the same pattern for unknown devices, and here every port must be an UnknownPort
        /// element.
        /// </summary>
        private IUnknownDeviceNode ToModel(INetwork network, AST.PhysicalNetwork.UnknownDeviceNode unknownDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            var unknownDeviceNodeModel = m_unknownDeviceNodeFactory.Create(unknownDeviceNode.Id, network, new IUnknownPort[0]);
            var networkNodeReference = new NetworkNodeReference(unknownDeviceNodeModel);
            nodeAndPortMemory.Add(unknownDeviceNode.ReferenceId, networkNodeReference);

            foreach (var port in unknownDeviceNode.Ports.Cast<AST.PhysicalNetwork.UnknownPort>().Select(p => ToModel(p, networkNodeReference)))
                unknownDeviceNodeModel.Ports.Add(port);

            unknownDeviceNodeModel.FirmwareVersion = unknownDeviceNode.FirmwareVersion;

            return unknownDeviceNodeModel;
        }

        /// <summary>
        /// Vendor nodes may hold vendor and unknown ports. Vendor ports are added first and unknown
        /// ones second, so the loaded order groups ports by kind, and other port types are skipped.
        /// Vendor port names are parsed with the firmware version from the file, since the model's
        /// version is set only afterwards.
        /// </summary>
        private IVendorDeviceNode ToModel(INetwork network, AST.PhysicalNetwork.VendorDeviceNode vendorDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            var vendorDeviceNodeModel = m_vendorDeviceNodeFactory.Create(vendorDeviceNode.Id, network, new IVendorPort[0]);
            var networkNodeReference = new NetworkNodeReference(vendorDeviceNodeModel);
            nodeAndPortMemory.Add(vendorDeviceNode.ReferenceId, networkNodeReference);
            foreach (var port in vendorDeviceNode.Ports.OfType<AST.PhysicalNetwork.VendorPort>().Select(p => ToModel(p, networkNodeReference, vendorDeviceNode.FirmwareVersion)))
                vendorDeviceNodeModel.Ports.Add(port);

            foreach (var port in vendorDeviceNode.Ports.OfType<AST.PhysicalNetwork.UnknownPort>().Select(p => ToModel(p, networkNodeReference)))
                vendorDeviceNodeModel.Ports.Add(port);

            vendorDeviceNodeModel.FirmwareVersion = vendorDeviceNode.FirmwareVersion;
            vendorDeviceNodeModel.FirmwareBackupVersion = vendorDeviceNode.FirmwareBackupVersion;
            vendorDeviceNodeModel.FRNTMode = vendorDeviceNode.FRNTMode;
            return vendorDeviceNodeModel;
        }

        /// <summary>
        /// OEM port names are always wrapped together with the port type. The port is recorded
        /// under its per-node ReferenceId, and a duplicate id within one node throws.
        /// </summary>
        private IOemPort ToModel(AST.PhysicalNetwork.OemPort port, NetworkNodeReference networkNodeReference)
        {
            var portModel =
                m_oemPortFactory.Create(
                    new SingleGenericPortName(port.Type, port.Name),
                    port.Type,
                    new LldpPortId(port.PortId.Type, port.PortId.Value),
                    port.PortNumber,
                    port.IsManuallyAdded,
                    port.PhysicalLayer,
                    port.InterfaceIndex);

            networkNodeReference.PortReferences.Add(port.ReferenceId, portModel);
            return portModel;
        }

        /// <summary>
        /// A null name stays null instead of being wrapped; PortId must be present, since its Type
        /// and Value are read unconditionally.
        /// </summary>
        private IUnknownPort ToModel(AST.PhysicalNetwork.UnknownPort port, NetworkNodeReference networkNodeReference)
        {
            var portModel =
                m_unknownPortFactory.Create(
                    port.Name == null ? null : new SingleGenericPortName(port.Type, port.Name),
                    port.Type,
                    new LldpPortId(port.PortId.Type, port.PortId.Value),
                    port.PortNumber,
                    port.IsManuallyAdded,
                    port.PhysicalLayer,
                    port.InterfaceIndex);

            networkNodeReference.PortReferences.Add(port.ReferenceId, portModel);
            return portModel;
        }

        /// <summary>
        /// The name is parsed as an Ethernet port for the node's firmware version. This factory
        /// takes IsManuallyAdded before PortNumber, unlike the OEM and unknown port factories.
        /// </summary>
        private IVendorPort ToModel(AST.PhysicalNetwork.VendorPort port, NetworkNodeReference networkNodeReference, Common.Version osVersion)
        {
            var portModel =
                m_vendorPortFactory.Create(
                    PortNameParser.ParseSingleTaldeVikPort(port.Name, PortType.Ethernet, osVersion),
                    port.Type,
                    new LldpPortId(port.PortId.Type, port.PortId.Value),
                    port.IsManuallyAdded,
                    port.PortNumber,
                    port.PhysicalLayer,
                    port.InterfaceIndex);

            networkNodeReference.PortReferences.Add(port.ReferenceId, portModel);
            return portModel;
        }

        /// <summary>
        /// Syslog settings and the refresh interval are taken from the file as stored.
        /// BackupSchedule and the nested settings objects are dereferenced without null checks, so
        /// they must all be present.
        /// </summary>
        private IProjectSettings ToModel(ProjectSettings projectSettings)
        {
            return
                new Common.ProjectSettings(
                    projectSettings.SnmpReadCommunity == null ? null : m_stringEncryptor.Decrypt(projectSettings.SnmpReadCommunity),
                    projectSettings.AutoUpdateSNMP,
                    projectSettings.BackupSchedule.StartTime,
                    projectSettings.BackupSchedule.Periodicity,
                    projectSettings.BackupSchedule.Enabled,
                    ToModel(projectSettings.FirmwareUpgradeSettings),
                    projectSettings.ShowHostnameAndLocation,
                    projectSettings.SnmpAutoRefreshInterval,
                    ToModel(projectSettings.AlarmMonitoring),
                    projectSettings.AutoDiscoverUnits,
                    ToModel(projectSettings.SyslogSettings));
        }

        /// <summary>
        /// Syslog enablement and retained line count map one to one.
        /// </summary>
        private SyslogSettings ToModel(AST.SyslogSettings syslogSettings)
        {
            return new Common.SyslogSettings { IsEnabled = syslogSettings.IsEnabled, LineRetainCount = syslogSettings.LineRetainCount };
        }

        /// <summary>
        /// Copies the alarm flags and cache expiration time; the nested event logging element must
        /// be present.
        /// </summary>
        private AlarmMonitoringSettings ToModel(AST.AlarmMonitoringSettings firmwareUpgradeSettings)
        {
            return new AlarmMonitoringSettings
            {
                CacheExpirationTime = firmwareUpgradeSettings.CacheExpirationTime,
                Enabled = firmwareUpgradeSettings.Enabled,
                ShouldCombineLinkAndFrntDownAlarms =
                    firmwareUpgradeSettings.ShouldCombineLinkAndFrntDownAlarms,
                EventLogging = ToModel(firmwareUpgradeSettings.EventLogging)
            };
        }


        /// <summary>
        /// Event logging enablement, export directory and lines per CSV file map one to one.
        /// </summary>
        private AlarmMonitoringSettings.EventLoggingSettings ToModel(AST.EventLoggingSettings firmwareUpgradeSettings)
        {
            return new AlarmMonitoringSettings.EventLoggingSettings
            {
                Enabled = firmwareUpgradeSettings.Enabled,
                ExportDirectoryPath = firmwareUpgradeSettings.ExportDirectoryPath,
                LinesPerCsvFile = firmwareUpgradeSettings.LinesPerCsvFile,
            };
        }

        /// <summary>
        /// Retry count and network stabilization time go straight to the common constructor.
        /// </summary>
        private FirmwareUpgradeSettings ToModel(AST.FirmwareUpgradeSettings firmwareUpgradeSettings)
        {
            return
                new FirmwareUpgradeSettings(
                    firmwareUpgradeSettings.RetryCount,
                    firmwareUpgradeSettings.NetworkStabilizationTime);
        }


        /// <summary>
        /// Factories through which every loaded model object is created; saving builds AST objects
        /// directly and does not use them.
        /// </summary>
        private readonly IProjectFactory m_projectFactory;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IVendorPortFactory m_vendorPortFactory;
        private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
        private readonly IOemPortFactory m_oemPortFactory;
        private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
        private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
        private readonly IAggregatePortConnectionFactory m_aggregatePortConnectionFactory;
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
        private readonly IPortConnectionFactory m_portConnectionFactory;
        private readonly IUnknownPortFactory m_unknownPortFactory;
        /// <summary>
        /// Built from the static key and IV below, so saving and loading in this class use the same
        /// bytes.
        /// </summary>
        private readonly IStringEncryptor m_stringEncryptor;

        /// <summary>
        /// Static key and IV buffers shared by every instance of this parser.
        /// </summary>
        private static readonly byte[] s_cryptoKey = new byte[32];

        private static readonly byte[] s_cryptoInitializationVector = new byte[16];

        /// <summary>
        /// Lists the AST subclasses the serializer must recognise, including the logical network
        /// layer and node types and Rect for viewports; Parse and Serialize both use this list.
        /// </summary>
        private static readonly Type[] s_parserTypes =
            {
                typeof(ProjectSettings),
                typeof(AST.FirmwareUpgradeSettings),
                typeof(AST.AutomaticBackupSchedule),
                typeof(AST.AlarmMonitoringSettings),
                typeof(AST.EventLoggingSettings),
                typeof(AST.Point),
                typeof(AST.Rect),
                typeof(AST.PhysicalNetwork.VendorDeviceNode),
                typeof(AST.PhysicalNetwork.OemDeviceNode),
                typeof(AST.PhysicalNetwork.UnknownDeviceNode),
                typeof(AST.PhysicalNetwork.DorroZaNode),
                typeof(AST.PhysicalNetwork.Network),
                typeof(AST.PhysicalNetwork.LldpChassisId),
                typeof(AST.PhysicalNetwork.LldpPortId),
                typeof(AST.PhysicalNetwork.Port),
                typeof(AST.PhysicalNetwork.OemPort),
                typeof(AST.PhysicalNetwork.VendorPort),
                typeof(AST.PhysicalNetwork.DeviceBaseline),
                typeof(AST.PhysicalNetwork.Connection),
                typeof(AST.PhysicalNetwork.AggregatePortConnection),
                typeof(AST.PhysicalNetwork.PortConnection),
                typeof(AST.PhysicalNetwork.DorroZaConnection),
                typeof(AST.PhysicalNetwork.KnownDeviceNode),
                typeof(AST.PhysicalNetwork.UnknownPort),
                typeof(AST.LogicalNetwork.AbstractLayer),
                typeof(AST.LogicalNetwork.Layer),
                typeof(AST.LogicalNetwork.RootLayer),
                typeof(AST.LogicalNetwork.Network),
                typeof(AST.LogicalNetwork.Node),
                typeof(AST.LogicalNetwork.LayerNode),
                typeof(AST.LogicalNetwork.DeviceNode),
                typeof(EncryptedString),
            };
    }
}
