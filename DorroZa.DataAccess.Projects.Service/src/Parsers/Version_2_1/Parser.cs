/*
 * Loads a project saved in the 2.1 XML format into the in-memory project model; writing this
 * format is not supported. Parse deserializes the XDocument into AST classes with XmlSerializer.
 * ToModel then walks that tree top-down: settings first, then physical nodes with their ports,
 * then connections. While nodes and ports are built, they are recorded in a dictionary keyed by
 * the file's ReferenceId, and connections are resolved only through that dictionary, so every node
 * must be converted before any connection. Encrypted strings in the settings and device nodes are
 * decrypted by one StringEncryptor created in the constructor.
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

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1
{
    using DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST;

    /// <summary>
    /// Holds only the injected factories and an encryptor. All per-document state (the serializer
    /// and the reference dictionary) is local to a Parse call, so nothing carries over from one
    /// document to the next.
    /// </summary>
    public class Parser : IProjectParser
    {
        /// <summary>
        /// Key and IV buffers for the StringEncryptor built in the constructor; being static, every
        /// instance of this parser decrypts with the same bytes.
        /// </summary>
        private static readonly byte[] s_cryptoKey = new byte[32];
        private static readonly byte[] s_cryptoInitializationVector = new byte[16];

        /// <summary>
        /// Every node, port and connection of the loaded model is created through one of these
        /// factories rather than constructed here.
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
        /// Decrypts the EncryptedString values read for the project SNMP community, device SNMP
        /// communities and admin passwords; it is built in the constructor rather than injected.
        /// </summary>
        private readonly IStringEncryptor m_stringEncryptor;

        /// <summary>
        /// Every factory is required. All null checks run before any field is assigned, so a null
        /// argument throws ArgumentNullException naming that parameter and no partly set parser is
        /// produced.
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
            m_stringEncryptor = new StringEncryptor(s_cryptoKey, s_cryptoInitializationVector);
        }

        /// <summary>
        /// Extra types handed to XmlSerializer so it can read elements whose runtime type is a
        /// subclass of the declared one, such as a VendorDeviceNode stored where a node is
        /// expected.
        /// </summary>
        private static readonly Type[] s_parserTypes =
        {
            typeof(ProjectSettings),
            typeof(FirmwareUpgradeSettings),
            typeof(AutomaticBackupSchedule),
            typeof(AlarmMonitoringSettings),
            typeof(EventLoggingSettings),
            typeof(Point),
            typeof(VendorDeviceNode),
            typeof(OemDeviceNode),
            typeof(UnknownDeviceNode),
            typeof(DorroZaNode),
            typeof(Network),
            typeof(LldpChassisId),
            typeof(LldpPortId),
            typeof(Port),
            typeof(OemPort),
            typeof(VendorPort),
            typeof(DeviceBaseline),
            typeof(Connection),
            typeof(AggregatePortConnection),
            typeof(PortConnection),
            typeof(DorroZaConnection),
            typeof(KnownDeviceNode),
            typeof(UnknownPort),
            typeof(EncryptedString),
        };

        /// <summary>
        /// The XDocument is written back to text and read through a StringReader because
        /// XmlSerializer reads from a reader; a new serializer is built on each call.
        /// workingDirectory is used only when the project factory creates the model.
        /// </summary>
        public IProject Parse(string workingDirectory, XDocument document)
        {
            var serializer = new XmlSerializer(typeof(Project), s_parserTypes);

            using (TextReader reader = new StringReader(document.ToString()))
            {
                return ToModel((Project)serializer.Deserialize(reader), workingDirectory);
            }
        }

        /// <summary>
        /// Writing the 2.1 format is not supported: every call throws NotSupportedException, so
        /// this parser only loads.
        /// </summary>
        public XDocument Serialize(IProject project)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fills the physical network in two passes, nodes and then connections, because
        /// connections look up their endpoints in nodeAndPortMemory and only the node pass fills
        /// it. Example: a connection with Source 3 needs the node with ReferenceId 3 to be
        /// converted already; otherwise the lookup throws KeyNotFoundException.
        /// </summary>
        private IProject ToModel(Project project, string workingDirectory)
        {
            // The project-wide admin password is decrypted once up front. It stays null when the
            // file has no settings, which turns off the per-device fallback below.
            string adminPassword = project.Settings == null ? null : m_stringEncryptor.Decrypt(project.Settings.AdminPassword);
            // Without a settings element the project gets defaults: an empty SNMP community and no
            // auto update, backups disabled with start time DateTime.Now and zero periodicity,
            // default firmware retry and stabilization values, refresh interval 0, default alarm
            // monitoring, and syslog disabled with 2000 retained lines.
            IProject model = m_projectFactory.Create(workingDirectory, project.Settings == null
                ? new DorroZa.Common.ProjectSettings(string.Empty, false, DateTime.Now, TimeSpan.Zero, false, new DorroZa.Common.FirmwareUpgradeSettings(DorroZa.Common.FirmwareUpgradeSettings.DefaultRetryCount, DorroZa.Common.FirmwareUpgradeSettings.DefaultNetworkStabilizationTime), false, 0, new DorroZa.Common.AlarmMonitoringSettings(), false, new SyslogSettings { IsEnabled = false, LineRetainCount = 2000 })
                : ToModel(project.Settings));
            // Maps each file ReferenceId to the created model node plus a per-node table of its
            // ports, so later references in the file resolve to model objects; a duplicate node
            // ReferenceId makes Dictionary.Add throw.
            Dictionary<int, NetworkNodeReference> nodeAndPortMemory = new Dictionary<int, NetworkNodeReference>();

            // Select is lazy, so each node is converted and registered in nodeAndPortMemory just
            // before it is added to the network, one at a time.
            foreach (INetworkNode node in project.Network.Nodes.Select(n => ToModel(model.PhysicalNetwork, n, nodeAndPortMemory)))
            {
                // The password fallback is applied to ResultingNode, the node AddOrUpdateNode
                // reports back. It applies only when that node is a device node whose own admin
                // password is null or empty and a project password exists.
                IDeviceNode deviceNode = model.PhysicalNetwork.AddOrUpdateNode(node, false).ResultingNode as IDeviceNode;
                if (deviceNode != null && string.IsNullOrEmpty(deviceNode.AdminPassword) && adminPassword != null)
                    deviceNode.AdminPassword = adminPassword;
            }

            // Connections are converted only after every node is registered, since their Source,
            // Target and port ids are all looked up in nodeAndPortMemory.
            foreach (IConnection connection in project.Network.Connections.Select(n => ToModel(n, nodeAndPortMemory)))
            {
                model.PhysicalNetwork.AddConnection(connection);
            }

            // Cleared last so the newly built project starts out unmodified, whatever the node and
            // connection additions did to the flag.
            model.IsDirty = false;
            return model;
        }

        /// <summary>
        /// Only aggregate-port and DorroZa connections map to the model; any other Connection
        /// subclass in the file throws ArgumentException.
        /// </summary>
        private IConnection ToModel(Connection connection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            if (connection is AggregatePortConnection)
                return ToModel((AggregatePortConnection)connection, nodeAndPortMemory);
            if (connection is DorroZaConnection)
                return ToModel((DorroZaConnection)connection, nodeAndPortMemory);
            throw new ArgumentException("Not a valid connection", nameof(connection));
        }

        /// <summary>
        /// Both endpoints must be device nodes: the casts throw InvalidCastException if Source or
        /// Target refers to the DorroZa node. Port connections are added in file order.
        /// </summary>
        private IAggregatePortConnection ToModel(AggregatePortConnection connection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IAggregatePortConnection model = m_aggregatePortConnectionFactory.Create((IDeviceNode)nodeAndPortMemory[connection.Source].NetworkNode, (IDeviceNode)nodeAndPortMemory[connection.Target].NetworkNode);
            foreach (PortConnection portConnection in connection.PortConnections)
            {
                model.PortConnections.Add(ToModel(connection, portConnection, nodeAndPortMemory));
            }

            return model;
        }

        /// <summary>
        /// Port ids are scoped per node: SourcePort is looked up only among the source node's ports
        /// and TargetPort only among the target's. Example: Source 2, SourcePort 1, Target 5 and
        /// TargetPort 3 pair port 1 of node 2 with port 3 of node 5, even if node 5 also has a port
        /// 1.
        /// </summary>
        private IPortConnection ToModel(Connection connection, PortConnection portConnection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            return m_portConnectionFactory.Create(portConnection.Up,
                nodeAndPortMemory[connection.Source].PortReferences[portConnection.SourcePort],
                nodeAndPortMemory[connection.Target].PortReferences[portConnection.TargetPort]);
        }

        /// <summary>
        /// The source must be the DorroZa node and the target a device node; DevicePort is resolved
        /// among the target device's ports.
        /// </summary>
        private IDorroZaConnection ToModel(DorroZaConnection connection, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            return m_dorroZaConnectionFactory.Create(
                (IDorroZaNode)nodeAndPortMemory[connection.Source].NetworkNode,
                (IDeviceNode)nodeAndPortMemory[connection.Target].NetworkNode,
                nodeAndPortMemory[connection.Target].PortReferences[connection.DevicePort]);
        }

        /// <summary>
        /// Dispatches on the AST node type. The DorroZa node is registered here without adding any
        /// ports, while device nodes register themselves inside their concrete converters.
        /// </summary>
        private INetworkNode ToModel(INetwork network, NetworkNode networkNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            INetworkNode node;
            if (networkNode is DeviceNode)
            {
                node = ToModel(network, (DeviceNode)networkNode, nodeAndPortMemory);
            }
            else if (networkNode is DorroZaNode)
            {
                node = m_dorroZaNodeFactory.Create(network);
                nodeAndPortMemory.Add(networkNode.ReferenceId, new NetworkNodeReference(node));
            }
            else
                throw new ArgumentException("Not a valid network node", nameof(networkNode));

            // The position from the file is applied after the type-specific build, for both node
            // kinds.
            node.Position = new System.Windows.Point(networkNode.Position.X, networkNode.Position.Y);
            return node;
        }

        /// <summary>
        /// Creates the concrete node first, which has already registered the node and its ports,
        /// then copies the fields shared by all device nodes.
        /// </summary>
        private IDeviceNode ToModel(INetwork network, DeviceNode deviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IDeviceNode model;
            if (deviceNode is KnownDeviceNode)
            {
                model = ToModel(network, (KnownDeviceNode)deviceNode, nodeAndPortMemory);
            }
            else if (deviceNode is UnknownDeviceNode)
            {
                model = ToModel(network, (UnknownDeviceNode)deviceNode, nodeAndPortMemory);
            }
            else
                throw new ArgumentException("Not a valid node", nameof(deviceNode));
            
            model.IPAddress = deviceNode.IPAddress;
            model.Hostname = deviceNode.Hostname;
            model.Location = deviceNode.Location;
            model.IsManuallyAdded = deviceNode.IsManuallyAdded;
            // A missing chassis id stays null; otherwise its type and value are copied into a new
            // common LldpChassisId.
            model.ChassisId = deviceNode.ChassisId == null ? null : new DorroZa.Common.LldpChassisId(deviceNode.ChassisId.Type, deviceNode.ChassisId.Value);
            model.ArpMAC = deviceNode.ArpMAC;
            model.Netmask = deviceNode.Netmask;
            model.Family = deviceNode.Family;
            model.Model = deviceNode.Model;
            model.SerialNumber = deviceNode.SerialNumber;
            model.DefaultGateway = deviceNode.DefaultGateway;
            model.ScannedNetwork = deviceNode.ScannedNetwork;
            model.ScannedNetworkMask = deviceNode.ScannedNetworkMask;
            // The SNMP community and admin password are decrypted only when present. A null in the
            // file stays null, which lets the project-level password fallback in ToModel(Project)
            // fill it in.
            model.SnmpReadCommunity = deviceNode.SnmpReadCommunity == null ? null : m_stringEncryptor.Decrypt(deviceNode.SnmpReadCommunity);
            model.AdminPassword = deviceNode.AdminPassword == null ? null : m_stringEncryptor.Decrypt(deviceNode.AdminPassword);

            // A missing VLAN list adds nothing; ids are appended in file order to the collection
            // the created node already holds.
            foreach (int vlanId in deviceNode.VlanIds?.ToArray() ?? new int[0])
                model.VlanIds.Add(vlanId);

            return model;
        }

        /// <summary>
        /// Dispatches to OEM or vendor conversion, then copies the baseline. A node without a
        /// baseline element gets BackupBaseline set to null on the Baseline object the model node
        /// already holds.
        /// </summary>
        private IKnownDeviceNode ToModel(INetwork network, KnownDeviceNode knownDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IKnownDeviceNode model;
            if (knownDeviceNode is OemDeviceNode)
            {
                model = ToModel(network, (OemDeviceNode)knownDeviceNode, nodeAndPortMemory);
            }
            else if (knownDeviceNode is VendorDeviceNode)
            {
                model = ToModel(network, (VendorDeviceNode)knownDeviceNode, nodeAndPortMemory);
            }
            else
                throw new ArgumentException("Not a valid node", nameof(knownDeviceNode));

            model.Baseline.BackupBaseline = knownDeviceNode.Baseline?.BackupBaseline;

            return model;
        }

        /// <summary>
        /// The node is registered in nodeAndPortMemory before its ports are built, so each port
        /// converter can add itself to this node's port table. Cast requires every port under an
        /// OEM node to be an OemPort; any other port type throws InvalidCastException.
        /// </summary>
        private IOemDeviceNode ToModel(INetwork network, OemDeviceNode oemDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IOemDeviceNode model = m_oemDeviceNodeFactory.Create(oemDeviceNode.Id, network, new IOemPort[0]);
            NetworkNodeReference networkNodeReference = new NetworkNodeReference(model);
            nodeAndPortMemory.Add(oemDeviceNode.ReferenceId, networkNodeReference);
            foreach (IOemPort port in oemDeviceNode.Ports.Cast<OemPort>().Select(p => ToModel(p, networkNodeReference)))
                ((IDeviceNode)model).Ports.Add(port);
            ((IDeviceNode)model).FirmwareVersion = oemDeviceNode.FirmwareVersion;
            return model;
        }

        /// <summary>
        /// Follows the same pattern as the OEM node (register first, then convert ports), and here
        /// every port must be an UnknownPort element.
        /// </summary>
        private IUnknownDeviceNode ToModel(INetwork network, UnknownDeviceNode unknownDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IUnknownDeviceNode model = m_unknownDeviceNodeFactory.Create(unknownDeviceNode.Id, network, new IUnknownPort[0]);
            NetworkNodeReference networkNodeReference = new NetworkNodeReference(model);
            nodeAndPortMemory.Add(unknownDeviceNode.ReferenceId, networkNodeReference);
            foreach (IUnknownPort port in unknownDeviceNode.Ports.Cast<UnknownPort>().Select(p => ToModel(p, networkNodeReference)))
                ((IDeviceNode)model).Ports.Add(port);
            ((IDeviceNode)model).FirmwareVersion = unknownDeviceNode.FirmwareVersion;
            return model;
        }

        /// <summary>
        /// A vendor node may mix port kinds. OfType takes the vendor ports first and the unknown
        /// ports second, so after loading all vendor ports come before the unknown ones whatever
        /// their order in the file, and ports of any other type are skipped.
        /// </summary>
        private IVendorDeviceNode ToModel(INetwork network, VendorDeviceNode vendorDeviceNode, IDictionary<int, NetworkNodeReference> nodeAndPortMemory)
        {
            IVendorDeviceNode model = m_vendorDeviceNodeFactory.Create(vendorDeviceNode.Id, network, new IVendorPort[0]);
            NetworkNodeReference networkNodeReference = new NetworkNodeReference(model);
            nodeAndPortMemory.Add(vendorDeviceNode.ReferenceId, networkNodeReference);

            // Vendor port names are parsed with the firmware version read from the file, because
            // the model node's FirmwareVersion is only set further down.
            foreach (IVendorPort port in vendorDeviceNode.Ports.OfType<VendorPort>().Select(p => ToModel(p, networkNodeReference, vendorDeviceNode.FirmwareVersion)))
                ((IDeviceNode)model).Ports.Add(port);

            foreach (IUnknownPort port in vendorDeviceNode.Ports.OfType<UnknownPort>().Select(p => ToModel(p, networkNodeReference)))
                ((IDeviceNode)model).Ports.Add(port);

            ((IDeviceNode)model).FirmwareVersion = vendorDeviceNode.FirmwareVersion;
            // The backup firmware version and FRNT mode exist only on vendor nodes.
            model.FirmwareBackupVersion = vendorDeviceNode.FirmwareBackupVersion;
            model.FRNTMode = vendorDeviceNode.FRNTMode;

            return model;
        }

        /// <summary>
        /// OEM ports always get a SingleGenericPortName built from type and name. The port is added
        /// to its node's table under its ReferenceId; a duplicate id within one node throws, while
        /// the same id on different nodes is allowed.
        /// </summary>
        private IOemPort ToModel(OemPort port, NetworkNodeReference networkNodeReference)
        {
            IOemPort model = m_oemPortFactory.Create(new SingleGenericPortName(port.Type, port.Name), port.Type, new DorroZa.Common.LldpPortId(port.PortId.Type, port.PortId.Value), port.PortNumber, port.IsManuallyAdded, port.PhysicalLayer, port.InterfaceIndex);
            networkNodeReference.PortReferences.Add(port.ReferenceId, model);
            return model;
        }

        /// <summary>
        /// A null name in the file becomes a null port name rather than a wrapped one. PortId is
        /// read unconditionally, so its element must be present.
        /// </summary>
        private IUnknownPort ToModel(UnknownPort port, NetworkNodeReference networkNodeReference)
        {
            IUnknownPort model = m_unknownPortFactory.Create(port.Name == null ? null : new SingleGenericPortName(port.Type, port.Name), port.Type, new DorroZa.Common.LldpPortId(port.PortId.Type, port.PortId.Value), port.PortNumber, port.IsManuallyAdded, port.PhysicalLayer, port.InterfaceIndex);
            networkNodeReference.PortReferences.Add(port.ReferenceId, model);
            return model;
        }

        /// <summary>
        /// The name is parsed by PortNameParser as an Ethernet port for the given firmware version
        /// instead of being wrapped as a generic name. This factory takes IsManuallyAdded before
        /// PortNumber, the reverse of the OEM and unknown port factories.
        /// </summary>
        private IVendorPort ToModel(VendorPort port, NetworkNodeReference networkNodeReference, DorroZa.Common.Version osVersion)
        {
            IVendorPort model = m_vendorPortFactory.Create(
                PortNameParser.ParseSingleTaldeVikPort(port.Name, PortType.Ethernet, osVersion), 
                port.Type, 
                new DorroZa.Common.LldpPortId(port.PortId.Type, port.PortId.Value), 
                port.IsManuallyAdded,
                port.PortNumber, 
                port.PhysicalLayer, 
                port.InterfaceIndex);
            networkNodeReference.PortReferences.Add(port.ReferenceId, model);
            return model;
        }

        /// <summary>
        /// BackupSchedule, FirmwareUpgradeSettings and AlarmMonitoring are read without null
        /// checks, so they must be present whenever a settings element is. Syslog settings are not
        /// read from the file: they are fixed to disabled with 2000 retained lines, the same as the
        /// no-settings default, and the refresh interval is cast to decimal.
        /// </summary>
        private IProjectSettings ToModel(ProjectSettings projectSettings)
        {
            return new DorroZa.Common.ProjectSettings(
                projectSettings.SnmpReadCommunity == null ? null : m_stringEncryptor.Decrypt(projectSettings.SnmpReadCommunity),
                projectSettings.AutoUpdateSNMP,
                projectSettings.BackupSchedule.StartTime,
                projectSettings.BackupSchedule.Periodicity,
                projectSettings.BackupSchedule.Enabled,
                ToModel(projectSettings.FirmwareUpgradeSettings),
                projectSettings.ShowHostnameAndLocation,
                (decimal)projectSettings.SnmpAutoRefreshInterval,
                ToModel(projectSettings.AlarmMonitoring),
                projectSettings.AutoDiscoverUnits,
                new SyslogSettings { IsEnabled = false, LineRetainCount = 2000 });
        }

        /// <summary>
        /// Copies the alarm flags and cache expiration time, and converts the nested event logging
        /// settings, which must be present.
        /// </summary>
        private DorroZa.Common.AlarmMonitoringSettings ToModel(AlarmMonitoringSettings firmwareUpgradeSettings)
        {
            return new DorroZa.Common.AlarmMonitoringSettings
            {
                CacheExpirationTime = firmwareUpgradeSettings.CacheExpirationTime,
                Enabled = firmwareUpgradeSettings.Enabled,
                ShouldCombineLinkAndFrntDownAlarms = firmwareUpgradeSettings.ShouldCombineLinkAndFrntDownAlarms,
                EventLogging = ToModel(firmwareUpgradeSettings.EventLogging)
            };
        }

        /// <summary>
        /// Event logging enablement, export directory and lines per CSV file map one to one.
        /// </summary>
        private DorroZa.Common.AlarmMonitoringSettings.EventLoggingSettings ToModel(EventLoggingSettings firmwareUpgradeSettings)
        {
            return new DorroZa.Common.AlarmMonitoringSettings.EventLoggingSettings
            {
                Enabled = firmwareUpgradeSettings.Enabled,
                ExportDirectoryPath = firmwareUpgradeSettings.ExportDirectoryPath,
                LinesPerCsvFile = firmwareUpgradeSettings.LinesPerCsvFile
            };
        }

        /// <summary>
        /// Retry count and network stabilization time go straight to the common constructor.
        /// </summary>
        private DorroZa.Common.FirmwareUpgradeSettings ToModel(FirmwareUpgradeSettings firmwareUpgradeSettings)
        {
            return new DorroZa.Common.FirmwareUpgradeSettings(firmwareUpgradeSettings.RetryCount, firmwareUpgradeSettings.NetworkStabilizationTime);
        }
    }
}
