/*
 * Turns a project XML document into a project model. Parse deserializes the XML into AST classes
 * with XmlSerializer, and a family of ToModel overloads then walks that tree, picking a factory
 * for each concrete node, port and connection type. Nodes are built first, and each one registers
 * itself and its ports by reference id in a dictionary shared across the walk. Connections are
 * built afterwards and find their endpoints only through that dictionary. Encrypted passwords and
 * SNMP communities are decrypted by one StringEncryptor created in the constructor, and
 * serializing a project is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_0
{
    /// <summary>
    /// Read-only IProjectParser that builds models through injected factories and holds no state
    /// between Parse calls apart from the shared encryptor.
    /// </summary>
    public class Parser : IProjectParser
    {
        /// <summary>
        /// Every factory is required, and the first null argument stops construction with an
        /// ArgumentNullException naming it.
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
            if (projectFactory == null)
                throw new ArgumentNullException(nameof(projectFactory));
            if (vendorDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(vendorDeviceNodeFactory));
            if (vendorPortFactory == null)
                throw new ArgumentNullException(nameof(vendorPortFactory));
            if (oemDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(oemDeviceNodeFactory));
            if (oemPortFactory == null)
                throw new ArgumentNullException(nameof(oemPortFactory));
            if (dorroZaNodeFactory == null)
                throw new ArgumentNullException(nameof(dorroZaNodeFactory));
            if (unknownDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(unknownDeviceNodeFactory));
            if (aggregatePortConnectionFactory == null)
                throw new ArgumentNullException(nameof(aggregatePortConnectionFactory));
            if (dorroZaConnectionFactory == null)
                throw new ArgumentNullException(nameof(dorroZaConnectionFactory));
            if (portConnectionFactory == null)
                throw new ArgumentNullException(nameof(portConnectionFactory));
            if (unknownPortFactory == null)
                throw new ArgumentNullException(nameof(unknownPortFactory));

            m_projectFactory = projectFactory;
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            m_vendorPortFactory = vendorPortFactory;
            m_oemDeviceNodeFactory = oemDeviceNodeFactory;
            m_oemPortFactory = oemPortFactory;
            m_dorroZaNodeFactory = dorroZaNodeFactory;
            m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
            m_aggregatePortConnectionFactory = aggregatePortConnectionFactory;
            m_dorroZaConnectionFactory = dorroZaConnectionFactory;
            m_portConnectionFactory = portConnectionFactory;
            m_unknownPortFactory = unknownPortFactory;

            // One encryptor per parser, built from the static key and initialization vector,
            // serves every Decrypt call below.
            m_stringEncryptor = new StringEncryptor(s_cryptoKey, s_cryptoInitializationVector);
        }
        /// <summary>
        /// The document is rendered to text and read back through a StringReader, because
        /// XmlSerializer reads from a reader rather than an XDocument; workingDirectory only
        /// reaches the project factory.
        /// </summary>
        public IProject Parse(string workingDirectory, XDocument document)
        {

            // The extra types let the serializer recognise the derived AST classes (node, port and
            // connection subtypes) wherever the base types are declared.
            var xmlSerializer = new XmlSerializer(typeof(AST.Project), s_parserTypes);
            using (var stringReader = new StringReader(document.ToString()))
            {
                return ToModel(
                    (AST.Project)xmlSerializer.Deserialize(stringReader),
                    workingDirectory);
            }
        }
        public XDocument Serialize(IProject project)
        {
            // This parser only reads, so any attempt to write through it fails.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Settings are mapped first so the project exists, then every node is added, then every
        /// connection. Nodes must come before connections because a connection resolves its Source
        /// and Target ids through nodeAndPortMemory, which only the node pass fills.
        /// </summary>
        private IProject ToModel(AST.Project project, string workingDirectory)
        {
            // The settings-level admin password acts as a fallback for devices; it stays null when
            // the settings element is absent.
            var commonPassword = project.Settings == null ? null : m_stringEncryptor.Decrypt(project.Settings.AdminPassword);
            var nodeAndPortMemory = new Dictionary<int, NetworkNodeReference>();

            // Without a settings element the project gets fixed defaults: empty SNMP community, no
            // SNMP auto-update, backup starting now with zero periodicity and disabled, default
            // firmware retry and stabilization values, hostnames hidden, refresh interval 0,
            // default alarm settings, no auto-discovery, and syslog off keeping 2000 lines.
            IProject model = m_projectFactory.Create(workingDirectory, project.Settings == null
                ? new ProjectSettings(string.Empty, false, DateTime.Now, TimeSpan.Zero, false, new FirmwareUpgradeSettings(FirmwareUpgradeSettings.DefaultRetryCount, FirmwareUpgradeSettings.DefaultNetworkStabilizationTime), false, 0, new AlarmMonitoringSettings(), false, new SyslogSettings { IsEnabled = false, LineRetainCount = 2000 })
                : ToModel(project.Settings));

            // Select is lazy, so each node is converted, and its reference ids recorded, just
            // before it is added to the network.
            foreach (var networkNode in project.Network.Nodes.Select(n => ToModel(model.PhysicalNetwork, n, nodeAndPortMemory)))
            {
                //add or update the node
                var deviceNode = model.PhysicalNetwork.AddOrUpdateNode(networkNode).ResultingNode as IDeviceNode;

                // The fallback applies only to device nodes whose own decrypted password is null
                // or empty; for example, a node saved without a password receives the settings
                // password, while a node with its own keeps it.
                if (deviceNode != null && string.IsNullOrEmpty(deviceNode.AdminPassword) &&  commonPassword != null)
                    deviceNode.AdminPassword = commonPassword;
            }

            // Every Source and Target id must already be registered by the node pass, otherwise
            // the dictionary lookup throws KeyNotFoundException.
            foreach (var connection in project.Network.Connections.Select(n => ToModel(n, nodeAndPortMemory)))
            {
                //add the connection
                model.PhysicalNetwork.AddConnection(connection);
            }

            // Cleared after all additions so the freshly loaded project starts out as unmodified,
            // whatever the additions above set.
            model.IsDirty = false;
            return model;
        }

        /// <summary>
        /// Dispatches on the runtime AST type; any connection subtype besides the two handled here
        /// raises ArgumentException.
        /// </summary>
        private IConnection ToModel(
            AST.Connection connection,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            if (connection is AST.AggregatePortConnection)
                return ToModel((AST.AggregatePortConnection)connection, nodeAndPortMemory);
            if (connection is AST.DorroZaConnection)
                return ToModel((AST.DorroZaConnection)connection, nodeAndPortMemory);
            throw new ArgumentException("Not a valid connection", nameof(connection));
        }

        private IAggregatePortConnection ToModel(
            AST.AggregatePortConnection connection,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            // The casts use as, so an endpoint id that belongs to a node that is not a device
            // yields null here instead of throwing.
            IAggregatePortConnection model = m_aggregatePortConnectionFactory.Create(
                nodeAndPortMemory[connection.Source].NetworkNode as IDeviceNode,
                nodeAndPortMemory[connection.Target].NetworkNode as IDeviceNode);

            // Each port link is resolved against the same Source and Target nodes as the enclosing
            // aggregate connection.
            foreach (AST.PortConnection portConnection in connection.PortConnections)
            {
                model.PortConnections.Add(ToModel(
                    connection,
                    portConnection,
                    nodeAndPortMemory));
            }

            return model;

        }

        private IPortConnection ToModel(
            AST.Connection connection,
        AST.PortConnection portConnection,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            // Port reference ids are scoped per node: with Source 3 and SourcePort 7 the source
            // port is nodeAndPortMemory[3].PortReferences[7], so the same port id can recur on
            // different nodes.
            return m_portConnectionFactory.Create(
                    portConnection.Up,
                    nodeAndPortMemory[connection.Source].PortReferences[portConnection.SourcePort],
                    nodeAndPortMemory[connection.Target].PortReferences[portConnection.TargetPort]);
        }

        private IDorroZaConnection ToModel(
            AST.DorroZaConnection connection,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            // Only the target side has a port: the source is the DorroZa node itself, and
            // DevicePort is looked up among the target device's ports.
            return m_dorroZaConnectionFactory.Create(
                nodeAndPortMemory[connection.Source].NetworkNode as IDorroZaNode,
                nodeAndPortMemory[connection.Target].NetworkNode as IDeviceNode,
                nodeAndPortMemory[connection.Target].PortReferences[connection.DevicePort]);
        }

        private INetworkNode ToModel(
        INetwork network,
        AST.NetworkNode networkNode,
        IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            INetworkNode model;

            // Device nodes register themselves inside their leaf overloads; a DorroZa node has no
            // ports, so it is registered here directly. Any other subtype raises
            // ArgumentException.
            if (networkNode is AST.DeviceNode)
                model = ToModel(network, (AST.DeviceNode)networkNode, nodeAndPortMemory);
            else if (networkNode is AST.DorroZaNode)
            {
                model = m_dorroZaNodeFactory.Create(network);
                nodeAndPortMemory.Add(networkNode.ReferenceId, new NetworkNodeReference(model));
            }
            else
                throw new ArgumentException("Not a valid network node", nameof(networkNode));


            // Position is applied after the type-specific construction because it is common to
            // every node kind.
            model.Position = new System.Windows.Point(networkNode.Position.X, networkNode.Position.Y);

            return model;
        }

        private IDeviceNode ToModel(
            INetwork network,
            AST.DeviceNode deviceNode,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IDeviceNode model;

            // Narrows further to known or unknown devices; the fields set afterwards are shared by
            // both.
            if (deviceNode is AST.KnownDeviceNode)
                model = ToModel(network, (AST.KnownDeviceNode)deviceNode, nodeAndPortMemory);
            else if (deviceNode is AST.UnknownDeviceNode)
                model = ToModel(network, (AST.UnknownDeviceNode)deviceNode, nodeAndPortMemory);
            else
                throw new ArgumentException("Not a valid node", nameof(deviceNode));

            model.IPAddress = deviceNode.IPAddress;
            model.Hostname = deviceNode.Hostname;
            model.Location = deviceNode.Location;
            model.IsManuallyAdded = deviceNode.IsManuallyAdded;
            // A missing chassis id stays null rather than becoming an empty LldpChassisId.
            model.ChassisId = deviceNode.ChassisId == null ? null : new LldpChassisId(deviceNode.ChassisId.Type, deviceNode.ChassisId.Value);
            model.ArpMAC = deviceNode.ArpMAC;
            model.Netmask = deviceNode.Netmask;
            model.Family = deviceNode.Family;
            model.Model = deviceNode.Model;
            model.SerialNumber = deviceNode.SerialNumber;
            model.DefaultGateway = deviceNode.DefaultGateway;
            model.ScannedNetwork = deviceNode.ScannedNetwork;
            model.ScannedNetworkMask = deviceNode.ScannedNetworkMask;
            // SNMP community and admin password are stored encrypted, so each is decrypted here; a
            // missing value stays null.
            model.SnmpReadCommunity = deviceNode.SnmpReadCommunity == null ? null : m_stringEncryptor.Decrypt(deviceNode.SnmpReadCommunity);
            model.AdminPassword = deviceNode.AdminPassword == null ? null : m_stringEncryptor.Decrypt(deviceNode.AdminPassword);

            // A missing VLAN list is treated as empty, so a node without VLANs adds nothing.
            foreach (int deviceNodeVlanID in deviceNode.VlanIds ?? new int[] { })
                model.VlanIds.Add(deviceNodeVlanID);

            return model;
        }

        private IKnownDeviceNode ToModel(
            INetwork network,
            AST.KnownDeviceNode knownDeviceNode,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IKnownDeviceNode model;

            if (knownDeviceNode is AST.OemDeviceNode)
                model = ToModel(network, (AST.OemDeviceNode)knownDeviceNode, nodeAndPortMemory);
            else if (knownDeviceNode is AST.VendorDeviceNode)
                model = ToModel(network, (AST.VendorDeviceNode)knownDeviceNode, nodeAndPortMemory);
            else
                throw new ArgumentException("Not a valid node", nameof(knownDeviceNode));

            // An absent baseline element leaves BackupBaseline null.
            model.Baseline.BackupBaseline = knownDeviceNode.Baseline?.BackupBaseline;

            return model;
        }

        private IOemDeviceNode ToModel(
            INetwork network,
            AST.OemDeviceNode oemDeviceNode,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            // The node starts with no ports because each port must be registered in this node's
            // reference, and that reference can only wrap a node that already exists. Registering
            // the node id first also means a duplicate ReferenceId throws ArgumentException before
            // any port is built.
            var deviceNode = m_oemDeviceNodeFactory.Create(network, ports: new IOemPort[] { });

            var deviceNodeReference = new NetworkNodeReference(deviceNode);
            nodeAndPortMemory.Add(oemDeviceNode.ReferenceId, deviceNodeReference);

            // Cast requires every port of an OEM node to be an OemPort; any other port type throws
            // InvalidCastException.
            foreach (var oemPort in oemDeviceNode.Ports.Cast<AST.OemPort>().Select(p => ToModel(p, deviceNodeReference)))
                ((IDeviceNode)deviceNode).Ports.Add(oemPort);

            ((IDeviceNode)deviceNode).FirmwareVersion = oemDeviceNode.FirmwareVersion;

            return deviceNode;
        }

        private IUnknownDeviceNode ToModel(
            INetwork network,
            AST.UnknownDeviceNode unknownDeviceNode,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            // Same order as the OEM case: create with no ports, register the reference, then build
            // and attach the ports.
            var deviceNode = m_unknownDeviceNodeFactory.Create(network, ports: new IUnknownPort[] { });

            var deviceNodeReference = new NetworkNodeReference(deviceNode);
            nodeAndPortMemory.Add(unknownDeviceNode.ReferenceId, deviceNodeReference);

            // Every port of an unknown device must be an UnknownPort, or Cast throws.
            foreach (var unknownPort in unknownDeviceNode.Ports.Cast<AST.UnknownPort>().Select(p => ToModel(p, deviceNodeReference)))
                ((IDeviceNode)deviceNode).Ports.Add(unknownPort);

            ((IDeviceNode)deviceNode).FirmwareVersion = unknownDeviceNode.FirmwareVersion;

            return deviceNode;
        }

        private IVendorDeviceNode ToModel(
            INetwork network,
            AST.VendorDeviceNode vendorDeviceNode,
            IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            // Same create, register, then populate order as the other device kinds.
            var deviceNode = m_vendorDeviceNodeFactory.Create(network, ports: new IVendorPort[] { });

            var deviceNodeReference = new NetworkNodeReference(deviceNode);
            nodeAndPortMemory.Add(vendorDeviceNode.ReferenceId, deviceNodeReference);

            // Vendor nodes may mix port kinds, so OfType takes two passes: all VendorPorts first,
            // then all UnknownPorts, whatever their order in the document. Ports of any other type
            // are skipped without error.
            foreach (var port in vendorDeviceNode.Ports.OfType<AST.VendorPort>().Select(p => ToModel(p, deviceNodeReference, vendorDeviceNode.FirmwareVersion)))
                ((IDeviceNode)deviceNode).Ports.Add(port);
            foreach (var unknownPort in vendorDeviceNode.Ports.OfType<AST.UnknownPort>().Select(p => ToModel(p, deviceNodeReference)))
                ((IDeviceNode)deviceNode).Ports.Add(unknownPort);

            ((IDeviceNode)deviceNode).FirmwareVersion = vendorDeviceNode.FirmwareVersion;
            deviceNode.FirmwareBackupVersion = vendorDeviceNode.FirmwareBackupVersion;
            deviceNode.FRNTMode = vendorDeviceNode.FRNTMode;



            return deviceNode;
        }

        /// <summary>
        /// Builds the port, then records it under its reference id in its owning node's
        /// PortReferences so connections can find it later.
        /// </summary>
        private IOemPort ToModel(AST.OemPort port, NetworkNodeReference networkNodeReference)
        {
            var result = m_oemPortFactory.Create(
                new SingleGenericPortName(port.Type, port.Name),
                portType: port.Type,
                portId: new LldpPortId(port.PortId.Type, port.PortId.Value),
                portNumber: port.PortNumber,
                isManuallyAdded: port.IsManuallyAdded,
                physicalLayer: port.PhysicalLayer,
                interfaceIndex: port.InterfaceIndex);

            // Registration happens during node construction, which is what lets later port
            // connections resolve SourcePort and TargetPort.
            networkNodeReference.PortReferences.Add(port.ReferenceId, result);
            return result;
        }

        private IUnknownPort ToModel(AST.UnknownPort port, NetworkNodeReference networkNodeReference)
        {
            // Unlike OEM ports, a missing name stays null instead of being wrapped.
            var result = m_unknownPortFactory.Create(
                name: port.Name == null ? null : new SingleGenericPortName(port.Type, port.Name),
                portType: port.Type,
                portId: new LldpPortId(port.PortId.Type, port.PortId.Value),
                portNumber: port.PortNumber,
                isManuallyAdded: port.IsManuallyAdded,
                physicalLayer: port.PhysicalLayer,
                interfaceIndex: port.InterfaceIndex);

            networkNodeReference.PortReferences.Add(port.ReferenceId, result);
            return result;
        }

        /// <summary>
        /// The owning node's firmware version is passed in because the port name is parsed against
        /// it.
        /// </summary>
        private IVendorPort ToModel(AST.VendorPort port, NetworkNodeReference networkNodeReference, Common.Version osVersion)
        {
            // The name is always parsed as an Ethernet port, while portType is still taken from
            // the document.
            var result = m_vendorPortFactory.Create(
                name: PortNameParser.ParseSingleTaldeVikPort(port.Name, PortType.Ethernet, osVersion),
                portType: port.Type,
                portId: new LldpPortId(port.PortId.Type, port.PortId.Value),
                isManuallyAdded: port.IsManuallyAdded,
                portNumber: port.PortNumber,
                physicalLayer: port.PhysicalLayer,
                interfaceIndex: port.InterfaceIndex);

            networkNodeReference.PortReferences.Add(port.ReferenceId, result);
            return result;
        }

        /// <summary>
        /// BackupSchedule, FirmwareUpgradeSettings and AlarmMonitoring are dereferenced directly,
        /// so the settings element must contain all three. Saved syslog settings are not read:
        /// syslog is always off, keeping 2000 lines.
        /// </summary>
        private IProjectSettings ToModel(AST.ProjectSettings projectSettings)
        {
            return new ProjectSettings(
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
                new SyslogSettings
                {
                    IsEnabled = false,
                    LineRetainCount = 2000
                }
           );
        }
        /// <summary>
        /// Copies the alarm flags and converts the nested event logging block with the overload
        /// below.
        /// </summary>
        private AlarmMonitoringSettings ToModel(AST.AlarmMonitoringSettings firmwareUpgradeSettings)
        {
            return new AlarmMonitoringSettings
            {
                CacheExpirationTime = firmwareUpgradeSettings.CacheExpirationTime,
                Enabled = firmwareUpgradeSettings.Enabled,
                ShouldCombineLinkAndFrntDownAlarms = firmwareUpgradeSettings.ShouldCombineLinkAndFrntDownAlarms,
                EventLogging = ToModel(firmwareUpgradeSettings.EventLogging)
            };
        }
        /// <summary>
        /// Straight copy of the event logging export options.
        /// </summary>
        private AlarmMonitoringSettings.EventLoggingSettings ToModel(AST.EventLoggingSettings firmwareUpgradeSettings)
        {
            return new AlarmMonitoringSettings.EventLoggingSettings
            {
                Enabled = firmwareUpgradeSettings.Enabled,
                ExportDirectoryPath = firmwareUpgradeSettings.ExportDirectoryPath,
                LinesPerCsvFile = firmwareUpgradeSettings.LinesPerCsvFile
            };
        }
        /// <summary>
        /// Only the retry count and the network stabilization time carry over.
        /// </summary>
        private FirmwareUpgradeSettings ToModel(AST.FirmwareUpgradeSettings firmwareUpgradeSettings)
        {
            return new FirmwareUpgradeSettings(firmwareUpgradeSettings.RetryCount, firmwareUpgradeSettings.NetworkStabilizationTime);
        }

        /// <summary>
        /// Key and initialization vector passed to the StringEncryptor in the constructor, 32 and
        /// 16 bytes.
        /// </summary>
        private static readonly byte[] s_cryptoKey = new byte[32];
        private static readonly byte[] s_cryptoInitializationVector = new byte[16];

        /// <summary>
        /// Every AST type that may appear in a document, including derived classes, must be listed
        /// here for the serializer to recognise it; EncryptedString is listed as well.
        /// </summary>
        private static readonly Type[] s_parserTypes = new[]{
                typeof(AST.ProjectSettings), typeof(AST.FirmwareUpgradeSettings), typeof(AST.AutomaticBackupSchedule), typeof(AST.AlarmMonitoringSettings), typeof(AST.EventLoggingSettings), typeof(AST.Point),
                typeof(AST.VendorDeviceNode), typeof(AST.OemDeviceNode), typeof(AST.UnknownDeviceNode), typeof(AST.DorroZaNode), typeof(AST.Network),
                typeof(AST.LldpChassisId), typeof(AST.LldpPortId), typeof(AST.Port), typeof(AST.OemPort),
                typeof(AST.VendorPort), typeof(AST.DeviceBaseline), typeof(AST.Connection), typeof(AST.AggregatePortConnection), typeof(AST.PortConnection),
                typeof(AST.DorroZaConnection), typeof(AST.KnownDeviceNode), typeof(AST.UnknownPort), typeof(EncryptedString) };

        /// <summary>
        /// Shared by every decrypting step of a parse.
        /// </summary>
        private readonly IStringEncryptor m_stringEncryptor;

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
    }
}
