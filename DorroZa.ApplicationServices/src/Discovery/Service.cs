/*
 * Discovers network nodes with three scans (IP configuration frames, ICMP pings and SD/MDNS) and
 * merges the results into an INetwork. Each public scan builds a scan delegate and passes it to
 * PerformScanTask. That method first resets SNMP reachability for the devices the scan covers and
 * clears newly-detected tags, then runs the scan and continues on the UI task scheduler. On
 * success the found nodes are added or updated in the network, new devices are tagged, a message
 * is sent, and an SNMP refresh runs before the returned task completes. Each MakeDevice overload
 * turns one scan record into a vendor, unknown or host node by matching MAC text against the
 * vendor's native MAC prefixes.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Discovery.SdMdns;
using IDeviceScanner = DorroZa.Services.IDeviceScanner;
using ISnmpService = DorroZa.ApplicationServices.Snmp.IService;

using VendorBranding;

namespace DorroZa.ApplicationServices.Discovery
{
    public class Service : IService
    {
        /// <summary>
        /// Batch size for the ICMP scan: each IcmpScan call receives at most this many addresses,
        /// and the same number is used to compute progress.
        /// </summary>
        private const int MaxConcurrentPings = 64;

        public Service(
            IDeviceScanner deviceScanner,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IVendor vendor,
            IVendorDeviceNodeFactory vendorDeviceNodeFactory,
            IUnknownDeviceNodeFactory unknownDeviceNodeFactory,
            IDorroZaNodeFactory dorroZaNodeFactory,
            ISnmpService snmpService,
            ILocalInterface localInterfaceService,
            DorroZa.Services.Discovery.SdMdns.IDeviceScanner sdMdnsDeviceScanner,
            IStatusReporter statusReporter,
            IMessenger messenger)
        {
            if (deviceScanner == null)
                throw new ArgumentNullException("deviceScanner");
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");
            if (vendor == null)
                throw new ArgumentNullException("vendor");
            if (vendorDeviceNodeFactory == null)
                throw new ArgumentNullException("vendorDeviceNodeFactory");
            if (unknownDeviceNodeFactory == null)
                throw new ArgumentNullException("unknownDeviceNodeFactory");
            if (dorroZaNodeFactory == null)
                throw new ArgumentNullException("dorroZaNodeFactory");
            if (snmpService == null)
                throw new ArgumentNullException("snmpService");
            if (localInterfaceService == null)
                throw new ArgumentNullException("localInterfaceService");
            if (sdMdnsDeviceScanner == null)
                throw new ArgumentNullException("sdMdnsDeviceScanner");
            if (statusReporter == null)
                throw new ArgumentNullException("statusReporter");
            if (messenger == null)
                throw new ArgumentNullException("messenger");

            m_deviceScanner = deviceScanner;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_vendor = vendor;
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
            m_dorroZaNodeFactory = dorroZaNodeFactory;
            m_snmpService = snmpService;
            m_localInterfaceService = localInterfaceService;
            m_sdMdnsDeviceScanner = sdMdnsDeviceScanner;
            m_statusReporter = statusReporter;
            m_messenger = messenger;
        }

        public Task<IReadOnlyList<INetworkNode>> ScanIpConfig(
            INetwork network,
            CidrAddress interfaceAddress,
            CancellationToken cancellationToken)
        {
            m_statusReporter.ReportProgress(new StatusProgressEvent("Scanning network using IPconfig"));

            // The scan runs on the thread pool. The local host node from the DorroZa factory is
            // appended to the scanned devices. The selector limits the SNMP reset to devices whose
            // address lies inside the scanned interface subnet.
            return PerformScanTask(
                network,
                () => Task.Run<IReadOnlyList<INetworkNode>>(() =>
                    m_deviceScanner.IpConfigScan(interfaceAddress.IpAddress)
                        .Select(d => MakeDevice(network, d, interfaceAddress))
                            .Concat<INetworkNode>(m_dorroZaNodeFactory.Create(network))
                                .ToList(),
                        cancellationToken),
                node => interfaceAddress.Includes(node.IPAddress),
                cancellationToken);
        }

        INetworkNode MakeDevice(INetwork network, IpConfigScannedDevice d, CidrAddress interfaceAddress)
        {
            // Check if vendor MAC prefix is found in the chassis ID.
            // This is a heuristic. EXT frames do not contain which vendor the device is made by.
            string macAddressAsText = d.LldpChassisId.Type == LldpChassisIdType.MacAddress ? d.LldpChassisId.Value : "";

            // Matching is case-insensitive. A device whose chassis ID is not a MAC address is
            // checked against an empty string, so its outcome depends only on the prefixes
            // themselves.
            IDeviceNode device = m_vendor.Devices.NativeMacPrefixes.Any(
                    prefix => macAddressAsText.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                ? (IDeviceNode)m_vendorDeviceNodeFactory.Create(network, new IVendorPort[0])
                : m_unknownDeviceNodeFactory.Create(network, new IUnknownPort[0]);
            device.IPAddress = d.IP;
            device.ChassisId = d.LldpChassisId;
            device.Netmask = d.Netmask;
            device.FirmwareVersion = d.Firmware;
            device.Family = d.Family;
            // The node records the scanned interface's network address and mask, not its own.
            device.ScannedNetwork = interfaceAddress.NetworkAddress.IpAddress;
            device.ScannedNetworkMask = interfaceAddress.Netmask;
            return device;
        }

        public Task<IReadOnlyList<INetworkNode>> ScanIcmp(
            INetwork network,
            IEnumerable<IPAddress> addressesEnum,
            CancellationToken cancellationToken)
        {
            // A range is kept as-is so its length and membership can be used without listing it.
            // Any other sequence is copied into a set, which also drops duplicate addresses.
            IPAddressRange addressRange = addressesEnum as IPAddressRange;
            HashSet<IPAddress> addresses = addressRange == null ? new HashSet<IPAddress>(addressesEnum) : null;

            m_statusReporter.ReportProgress(new StatusProgressEvent("Scanning network using ICMP..."));

            return PerformScanTask(
                network,
                () => Task.Run<IReadOnlyList<INetworkNode>>(() =>
                {
                    var foundNodes = new List<INetworkNode>();
                    // Length is taken from the range if there is one, otherwise from the set.
                    // Exactly one of the two is non-null.
                    uint totalAddresses = addressRange?.Length ?? (uint)addresses.Count;
                    int totalBatches = 0;
                    foreach (IEnumerable<IPAddress> addressesBatch in ((IEnumerable<IPAddress>)addresses ?? addressRange)
                        .ChunksOf(MaxConcurrentPings))
                    {
                        // Percent is based on batches already finished. With 256 addresses,
                        // batches 0 to 3 report 100*0*64/256=0, then 25, 50 and 75, and 100 is
                        // never reported from here.
                        long progressInPercent = 100 * totalBatches * MaxConcurrentPings / totalAddresses;
                        m_statusReporter.ReportProgress(new StatusProgressEvent((int)progressInPercent, "Scanning network using ICMP..."));
                        foundNodes.AddRange(
                            m_deviceScanner.IcmpScan(addressesBatch)
                                .Select(SetScannedNetworkAddressAndMask)
                                .Select(d => MakeDevice(network, d)));
                        // Cancellation is checked only after a batch completes, so a running batch
                        // of pings always finishes and its nodes are added first. Throwing with
                        // the same token ends the Task.Run task as cancelled.
                        cancellationToken.ThrowIfCancellationRequested();
                        totalBatches++;
                    }
                    return foundNodes;
                },
                cancellationToken),
                node => addressRange?.IsMember(node.IPAddress) ?? addresses.Contains(node.IPAddress),
                cancellationToken);
        }

        private IcmpScannedDevice SetScannedNetworkAddressAndMask(IcmpScannedDevice device)
        {
            // The first local interface address whose subnet contains the device IP wins.
            // Interfaces are enumerated again for every device.
            CidrAddress interfaceCidrAddress = m_localInterfaceService.Enumerate()
                .SelectMany(i => i.Addresses)
                .FirstOrDefault(addr => addr.Includes(device.IP));

            // With no matching interface the device's scanned network fields are left as they
            // were.
            if (interfaceCidrAddress != null)
            {
                device.ScannedNetwork = interfaceCidrAddress.NetworkAddress.IpAddress;
                device.ScannedNetworkMask = interfaceCidrAddress.Netmask;
            }

            return device;
        }

        private INetworkNode MakeDevice(INetwork network, IcmpScannedDevice d)
        {
            string macAddressAsText = d.ArpMAC?.ToString() ?? "";

            // Check if device is a host
            if (m_localInterfaceService.Enumerate().Any(@interface => @interface.Addresses.Any(addr => Equals(addr.IpAddress, d.IP))))
            {
                return m_dorroZaNodeFactory.Create(network);
            }

            // Check if vendor MAC prefix is found in the MAC address
            var device = m_vendor.Devices.NativeMacPrefixes.Any(
                prefix => macAddressAsText.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                ? (IDeviceNode)m_vendorDeviceNodeFactory.Create(network, new IVendorPort[0])
                : m_unknownDeviceNodeFactory.Create(network, new IUnknownPort[0]);

            // Unlike the IP-config path, no chassis ID, netmask or firmware is set, because the
            // ICMP record supplies only IP, ARP MAC and scanned network.
            device.IPAddress = d.IP;
            device.ArpMAC = d.ArpMAC;
            device.ScannedNetwork = d.ScannedNetwork;
            device.ScannedNetworkMask = d.ScannedNetworkMask;

            return device;
        }

        public Task<IReadOnlyList<INetworkNode>> ScanMdns(
            INetwork network,
            CancellationToken cancellationToken)
        {
            m_statusReporter.ReportProgress(new StatusProgressEvent("Scanning network using SD/MDNS..."));

            return PerformScanTask(
                network,
                () => m_sdMdnsDeviceScanner.ScanAsync(cancellationToken)
                                           .ContinueWith<IReadOnlyList<INetworkNode>>((t) =>
                                                t.Result
                                                    .Select(d => MakeDevice(network, d))
                                                    .ToList<INetworkNode>(),
                                              cancellationToken),
                node => true,
                cancellationToken);
        }

        INetworkNode MakeDevice(INetwork network, ScannedDevice d)
        {
            string macAddressAsText = d.BaseMac?.ToString() ?? "";

            // Check if vendor MAC prefix is found in the MAC address
            IDeviceNode device;
            if (m_vendor.Devices.NativeMacPrefixes.Any(
                prefix => macAddressAsText.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                IVendorDeviceNode vendorDevice = m_vendorDeviceNodeFactory.Create(network, new IVendorPort[0]);
                // Only vendor nodes receive the backup firmware version. Unknown nodes get the
                // shared fields below.
                vendorDevice.FirmwareBackupVersion = d.FirmwareBackupVersion;
                device = vendorDevice;
            }
            else
            {
                device = m_unknownDeviceNodeFactory.Create(network, new IUnknownPort[0]);
            }
            device.IPAddress = d.IPAddress;
            // Without a base MAC the chassis ID is set to null, replacing any earlier value on
            // this new node.
            device.ChassisId = d.BaseMac == null ? null : LldpChassisId.MacAddress(d.BaseMac);
            device.Model = d.Model;
            device.Family = d.Family;
            device.Hostname = d.Hostname;
            device.Location = d.Location;
            device.FirmwareVersion = d.FirmwareVersion;
            return device;
        }

        private Task<IReadOnlyList<INetworkNode>> PerformScanTask(
            INetwork network,
            Func<Task<IReadOnlyList<INetworkNode>>> scanFunction,
            Func<IDeviceNode, bool> deviceSelector,
            CancellationToken cancellationToken)
        {
            // The returned task is completed only from the continuations, after the scan and the
            // SNMP refresh.
            var tcs = new TaskCompletionSource<IReadOnlyList<INetworkNode>>();

            // We must run this on the UI thread to reset the status
            PreScanProcessing(network, deviceSelector);

            // PreScanProcessing has already run on the calling thread before the scan delegate is
            // invoked.
            scanFunction()
                .ContinueWith(
                    (t) =>
                    {
                        // The null progress report is sent on every path, before the outcome is
                        // decided.
                        m_statusReporter.ReportProgress(null);

                        // Handle cancellation
                        if (t.IsCanceled)
                        {
                            tcs.SetCanceled();
                            return;
                        }

                        // Handle exceptions
                        if (t.Exception != null)
                        {
                            // The whole AggregateException is stored, so awaiting callers receive
                            // the aggregate rather than its inner exception.
                            tcs.SetException(t.Exception);
                            return;
                        }

                        // Handle potential cancellation
                        if (cancellationToken.IsCancellationRequested)
                        {
                            tcs.SetCanceled();
                            return;
                        }

                        PostScanProcessing(network, t.Result, tcs, cancellationToken);
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    m_uiThreadSynchronizer.UITaskScheduler);

            return tcs.Task;
        }

        private void AddDetectedNodes(INetwork network, IReadOnlyList<INetworkNode> nodes)
        {
            // Add the devices to the collection of known network nodes
            foreach (INetworkNode node in nodes)
            {
                // An existing matching node is updated rather than duplicated. Only a node newly
                // added by this call and holding a device gets the newly-detected tag.
                AddOrUpdateNodeResult result = network.AddOrUpdateNode(node, true);
                if (result.NewNodeWasAdded && result.ResultingNode is IDeviceNode)
                {
                    ((IDeviceNode)result.ResultingNode).GetAttachedObject<ITagHolder>().AddTag(CommonTags.NewlyDetected);
                }
            }

            // The message is sent once per scan, even when no nodes were found.
            m_messenger.Send(new NewDevicesFoundMessage());
        }

        private void ClearNewlyDetectedStatus(INetwork network)
        {
            // Tags from earlier scans are removed from every device in the network, so after a
            // scan only devices first added by that scan carry the tag.
            foreach (IDeviceNode node in network.Nodes.OfType<IDeviceNode>())
                node.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.NewlyDetected);
        }

        private void ResetSnmpReachableStatus(INetwork network, Func<IDeviceNode, bool> deviceSelector)
        {
            // Set all known devices as non-reachable initially
            foreach (IDeviceNode node in network.Nodes.OfType<IDeviceNode>().Where(deviceSelector))
                node.SNMPReachable = node.SNMPReachable == AccessibilityState.Unknown ? AccessibilityState.Inaccessible : node.SNMPReachable;
        }

        private void PreScanProcessing(INetwork network, Func<IDeviceNode, bool> deviceSelector)
        {
            // Both steps run before the scan starts, so the tags and the SNMP state reflect only
            // the coming scan.
            ResetSnmpReachableStatus(network, deviceSelector);
            ClearNewlyDetectedStatus(network);
        }

        private void PostScanProcessing(
            INetwork network,
            IReadOnlyList<INetworkNode> foundNodes,
            TaskCompletionSource<IReadOnlyList<INetworkNode>> tcs,
            CancellationToken cancellationToken)
        {
            // Nodes are added before the SNMP refresh, so the refresh runs with them already in
            // the network. Only device nodes from the found list are refreshed.
            AddDetectedNodes(network, foundNodes);

            m_snmpService.Refresh(network, foundNodes.OfType<IDeviceNode>(), cancellationToken)
                .ContinueWith(
                    (t) =>
                    {
                        // Handle cancellation
                        if (t.IsCanceled)
                        {
                            tcs.SetCanceled();
                            return;
                        }

                        // Handle exceptions
                        if (t.Exception != null)
                        {
                            tcs.SetException(t.Exception);
                            return;
                        }

                        // The result is the list the scan produced, not the network's resulting
                        // nodes, which can be different instances when an existing node was
                        // updated.
                        tcs.SetResult(foundNodes);
                    },
                    m_uiThreadSynchronizer.UITaskScheduler);
        }

        private readonly IDeviceScanner m_deviceScanner;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IVendor m_vendor;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
        private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
        private readonly ISnmpService m_snmpService;
        private readonly ILocalInterface m_localInterfaceService;
        private readonly DorroZa.Services.Discovery.SdMdns.IDeviceScanner m_sdMdnsDeviceScanner;
        private readonly IStatusReporter m_statusReporter;
        private readonly IMessenger m_messenger;
    }
}
