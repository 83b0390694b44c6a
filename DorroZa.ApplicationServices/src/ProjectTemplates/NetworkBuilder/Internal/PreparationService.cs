/*
 * Builds a new project from a live network reached through one adapter. It starts listening for an
 * LLDP frame and scans devices by IP config, failing if the count differs from the expected one.
 * It then resets addresses, waits, rescans and queries each device's details and ports to create
 * vendor device nodes. Next it reads each device's LLDP connections and applies them to the
 * physical network. Finally the frame's chassis and port IDs pick the switch port the scanning
 * station hangs off, and a station node is connected there; any exception closes the new project
 * and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using DorroZa.Services;
using DorroZa.DataAccess.Projects.Service;
using IPort = DorroZa.Models.PhysicalNetwork.IPort;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    /// <summary>
    /// Holds only the readonly collaborators set in the constructor; each call to Prepare works on
    /// its own new project.
    /// </summary>
    public class PreparationService : IPreparationService
    {
        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter, and the checks all run before any field is assigned.
        /// </summary>
        public PreparationService(
            IDeviceScanner deviceScanner,
            IAddressResetterService addressResetterService,
            IProjectService projectService,
            IVendorDeviceNodeFactory vendorDeviceNodeFactory,
            IDeviceQuery deviceQuery,
            IVendorPortFactory vendorPortFactory,
            IConnectionApplicator connectionApplicator,
            IDorroZaNodeFactory dorroZaNodeFactory,
            IDorroZaConnectionFactory dorroZaConnectionFactory,
            ILldpListener lldpListener,
            ILog log, IThreadControl threadControl)
        {
            if (deviceScanner == null)
            {
                throw new ArgumentNullException("deviceScanner");
            }
            if (addressResetterService == null)
            {
                throw new ArgumentNullException("addressResetterService");
            }
            if (projectService == null)
            {
                throw new ArgumentNullException("projectService");
            }
            if (vendorDeviceNodeFactory == null)
            {
                throw new ArgumentNullException("vendorDeviceNodeFactory");
            }
            if (deviceQuery == null)
            {
                throw new ArgumentNullException("deviceQuery");
            }
            if (vendorPortFactory == null)
            {
                throw new ArgumentNullException("vendorPortFactory");
            }
            if (connectionApplicator == null)
            {
                throw new ArgumentNullException("connectionApplicator");
            }
            if (dorroZaNodeFactory == null)
            {
                throw new ArgumentNullException("dorroZaNodeFactory");
            }
            if (dorroZaConnectionFactory == null)
            {
                throw new ArgumentNullException("dorroZaConnectionFactory");
            }
            if (lldpListener == null)
            {
                throw new ArgumentNullException("lldpListener");
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (threadControl == null)
            {
                throw new ArgumentNullException("threadControl");
            }
            m_deviceScanner = deviceScanner;
            m_addressResetterService = addressResetterService;
            m_projectService = projectService;
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            m_deviceQuery = deviceQuery;
            m_vendorPortFactory = vendorPortFactory;
            m_connectionApplicator = connectionApplicator;
            m_dorroZaNodeFactory = dorroZaNodeFactory;
            m_dorroZaConnectionFactory = dorroZaConnectionFactory;
            m_lldpListener = lldpListener;
            m_log = log;
            m_threadControl = threadControl;
        }

        /// <summary>
        /// Returns the populated project, or closes it and rethrows if any step fails, so a caller
        /// never receives a half-built project.
        /// </summary>
        public IProject Prepare(string snmpReadCommunity, IProjectTemplate template, INetworkAdapter networkAdapter,
            int numberOfExpectedDevices, Action<string> statusCallback, CancellationToken cancellationToken)
        {
            // The project is created before the try block so the catch can close it whatever step
            // fails.
            var newNetwork = m_projectService.New();
            try
            {
                // The listener task is started first, so it runs during the long scan, reset and
                // settle steps; it is only awaited much later.
                var lldpListener = m_lldpListener.ListenForFrameOnInterface(networkAdapter.MacAddress,
                    cancellationToken);

                // The returned sequence is lazy, so no detail-scan task exists yet at this point.
                var deviceScans = ScanAndPossiblyResetDeviceAddresses(newNetwork, template, networkAdapter,
                    numberOfExpectedDevices,
                    statusCallback, snmpReadCommunity, cancellationToken);

                // Each task is created only when the loop reaches it, and Result blocks before the
                // next one is made, so device detail scans run one after another. A failure inside
                // a task surfaces here as an AggregateException.
                foreach (var device in deviceScans)
                {
                    newNetwork.PhysicalNetwork.AddOrUpdateNode(device.Result, true);
                }

                // Also lazy: ToDictionary enumerates the tasks and reads each Result in turn. The
                // service-level connection items are converted to model items before being
                // applied, keyed by device node.
                var deviceConnections = ScanConnections(newNetwork.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>(), snmpReadCommunity, cancellationToken);
                m_connectionApplicator.ApplyConnectionsOnNetwork(newNetwork.PhysicalNetwork, deviceConnections.ToDictionary(ci => (IDeviceNode)ci.Result.Key, ci => (IList<Models.PhysicalNetwork.LldpConnectionItem>)ci.Result.Value.Select(c => c.ToModel()).ToList()));
                // Result blocks until the listener task finishes, which can be long after the
                // scans if no frame has arrived yet.
                statusCallback("Waiting for LLDP frame to arrive...");
                var lldpInformation = lldpListener.Result;
                // The device that sent the frame is the adapter's direct neighbour; it is found by
                // matching its scanned LLDP chassis ID.
                var scannerStation = newNetwork.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>()
                    .FirstOrDefault(d => d.ChassisId == lldpInformation.ChassisId);
                // A frame from a device that was not scanned cannot be placed in the network, so
                // this is logged and thrown; the catch then closes the project.
                if (scannerStation == null)
                {
                    m_log.Error($"Reported neighbour's chassis ID is {lldpInformation.ChassisId}, but is not found among the scanned devices.");
                    throw new ApplicationException(
                        $"Reported neighbour's chassis ID is {lldpInformation.ChassisId}, but is not found among the scanned devices.");
                }
                // The frame's port ID names the neighbour's port facing this station; it must be
                // one of the ports read for that device.
                var scannerPort = scannerStation.Ports.FirstOrDefault(p => p.PortId == lldpInformation.PortId);
                if (scannerPort == null)
                {
                    m_log.Error($"Reported neighbour's port ID is {lldpInformation.PortId}, but is not found to be associated with the scanned device.");
                    throw new ApplicationException(
                        $"Reported neighbour's port ID is {lldpInformation.PortId}, but is not found to be associated with the scanned device.");
                }
                IDorroZaNode nodeForThisStation = m_dorroZaNodeFactory.Create(newNetwork.PhysicalNetwork);
                // The node returned as ResultingNode is kept, so the connection below refers to
                // the node as held by the network.
                nodeForThisStation =
                    (IDorroZaNode) newNetwork.PhysicalNetwork.AddOrUpdateNode(nodeForThisStation, true).ResultingNode;
                newNetwork.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(nodeForThisStation,
                    scannerStation,
                    scannerPort));

                return newNetwork;
            }
            catch
            {
                // Runs for every exception, including cancellation; the bare throw keeps the
                // original stack trace.
                m_projectService.Close(newNetwork);
                throw;
            }
        }

        /// <summary>
        /// Order is fixed: scan, check count, reset addresses, wait 45 seconds, rescan, then build
        /// detail tasks from the rescanned devices. For example, if 5 devices are expected but 4
        /// answer, an ArgumentException is thrown before any address is reset.
        /// </summary>
        private IEnumerable<Task<IVendorDeviceNode>> ScanAndPossiblyResetDeviceAddresses(IProject project,
            IProjectTemplate template,
            INetworkAdapter networkAdapter,
            int numberOfExpectedDevices, Action<string> statusCallback,
            string snmpReadCommunity,
            CancellationToken cancellationToken)
        {
            // Only the adapter's first CIDR address is used; First throws if the adapter has none.
            var interfaceAddress = networkAdapter.CidrAddresses.First();
            statusCallback("Scanning devices...");
            IpConfigScannedDevice[] scannedDevices =
                m_deviceScanner.IpConfigScan(interfaceAddress.IpAddress).ToArray();
            if (scannedDevices.Length != numberOfExpectedDevices)
            {
                m_log.Error("Number of devices in network does not match the number in the template\r\n\r\n" + $"Expected {numberOfExpectedDevices} devices\r\n" +
                    $"Found {scannedDevices.Length} devices");
                throw new ArgumentException(
                    "Number of devices in network does not match the number in the template\r\n\r\n" + $"Expected {numberOfExpectedDevices} devices\r\n" +
                    $"Found {scannedDevices.Length} devices");
            }

            statusCallback("Setting unique IP addresses...");
            // Gets both scan lists' source data: the devices found before reset, together with the
            // template and adapter.
            m_addressResetterService.GenerateAndSetAddresses(
                template,
                scannedDevices,
                networkAdapter, statusCallback);

            statusCallback("Waiting for devices to settle...");
            // The cancellation token is passed along with the fixed 45-second wait.
            m_threadControl.Sleep(TimeSpan.FromSeconds(45), cancellationToken);
            statusCallback("Rescanning devices...");
            // The rescan is needed because addresses just changed; the detail tasks use the new
            // IPs. The rescanned count is not compared again.
            scannedDevices = m_deviceScanner.IpConfigScan(interfaceAddress.IpAddress).ToArray();

            statusCallback("Scanning device details...");

            // Select defers work: a task is started only when the caller enumerates this item.
            return
                scannedDevices.Select(
                    d => ScanDetailsAndCreateVendorDeviceNodeAsync(project, networkAdapter, d, snmpReadCommunity, cancellationToken));
        }

        /// <summary>
        /// Pairs each device with the LLDP connections read from its IP address, one Task.Run per
        /// device, created lazily as the sequence is enumerated.
        /// </summary>
        private IEnumerable<Task<KeyValuePair<IVendorDeviceNode, IList<Services.LldpConnectionItem>>>> ScanConnections(IEnumerable<IVendorDeviceNode> devices, string snmpReadCommunity,
             CancellationToken cancellationToken)
        {
            return devices.Select(device => Task.Run(() => new KeyValuePair<IVendorDeviceNode, IList<Services.LldpConnectionItem>>(device, m_deviceQuery.GetConnections(snmpReadCommunity, device.IPAddress, cancellationToken)), cancellationToken));
        }

        /// <summary>
        /// The port query needs the firmware version and model from the detail query, so the two
        /// calls run in this order inside one background task.
        /// </summary>
        private Task<IVendorDeviceNode> ScanDetailsAndCreateVendorDeviceNodeAsync(IProject project, INetworkAdapter networkAdapter,
            IpConfigScannedDevice ipConfigScannedDevice, string snmpReadCommunity, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var deviceDetails = m_deviceQuery.GetBasicUnitData(ipConfigScannedDevice.IP, snmpReadCommunity, cancellationToken);
                var ports = m_deviceScanner.GetPorts(DeviceReference.From(default(Guid), ipConfigScannedDevice.IP, snmpReadCommunity: snmpReadCommunity,
                    firmwareVersion: deviceDetails.FirmwareVersion,
                    model: deviceDetails.Model), cancellationToken).ToArray();
                return MakeDevice(project, ipConfigScannedDevice, deviceDetails, ports,
                    networkAdapter.CidrAddresses.First());
            }, cancellationToken);
        }

        /// <summary>
        /// Copies scanned details onto a new vendor node. ScannedNetwork and ScannedNetworkMask
        /// come from the adapter's address, while Netmask is the device's own, so the two can
        /// differ.
        /// </summary>
        private IVendorDeviceNode MakeDevice(IProject project, IpConfigScannedDevice d, DeviceDetails deviceDetails, Services.Port[] ports, CidrAddress interfaceAddress)
        {
            var vendorDeviceNode = m_vendorDeviceNodeFactory.Create(project.PhysicalNetwork, ports.Select(MakePort).ToList());
            // The IP comes from the IP config scan, not from the detail query.
            vendorDeviceNode.IPAddress = d.IP;
            vendorDeviceNode.ScannedNetwork = interfaceAddress.NetworkAddress.IpAddress;
            vendorDeviceNode.ScannedNetworkMask = interfaceAddress.Netmask;
            vendorDeviceNode.Location = deviceDetails.Location;
            vendorDeviceNode.Hostname = deviceDetails.Hostname;
            vendorDeviceNode.Netmask = deviceDetails.Netmask;
            vendorDeviceNode.ChassisId = deviceDetails.LldpChassisId;
            vendorDeviceNode.AvailableMemory = deviceDetails.AvailableMemory;
            vendorDeviceNode.CpuUsage1 = deviceDetails.CpuUsage1;
            vendorDeviceNode.CpuUsage5 = deviceDetails.CpuUsage5;
            vendorDeviceNode.CpuUsage15 = deviceDetails.CpuUsage15;
            vendorDeviceNode.FRNTMode = deviceDetails.FrntMode;
            vendorDeviceNode.DefaultGateway = deviceDetails.DefaultGateway;
            vendorDeviceNode.Model = deviceDetails.Model;
            vendorDeviceNode.SerialNumber = deviceDetails.SerialNumber;
            vendorDeviceNode.ChassisTemperature = deviceDetails.ChassisTemperature;
            vendorDeviceNode.SystemUptime = deviceDetails.SystemUptime;
            vendorDeviceNode.FirmwareVersion = deviceDetails.FirmwareVersion;
            vendorDeviceNode.FirmwareBackupVersion = deviceDetails.FirmwareBackupVersion;
            vendorDeviceNode.Family = deviceDetails.Family;

            // VLAN IDs are added one at a time into the collection the factory created on the
            // node.
            foreach (var vlanId in deviceDetails.VlanIds)
            {
                vendorDeviceNode.VlanIds.Add(vlanId);
            }
            return vendorDeviceNode;
        }

        /// <summary>
        /// Maps one service port onto a vendor port, passing the scanned name, type, ID, number,
        /// physical layer and interface index straight through.
        /// </summary>
        private IVendorPort MakePort(Services.Port port)
        {
            return m_vendorPortFactory.Create(port.PortName, port.PortType, port.PortId, false, port.PortNumber, port.PhysicalLayer, port.InterfaceIndex);
        }

        /// <summary>
        /// All fields are assigned once in the constructor and are never null after it returns.
        /// </summary>
        private readonly IDeviceScanner m_deviceScanner;
        private readonly IAddressResetterService m_addressResetterService;
        private readonly IProjectService m_projectService;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IDeviceQuery m_deviceQuery;
        private readonly IVendorPortFactory m_vendorPortFactory;
        private readonly IConnectionApplicator m_connectionApplicator;
        private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
        private readonly ILldpListener m_lldpListener;
        private readonly ILog m_log;
        private readonly IThreadControl m_threadControl;
    }
}
