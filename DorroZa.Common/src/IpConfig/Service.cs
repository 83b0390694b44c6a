/*
 * Configures networked devices over a broadcast UDP protocol. It scans an adapter's subnet for
 * devices, reads a device's gateway, hostname and location, and writes a new address, netmask and
 * those details. Every request is broadcast to port 5097 from local port 5098. Replies are read
 * either through a plain UdpClient or, via WinPcapSocket, from packets captured on the adapter.
 * ShouldUsePcap and ShouldUsePcapForScanning choose the path for each call from the WinPcap
 * status, the adapter's BitCount and whether the adapter address includes the target. The public
 * operations run under one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using log4net;
namespace DorroZa.Common.IpConfig
{
    public class Service : IService
    {
        /// <summary>
        /// Requests go to port 5097. Every path binds 5098 locally, and that is the port where
        /// replies are received.
        /// </summary>
        const int OtnProtocolPort = 5097;
        const int OtnProtocolSourcePort = 5098;
        readonly ITimeProvider m_timeProvider;
        readonly IWinPcapService m_winPcapService;
        readonly ILog m_log;
        readonly IThreadControl m_threadControl;
        /// <summary>
        /// Serialises this instance's public operations, each of which binds local port 5098, so
        /// two of them never hold that port at once. Monitor locks are re-entrant, so
        /// SetAllVerified can call SetAll and GetDeviceDetails while already holding this lock.
        /// </summary>
        readonly object m_mutex = new object();
        public Service(ITimeProvider timeProvider,
            IWinPcapService winPcapService,
            ILog log,
            IThreadControl threadControl)
        {
            if (timeProvider == null)
                throw new ArgumentNullException("timeProvider");

            if (winPcapService == null)
                throw new ArgumentNullException("winPcapService");

            if (log == null)
                throw new ArgumentNullException("log");

            if (threadControl == null)
                throw new ArgumentNullException("threadControl");

            this.m_timeProvider = timeProvider;
            this.m_winPcapService = winPcapService;
            this.m_log = log;
            this.m_threadControl = threadControl;
        }

        /// <summary>
        /// Reports whether the capture path is available at all. When it is not, every operation
        /// uses the plain UDP path.
        /// </summary>
        public bool MayScanAnyNetwork
        {
            get { return m_winPcapService.PcapStatus == PcapStatus.Ok; }
        }

        public IList<DeviceIdentity> ScanDevices(IPAddress networkAdapterAddress, TimeSpan scanTime)
        {
            // The given address is matched against the machine's IPv4 adapters. When none matches,
            // the scan logs a warning and returns an empty array instead of throwing.
            CidrAddress cidrAddress = LookupNetworkAdapterAddress(networkAdapterAddress);

            if (cidrAddress == null)
            {
                m_log.WarnFormat("Asked to IPconfig scan with network adapter address {0}, but can't find any matching adapter!", networkAdapterAddress);
                return new DeviceIdentity[0];
            }

            lock (m_mutex)
            {
                IList<DeviceIdentity> result;

                // A scan has no single target, so the choice depends only on the adapter's own
                // address.
                if (ShouldUsePcapForScanning(cidrAddress))
                {
                    result = ScanDevicesWithPcap(cidrAddress.IpAddress, scanTime);
                }
                else
                {
                    result = ScanDevicesWithRegularUdp(cidrAddress, scanTime);
                }

                m_log.DebugFormat("Found {0} devices during and IP config scan for interface {1}:", result.Count, networkAdapterAddress);
                foreach (var deviceIdentity in result)
                {
                    m_log.DebugFormat("Device {0}: {1}", deviceIdentity.IPAddress, deviceIdentity.PhysicalAddress);
                }

                return result;
            }
        }

        public DeviceDetails GetDeviceDetails(CidrAddress interfaceAddress, IPAddress ipAddress, MacAddress mac, TimeSpan scanTime)
        {
            lock (m_mutex)
            {
                // Returns null when no GetReply arrives within scanTime or the reply cannot be
                // parsed; otherwise the details come from the first GetReply received.
                if (ShouldUsePcap(interfaceAddress, ipAddress))
                {
                    return GetDeviceDetailsWithPcap(interfaceAddress, ipAddress, mac, scanTime);
                }
                return GetDeviceDetailsWithRegularUdp(interfaceAddress, ipAddress, mac, scanTime);
            }
        }

        public void SetAll(CidrAddress interfaceAddress, IPAddress ipAddress, MacAddress mac, IPAddress newIpAddress, IPAddress newNetmask, string location, string hostname, IPAddress defaultGateway)
        {
            m_log.DebugFormat("About to set {0}, {1}, {2}, {3}, {4} on device {5}: {6} on interface {7}", newIpAddress, newNetmask, location, hostname, defaultGateway, ipAddress, mac, interfaceAddress);
            lock (m_mutex)
            {
                // Either address can force the capture path. With WinPcap Ok and an adapter of
                // BitCount 24, moving a device to an address the adapter does not include goes
                // through pcap, even when the current address is included.
                if (ShouldUsePcap(interfaceAddress, ipAddress) || ShouldUsePcap(interfaceAddress, newIpAddress))
                {
                    SetAllWithPcap(interfaceAddress, ipAddress, mac, newIpAddress, newNetmask, location, hostname, defaultGateway);
                }
                else
                {
                    SetAllWithRegularUdp(interfaceAddress, ipAddress, mac, newIpAddress, newNetmask, location, hostname, defaultGateway);
                }
            }
        }

        /// <summary>
        /// Writes the settings, then confirms them by querying the device at its new address. Each
        /// attempt waits 500 ms and then up to timeout for a reply. The loop stops at the first
        /// reply, and the third failed query raises an IOException, so at most three queries are
        /// made.
        /// </summary>
        public void SetAllVerified(CidrAddress interfaceAddress, IPAddress ipAddress, MacAddress mac, IPAddress newIpAddress, IPAddress newNetmask, string location, string hostname, IPAddress defaultGateway, TimeSpan timeout, int maxRetries)
        {
            lock (m_mutex)
            {
                SetAll(interfaceAddress, ipAddress, mac, newIpAddress, newNetmask, location, hostname, defaultGateway);

                var tries = 0;
                while (true)
                {
                    m_threadControl.Sleep(TimeSpan.FromMilliseconds(500));
                    var deviceDetails = GetDeviceDetails(interfaceAddress, newIpAddress, mac, timeout);
                    if (deviceDetails != null)
                    {
                        break;
                    }
                    tries++;
                    m_log.Debug(string.Format("Failed to verify IP address change from {0} to {1} using IP config (attempt {2} of {3})", ipAddress, newIpAddress, tries, 3));
                    if (tries > 2)
                    {
                        throw new IOException(string.Format("Could not change IP address from {0} to {1} using IP config", ipAddress, newIpAddress));
                    }
                }
            }
        }

        /// <summary>
        /// Adds one DeviceIdentity for each usable reply packet, and packets that are not a
        /// parsable Reply are ignored. Replies are not merged, so a device that answers twice
        /// appears twice.
        /// </summary>
        void HandleScanResponse(IList<DeviceIdentity> deviceIdentities, byte[] responseData)
        {
            var preamble = ParsePreamble(responseData);
            if (preamble == null || preamble.Value.Cmd != OtnHeaderPreamble.Reply)
            {
                return;
            }

            var header = ParseHeader(responseData);
            if (header != null)
            {
                var swVersion = Encoding.ASCII.GetString(header.Value.SwVersion);
                // The 4-character text "M.mm" is reshaped so Version.Parse accepts it, dropping a
                // leading zero of the minor number: "4.05" gives "4.5.x", "4.12" gives "4.12.x".
                // Strings of three characters or fewer are passed on unchanged, and text that is
                // no version gives an invalid Version.
                if (swVersion.Length > 3)
                {
                    if (swVersion[2] == '0')
                    {
                        swVersion = string.Format("{0}{1}{2}.x", swVersion[0], swVersion[1], swVersion[3]);
                    }
                    else
                    {
                        swVersion += ".x";
                    }
                }
                // The MAC and the family come from the preamble, while the address, mask and
                // version come from the full header.
                deviceIdentities.Add(new DeviceIdentity(new IPAddress(header.Value.Ip), new IPAddress(header.Value.IpMask), new System.Net.NetworkInformation.PhysicalAddress(header.Value.Preamble.Mac), Version.Parse(swVersion), MapSignatureToFamily(preamble.Value.Sign)));
            }
        }

        /// <summary>
        /// Converts the signature with HostToNetworkOrder before matching, which reverses its four
        /// bytes on a little-endian host and leaves it unchanged on a big-endian one. Several
        /// signatures share one family name, and any signature not listed gives "Unknown".
        /// </summary>
        string MapSignatureToFamily(uint signature)
        {
            switch ((UInt32)IPAddress.HostToNetworkOrder((Int32)signature))
            {
                case OtnHeaderPreamble.RF_ROUTER_STND:
                    return "RedFox";
                case OtnHeaderPreamble.GENERIC_SIGN:
                    return "Generic";
                case OtnHeaderPreamble.RF_SWITCH_STND:
                    return "RedFox";
                case OtnHeaderPreamble.DDW_225:
                case OtnHeaderPreamble.DDW_226:
                    return "Wolverine";
                case OtnHeaderPreamble.LYNX_PLUS:
                case OtnHeaderPreamble.LYNX1400_MIL:
                    return "Lynx";
                case 1098114477:
                    return "Falcon";
                case OtnHeaderPreamble.LYNX1300_STND:
                case OtnHeaderPreamble.LYNX100_VALLENOR:
                case OtnHeaderPreamble.LYNX1100_STND:
                case OtnHeaderPreamble.LYNX500_STND:
                case OtnHeaderPreamble.LYNX100_STND:
                case OtnHeaderPreamble.LYNX100_TORRIRIX:
                case OtnHeaderPreamble.LYNX1400_STND:
                    return "Lynx (Gen1)";
                case OtnHeaderPreamble.DDW_220:
                case OtnHeaderPreamble.DDW_221:
                case OtnHeaderPreamble.DDW_222:
                    return "Wolverine (Gen1)";
                case OtnHeaderPreamble.VIPER408_STND:
                case OtnHeaderPreamble.VIPER108_STND:
                    return "Viper (Gen1)";
                case OtnHeaderPreamble.ED_210:
                case OtnHeaderPreamble.ED_200:
                    return "ED-2xx";
                case OtnHeaderPreamble.RF_BOTH_STND:
                    return "RedFox";
                case 2881207553:
                case 2881207554:
                case 2881207555:
                    return "1550R-10x";
                case OtnHeaderPreamble.VIPER_12:
                    return "Viper";
                case 242725946:
                    return "R-T200";
                case OtnHeaderPreamble.LYNX400_STND:
                case OtnHeaderPreamble.LYNX300_STND:
                    return "Lynx (Gen1)";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// A null header gives null details, so a missing reply flows through to the caller as
        /// null. The gateway bytes become an IPAddress, and both text fields are cleaned by
        /// MakeString.
        /// </summary>
        DeviceDetails MakeDeviceDetails(OtnHeader2? otnHeader)
        {
            if (otnHeader == null)
            {
                return null;
            }

            var location = MakeString(otnHeader.Value.Location);
            var hostname = MakeString(otnHeader.Value.Hostname);
            var gatewayIp = new IPAddress(otnHeader.Value.GatewayIp);
            return new DeviceDetails(gatewayIp, hostname, location);
        }

        /// <summary>
        /// Broadcasts a Get for the device's address and MAC, then waits on each receive for
        /// whatever remains of scanTime. The first GetReply is returned at once, even when its body
        /// fails to parse (giving null), and its sender is not compared with the requested device.
        /// Other packets are skipped, and null after the loop means time ran out.
        /// </summary>
        OtnHeader2? GetRawDeviceDetailsWithRegularUdp(UdpClient client, CidrAddress networkAdapterCidrAddress, IPAddress ipAddress, MacAddress mac, TimeSpan scanTime)
        {
            var getData = OtnHeader.CreateGet(ipAddress, mac).ToByteArray();
            client.Send(getData, getData.Length, new IPEndPoint(networkAdapterCidrAddress.BroadcastAddress, OtnProtocolPort));

            var startTime = m_timeProvider.UtcNow;
            while (m_timeProvider.UtcNow - startTime < scanTime)
            {
                IPEndPoint sender = null;
                var beginReceive = client.BeginReceive(null, null);
                var waitTime = scanTime - (m_timeProvider.UtcNow - startTime);
                // The clamp is needed because the clock can pass the deadline between the loop
                // test and this line, and WaitOne rejects every negative span other than -1 ms.
                if (waitTime < TimeSpan.Zero)
                    waitTime = TimeSpan.Zero;
                if (beginReceive.AsyncWaitHandle.WaitOne(waitTime))
                {
                    var data = client.EndReceive(beginReceive, ref sender);
                    var preamble = ParsePreamble(data);
                    if (preamble != null && preamble.Value.Cmd == OtnHeaderPreamble.GetReply)
                    {
                        return ParseHeader2(data);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Cuts the fixed-size field at the first NUL, removes control characters, then trims.
        /// Bytes for " Lab 1\r\n" followed by NUL padding give "Lab 1"; bytes above 127 decode as
        /// '?'.
        /// </summary>
        string MakeString(IEnumerable<byte> asciiArray)
        {
            var bytes = asciiArray.TakeWhile(b => b != 0).ToArray();
            var text = Encoding.ASCII.GetString(bytes);
            var chars = text
                .Where(ch => !char.IsControl(ch))
                .ToArray();
            return new string(chars).Trim();
        }

        /// <summary>
        /// Any exception from Create becomes null, here and in the two header parsers below. This
        /// lets the receive loops skip malformed or foreign packets instead of aborting.
        /// </summary>
        OtnHeaderPreamble? ParsePreamble(byte[] data)
        {
            try
            {
                return OtnHeaderPreamble.Create(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        OtnHeader? ParseHeader(byte[] data)
        {
            try
            {
                return OtnHeader.Create(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        OtnHeader2? ParseHeader2(byte[] data)
        {
            try
            {
                return OtnHeader2.Create(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the IPv4 unicast addresses of every local interface, building a CidrAddress from
        /// each address and its IPv4 mask. It returns the first one that includes the given
        /// address, or null when none does.
        /// </summary>
        CidrAddress LookupNetworkAdapterAddress(IPAddress address)
        {
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(@interface =>
                    @interface.GetIPProperties().UnicastAddresses
                        .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(ua => new CidrAddress(ua.Address, ua.IPv4Mask)))
                .FirstOrDefault(addr => addr.Includes(address));
        }

        /// <summary>
        /// With WinPcap Ok, pcap is used whenever BitCount is anything but 24, for example 16 or
        /// 23.
        /// </summary>
        bool ShouldUsePcapForScanning(CidrAddress interfaceAddress)
        {
            if (m_winPcapService.PcapStatus != PcapStatus.Ok)
            {
                return false;
            }
            return interfaceAddress.BitCount != 24;
        }

        /// <summary>
        /// Adds a target test to the scanning rule: with WinPcap Ok, an adapter of BitCount 24
        /// still takes pcap when its address does not include the target.
        /// </summary>
        bool ShouldUsePcap(CidrAddress interfaceAddress, IPAddress targetAddress)
        {
            if (m_winPcapService.PcapStatus != PcapStatus.Ok)
            {
                return false;
            }
            return interfaceAddress.BitCount != 24 || !interfaceAddress.Includes(targetAddress);
        }

        /// <summary>
        /// Binds local port 5098 for the whole scan and broadcasts one request carrying the
        /// adapter's address. It then collects every reply until scanTime has passed, so the scan
        /// always lasts the full scanTime, however early replies arrive.
        /// </summary>
        IList<DeviceIdentity> ScanDevicesWithRegularUdp(CidrAddress networkAdapterAddress, TimeSpan scanTime)
        {
            using (var udpClient = new UdpClient(OtnProtocolSourcePort))
            {
                var scanData = OtnHeader.CreateRequest(networkAdapterAddress.IpAddress).ToByteArray();

                udpClient.Send(scanData, scanData.Length, new IPEndPoint(networkAdapterAddress.BroadcastAddress, OtnProtocolPort));

                var deviceIdentities = new List<DeviceIdentity>();
                var startTime = m_timeProvider.UtcNow;
                while (m_timeProvider.UtcNow - startTime < scanTime)
                {
                    IPEndPoint sender = null;
                    var beginReceive = udpClient.BeginReceive(null, null);
                    var waitTime = scanTime - (m_timeProvider.UtcNow - startTime);
                    if (waitTime < TimeSpan.Zero)
                        waitTime = TimeSpan.Zero;
                    if (beginReceive.AsyncWaitHandle.WaitOne(waitTime))
                    {
                        var data = udpClient.EndReceive(beginReceive, ref sender);
                        HandleScanResponse(deviceIdentities, data);
                    }
                }

                return deviceIdentities;
            }
        }

        DeviceDetails GetDeviceDetailsWithRegularUdp(CidrAddress networkAdapterCidrAddress, IPAddress ipAddress, MacAddress mac, TimeSpan scanTime)
        {
            using (var client = new UdpClient(OtnProtocolSourcePort))
            {
                return MakeDeviceDetails(GetRawDeviceDetailsWithRegularUdp(client, networkAdapterCidrAddress, ipAddress, mac, scanTime));
            }
        }

        public void SetAllWithRegularUdp(CidrAddress networkAdapterCidrAddress, IPAddress ipAddress, MacAddress mac, IPAddress newIpAddress, IPAddress newNetmask, string location, string hostname, IPAddress defaultGateway)
        {
            using (var client = new UdpClient(OtnProtocolSourcePort))
            {
                // The address packet is sent before the details packet, both to the adapter's
                // broadcast address, and no reply is awaited. This public method does not take
                // m_mutex itself; only calls made through SetAll are serialised.
                var setIpData = OtnHeader.CreateSetIp(mac, newIpAddress, newNetmask).ToByteArray();
                client.Send(setIpData, setIpData.Length, new IPEndPoint(networkAdapterCidrAddress.BroadcastAddress, OtnProtocolPort));

                // A null gateway is sent as 0.0.0.0.
                var setDetailData = OtnHeader2.CreateSet(mac, hostname, defaultGateway ?? IPAddress.Parse("0.0.0.0"), location).ToByteArray();
                client.Send(setDetailData, setDetailData.Length, new IPEndPoint(networkAdapterCidrAddress.BroadcastAddress, OtnProtocolPort));
            }
        }

        IList<DeviceIdentity> ScanDevicesWithPcap(IPAddress networkAdapterAddress, TimeSpan scanTime)
        {
            using (var socket = new WinPcapSocket(m_winPcapService))
            {
                // Picks the pcap interface that carries the adapter's address; First throws
                // InvalidOperationException when none does.
                var interfaceForIp = m_winPcapService.NetworkInterfaces.First(ni => ni.Device.Addresses.Any(a => object.Equals(a.Addr.ipAddress, networkAdapterAddress)));
                var scanData = OtnHeader.CreateRequest(interfaceForIp.LocalAddress.IpAddress).ToByteArray();
                socket.SendData(interfaceForIp, scanData);
                var startTime = m_timeProvider.Now;

                var deviceIdentities = new List<DeviceIdentity>();
                while (m_timeProvider.Now - startTime < scanTime)
                {
                    var waitTime = scanTime - (m_timeProvider.Now - startTime);
                    var response = socket.ReceiveData(waitTime);
                    if (response != null)
                    {
                        // Replies captured on any other interface are dropped. Like the UDP scan,
                        // the loop runs for the full scanTime.
                        if (response.NetworkInterface.LocalAddress.Equals(interfaceForIp.LocalAddress))
                        {
                            HandleScanResponse(deviceIdentities, response.Data);
                        }
                    }
                }

                return deviceIdentities;
            }
        }

        DeviceDetails GetDeviceDetailsWithPcap(CidrAddress networkInterfaceAddress, IPAddress ipAddress, MacAddress mac, TimeSpan scanTime)
        {
            using (var socket = new WinPcapSocket(m_winPcapService))
            {
                // Uses the first pcap interface whose LocalAddress includes the adapter's address,
                // and throws when there is none. SetAllWithPcap picks its interface the same way.
                var networkInterface = m_winPcapService.NetworkInterfaces.First(ni => ni.LocalAddress.Includes(networkInterfaceAddress.IpAddress));
                return MakeDeviceDetails(GetRawDeviceDetailsWithPcap(socket, networkInterface, ipAddress, mac, scanTime));
            }
        }

        void SetAllWithPcap(CidrAddress networkInterfaceAddress, IPAddress ipAddress, MacAddress mac, IPAddress newIpAddress, IPAddress newNetmask, string location, string hostname, IPAddress defaultGateway)
        {
            using (var socket = new WinPcapSocket(m_winPcapService))
            {
                var networkInterface = m_winPcapService.NetworkInterfaces.First(ni => ni.LocalAddress.Includes(networkInterfaceAddress.IpAddress));
                var setIpData = OtnHeader.CreateSetIp(mac, newIpAddress, newNetmask).ToByteArray();
                socket.SendData(networkInterface, setIpData);

                var setDetailData = OtnHeader2.CreateSet(mac, hostname, defaultGateway ?? IPAddress.Parse("0.0.0.0"), location).ToByteArray();
                socket.SendData(networkInterface, setDetailData);
            }
        }

        /// <summary>
        /// Uses the same request and the same first-GetReply rule as the plain UDP version, but
        /// skips replies captured on any other interface.
        /// </summary>
        OtnHeader2? GetRawDeviceDetailsWithPcap(IWinPcapSocket socket, INetworkInterface networkInterface, IPAddress ipAddress, MacAddress mac,
            TimeSpan scanTime)
        {
            var getData = OtnHeader.CreateGet(ipAddress, mac).ToByteArray();
            socket.SendData(networkInterface, getData);
            var startTime = m_timeProvider.Now;
            while (m_timeProvider.Now - startTime < scanTime)
            {
                var waitTime = scanTime - (m_timeProvider.Now - startTime);
                var response = socket.ReceiveData(waitTime);
                if (response != null)
                {
                    if (response.NetworkInterface.LocalAddress.Equals(networkInterface.LocalAddress))
                    {
                        var preamble = ParsePreamble(response.Data);
                        if (preamble != null && preamble.Value.Cmd == OtnHeaderPreamble.GetReply)
                        {
                            return ParseHeader2(response.Data);
                        }
                    }
                }
            }
            return null;
        }
    }
}
